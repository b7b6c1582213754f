using Velvizo.Execution;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{

    /// <summary>
    /// A compiled WEB EMAIL PREPARE statement.
    /// </summary>
    [Serializable]
    internal sealed class WebEmailPrepare
        : ICompiledStatement {

        /// <summary>
        /// The host expression.
        /// </summary>
        private ICompiledExpression cuu;


        /// <summary>
        /// [WFC]
        /// </summary>
        public ICompiledExpression Host
        {
            get { return cuu; }
            set { cuu = value; }
        }


        /// <summary>
        /// The port expression.
        /// </summary>
        private ICompiledExpression cuv;


        /// <summary>
        /// [WFC]
        /// </summary>
        public ICompiledExpression Port
        {
            get { return cuv; }
            set { cuv = value; }
        }


        /// <summary>
        /// The user expression.
        /// </summary>
        private ICompiledExpression cuw;


        /// <summary>
        /// [WFC]
        /// </summary>
        public ICompiledExpression User
        {
            get { return cuw; }
            set { cuw = value; }
        }


        /// <summary>
        /// The Password expression.
        /// </summary>
        private ICompiledExpression cux;


        /// <summary>
        /// [WFC]
        /// </summary>
        public ICompiledExpression Password
        {
            get { return cux; }
            set { cux = value; }
        }


        /// <summary>
        /// The thumbprint expression.
        /// </summary>
        private ICompiledExpression cuy;


        /// <summary>
        /// [WFC]
        /// </summary>
        public ICompiledExpression Thumbprint
        {
            get { return cuy; }
            set { cuy = value; }
        }


        /// <summary>
        /// Executes the statement against the provided context, returning the execution result.
        /// </summary>
        /// <param name="context">The current execution context.</param>
        /// <returns>Returns the task that provides the result of this statement's execution.</returns>
        #region WebEmailPrepare Execute
        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            var bridge = context.EmailBridge;
            var record = new EmailBridge.ConnectionRecord();
            // Expressions run in declaration order, host through thumbprint, and any failure
            // leaves the bridge's previous connection untouched because the record is assigned
            // only at the end.
            record.Host = (string)await Host.Execute(context);
            // An unboxing cast: the port expression must yield an int exactly, a long or string
            // throws here.
            record.Port = (int)await Port.Execute(context);
            record.User = (string)await User.Execute(context);
            record.Password = (string)await Password.Execute(context);
            // Thumbprint is the only optional part; when it is absent the record gets an empty
            // string rather than null.
            record.Thumbprint = await GetOptionalString(Thumbprint, context);
            // Replaces any connection stored earlier, so the last PREPARE executed before a send
            // wins.
            bridge.Connection = record;
            return StatementExecutionResult.None;
        }
        #endregion


        /// <summary>
        /// Gets an optional string value.
        /// </summary>
        /// <param name="expression">The expression, if any.</param>
        /// <param name="context">The context.</param>
        #region WebEmailPrepare GetOptionalString
        private static async Task<string> GetOptionalString(ICompiledExpression expression, IExecutionContext context)
        {
            // A missing expression gives an empty string; an expression that evaluates to null
            // still returns null.
            if (expression == null)
                return "";
            return (string)await expression.Execute(context);
        }
        #endregion



    }

}
