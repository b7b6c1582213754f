/*
 * Compiled statement executed asynchronously; its result tells the caller to continue normally,
 * return, break or skip.
 */
using Velvizo.Execution.Running;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Statements
{
	public interface ICompiledStatement
	{
		Task<StatementExecutionResult> Execute(IExecutionContext context);
	}
}
