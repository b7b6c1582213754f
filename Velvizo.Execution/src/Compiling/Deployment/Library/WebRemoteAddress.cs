/*
 * Evaluates to the client's IP address as text, taken from the remote end point of the current
 * request.
 */
using System;
using System.Threading.Tasks;

using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
	[Serializable]
	internal sealed class WebRemoteAddress
		: ICompiledExpression
	{
		public Task<Cell> Execute(IExecutionContext context)
		{
			return Task.FromResult<Cell>(context.GetRequest().RemoteEndPoint.Address.ToString());
		}
	}
}
