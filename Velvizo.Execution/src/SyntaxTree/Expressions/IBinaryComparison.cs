/*
 * Expression that compares a left and a right subexpression.
 */
using Velvizo.Execution.SyntaxTree.Interfaces;

namespace Velvizo.Execution.SyntaxTree.Expressions
{
	public interface IBinaryComparison: IExpression
	{
		IExpression LeftSide { get; }
		IExpression RightSide { get; }
	}
}
