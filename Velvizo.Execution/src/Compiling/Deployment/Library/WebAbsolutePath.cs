/*
 * Expression with no operands that yields the AbsolutePath of the current request's Url, taken
 * from the request returned by the execution context.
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
	internal sealed class WebAbsolutePath : ICompiledExpression
	{
		/// <summary>
		/// Task.FromResult wraps the value that is already computed, so this completes
		/// synchronously while still matching the asynchronous ICompiledExpression contract.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Task<Cell> Execute(IExecutionContext context) => Task.FromResult<Cell>(context.GetRequest().Url.AbsolutePath);
	}
}
