/*
 * Evaluates an expression to a lock name and tries to take that named lock from the database lock
 * table. It runs the main block only when the lock was acquired. Otherwise it runs the fail block
 * if one is set, or returns a None result. The lock is disposed once the chosen block finishes.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Statements
{
    [Serializable]
    internal sealed class CompiledServerlock : ICompiledStatement
    {
        private ICompiledExpression expression;
        private CompiledBlock mainBlock;
        private CompiledBlock failBlock;
        public ICompiledExpression Expression { get => expression; set => expression = value; }
        public CompiledBlock MainBlock { get => mainBlock; set => mainBlock = value; }
        public CompiledBlock FailBlock { get => failBlock; set => failBlock = value; }
        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            string lockName = (string)await Expression.Execute(context);
            // The using block keeps the lock held while RunLockOrFail awaits the chosen block, and
            // disposes it whether the lock was acquired or not, on return or on an exception.
            using (ILock serverLock = context.Database.LockTable.TryLock(lockName))
                return await RunLockOrFail(context, serverLock);
        }
        private async Task<StatementExecutionResult> RunLockOrFail(IExecutionContext context, ILock serverLock)
        {
            if (serverLock.LockAcquired)
                return await MainBlock.Execute(context);
            else if (FailBlock is not null)
                return await FailBlock.Execute(context);
            else
                return StatementExecutionResult.None;
        }
    }
}
