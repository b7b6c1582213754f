/*
 * Compiled form of a return with no value: it completes at once with
 * StatementExecutionResult.Return and never reads the context.
 */
using Velvizo.Execution.Running;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Statements
{
    [Serializable]
    internal sealed class CompiledEmptyReturn : ICompiledStatement
    {
        public Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            return Task.FromResult(StatementExecutionResult.Return);
        }
    }
}
