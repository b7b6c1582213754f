/*
 * Outcome of a run: completed, aborted or ended by an exception.
 */
namespace Velvizo.Execution.Running
{
	public enum ExecutionResultType
	{
		Completed,
		Aborted,
		Exception
	}
}
