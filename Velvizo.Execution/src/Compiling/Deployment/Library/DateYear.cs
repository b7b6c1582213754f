/*
 * Reads the year of a date expression's result as an integer cell.
 */
using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
	[Serializable]
	internal sealed class DateYear : ICompiledExpression
	{
		ICompiledExpression value;
		public ICompiledExpression Value
		{
			get { return value; }
			set { this.value = value; }
		}
		public async Task<Cell> Execute(IExecutionContext context)
		{
			var time = (DateTime) await value.Execute(context);
			// The year is returned as a plain int, for example 2024 for a date of 2024-06-14.
			return (Cell) time.Year;
		}
	}
}
