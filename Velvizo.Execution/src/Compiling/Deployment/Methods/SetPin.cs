using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server;
using Velvizo.Execution.Server.Delta;
using Velvizo.Extensibility;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
    /// <summary>
    /// Represents a "set.cell.pin" action.
    /// </summary>
    [Serializable]
    sealed class SetPin : ICompiledStatement
    {
        /// <summary>
        /// The unique identifier that locates the html element that contains the desired table.
        /// </summary>
        public string ElementId { get; set; }        

        /// <summary>
        /// The resulting data row number that corresponds to the table.
        /// </summary>
        public ICompiledExpression Row { get; set; }

        /// <summary>
        /// The resulting data column number that corresponds to the table.
        /// </summary>
        public ICompiledExpression Col { get; set; }

        /// <summary>
        /// The pin name.
        /// </summary>
        public ICompiledExpression Name { get; set; }

        /// <summary>
        /// The pin value.
        /// </summary>
        public ICompiledExpression Value { get; set; }

        /// <summary>
        /// Executes the statement on the specified execution context.
        /// </summary>
        /// <param name="context">The current execution context.</param>
        /// <returns>A task that represents the execution.</returns>
        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            var document = context.GetDocumentController().Document;
            // Evaluation order is row, column, name, then value; all four run before the cell is
            // located, and row and column must evaluate to boxed ints or the cast throws.
            var target = new TableCellTarget { ElementId = ElementId, Row = (int)await Row.Execute(context), Col = (int)await Col.Execute(context) };            
            // The name is cast rather than converted, so a non-string result throws while null
            // passes through to SetPin.
            var name = (string)await Name.Execute(context);
            var value = await Value.Execute(context);
            // Unlike set.cell.value, this writes onto the located cell directly and applies no
            // delta through the controller.
            target.Locate(document).SetPin(name, value);
            return StatementExecutionResult.None;
        }
    }
}
