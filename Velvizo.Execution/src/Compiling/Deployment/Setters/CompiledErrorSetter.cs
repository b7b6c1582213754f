/*
 * Setter for a read-only target: any assignment attempt fails at once with an
 * InvalidOperationException, and the value is ignored.
 */
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Setters
{
  [Serializable]
  internal sealed class CompiledErrorSetter : ICompiledSetter
  {

    public Task SetValue(IExecutionContext context, Cell value)
    {
      throw new InvalidOperationException("Cannot set read-only variable");
    }

  }

}
