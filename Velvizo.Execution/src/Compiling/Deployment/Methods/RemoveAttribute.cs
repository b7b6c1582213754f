using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;

namespace Velvizo.Execution.Compiling.Deployment.Methods
    {
    /// <summary>
    /// Represents a compiled method that removes an attribute from an element.
    /// </summary>
    [Serializable]
    sealed class RemoveAttribute : ICompiledStatement
        {
        /// <summary>
        /// Gets or sets the ID of the element to affect.
        /// </summary>
        public string ElementId
            {
            get;
            set;
            }

        /// <summary>
        /// Gets or sets the compiled expression that evaluates to the attribute to remove.
        /// </summary>
        public ICompiledExpression Attribute
            {
            get;
            set;
            }

        /// <inheritdoc/>
        public async Task<StatementExecutionResult> Execute ( IExecutionContext context )
            {
            // The delta targets the element by ID; the attribute name is cast to string, so
            // non-string results throw before anything is applied.
            var delta = new DeltaRemoveAttribute()
                {
                Target = new ElementTarget ( ElementId ),
                Attribute = (string) await Attribute.Execute ( context ),
                };
            // Removal is applied as a document update; this method never checks that the element
            // or attribute exists.
            context.GetDocumentController().Apply ( delta );
            // Always returns None, leaving the statement's flow unchanged.
            return StatementExecutionResult.None;
            }
        }
    }
