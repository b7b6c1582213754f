/*
 * Sets the page icon. It checks that a document exists, evaluates HRef to a string and applies a
 * DeltaSetIcon to the document controller.
 */
using System;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;

namespace Velvizo.Execution.Compiling.Deployment.Library {
	[Serializable]
	sealed class WebSetIcon : Statements.ICompiledStatement {
		public Expressions.ICompiledExpression HRef { get; set; }
		public async System.Threading.Tasks.Task<StatementExecutionResult>
		Execute(IExecutionContext context) {
			context.VerifyHasDocument("<unreadable>");
			var delta = new DeltaSetIcon();
			// The cast throws if HRef yields a non-string value, while a null result is passed on
			// as null.
			delta.HRef = (string)await HRef.Execute(context); context.GetDocumentController().Apply(delta);
			return StatementExecutionResult.None;
		}
	}
}
