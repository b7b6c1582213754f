/*
 * Evaluates Value, casts the result to a byte array and returns what BytecodeWriter<int>.Compress
 * makes of it, converted to a Cell.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Persistence;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
  [Serializable]
  internal sealed class UtilCompress : ICompiledExpression
  {
    public ICompiledExpression Value { get; set; }

    public async Task<Cell> Execute(IExecutionContext context)
    {
      byte[] compressed = (byte[])await Value.Execute(context);
      Cell result = (Cell)BytecodeWriter<int>.Compress(compressed);
      return result;
    }
  }
}
