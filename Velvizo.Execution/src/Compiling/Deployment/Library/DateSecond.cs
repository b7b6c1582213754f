/*
 * Extracts the seconds part, 0 to 59, of a date-time value produced by a child expression.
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

    sealed class DateSecond : ICompiledExpression
    {
        public ICompiledExpression Value { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Cell> Execute(IExecutionContext context)
        {
            // The cell is converted to DateTime before Second is read, so 10:15:42 yields 42,
            // returned as a nullable int cell.
            return (int?)((DateTime)await this.Value.Execute(context)).Second;
		}
    }
}
