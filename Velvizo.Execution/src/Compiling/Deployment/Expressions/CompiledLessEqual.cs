/*
 * Compares two compiled subexpressions with Cell's <= operator. The left side is awaited, and
 * passed through Cell.NonNull, before the right side starts, so the left side's effects always
 * come first.
 */
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Expressions
{
	[Serializable]
	sealed class CompiledLessEqual : ICompiledExpression
	{
		public ICompiledExpression LeftSide { get; set; }

		public ICompiledExpression RightSide { get; set; }

		public async Task<Cell> Execute(IExecutionContext context)
		{
			// The right result gets no Cell.NonNull call, so the two operands are treated
			// differently before the comparison.
			Cell letfSideResult = Cell.NonNull(await LeftSide.Execute(context));

			Cell rightSideResult = await RightSide.Execute(context);

			return letfSideResult <= rightSideResult;
		}
	}
}
