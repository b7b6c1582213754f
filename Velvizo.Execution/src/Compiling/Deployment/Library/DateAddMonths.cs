/*
 * Shifts a date by a number of months, evaluating the date and the count in one context and
 * returning the result as a Cell.
 */
using System;
using Velvizo.Extensibility.Operation;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
	[Serializable]
	internal sealed class DateAddMonths : ICompiledExpression
	{
		public ICompiledExpression Value { get; set; }

		public ICompiledExpression Months { get; set; }

		public async Task<Cell> Execute(IExecutionContext context)
		{
			// AddMonths caps the day at the target month's length, so January 31 plus 1 month
			// gives the last day of February.
			return (Cell) (DateTime?) ((DateTime) await Value.Execute(context)).AddMonths((int) await Months.Execute(context));
		}
	}
}
