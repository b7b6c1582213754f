/*
 * Replaces a table cell's contents with an input element. The row and column are evaluated once
 * and shared by ClearCellContents.Run, a DeltaClearContents and a DeltaInsertChild on the same
 * TableCellTarget. The input's type attribute comes from InputType, converted with
 * Cell.ToStoredString. GridCommon.EnsureElementId runs last for that cell.
 */
using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
	[Serializable]
	internal sealed class SetCellInput : ICompiledCellMethod
	{
		public string ElementId { get; set; }
		public ICompiledExpression RowIndex { get; set; }
		public ICompiledExpression ColIndex { get; set; }
		public ICompiledExpression InputType { get; set; }

		public async Task<StatementExecutionResult> Execute(IExecutionContext context)
		{
			DocumentController controller = context.GetDocumentController();

			int row = (int) (await RowIndex.Execute(context));
			int col = (int) (await ColIndex.Execute(context));
			// Unlike SetCellElement, this clears twice: first through ClearCellContents.Run, then
			// with an explicit DeltaClearContents on the cell target.
			ClearCellContents.Run(context, ElementId, row, col);

			var target = new TableCellTarget();
			target.ElementId = ElementId;
			target.Row = row;
			target.Col = col;
			
			var clear = new DeltaClearContents();
			clear.Target = target;
			controller.Apply(clear);

			var element = new VirtualElement("", controller.Document, "input");
			// InputType is evaluated only after both clears, so a failure here leaves the cell
			// empty.
			element.EditAttribute("type", Cell.ToStoredString(await InputType.Execute(context)));
			
			var insert = new DeltaInsertChild();
			insert.Target = target;
			insert.Node = element;
			insert.Position = -1;
			controller.Apply(insert);

			// Uses the same row and column as the clears and the insert.
			GridCommon.EnsureElementId(context, ElementId, target.Row, target.Col);

			return StatementExecutionResult.None;
		}
	}
}
