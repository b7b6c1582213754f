/*
 * Deletes a whole table row. RowIndex is evaluated as a Cell and converted to int, and a
 * DeltaDeleteRow for ElementId is applied through the document controller.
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
    internal sealed class DeleteRow : ICompiledMethod
    {
        public string ElementId { get; set; }
        public ICompiledExpression RowIndex { get; set; }

        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            var rowIndex = (int)(Cell)await RowIndex.Execute(context);
            var controller = context.GetDocumentController();
            // Unlike DeleteCell, no cell contents are cleared first; the row delta is applied
            // directly.
            var delta = new DeltaDeleteRow(ElementId) {Row = rowIndex};
            controller.Apply(delta);
            return StatementExecutionResult.None;
        }
    }
}
