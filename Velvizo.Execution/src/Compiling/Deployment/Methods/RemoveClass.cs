using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;

namespace Velvizo.Execution.Compiling.Deployment.Methods
    {
    /// <summary>
    /// Represents the remove-class method.
    /// </summary>
    [Serializable]
    sealed class RemoveClass : ICompiledMethod, ICompiledStatement
        {
        /// <summary>
        /// Gets or sets the ID of the element to remove the class.
        /// </summary>
        public string ElementId
            {
            get;
            set;
            }

        /// <summary>
        /// Gets or sets the compiled expression that evaluates to the class name to remove.
        /// </summary>
        public ICompiledExpression ClassName
            {
            get;
            set;
            }

        /// <inheritdoc/>
        public async Task<StatementExecutionResult> Execute ( IExecutionContext context )
            {
            var documentController = context.GetDocumentController();
            // The class name is evaluated and cast to string before the delta is applied, so a
            // failing or non-string expression leaves the document untouched.
            var delta = new DeltaRemoveClass()
                {
                Target = new ElementTarget ( ElementId ),
                ClassName = (string) await ClassName.Execute ( context ),
                };
            // Applies the removal as a document update; no existence check for the element or
            // class is made here.
            documentController.Apply ( delta );
            return StatementExecutionResult.None;
            }
        }
    }
