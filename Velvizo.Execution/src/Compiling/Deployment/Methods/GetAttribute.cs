/*
 * Compiled expression that reads one attribute from an element found by a fixed id in the
 * context's document, where the attribute name comes from an expression evaluated at run time.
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
    internal sealed class GetAttribute : ICompiledExpression
    {
        public string ElementId { get; set; }
        public ICompiledExpression Attribute { get; set; }

        public async Task<Cell> Execute(IExecutionContext context)
        {
            VirtualDocument doc = context.GetDocumentController().Document;
            VirtualElement element = doc.GetElementById(ElementId);
            // The name expression is evaluated only after the element lookup, and its Cell result
            // is cast to string.
            string att = (string)await Attribute.Execute(context);
            return element.GetManagedAttribute(att);
        }
    }
}
