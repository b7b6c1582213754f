/*
 * Shifts a date by a number of hours, evaluating both child expressions against one context and
 * returning the new date as a nullable-date Cell.
 */
using System;
using Velvizo.Extensibility.Operation;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
	[Serializable]
	internal sealed class DateAddHours : ICompiledExpression
	{
		public ICompiledExpression Value { get; set; }

		public ICompiledExpression Hours { get; set; }

		public async Task<Cell> Execute(IExecutionContext context)
		{
			// Value is awaited before Hours; for example, 10:00 with 3 gives 13:00.
			return (Cell) (DateTime?) ((DateTime) await Value.Execute(context)).AddHours((int) await Hours.Execute(context));
		}
	}
}
