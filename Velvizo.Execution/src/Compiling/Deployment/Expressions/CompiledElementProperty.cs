/*
 * Reads one attribute of a virtual DOM element, found by ID at execution time, and returns it as a
 * Cell. The constructor classifies the name once, so each execution only looks up the element and
 * picks one of three reads.
 */
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Expressions
{
    [Serializable]
    internal sealed class CompiledElementProperty : ICompiledExpression
    {
        public CompiledElementProperty(string elementId, string attributeName)
        {
            ElementId = elementId;
            // Stored lowercased, so "Checked" becomes "checked". A null name throws here.
            AttributeName = GetHtmlAttribute(attributeName);
            FlagAttribute = HtmlReference.IsFlagAttribute(AttributeName);
            // Uppercases the name as given, so the match ignores case. Both flags are set only
            // here and do not follow later changes to AttributeName.
            ValueAttribute = attributeName.ToUpperInvariant() == StringReference.Value;
        }

        public string ElementId { get; set; }

        public string AttributeName { get; set; }

        public bool FlagAttribute { get; }

        public bool ValueAttribute { get; }

        internal static string GetHtmlAttribute(string attribute) => attribute.ToLowerInvariant();

        public Task<Cell> Execute(IExecutionContext context) => Task.FromResult<Cell>(GetValue(context));

        private Cell GetValue(IExecutionContext context)
        {
            VirtualElement element = context.GetElementById(ElementId);
            // A flag attribute wins over the value check and returns presence as a Cell. Any other
            // name returns the attribute text.
            if (FlagAttribute)
                return element.HasAttribute(AttributeName);
            else if (ValueAttribute)
                return element.GetManagedValue();
            else
                return element.GetAttributeValue(AttributeName);
        }
    }
}
