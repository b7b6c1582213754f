/*
 * Reports whether a table cell has a "checked" attribute: it evaluates the row and column
 * expressions, locates that cell in the controller's current document, and returns the boolean
 * result as a Cell.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
  [Serializable]
  internal sealed class CompiledCellChecked : ICompiledExpression
  {
    public string ElementId { get; set; }
    public ICompiledExpression RowIndex { get; set; }
    public ICompiledExpression ColIndex { get; set; }

        public async Task<Cell> Execute(IExecutionContext context)
        {
            TableCellContentsTarget target = new TableCellContentsTarget { ElementId = ElementId, Row = (int)await RowIndex.Execute(context), Col = (int)await ColIndex.Execute(context) };
            // Only the attribute's presence is tested, so its value is never read.
            return target.Locate(context.GetDocumentController().Document).HasAttribute("checked");
        }
    }
}
