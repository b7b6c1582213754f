using System;
using System.Threading.Tasks;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using Velvizo.Execution.Running;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    /// <summary>
    /// Sends a message over SMTP through the bridge's connection. When the connection names a
    /// thumbprint, the server certificate must have it.
    /// </summary>
    internal sealed class EmailSender
    {
        private readonly MimeMessage _message;
        private readonly EmailBridge.ConnectionRecord _connection;
        private readonly IExecutionContext _context;

        public EmailSender(MimeMessage message, EmailBridge bridge, IExecutionContext context)
        {
            _message = message;
            _connection = bridge.Connection;
            _context = context;
        }

        /// <summary>
        /// Sends now, or on a pool thread that the request waits for when it ends.
        /// </summary>
        public void Send(bool async)
        {
            if (async)
                _context.RegisterTask(Task.Run(() => Deliver()));
            else
                Deliver();
        }

        private void Deliver()
        {
            using (var client = new SmtpClient())
            {
                var thumbprint = _connection.Thumbprint;
                if (!string.IsNullOrEmpty(thumbprint))
                    client.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                        certificate != null && string.Equals(certificate.GetCertHashString(), thumbprint.Replace(" ", ""), StringComparison.OrdinalIgnoreCase);
                client.Connect(_connection.Host, _connection.Port, SecureSocketOptions.Auto);
                if (!string.IsNullOrEmpty(_connection.User))
                    client.Authenticate(_connection.User, _connection.Password);
                client.Send(_message);
                client.Disconnect(true);
            }
        }
    }
}
