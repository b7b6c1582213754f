/*
 * Evaluates to the current session id, after calling VerifyHasDocument under the name
 * SESSION_GET_ID.
 */
using System;
using System.Threading.Tasks;

using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
	[Serializable]
	internal sealed class WebSessionGetId
		: ICompiledExpression
	{
		public Task<Cell> Execute(IExecutionContext context)
		{
			context.VerifyHasDocument("SESSION_GET_ID");
			return Task.FromResult<Cell>(context.GetSessionId());
		}
	}
}
