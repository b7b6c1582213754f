/*
 * Submits JavaScript aimed at the document body by evaluating Script to a string and applying a
 * DeltaSubmitJavascript. Unlike the two statements above, it makes no VerifyHasDocument call.
 */
using System;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;

namespace Velvizo.Execution.Compiling.Deployment.Library {
	[Serializable]
	sealed class WebSubmitJS : Statements.ICompiledStatement {
		public Expressions.ICompiledExpression Script { get; internal set; }
		public async System.Threading.Tasks.Task<StatementExecutionResult>
		Execute(IExecutionContext context) {
			var delta = new DeltaSubmitJavascript(); delta.Target = new BodyTarget();
			// The cast throws if Script yields a non-string value, while null passes through.
			delta.Script = (string)await Script.Execute(context); context.GetDocumentController().Apply(delta);
			return StatementExecutionResult.None;
		}
	}
}
