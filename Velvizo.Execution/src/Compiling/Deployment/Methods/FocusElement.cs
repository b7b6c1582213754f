/*
 * Compiled statement that moves focus to a single element: it wraps ElementId in an ElementTarget,
 * sends a DeltaFocus to the context's document controller and completes synchronously.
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
    FocusElement : ICompiledMethod, ICompiledStatement
    {
        string elementId;

        public string ElementId
        {
            get => elementId;
            set => elementId = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Task<StatementExecutionResult>
        Execute(IExecutionContext context)
        {
            var documentController = context.GetDocumentController();
            var delta = new DeltaFocus() { Target = new ElementTarget(ElementId) };
            documentController.Apply(delta);
            // Nothing is awaited here, so an already-completed task returns
            // StatementExecutionResult.None and execution simply moves on to the next statement.
            return Task.FromResult(StatementExecutionResult.None);
        }
    }
}
