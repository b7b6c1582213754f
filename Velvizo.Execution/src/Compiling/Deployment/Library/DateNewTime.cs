/*
 * Builds a time-of-day cell from hour, minute, second and millisecond child expressions. Each
 * result goes through Cell.NonNull before its int conversion.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    [Serializable]

    sealed class DateNewTime : ICompiledExpression
    {
        public ICompiledExpression Hour { get; set; }

        public ICompiledExpression Minute { get; set; }

        public ICompiledExpression Second { get; set; }

        public ICompiledExpression Millisecond { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Cell> Execute(IExecutionContext context)
        {
            // Days are fixed at zero. TimeSpan normalizes excess parts instead of throwing, so
            // hours 1 and minutes 90 give 02:30:00; only totals beyond the TimeSpan range throw.
            return (TimeSpan?)new TimeSpan(0, (int)Cell.NonNull(await this.Hour.Execute(context)), (int)Cell.NonNull(await this.Minute.Execute(context)), (int)Cell.NonNull(await this.Second.Execute(context)), (int)Cell.NonNull(await this.Millisecond.Execute(context)));
		}
    }
}
