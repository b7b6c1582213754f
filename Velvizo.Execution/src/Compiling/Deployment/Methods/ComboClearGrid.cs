/*
 * Clears the contents of one table cell as a compiled statement: it evaluates the row and column
 * expressions against the execution context, then gives the document controller a clear-contents
 * delta aimed at that cell.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server;
using Velvizo.Execution.Server.Delta;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
  [Serializable]
  internal sealed class ComboClearGrid : ICompiledStatement
  {
    public string ElementId { get; set; }
    public ICompiledExpression RowIndex { get; set; }
    public ICompiledExpression ColIndex { get; set; }

        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            DocumentController controller = context.GetDocumentController();
            // Row is evaluated before Col because object initializers assign in source order, and
            // the delta is applied only after both awaits finish.
            controller.Apply(new DeltaClearContents { Target = new TableCellContentsTarget { ElementId = ElementId, Row = (int)await RowIndex.Execute(context), Col = (int)await ColIndex.Execute(context) } });
            return StatementExecutionResult.None;
        }

    }
}
