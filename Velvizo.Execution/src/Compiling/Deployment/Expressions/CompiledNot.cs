/*
 * Logical negation node: its operand's Cell is converted to bool, inverted, and wrapped back into
 * a Cell.
 */
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Expressions
{
	[Serializable]
	internal sealed class CompiledNot: ICompiledExpression
	{
		#region Dependent.

		public ICompiledExpression Operand { get; set; }
		#endregion

		public async Task<Cell> Execute(IExecutionContext context)
		{
			bool operand = (bool)await this.Operand.Execute(context);
			// So true yields a false Cell and false yields a true one.
			bool negated = operand == false;
			Cell result = (Cell)(bool?)negated;
			return result;
		}
	}
}
