/*
 * Shifts a date by a number of minutes, evaluating both child expressions in the same context and
 * wrapping the new date in a Cell.
 */
using System;
using Velvizo.Extensibility.Operation;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
	[Serializable]
	internal sealed class DateAddMinutes : ICompiledExpression
	{
		public ICompiledExpression Value { get; set; }

		public ICompiledExpression Minutes { get; set; }

		public async Task<Cell> Execute(IExecutionContext context)
		{
			// Value runs first; for example, 23:50 plus 15 minutes rolls over to 00:05 the next
			// day.
			return (Cell) (DateTime?) ((DateTime) await Value.Execute(context)).AddMinutes((int) await Minutes.Execute(context));
		}
	}
}
