/*
 * Expression with no operands that yields the AbsoluteUri of the current request's Url, taken from
 * the request returned by the execution context.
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
	internal sealed class WebAbsoluteUri : ICompiledExpression
	{
		/// <summary>
		/// The value is read at the moment Execute runs, and Task.FromResult returns it as an
		/// already-completed task.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Task<Cell> Execute(IExecutionContext context) => Task.FromResult<Cell>(context.GetRequest().Url.AbsoluteUri);
	}
}
