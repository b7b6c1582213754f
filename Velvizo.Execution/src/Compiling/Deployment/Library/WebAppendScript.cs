/*
 * Appends script code to the document body. It checks that a document exists, moves the document
 * controller's current child to index 0, applies a DeltaAppendScript carrying the string value of
 * Code, and then puts the earlier current child back.
 */
using System;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;

namespace Velvizo.Execution.Compiling.Deployment.Library {
	[Serializable]
	sealed class WebAppendScript : Statements.ICompiledStatement {
		public Expressions.ICompiledExpression Code { get; set; }
		public async System.Threading.Tasks.Task<StatementExecutionResult>
		Execute(IExecutionContext context) {
			context.VerifyHasDocument("<unreadable>");
			var deltaDocument = context.GetDocumentController();
			var currentChild = deltaDocument.CurrentChild;
			// The delta is applied while child 0 is the current child; the previous index is saved
			// first so it can be restored.
			deltaDocument.SetCurrentChild(0);
			var delta = new DeltaAppendScript(); delta.Target = new BodyTarget();
			delta.Code = (string)await Code.Execute(context); deltaDocument.Apply(delta);
			// Restoring the saved index keeps later statements working on the same child as
			// before.
			deltaDocument.SetCurrentChild(currentChild);
			return StatementExecutionResult.None;
		}
	}
}
