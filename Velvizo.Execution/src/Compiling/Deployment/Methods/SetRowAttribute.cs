/*
 * Compiled statement that sets one attribute on a single table row. It evaluates the row index,
 * attribute name and value expressions against the execution context, wraps them in an
 * attribute-edit delta aimed at that row of the element, and applies that delta through the
 * context's document controller.
 */
using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Methods {
[Serializable]
internal sealed class SetRowAttribute : ICompiledMethod {
	public string ElementId { get; set; }
	public ICompiledExpression RowIndex { get; set; }
	public ICompiledExpression Attribute { get; set; }
	public ICompiledExpression Value { get; set; }
	public async Task<StatementExecutionResult> Execute(IExecutionContext context) {
		DocumentController ctl = context.GetDocumentController();
		// The expressions are awaited one after another in the order row, attribute, value, so any
		// side effects they have run in that order.
		var target = new TableRowTarget() { ElementId = ElementId, Row = (int)await RowIndex.Execute(context) };
		DeltaEditAttribute action = new DeltaEditAttribute() {
			Target = target,
			Attribute = (string)await Attribute.Execute(context),
			Value = await Value.Execute(context)
		};
		ctl.Apply(action);
		return StatementExecutionResult.None;
	}
}
}
