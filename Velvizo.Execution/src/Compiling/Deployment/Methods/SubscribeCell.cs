/*
 * Compiled statement that subscribes or unsubscribes a single grid cell to a named event. It
 * evaluates the row and column expressions and gets the cell's element id from
 * GridCommon.EnsureElementId for the grid and that position. It then applies the matching delta
 * through the document controller.
 */
using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;

namespace Velvizo.Execution.Compiling.Deployment.Methods {
[Serializable]
internal sealed class SubscribeCell : ICompiledMethod {
	public string ElementId { get; set; }
	public string EventName { get; set; }
	public ICompiledExpression RowIndex { get; set; }
	public ICompiledExpression ColIndex { get; set; }
	public bool Subscribe { get; set; }
	public async Task<StatementExecutionResult> Execute(IExecutionContext context) {
		DocumentController ctl = context.GetDocumentController();
		int row = (int)await RowIndex.Execute(context);
		int col = (int)await ColIndex.Execute(context);
		string childId = GridCommon.EnsureElementId(context, this.ElementId, row, col);
		IDelta action = this.CreateAction(childId);
		ctl.Apply(action);
		return StatementExecutionResult.None;
	}
	private IDelta CreateAction(string elementId) {
		// The Subscribe flag alone picks the delta type; both deltas carry the same cell target
		// and event name.
		if (this.Subscribe) {
			return new DeltaSubscribeCell() {
				Target = new ElementTarget(elementId),
				EventName = this.EventName
			};
		} else {
			return new DeltaUnsubscribeCell() {
				Target = new ElementTarget(elementId),
				EventName = this.EventName
			};
		}
	}
}
}
