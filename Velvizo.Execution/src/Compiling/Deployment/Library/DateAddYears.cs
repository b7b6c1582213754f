/*
 * Shifts a date by a number of years, evaluating the date and the year count in one context and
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
	internal sealed class DateAddYears : ICompiledExpression
	{
		public ICompiledExpression Value { get; set; }

		public ICompiledExpression Years { get; set; }

		public async Task<Cell> Execute(IExecutionContext context)
		{
			// AddYears moves February 29 to February 28 when the target year is not a leap year.
			return (Cell) (DateTime?) ((DateTime) await Value.Execute(context)).AddYears((int) await Years.Execute(context));
		}
	}
}
