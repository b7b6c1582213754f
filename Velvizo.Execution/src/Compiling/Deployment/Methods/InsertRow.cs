using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Methods
    {
    /// <summary>
    /// Represents the insert-row method.
    /// </summary>
    [Serializable]
    sealed class InsertRow : ICompiledMethod, ICompiledStatement
        {
        /// <summary>
        /// Gets or sets the id of the table to insert the row.
        /// </summary>
        public string ElementId
            {
            get;
            set;
            }

        /// <summary>
        /// Gets or sets the row index.
        /// </summary>
        public ICompiledExpression RowIndex
            {
            get;
            set;
            }

        /// <summary>
        /// Gets or sets the amount of columns.
        /// </summary>
        public ICompiledExpression Columns
            {
            get;
            set;
            }

        /// <inheritdoc/>
        public async Task<StatementExecutionResult> Execute ( IExecutionContext context )
            {
            // Both index and column count are evaluated in order, row first, before the delta is
            // applied, so a failing expression leaves the document unchanged.
            var documentController = context.GetDocumentController();
            // Each value is cast to int, so an expression yielding a non-numeric cell throws; the
            // delta only carries the target ID, not a resolved element.
            var delta = new DeltaInsertRow ( ElementId )
                {
                Row = (int)( await RowIndex.Execute ( context ) ),
                Columns = (int)( await Columns.Execute ( context ) )
                };
            // The row is inserted through a delta sent as a document update rather than by editing
            // the element directly.
            documentController.Apply ( delta );
            // As a statement, this returns no value and does not alter control flow.
            return StatementExecutionResult.None;
            }
        }
    }
