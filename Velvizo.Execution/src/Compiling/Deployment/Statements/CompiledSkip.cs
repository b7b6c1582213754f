/*
 * A compiled statement that only reports a Skip result, returned as an already completed task
 * without evaluating anything.
 */
using Velvizo.Execution.Running;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Statements
{
    [Serializable]
    internal sealed class CompiledSkip : ICompiledStatement
    {
        public Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            return Task.FromResult(StatementExecutionResult.Skip);
        }
    }
}
