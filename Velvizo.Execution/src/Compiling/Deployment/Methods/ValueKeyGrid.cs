/*
 * Reads the value key of the first input inside one cell of a table in the current virtual
 * document. Execute evaluates the row expression, then the column expression, and takes the
 * document from the context's document controller. It then passes these to GetTableCellInput,
 * which resolves the element, the cell and the input child.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Methods;

/// <summary>
/// Represents a method invocation expression that accesses the value key of an input inside a table cell.
/// </summary>
[Serializable]
internal sealed class ValueKeyGrid :
  ICompiledExpression
  {
  #region Properties

  public string ElementId { get; set; }

  public ICompiledExpression RowIndex { get; set; }

  public ICompiledExpression ColIndex { get; set; }

  #endregion Properties

  #region Methods

  public async Task<Cell> Execute(IExecutionContext context)
    {
    int row = (int)await RowIndex.Execute(context);
    int col = (int)await ColIndex.Execute(context);
    VirtualDocument document = context.GetDocumentController().Document;
    Server.VirtualDom.VirtualElement element = GetTableCellInput(document, ElementId, row, col);
    Cell value = (Cell)element.ValueKey;
    return value;
    }

  internal static Server.VirtualDom.VirtualElement GetTableCellInput(VirtualDocument document, string elementId, int row, int col)
    {
    // All three Try lookups must succeed, and the chain stops at the first miss. Any miss ends in
    // the exception below, whose message names the id and both indices, as in "Element grid[2,5]
    // not found." for id grid, row 2, column 5.
    if(document.TryGetElementById(elementId, out Server.VirtualDom.VirtualElement element) && element.TryGetCell(row, col, out Server.VirtualDom.VirtualElement cell)
      && cell.TryGetFirstInputChild(out Server.VirtualDom.VirtualElement child))
      {
      return child;
      }
    throw new ElementNotFoundException($"Element {elementId}[{row},{col}] not found.");
    }

  #endregion Methods
  }
