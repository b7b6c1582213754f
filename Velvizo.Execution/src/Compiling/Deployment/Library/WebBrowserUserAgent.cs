/*
 * Expression with no operands that yields the UserAgent of the current request, taken from the
 * request returned by the execution context.
 */
namespace Velvizo.Execution.Compiling.Deployment.Library
{
	using Velvizo.Execution.Compiling.Deployment.Common;
	using Velvizo.Execution.Compiling.Deployment.Expressions;
	using Velvizo.Execution.Running;
	using Velvizo.Extensibility.Operation;
	using System.Runtime.CompilerServices;
	using System.Threading.Tasks;

	[System.Serializable]
	internal sealed class WebBrowserUserAgent : ICompiledExpression
	{
		/// <summary>
		/// UserAgent is read at the moment Execute runs, and Task.FromResult returns it as an
		/// already-completed task.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Task<Cell> Execute(IExecutionContext context) => Task.FromResult<Cell>(context.GetRequest().UserAgent);
	}
}
