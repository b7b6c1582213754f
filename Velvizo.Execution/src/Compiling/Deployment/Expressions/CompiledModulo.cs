/*
 * Computes a remainder node: both operand expressions run against one execution context, and their
 * Cells are combined with the Cell remainder operator.
 */
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Expressions
{
	[Serializable]
	internal sealed class CompiledModulo: ICompiledExpression
	{
		#region Dependent.

		public ICompiledExpression LeftOperand { get; set; }
		public ICompiledExpression RightOperand { get; set; }
		#endregion
		#region Lifecycle.

		public CompiledModulo(ICompiledExpression left, ICompiledExpression right)
		{
			this.LeftOperand = left;
			this.RightOperand = right;
		}
		#endregion

		public async Task<Cell> Execute(IExecutionContext context)
		{
			// The operands are awaited one after another, left first, so the left side's effects
			// always come before the right's.
			Cell operand_1 = Cell.NonNull( await this.LeftOperand.Execute(context));
			Cell operand_2 = await this.RightOperand.Execute(context);
			Cell result = operand_1 % operand_2;
			return result;
		}
	}
}
