/*
 * Compiled statement that targets the contents of one table cell, found by a fixed element id and
 * a row and column computed at run time, and runs a component message on that target using a
 * variable id and a local flag.
 */
using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
    [Serializable]
    internal sealed class GridMessage : ICompiledStatement
    {
        public string ElementId { get; set; }
        public ICompiledExpression Row { get; set; }
        public ICompiledExpression Col { get; set; }
        public int VariableId { get; set; }
        public bool Local { get; set; }

        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            // Row is evaluated before Col, in initializer order.
            TableCellContentsTarget target = new TableCellContentsTarget { ElementId = ElementId, Row = (int)await Row.Execute(context), Col = (int)await Col.Execute(context) };
            // Run is awaited to completion before None is returned.
            await new ComponentMessageRunner(context, target, VariableId, Local).Run();
            return StatementExecutionResult.None;
        }
    }
}
