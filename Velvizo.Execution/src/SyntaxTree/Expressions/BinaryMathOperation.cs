/*
 * Arithmetic operators for binary expressions, with None as the default zero.
 */
namespace Velvizo.Execution.SyntaxTree.Expressions
{
	public enum BinaryMathOperation
	{
		None,
		Sum,
		Subtract,
		Divide,
		Multiply,
		Modulus
	}
}
