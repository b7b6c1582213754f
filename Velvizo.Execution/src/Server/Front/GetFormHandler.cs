using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Node;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Server.Front
{
	/// <summary>
	/// Handles a GET for a compiled form. It clones the form's document template and registers the
	/// copy on the caller's connection. It fills the form's parameter variables from a bag stored
	/// in another document, runs the load event, and then either redirects or sends the rendered
	/// HTML. ExecuteLoadEvent sets _execution, and the redirect check and both response paths read
	/// it, so they must run after it. When parameters are required but cannot be found, the client
	/// gets the link-expired reply.
	/// </summary>
	internal sealed class GetFormHandler
	{
		private readonly RequestContext _context;
		private ExecutionContext _execution;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public GetFormHandler (RequestContext context)
		{
			_context = context;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task Process(CompiledModule form)
		{
			// The no-cache header is added before any branch, so it applies to the page, the
			// redirect and the link-expired reply alike.
			_context.RequestHandler.AddHeaderPreventCaching();
			InitializeVirtualDocument(form, out Connection connection, out PageBucket bucket);
			VirtualDocument root = bucket.Document;
			if (ReadParameters(form, connection, root)) {
				await ProcessParametersValidated(form, connection, bucket);
				return;
			}
			// The third query value sets MainFormAddress only when ReadRequiredParameters got that
			// far, so this target depends on how much of the query string was valid.
			_context.RequestHandler.ReplyLinkExpired(root.MainFormAddress);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitializeVirtualDocument(CompiledModule form, out Connection connection, out PageBucket bucket)
		{
			connection = _context.Server.Connections.EnsureConnection(_context.Listener);
			// Each request works on its own copy, so changes made by the load event never reach
			// the shared template.
			VirtualDocument root = Cloner.Clone(form.Form.DocumentTemplate);
			// Variable storage is sized to the form's variable count before ProcessParameterBag
			// writes parameters into it by id.
			root.InitializeVariables(form.Form.FormVariables.Count);
			bucket = connection.RegisterVirtualDocument(root);
			LoadRootStyles(form.Form.Styles, root);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private async Task ProcessParametersValidated(CompiledModule form, Connection connection, PageBucket bucket)
		{
			string bodyOuterHtml = await ExecuteLoadEvent(form, connection, bucket);
			// A non-blank redirect address set during the load event replaces rendering. Any body
			// HTML produced by the load event is discarded.
			if (HasRedirectPending()) {
				ProcessRedirectResponse();
				return;
			}
			ProcessNoRedirectResponse(form, bucket, bodyOuterHtml);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void LoadRootStyles(List<CompiledStyleReference> styles, VirtualDocument root)
		{
			foreach (var reference in styles) {
				root.Styles.Add(reference.StyleId, reference.GetRootStyleHRef());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private async Task<string> ExecuteLoadEvent(CompiledModule form, Connection connection, PageBucket bucket)
		{
			_context.RequestHandler.CreateExecutionContext(connection, bucket);
			_execution = _context.RequestHandler.Execution;
			return await form.Load(_execution);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool HasRedirectPending()
		{
			return !string.IsNullOrWhiteSpace(_execution.RedirectAddress);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ProcessRedirectResponse()
		{
			_context.Listener.Response.Redirect(_execution.RedirectAddress);
			_context.Listener.Response.OutputStream.Close();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ProcessNoRedirectResponse(CompiledModule form, PageBucket bucket, string bodyOuterHtml)
		{
			VirtualDocument root = bucket.Document;
			// This is true if the form itself or any child has an after-load event, and it is
			// computed before OnAfterLoadPending is set below.
			bool afterLoadHasPending = RootHasAfterLoadPending(form, root);
			// Only load-time changes are flushed, as a script that the writer embeds in the page.
			string externalScript = _execution.GetDocumentController().FlushChangesSequence(DeltaFlushType.LoadOnly);
			DocumentWriter writer = new DocumentWriter(form, root, afterLoadHasPending, externalScript);
			root.OnAfterLoadPending = form.HasAfterLoadEvent;
			string send = writer.WriteForWeb(bodyOuterHtml);
			_context.RequestHandler.SendReply(send, @"text/html");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ReadParameters(CompiledModule form, Connection connection, VirtualDocument root)
		{
			// A form without parameters accepts any URL and uses the request URL as its main
			// address, so this path always succeeds.
			if (form.Form.ParameterVariableIds.Count >= 1) {
				return ReadRequiredParameters(form, connection, root);
			}
			root.MainFormAddress = (_context.Listener.Request.Url).ToString();
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ReadRequiredParameters(CompiledModule form, Connection connection, VirtualDocument root)
		{
			IHttpRequest request = _context.Listener.Request;
			// The three values are read by position: the first names the document holding the bag,
			// the second the bag, and the third the main form address.
			if (request.QueryString.Count >= 3) {
				const int documentId = 0;
				const int parameterBagId = 1;
				const int mainFormAddress = 2;
				string connectionId = request.QueryString.Get(documentId);
				string bagId = request.QueryString.Get(parameterBagId);
				root.MainFormAddress = request.QueryString.Get(mainFormAddress);
				if (connection.TryGetDocument(connectionId, out PageBucket bucket)) {
					// The bag lookup also passes this form's id. The bag is disposed only after
					// its values have been copied into the new document.
					if (bucket.Document.TryGetParameterBag(bagId, form.Id, out ParameterBag bag)) {
						ProcessParameterBag(form, bag, root);
						bucket.Document.DisposeIfNeeded(bag);
						return true;
					}
				}
			}
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool RootHasAfterLoadPending(CompiledModule form, VirtualDocument root)
		{
			return (form.HasAfterLoadEvent) || (root.HasChildAfterLoadPending());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ProcessParameterBag(CompiledModule form, ParameterBag bag, VirtualDocument document)
		{
			// On a count mismatch this throws instead of returning false, and the exception leaves
			// Process. For example, a form with 2 parameters and a bag of 3 values fails with
			// "Expected: 2, Actual: 3".
			VerifyParameterCount(form.Form.ParameterVariableIds.Count, bag.Count);
			for (int t = 0; t < bag.Count; t++) {
				Cell value = bag.GetValue(t);
				// Values are matched by position. With parameter ids [7, 4], bag value 0 goes to
				// variable 7 and bag value 1 goes to variable 4.
				int id = form.Form.ParameterVariableIds[t];
				document.Variables.SetVariable(id, value);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void VerifyParameterCount(int expected, int actual)
		{
			if (expected != actual) {
				throw new InvalidOperationException(string.Format(@"Number of supplied parameters does not match. Expected: {0}, Actual: {1}", expected, actual));
			}
		}
	}
}
