/*
 * Removes one child from the element named by ElementId. Index is evaluated and cast to int, and a
 * DeltaRemoveChild is applied through the document controller.
 */
using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
    [Serializable]
    internal sealed class ComponentRemove : ICompiledMethod
    {
        public string ElementId { get; set; }
        public ICompiledExpression Index { get; set; }

        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            var delta = new DeltaRemoveChild
            {
                Target = new ElementTarget(ElementId),
                Index = (int)await Index.Execute(context)
            };
            // The delta is applied only after the index has been evaluated; the method returns no
            // value of its own.
            context.GetDocumentController().Apply(delta);
            return StatementExecutionResult.None;
        }
    }
}
