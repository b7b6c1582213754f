/*
 * Reads the value of one table cell: it evaluates the row and column expressions, locates the
 * cell's element in the controller's document, and returns the managed "value" attribute for form
 * controls or the element's text for anything else.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server;
using Velvizo.Execution.Server.Delta;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.Extensibility.Operation;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
  [Serializable]
  internal sealed class CompiledCellValue : ICompiledExpression
  {
    public string ElementId { get; set; }
    public ICompiledExpression RowIndex { get; set; }
    public ICompiledExpression ColIndex { get; set; }

        public async Task<Cell> Execute(IExecutionContext context)
        {
            TableCellContentsTarget target = new TableCellContentsTarget { ElementId = ElementId, Row = (int)await RowIndex.Execute(context), Col = (int)await ColIndex.Execute(context) };
            VirtualElement element = target.Locate(context.GetDocumentController().Document);
            // For example, a "textarea" tag yields its value attribute, while a TD or SPAN yields
            // its text.
            return IsInputControl(element.TagName) ? element.GetManagedAttribute("value") : element.GetText();
        }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool IsInputControl(string tagName)
    {
      // Uppercasing with the invariant culture makes the match case-insensitive under any current
      // locale, and only INPUT, TEXTAREA and SELECT count as controls.
      string upper = tagName.ToUpperInvariant();
      if (upper != null)
      {
        if (upper == "INPUT")
          return true;
        if (upper == "TEXTAREA")
          return true;
        if (upper == "SELECT")
          return true;
      }
      return false;
    }
  }
}
