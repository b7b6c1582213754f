/*
 * Compiled statement that edits an attribute on one table cell: it builds a target for the cell or
 * its contents from the element id and evaluated row and column, then evaluates the attribute name
 * and value and applies an attribute-edit delta through the document controller.
 */
using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Methods {
  [Serializable]
  internal sealed class SetCellAttribute : ICompiledCellMethod {
    public string ElementId { get; set; }
    public bool CellContents { get; set; }
    public ICompiledExpression RowIndex { get; set; }
    public ICompiledExpression ColIndex { get; set; }
    public ICompiledExpression Attribute { get; set; }
    public ICompiledExpression Value { get; set; }

    public async Task<StatementExecutionResult> Execute(IExecutionContext context) {
      // The target is resolved first, so the row and column expressions run before the attribute
      // and value expressions.
      var target = await GetTarget(context);
      var attribute = (string) await Attribute.Execute(context);
      var value = await Value.Execute(context);
      var delta = new DeltaEditAttribute {
        Target = target, Attribute = attribute, Value = value
      };
      context.GetDocumentController().Apply(delta);
      return StatementExecutionResult.None;
    }

    private async Task<IDeltaTarget> GetTarget(IExecutionContext context) {
      // CellContents chooses the contents target over the cell target; both carry the same id, row
      // and column.
      if (CellContents) {
        var target = new TableCellContentsTarget {
          ElementId = ElementId, Row = (int) await RowIndex.Execute(context), Col = (int) await ColIndex.Execute(context)
        };
        return target;
      } else {
        var target = new TableCellTarget {
          ElementId = ElementId, Row = (int) await RowIndex.Execute(context), Col = (int) await ColIndex.Execute(context)
        };
        return target;
      }
    }
  }
}
