/*
 * Negates a single operand by multiplying its Cell value by minus one rather than using a unary
 * operator.
 */
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Expressions
{
	[Serializable]
	internal sealed class CompiledNegative: ICompiledExpression
	{
		#region Dependent.

		public ICompiledExpression Operand { get; set; }
		#endregion

		public async Task<Cell> Execute(IExecutionContext context)
		{
			Cell operand = Cell.NonNull( await this.Operand.Execute(context));
			// For example, an operand of 5 yields 5 * -1 = -5.
			Cell result = operand * (Cell)(int?)(-1);
			return result;
		}
	}
}
