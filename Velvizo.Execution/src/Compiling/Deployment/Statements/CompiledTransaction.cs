/*
 * Runs its main block inside a transaction by passing MainBlock.Execute as a delegate to
 * DataMethods.ExecuteWithinTransaction, which gets the context and returns the block's result.
 */
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Running;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Statements
{
    [Serializable]
    internal sealed class CompiledTransaction : ICompiledStatement
    {
        private CompiledBlock mainBlock;
        public CompiledBlock MainBlock { get => mainBlock; set => mainBlock = value; }
        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            return await DataMethods.ExecuteWithinTransaction(context, MainBlock.Execute);
        }
    }
}
