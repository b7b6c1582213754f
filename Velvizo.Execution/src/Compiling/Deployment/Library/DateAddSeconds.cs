/*
 * Shifts a date by a number of seconds, evaluating both operands in one context and returning the
 * new date wrapped in a Cell.
 */
using System;
using Velvizo.Extensibility.Operation;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
	[Serializable]
	internal sealed class DateAddSeconds : ICompiledExpression
	{
		public ICompiledExpression Value { get; set; }

		public ICompiledExpression Seconds { get; set; }

		public async Task<Cell> Execute(IExecutionContext context)
		{
			// Unlike the other date-add expressions here, the count is read as a double, so 1.5
			// adds one and a half seconds.
			return (Cell) (DateTime?) ((DateTime) await Value.Execute(context)).AddSeconds((double) await Seconds.Execute(context));
		}
	}
}
