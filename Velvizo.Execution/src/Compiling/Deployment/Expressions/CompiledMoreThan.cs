/*
 * Strict greater-than counterpart of the greater-or-equal node: left then right are evaluated
 * against the same context and compared with the Cell operator.
 */
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Expressions
{
	[Serializable]
	internal sealed class CompiledMoreThan: ICompiledExpression
	{
		#region Dependent.

		public ICompiledExpression LeftSide { get; set; }

		public ICompiledExpression RightSide { get; set; }
		#endregion

		public async Task<Cell> Execute(IExecutionContext context)
		{
			Cell operand_1 = Cell.NonNull( await this.LeftSide.Execute(context));
			Cell operand_2 = await this.RightSide.Execute(context);
			// Casting through bool? selects the nullable-boolean conversion into Cell.
			Cell result = (Cell)(bool?)(operand_1 > operand_2);
			return result;
		}
	}
}
