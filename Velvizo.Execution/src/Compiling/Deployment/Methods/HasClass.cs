using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Methods
    {
    /// <summary>
    /// Represents a compiled has-class method.
    /// </summary>
    [Serializable]
    sealed class HasClass : ICompiledExpression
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
        /// Gets or sets the compiled expression that evaluates to the class name to search.
        /// </summary>
        public ICompiledExpression ClassName
            {
            get;
            set;
            }

        /// <inheritdoc/>
        public async Task<Cell> Execute ( IExecutionContext context )
            {
            // Unlike HasAttribute, the class-name expression is awaited first, so any document
            // changes it applies are visible to the element lookup below.
            var className = (string) await ClassName.Execute ( context );
            var document = context.GetDocumentController().Document;
            // The element is looked up by ID on every call; nothing is cached between executions.
            var element = document.GetElementById ( ElementId );
            // The cast above requires the expression to yield a string; other values fail there
            // before this check runs.
            return element.HasClass ( className );
            }
        }
    }
