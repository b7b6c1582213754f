/*
 * Evaluates the Path expression and puts the result into a new parameter bag obtained from the
 * context, with AutoDispose cleared. It then returns an address string built from fixed segments,
 * the root document's id, the bag's key and the main form segment. The bag key is the only link
 * between the returned address and the evaluated path value.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.Extensibility;
using Velvizo.Extensibility.Operation;
using MailKit.Net.Smtp;
using MimeKit;


namespace Velvizo.Execution.Compiling.Deployment.Library
{
	[Serializable]
	internal sealed class WebFileLink : ICompiledExpression
	{
		private ICompiledExpression m_path;

		#region Public members

		public ICompiledExpression Path
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return m_path; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { m_path = value; }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private async Task<string> PassParameterValues(IExecutionContext context)
		{
			// AutoDispose is cleared right after creation, before the value is added.
			var pb = context.CreateParameterBag(-1);
			pb.AutoDispose = false;
			// The evaluated Cell is added as it is, with no conversion to string.
			pb.Add(await Path.Execute(context));
			return pb.Key;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<Cell> Execute(IExecutionContext context)
		{
			// The path is evaluated and stored in the bag before the address is built, so the key
			// passed in already refers to a filled bag.
			return BuildRedirectAddress(context,
			                            await PassParameterValues(context));
		}

		#endregion

		#region Private members

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string BuildRedirectAddress(IExecutionContext context, string paramBagKey)
		{
			// The id and main form address always come from the root document.
			VirtualDocument document = context.GetDocumentController().RootDocument;
			
			var documentId = document.Id;
			var mainFormAddress = document.MainFormAddress;

			// Segments are appended in a fixed order: two constant segments, the document id, a
			// constant, the bag key, a constant, then the main form segment.
			var sb = new System.Text.StringBuilder();
			sb.Append(MYcw9uffxdYPAXmUtn.pyM1eVFCveMv9BuGJ6(6036));
			sb.Append(MYcw9uffxdYPAXmUtn.pyM1eVFCveMv9BuGJ6(12796));
			sb.Append(documentId);
			sb.Append(MYcw9uffxdYPAXmUtn.pyM1eVFCveMv9BuGJ6(12812));
			sb.Append(paramBagKey);
			sb.Append(MYcw9uffxdYPAXmUtn.pyM1eVFCveMv9BuGJ6(12826));
			sb.Append(CompiledLink.GetMainFormSegment(mainFormAddress));
			                      return sb.ToString();
		}

		#endregion
	}
}
