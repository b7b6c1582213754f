/*
 * Clears one table cell. Execute evaluates the row and column expressions, then Run puts the
 * element id and both indices into a cell target and applies a clear-contents delta through the
 * document controller.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using Velvizo.Extensibility.Operation;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
  [Serializable]
  internal sealed class ClearCellContents : ICompiledCellMethod
  {
    public string ElementId { get; set; }

    public ICompiledExpression RowIndex { get; set; }

    public ICompiledExpression ColIndex { get; set; }

    public async Task<StatementExecutionResult> Execute(IExecutionContext context)
    {
      // RowIndex is awaited before ColIndex. Each result is unboxed by an int cast, so a long or
      // double result throws before any delta is applied.
      int
        rowIndex = (int)await RowIndex.Execute(context),
        colIndex = (int)await ColIndex.Execute(context);
      Run(context, ElementId, rowIndex, colIndex);
      return StatementExecutionResult.None;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void Run(IExecutionContext context, string elementId, int rowIndex, int colIndex)
    {
      DocumentController documentController = context.GetDocumentController();
      TableCellTarget target = new TableCellTarget
      {
        ElementId = elementId,
        Row = rowIndex,
        Col = colIndex
      };
      DeltaClearContents delta = new DeltaClearContents
      {
        Target = target
      };
      documentController.Apply(delta);
    }
  }
}
