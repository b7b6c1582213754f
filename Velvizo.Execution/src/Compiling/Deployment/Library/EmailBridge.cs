using System;
using System.Collections.Generic;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    /// <summary>
    /// The email state of one execution context: the SMTP connection set by $emailprepare and the
    /// message being composed since $emailstartmessage.
    /// </summary>
    public sealed class EmailBridge
    {
        public ConnectionRecord Connection { get; set; }

        public MessageRecord Message { get; set; }

        /// <summary>
        /// Returns the message being composed; throws when no message has been started.
        /// </summary>
        public MessageRecord GetVerifyMessage()
        {
            if (Message == null)
                throw new InvalidOperationException("No email message has been started.");
            return Message;
        }

        public sealed class ConnectionRecord
        {
            public string Host { get; set; }
            public int Port { get; set; }
            public string User { get; set; }
            public string Password { get; set; }
            /// <summary>
            /// The expected server certificate's thumbprint; empty when any valid certificate will do.
            /// </summary>
            public string Thumbprint { get; set; }
        }

        public sealed class MessageRecord
        {
            public Recipient ReplyTo { get; set; }
            public string Subject { get; set; }
            public string Body { get; set; }
            public string BaseUrl { get; set; }
            public List<Recipient> To { get; } = new List<Recipient>();
            public List<Recipient> CC { get; } = new List<Recipient>();
            public List<Recipient> BCC { get; } = new List<Recipient>();
            public List<Attachment> Attachments { get; } = new List<Attachment>();
        }

        public sealed class Recipient
        {
            public string Name { get; set; }
            public string Address { get; set; }
        }

        public sealed class Attachment
        {
            public string FileName { get; set; }
            public byte[] Contents { get; set; }
        }
    }
}
