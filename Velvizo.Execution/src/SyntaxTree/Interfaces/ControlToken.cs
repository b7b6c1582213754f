/*
 * Control-flow signal: none, break, skip or return.
 */
namespace Velvizo.Execution.SyntaxTree.Interfaces
{
	public enum ControlToken
	{
		None,
		Break,
		Skip,
		Return
	}
}
