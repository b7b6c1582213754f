/*
 * Assigns a value to a local variable identified by number by passing true as the local flag to
 * the context's variable store. The value goes through Cell.NonNull first, and since nothing is
 * awaited a completed task is returned.
 */
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Setters
{
  [Serializable]
  internal sealed class CompiledLocalVariableSet : ICompiledSetter
  {

    #region Properties

    public int LocalVariableId { get; set; }

    #endregion

    #region Construction

    public CompiledLocalVariableSet(int variableId)
    {
      LocalVariableId = variableId;
    }

    #endregion

    #region Interface methods

    public Task SetValue(IExecutionContext context, Cell value)
    {
      context.SetVariableValue(LocalVariableId, true, Cell.NonNull(value));
      return Task.FromResult(0);
    }

    #endregion

  }

}
