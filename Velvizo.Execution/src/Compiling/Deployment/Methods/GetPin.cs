/*
 * Compiled expression that locates a table cell from a fixed element id and a row and column
 * computed at run time, then returns that cell's pin with a computed name.
 */
using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
    [Serializable]
    internal sealed class GetPin : ICompiledExpression
    {
        public string ElementId { get; set; }
        public ICompiledExpression Row { get; set; }
        public ICompiledExpression Col { get; set; }
        public ICompiledExpression Name { get; set; }

        public async Task<Cell> Execute(IExecutionContext context)
        {
            VirtualDocument doc = context.GetDocumentController().Document;
            // Object initializer assignments run in written order, so Row is awaited before Col,
            // and any side effects of the two expressions happen in that order.
            TableCellTarget target = new TableCellTarget { ElementId = ElementId, Row = (int)await Row.Execute(context), Col = (int)await Col.Execute(context) };
            // The name is evaluated last, after both indices.
            string name = (string)await Name.Execute(context);
            return target.Locate(doc).GetPin(name);
        }
    }
}
