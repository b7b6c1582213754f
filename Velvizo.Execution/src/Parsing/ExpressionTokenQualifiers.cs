/*
 * Classifies a token in an expression as operand, operator or unexpected.
 */
namespace Velvizo.Execution.Parsing
{
	public enum ExpressionTokenQualifiers
	{
		TokenOperand,
		TokenOperator,
		TokenUnexpected
	}
}
