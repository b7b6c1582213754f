using Velvizo.Execution;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{

    /// <summary>
    /// A compiled WEB EMAIL LOAD statement.
    /// </summary>
    [Serializable]
    internal sealed class WebEmailLoad
        : ICompiledStatement {


        /// <summary>
        /// The descriptor of the component to load.
        /// </summary>
        private IComponentDescriptor cun;


        /// <summary>
		/// [WFC]
		/// </summary>
		public IComponentDescriptor Component
        {
            get { return cun; }
            set { cun = value; }
        }


        /// <summary>
        /// The expressions providing parameter provisions.
        /// </summary>
        private List<ICompiledExpression> cuo;


        /// <summary>
		/// [WFC]
		/// </summary>
		public List<ICompiledExpression> Parameters
        {
            get { return cuo; }
            set { cuo = value; }
        }


        /// <summary>
        /// Executes the statement against the provided context, returning the execution result.
        /// </summary>
        /// <param name="context">The current execution context.</param>
        /// <returns>Returns the task that provides the result of this statement's execution.</returns>
        #region WebEmailLoad Execute
        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            // The form is resolved first, so a bad component reference fails before any parameter
            // expression is evaluated.
            var form = await Component.ResolveFormReference(context);
            // Parameters are passed as the list itself, unevaluated; the runner decides when to
            // run them against this context.
            var runner = new WebEmailLoadRunner(context, form, Parameters);
            // The statement completes only after the runner finishes filling the message.
            await runner.Run();
            return StatementExecutionResult.None;
        }
        #endregion

    }

}
