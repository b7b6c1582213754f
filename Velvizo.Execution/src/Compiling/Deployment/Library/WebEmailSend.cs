using Velvizo.Execution;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using HtmlAgilityPack;
using MimeKit;
using MimeKit.Text;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    /// <summary>
    /// A compiled WEB EMAIL SEND statement.
    /// </summary>
    [Serializable]
    internal sealed class WebEmailSend
        : ICompiledStatement {


        /// <summary>
        /// True if sent asynchronously.
        /// </summary>
        private readonly bool _async;


        /// <summary>
        /// Executes the statement against the provided context, returning the execution result.
        /// </summary>
        /// <param name="context">The current execution context.</param>
        /// <returns>Returns the task that provides the result of this statement's execution.</returns>
        #region WebEmailSend Execute
        public Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            var bridge = context.EmailBridge;
            var email = bridge.GetVerifyMessage();
            // The message is built synchronously before sending, so a null recipient list or
            // reply-to fails here, before any connection is made.
            var message = BuildMessage(email);
            var sender = new EmailSender(message, bridge, context);
            // Whether sending blocks is left to EmailSender; this method returns a completed task
            // either way, so send errors are not surfaced through the returned task.
            sender.Send(_async);
            return Task.FromResult(StatementExecutionResult.None);
        }
        #endregion


        /// <summary>
        /// Builds the email message.
        /// </summary>
        /// <param name="email">The email message.</param>
        #region WebEmailSend BuildMessage
        private static MimeMessage BuildMessage(EmailBridge.MessageRecord email)
        {
            var message = new MimeMessage { Subject = email.Subject };
            // The reply-to record supplies the From address; no separate Reply-To header is set.
            message.From.Add(new MailboxAddress(email.ReplyTo.Name, email.ReplyTo.Address));
            AddRecipients(email.To, message.To);
            AddRecipients(email.CC, message.Cc);
            AddRecipients(email.BCC, message.Bcc);
            message.Body = BuildBody(email);
            return message;
        }
        #endregion


        /// <summary>
        /// Adds the recipients for the specified target.
        /// </summary>
        /// <param name="recipients">The recipients.</param>
        /// <param name="target">The target.</param>
        #region WebEmailSend AddRecipients
        private static void AddRecipients(List<EmailBridge.Recipient> recipients, InternetAddressList target)
        {
            // Recipients are added in list order with no removal of duplicates.
            foreach (var recipient in recipients)
                target.Add(new MailboxAddress(recipient.Name, recipient.Address));
        }
        #endregion


        /// <summary>
        /// Builds the email body.
        /// </summary>
        /// <param name="email">The email record.</param>
        #region WebEmailSend BuildBody
        private static MimeEntity BuildBody(EmailBridge.MessageRecord email)
        {
            var body = new BodyBuilder();
            // The plain-text part is always the fixed resource text, while the HTML part carries
            // the script's body, so clients without HTML show the fixed text.
            body.TextBody = Tci.tci03500_WEB_EMAIL_SEND;
            body.HtmlBody = email.Body;
            foreach (var rec in email.Attachments)
            {
                // The stream wraps the attachment bytes directly; ContentEncoding.Default leaves
                // the transfer encoding for MimeKit to choose when the message is written.
                var part = new MimePart()
                {
                    Content = new MimeContent(new MemoryStream(rec.Contents), ContentEncoding.Default),
                    FileName = rec.FileName
                };
                body.Attachments.Add(part);
            }
            // With attachments and both bodies this yields a multipart/mixed holding a
            // multipart/alternative; with none it is just the alternative part.
            return body.ToMessageBody();
        }
        #endregion


        /// <summary>
        /// Instantiates this type
        /// </summary>
        /// <param name="async">Indicates whether for asynchronous execution.</param>
        #region WebEmailSend Constructor
        public WebEmailSend(bool async)
        {
            _async = async;
        }
        #endregion

    }

}
