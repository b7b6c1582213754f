/*
 * Compiled expression that returns how many child nodes a table row has, where the row is found by
 * a fixed element id and a computed index.
 */
using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
    [Serializable]
    internal sealed class GetRowCells : ICompiledExpression
    {
        public string ElementId { get; set; }
        public ICompiledExpression Row { get; set; }

        public async Task<Cell> Execute(IExecutionContext context)
        {
            TableRowTarget target = new TableRowTarget { ElementId = ElementId, Row = (int)await Row.Execute(context) };
            // The int count converts implicitly to Cell, so a row with no children yields 0.
            return target.Locate(context.GetDocumentController().Document).ChildNodes.Count;
        }
    }
}
