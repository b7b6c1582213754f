using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
    /// <summary>
    /// Represents a compiled has-attribute method.
    /// </summary>
    [Serializable]
    sealed class HasAttribute : ICompiledExpression
        {
        /// <summary>
        /// Gets or sets the ID of the element to search.
        /// </summary>
        public string ElementId
            {
            get;
            set;
            }

        /// <summary>
        /// Gets or sets the compiled expression that evaluates to the attribute to search.
        /// </summary>
        public ICompiledExpression Attribute
            {
            get;
            set;
            }

        /// <inheritdoc/>
        public async Task<Cell> Execute ( IExecutionContext context )
            {
            // Reads the element synchronously before the attribute expression is awaited, so the
            // lookup sees the document as it stands before that expression runs.
            var document = context.GetDocumentController().Document;
            var element = document.GetElementById ( ElementId );
            // The cast requires the expression's result to be convertible to string; any other
            // cell value throws here instead of returning false.
            var attribute = (string) await Attribute.Execute ( context );
            // The boolean result is returned as a Cell, so callers receive a script value and not
            // a raw bool.
            return element.HasAttribute ( attribute );
            }
        }
    }
