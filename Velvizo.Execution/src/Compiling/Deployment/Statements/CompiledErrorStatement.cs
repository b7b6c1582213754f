/*
 * Represents a statement that could not be compiled: executing it always throws
 * InvalidOperationException, raised directly on the call rather than through a faulted task.
 */
using Velvizo.Execution.Running;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Statements
{
    [Serializable]
    public sealed class CompiledErrorStatement : ICompiledStatement
    {
        public Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            throw new InvalidOperationException("Cannot compile this statement");
        }
    }
}
