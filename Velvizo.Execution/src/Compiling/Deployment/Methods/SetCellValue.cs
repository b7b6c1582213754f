using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using Velvizo.Extensibility;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
    /// <summary>
    /// Represents a "set.cell.value" action.
    /// </summary>
    [Serializable]
    sealed class SetCellValue : ICompiledStatement
    {
        /// <summary>
        /// The unique identifier that locates the html element that contains the desired table.
        /// </summary>
        public string ElementId { get; set; }

        /// <summary>
        /// The resulting data row number that corresponds to the table.
        /// </summary>
        public ICompiledExpression RowIndex { get; set; }

        /// <summary>
        /// The resulting data column number that corresponds to the table.
        /// </summary>
        public ICompiledExpression ColIndex { get; set; }

        /// <summary>
        /// The resulting cell value.
        /// </summary>
        public ICompiledExpression Value { get; set; }

        /// <summary>
        /// Executes the statement on the specified execution context.
        /// </summary>
        /// <param name="context">The current execution context.</param>
        /// <returns>A task that represents the execution.</returns>
        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            var controller = context.GetDocumentController();
            // Row and column are evaluated in that order, before the cell is located, and each
            // result is unboxed straight to int, so an expression yielding a non-int value (a long
            // or double, say) throws an invalid cast here.
            var target = new TableCellContentsTarget { ElementId = ElementId, Row = (int)await RowIndex.Execute(context), Col = (int)await ColIndex.Execute(context) };
            // The located element decides the kind of edit: cells that hold a value element get
            // their value attribute changed, all others get their shown text replaced.
            if (target.Locate(controller.Document).IsValueElement)
            {
                await EditValue(context, controller, target);
            }
            else
            {
                // The Value expression is only evaluated inside the chosen edit, after the cell
                // has been located, so it runs exactly once per execution.
                await EditText(context, controller, target);
            }
            return StatementExecutionResult.None;
        }

        async Task EditText(IExecutionContext context, DocumentController controller, TableCellContentsTarget target)
        {
            var change = new DeltaEditText
            {
                Target = target,
                Text = Cell.ToLocaleString(await Value.Execute(context))
            };
            // The change goes through the controller as a delta instead of editing the document
            // directly.
            controller.Apply(change);
        }

        async Task EditValue(IExecutionContext context, DocumentController controller, TableCellContentsTarget target)
        {
            var change = new DeltaEditAttribute
            {
                Target = target,
                Attribute = "value",
                Value = await Value.Execute(context)
            };
            controller.Apply(change);
        }
    }
}
