/*
 * Compiled expression that evaluates asynchronously against an execution context and yields a
 * Cell.
 */
using Velvizo.Extensibility.Operation;
using System.Threading.Tasks;
using Velvizo.Execution.Running;

namespace Velvizo.Execution.Compiling.Deployment.Expressions
{
	public interface ICompiledExpression
	{
		Task<Cell> Execute(IExecutionContext context);
	}
}
