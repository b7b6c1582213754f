/*
 * Replaces a table cell's contents with one new element whose tag name comes from an expression.
 * The row and column are evaluated once and used both to clear the cell and to build a
 * TableCellTarget. The new element is inserted through the document controller, and then
 * GridCommon.EnsureElementId runs for the same cell.
 */
using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using Velvizo.Execution.Server.VirtualDom;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
	[Serializable]
	internal sealed class SetCellElement : ICompiledCellMethod
	{
		public string ElementId { get; set; }
		public ICompiledExpression RowIndex { get; set; }
		public ICompiledExpression ColIndex { get; set; }
		public ICompiledExpression TagName { get; set; }

		public async Task<StatementExecutionResult> Execute(IExecutionContext context)
		{
			int row = (int) (await RowIndex.Execute(context));
			int col = (int) (await ColIndex.Execute(context));

			// The cell is cleared before the tag name is evaluated, so it is emptied even if that
			// evaluation or its cast fails.
			ClearCellContents.Run(context, ElementId, row, col);

			DocumentController controller = context.GetDocumentController();

			var target = new TableCellTarget();
			target.ElementId = ElementId;
			target.Row = row;
			target.Col = col;

			// A non-string result throws InvalidCastException.
			string elementName = (string) (await TagName.Execute(context));

			var element = new VirtualElement("", controller.Document, elementName);
			
			var insert = new DeltaInsertChild();
			insert.Target = target;
			insert.Node = element;
			insert.Position = -1;
			controller.Apply(insert);

			// This runs only after the insert delta has been applied.
			GridCommon.EnsureElementId(context, ElementId, target.Row, target.Col);

			return StatementExecutionResult.None;
		}
	}
}
