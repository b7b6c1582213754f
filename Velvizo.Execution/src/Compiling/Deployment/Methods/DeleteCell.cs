/*
 * Deletes one table cell. Both indices are evaluated as Cell values and converted to int. The
 * cell's contents are cleared through ClearCellContents, and the cell is then removed as a child
 * of its row.
 */
using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
    [Serializable]
    internal sealed class DeleteCell : ICompiledCellMethod
    {
        public string ElementId { get; set; }
        public ICompiledExpression RowIndex { get; set; }
        public ICompiledExpression ColIndex { get; set; }

        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            // Row is evaluated before column, so any side effects of the two expressions happen in
            // that order.
            var rowIndex = (int)(Cell)await RowIndex.Execute(context);
            var colIndex = (int)(Cell)await ColIndex.Execute(context);
            // Clearing comes first, while the cell can still be found at this row and column.
            ClearCellContents.Run(context, ElementId, rowIndex, colIndex);
            // The target is the row, so colIndex counts children within that row; for example,
            // RowIndex 2 and ColIndex 0 remove child 0 of row 2.
            var delta = new DeltaRemoveChild
            {
                Target = new TableRowTarget {ElementId = ElementId, Row = rowIndex},
                Index = colIndex
            };
            context.GetDocumentController().Apply(delta);
            return StatementExecutionResult.None;
        }
    }
}
