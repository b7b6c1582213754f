/*
 * Assignment operators, with AssignNone first as the zero default.
 */
namespace Velvizo.Execution.SyntaxTree.Statements
{
	public enum AssignmentTypes
	{
		AssignNone,
		AssignEqual,
		AssignPlus,
		AssignMinus,
		AssignMultiply,
		AssignDivide,
		AssignModulo,
		AssignConcatenate
	}
}
