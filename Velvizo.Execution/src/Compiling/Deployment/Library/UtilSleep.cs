/*
 * A statement that pauses execution. It awaits the Interval expression, converts the result to an
 * int number of milliseconds and blocks the current thread with Thread.Sleep before returning
 * StatementExecutionResult.None.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Extensibility;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    [Serializable]
    internal sealed class UtilSleep : ICompiledStatement
    {
        private ICompiledExpression interval;

        public ICompiledExpression Interval {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return interval;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                interval = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            // Thread.Sleep blocks instead of yielding, so the thread is held for the whole
            // interval; -1 sleeps indefinitely and any other negative value throws
            // ArgumentOutOfRangeException.
            Thread.Sleep((int)await Interval.Execute(context));
            return StatementExecutionResult.None;
        }
    }
}
