/*
 * Returns the time-of-day part of a date-time child expression, passing empty results and errors
 * through without converting them.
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

    sealed class DateTimePiece : ICompiledExpression
    {
        public ICompiledExpression Date { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Cell> Execute(IExecutionContext context)
        {
            Cell cell = await this.Date.Execute(context);

            // A null result from the child becomes an empty Cell instead of reaching the DateTime
            // conversion.
            if (cell == null)
            {
                return new Cell();
            }
            else if (cell.Type == CellDataTypeEnum.DataTypeError)
            {
                // An error cell is returned unchanged so the error propagates to the caller.
                return cell;
            }
            else
            {
                // TimeOfDay drops the date part, so a value at 14:30:05 yields the TimeSpan
                // 14:30:05.
                return (TimeSpan?)((DateTime)cell).TimeOfDay;
            }
		}
    }
}
