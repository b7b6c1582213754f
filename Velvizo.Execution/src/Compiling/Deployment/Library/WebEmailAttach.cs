using Velvizo.Execution;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{


    /// <summary>
    /// A compiled WEB EMAIL ATTACH statement.
    /// </summary>
    [Serializable]
    internal sealed class WebEmailAttach
        : ICompiledStatement {

        /// <summary>
        /// An expression resolving to the file name.
        /// </summary>
        private ICompiledExpression cud;


        /// <summary>
        /// [WFC]
        /// </summary>
        public ICompiledExpression FileName
        {
            get { return cud; }
            set { cud = value; }
        }


        /// <summary>
        /// An expression resolving to the file contents.
        /// </summary>
        private ICompiledExpression cue;


        /// <summary>
        /// [WFC]
        /// </summary>
        public ICompiledExpression Contents
        {
            get { return cue; }
            set { cue = value; }
        }


        /// <summary>
        /// Executes the statement against the provided context, returning the execution result.
        /// </summary>
        /// <param name="context">The current execution context.</param>
        /// <returns>Returns the task that provides the result of this statement's execution.</returns>
        #region WebEmailAttach Execute
        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            // The attachment goes onto the message the bridge already holds, so an earlier
            // statement must have started that message; GetVerifyMessage is called before either
            // expression runs.
            var attachments = context.EmailBridge.GetVerifyMessage().Attachments;
            var attachment = new EmailBridge.Attachment();
            // Both casts throw if the expression yields another type; a null file name or contents
            // passes through and is only used when the message is sent.
            attachment.FileName = (string)await FileName.Execute(context);
            var contents = await Contents.Execute(context);
            attachment.Contents = (byte[])contents;
            // Each execution appends, so attaching the same name twice gives two attachments.
            attachments.Add(attachment);
            return StatementExecutionResult.None;
        }
        #endregion

    }


}
