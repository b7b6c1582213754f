/*
 * Checks that the context has a document, runs the Name expression, turns its result into a stored
 * string and returns the value the context holds under that name.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
	[Serializable]
	internal sealed class WebSessionRetrieve :
		ICompiledExpression
	{
		public ICompiledExpression Name { get; set; }

		public async Task<Extensibility.Operation.Cell> Execute(IExecutionContext context)
		{
			context.VerifyHasDocument("web v* session retrieve");
			string name = Extensibility.Operation.Cell.ToStoredString(await this.Name.Execute(context));
			return context.Retrieve(name);
		}
	}
}
