/*
 * Assigns a value to a non-local variable identified by number, passes it to the context's
 * variable store, and completes synchronously.
 */
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Setters
{
  [Serializable]
  internal sealed class CompiledInstanceVariableSet : ICompiledSetter
  {

    #region Properties

    public int InstanceVariableId { get; set; }

    #endregion

    #region Construction

    public CompiledInstanceVariableSet(int variableId)
    {
      InstanceVariableId = variableId;
    }

    #endregion

    #region Interface methods

    public Task SetValue(IExecutionContext context, Cell value)
    {
      value = Cell.NonNull(value);
      // The false argument selects the non-local store, the counterpart of
      // CompiledLocalVariableSet, which passes true.
      context.SetVariableValue(InstanceVariableId, false, value);
      return Task.FromResult(0);
    }

    #endregion

  }

}
