/*
 * Sets the browser address bar through a delta aimed at the body target. After the document check,
 * the component descriptor supplies the address asynchronously, and the finished delta is applied
 * through the document controller.
 */
using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
	[Serializable]
	internal sealed class WebSetAddressBar :
		ICompiledStatement
	{
		public IComponentDescriptor Component { get; set; }

		public async Task<StatementExecutionResult> Execute(IExecutionContext context)
		{
			context.VerifyHasDocument("web v* session store");
			DeltaSetAddressBar delta = new DeltaSetAddressBar() { Target = new BodyTarget() };
			delta.Address = await this.Component.GetAddressBar(context);
			context.GetDocumentController().Apply(delta);
			return StatementExecutionResult.None;
		}
	}
}
