/*
 * Evaluates the reply-to name, reply-to address, subject and optional base URL expressions against
 * the execution context. It stores them as a new message record on the context's email bridge,
 * replacing whatever record the bridge held. Before any expression runs, it checks that the bridge
 * already has a connection and throws if not, so a connection must be in place before this
 * statement executes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.Extensibility;
using Velvizo.Extensibility.Operation;
using MailKit;
using MailKit.Net.Smtp;
using MimeKit;


namespace Velvizo.Execution.Compiling.Deployment.Library
{
	[Serializable]
	internal sealed class WebEmailStartMessage : ICompiledStatement
	{
		private ICompiledExpression m_replyToName;
		private ICompiledExpression m_replyToAddress;
		private ICompiledExpression m_subject;
		private ICompiledExpression m_baseUrl;

		#region Public members

		public ICompiledExpression ReplyToName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return m_replyToName; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { m_replyToName = value; }
		}

		public ICompiledExpression ReplyToAddress
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return m_replyToAddress; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { m_replyToAddress = value; }
		}

		public ICompiledExpression Subject
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return m_subject; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { m_subject = value; }
		}

		public ICompiledExpression OptionalBaseUrl
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return m_baseUrl; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { m_baseUrl = value; }
		}

		#region ICompiledStatement Members

		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<StatementExecutionResult> Execute(IExecutionContext context)
		{
			// The check comes first, so with no connection none of the expressions are evaluated
			// and none of their side effects happen.
			VerifyConnectionData(context.EmailBridge);

			var bridge = context.EmailBridge;

			var msg = new EmailBridge.MessageRecord();

			// Name and address are evaluated in that order, each awaited before the next starts.
			var replyTo = new EmailBridge.Recipient();
			replyTo.Name = (string)await ReplyToName.Execute(context);
			replyTo.Address = (string)await ReplyToAddress.Execute(context);

			msg.ReplyTo = replyTo;

			msg.Subject = (string)await Subject.Execute(context);
			msg.BaseUrl = await GetBaseUrl(context);

			// The record is attached only after every await has finished, so if any expression
			// throws, bridge.Message keeps its previous value.
			bridge.Message = msg;

			return StatementExecutionResult.None;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void VerifyConnectionData(EmailBridge bridge)
		{
			if(bridge.Connection == null)
			{
				throw new InvalidOperationException(MYcw9uffxdYPAXmUtn.pyM1eVFCveMv9BuGJ6(12662));
			}
		}

		#endregion

		#endregion

		#region Private members

		[MethodImpl(MethodImplOptions.NoInlining)]
		private async Task<string> GetBaseUrl(IExecutionContext context)
		{
			return OptionalBaseUrl != null ? 
			       (string)await OptionalBaseUrl.Execute(context) :
			       "";
		}

		#endregion
	}
}
