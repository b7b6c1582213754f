/*
 * Compiled statement that focuses one cell of a grid element. Execute builds a
 * TableCellContentsTarget from ElementId, evaluates RowIndex and then ColIndex against the
 * context, and passes the completed target to the document controller as a DeltaFocus. Unlike the
 * plain element focus, the coordinates are expressions, so they are computed fresh on every
 * execution.
 */
using System;
using System.Threading.Tasks;

using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
    [System.Serializable]
    internal sealed class
    FocusGridElement : ICompiledMethod, ICompiledStatement
    {
        string elementId;

        public string ElementId
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get => elementId;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set => elementId = value;
        }

        /// <summary>
        /// Both expressions must produce a boxed int, and they are evaluated in row-then-column
        /// order each time Execute runs.
        /// </summary>
        ICompiledExpression rowIndex;
        ICompiledExpression colIndex;

        public ICompiledExpression RowIndex
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get => rowIndex;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set => rowIndex = value;
        }

        public ICompiledExpression ColIndex
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get => colIndex;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set => colIndex = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public async Task<StatementExecutionResult>
        Execute(IExecutionContext context)
        {
            var documentController = context.GetDocumentController();

            var target = new TableCellContentsTarget
            {
                ElementId = ElementId
            };

            {
                var evaluated = await RowIndex.Execute(context);
                // This is an unboxing cast, so a boxed long, double or string throws
                // InvalidCastException instead of being converted; for example, an expression
                // yielding 3L fails here.
                target.Row = (int)evaluated;
            }

            {
                var evaluated = await ColIndex.Execute(context);
                target.Col = (int)evaluated;
            }

            // The delta is applied only after both indexes have been evaluated, so a failing index
            // leaves focus unchanged.
            var delta = new DeltaFocus() { Target = target };
            documentController.Apply(delta);
            return StatementExecutionResult.None;
        }
    }
}
