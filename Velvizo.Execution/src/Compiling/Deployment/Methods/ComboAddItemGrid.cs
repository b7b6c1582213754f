/*
 * Appends an option to a combo inside a table cell. It does the same work as the element-level
 * add, but it aims the insert-child delta at a cell-contents target built from the evaluated row
 * and column indices.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.Extensibility.Operation;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
  [Serializable]
  internal sealed class ComboAddItemGrid : ICompiledStatement
  {
    public string ElementId { get; set; }

    public ICompiledExpression RowIndex { get; set; }

    public ICompiledExpression ColIndex { get; set; }

    public ICompiledExpression Value { get; set; }

    public ICompiledExpression Description { get; set; }

    public async Task<StatementExecutionResult> Execute(IExecutionContext context)
    {
      DocumentController documentController = context.GetDocumentController();
      DeltaInsertChild delta = new DeltaInsertChild();
      // Evaluation runs in this order: row, column, value, then description. Each int cast needs a
      // boxed int, and a throw at any step leaves the delta unapplied.
      TableCellContentsTarget target = new TableCellContentsTarget
      {
        ElementId = ElementId
      };
      target.Row = (int)await RowIndex.Execute(context);
      target.Col = (int)await ColIndex.Execute(context);
      delta.Target = target;
      delta.Node = new VirtualElement("", documentController.Document, "option");
      delta.Position = -1;
      VirtualElement option = delta.Node;
      option.EditAttribute("value", Cell.ToStoredString(await Value.Execute(context)));
      option = delta.Node;
      VirtualText virtualText = new VirtualText();
      // The description is HTML-encoded and then passed through Cell.ToLocaleString before it
      // becomes the option's text node.
      virtualText.InnerHTML = Cell.ToLocaleString(HttpUtility.HtmlEncode(await Description.Execute(context)));
      option.AddNode(virtualText);
      documentController.Apply(delta);
      return StatementExecutionResult.None;
    }
  }
}
