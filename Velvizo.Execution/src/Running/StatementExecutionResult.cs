/*
 * Tells a statement's caller to continue normally, return, break or skip.
 */
namespace Velvizo.Execution.Running
{
	public enum StatementExecutionResult
	{
		None,
		Return,
		Break,
		Skip
	}
}
