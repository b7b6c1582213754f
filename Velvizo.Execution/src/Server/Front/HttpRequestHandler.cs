/*
 * Routes one HTTP request, held in a RequestContext around an HttpListener context, to a reply.
 * Web service calls, GETs for the client script, files, forms, styles and images, and POSTs for
 * keep-alive, discard or page events each go to their own handler; everything else gets a 404.
 * Each branch runs inside a catch that turns an exception into a JSON or HTML error reply, then
 * logs it with the execution context's stack dump when one exists. Compiled objects are looked up
 * in the system's packages using the descriptor parsed in the constructor. On a miss, the
 * RequestObject event is raised and the lookup is tried once more.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Compiling.Deployment.Library;
using Velvizo.Execution.Node;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using Velvizo.Execution.Services;
using Velvizo.Extensibility.Interfaces;

namespace Velvizo.Execution.Server.Front
{
	internal sealed class HttpRequestHandler
	{
		public const int StatusPageNotFound = 404;
		public const int InternalServerError = 500;
		public const int MaxStackDump = 200;
		/// <summary>
		/// Text used in logs when the listener reports a null or empty host address.
		/// </summary>
		public const string IpNotAvailable = "<IP not available>";

		/// <summary>
		/// Stays null until a CreateExecutionContext overload runs. The catch blocks then use an
		/// empty stack dump, and LoadStackInformation writes no trace lines.
		/// </summary>
		public ExecutionContext Execution { get; private set; }
		private readonly RequestContext _context;
		/// <summary>
		/// Raised with the descriptor's package and module name when a lookup misses. The lookup is
		/// repeated right after, so it only finds objects a subscriber adds to the packages during
		/// this call.
		/// </summary>
		public event EventHandler<RequestObjectEventArgs> RequestObject;

		public HttpRequestHandler(RequestContext context)
		{
			this._context = context;
			context.RequestHandler = this;
			// The descriptor is parsed once here, and every routing and lookup method below reads
			// it.
			context.Descriptor = DescriptorParser.ReadDescriptor(context);
		}

		public async Task ProcessRequest()
		{
			// Task.Delay takes milliseconds; zero or a negative value skips the wait.
			if(_context.Delay > 0)
			{
				await Task.Delay(_context.Delay);
			}
			await ProcessRequestInternal();
		}

		/// <summary>
		/// Builds the same report twice: as plain text for ErrorLogger, and as a TreeArray whose
		/// root is the message and whose children are numbered stack lines. The tree goes to the
		/// receiver only if one is set.
		/// </summary>
		private void ReportErrorConsole(Exception e, List<string> stackDump)
		{
			var arrayTree = new TreeArray();
			arrayTree.RootValue = e.Message;
			var log = new StringBuilder();
			log.AppendLine(e.Message);
			log.AppendLine("");
			PrintClientAddress(log);
			log.AppendLine("---- Error stack trace:");
			log.AppendLine("");
			LoadStackInformation(arrayTree, log, stackDump);
			ErrorLogger.Log(log.ToString());
			_context.Receiver?.DebugReference(arrayTree);
		}

		private void PrintClientAddress(StringBuilder builder)
		{
			var remoteAddr = ClientAddress(_context.Listener.Request.UserHostAddress);
			builder.Append("Remote address: ");
			builder.AppendLine(remoteAddr);
			builder.AppendLine();
		}

		internal static string ClientAddress(string userHostAddress)
		{
			if(string.IsNullOrEmpty(userHostAddress))
			{
				return IpNotAvailable;
			}
			return userHostAddress;
		}

		/// <summary>
		/// Writes each stack line to both the tree, keyed by position, and the text log. Nothing is
		/// written while Execution is null, even if stackDump has lines.
		/// </summary>
		private void LoadStackInformation(TreeArray tree, StringBuilder builder, List<string> stackDump)
		{
			if(Execution != null)
			{
				var i = 0;
				foreach(var line in stackDump)
				{
					tree.AddChildWithValue(i, line);
					builder.AppendLine(line);
					i++;
					if(i > MaxStackDump)
					{
						tree.AddChildWithValue(i, "(Stack dump truncated)");
						builder.AppendLine("(Stack dump truncated)");
						break;
					}
				}
			}
		}

		private async Task ProcessRequestInternal()
		{
			// The web service check comes before the method check, so a web service request takes
			// that path whatever its method. Methods other than GET and POST, HEAD included, get a
			// 404.
			if(WebServiceHandler.IsWebService(_context.Listener))
			{
				await ProcessWebServiceCatch();
			}
			else if(_context.Listener.Request.HttpMethod == "GET")
			{
				await ProcessGetRequestCatch();
			}
			else if(_context.Listener.Request.HttpMethod == "POST")
			{
				await ProcessPostCatch();
			}
			else
			{
				ReplyPageNotFound();
			}
		}

		private async Task ProcessWebServiceCatch()
		{
			try
			{
				await ProcessWebService();
			}
			catch(Exception e)
			{
				// Execution can still be null if the failure happened before an execution context
				// was created, so an empty dump stands in.
				WebServiceError(e, Execution?.UnloadStackDump() ?? new List<string>());
			}
		}

		private string GetInternalErrorMessage(string candidate, List<string> stackDump)
		{
			// Only debug mode puts the exception message and stack into the reply; otherwise the
			// client gets a fixed text, and the details go only to the log.
			if(_context.DebugMode)
			{
				return BuildErrorDetail(candidate, stackDump);
			}
			return "Internal execution error";
		}

		private string BuildErrorDetail(string message, List<string> stackDump)
		{
			var builder = new StringBuilder();
			builder.AppendLine("Error details:");
			builder.AppendLine();
			builder.AppendLine(message);
			builder.AppendLine();
			builder.AppendLine("---- Error stack trace:");
			builder.AppendLine();
			foreach(var line in stackDump)
			{
				builder.AppendLine(line);
			}
			return builder.ToString();
		}

		private async Task ProcessWebService()
		{
			var handler = new WebServiceHandler(_context);
			await handler.Run();
		}

		public string BuildErrorJson(string message)
		{
			var errorArray = new TreeArray();
			errorArray.AddChildWithValue("error", message);
			return TreeToJsonPrinter.Print(errorArray);
		}

		private async Task ProcessGetRequestCatch()
		{
			try
			{
				await ProcessGet();
			}
			catch(Exception e)
			{
				PageGetError(e, Execution?.UnloadStackDump() ?? new List<string>());
			}
		}

		private async Task ProcessGet()
		{
			// The client script check needs only the URL path, so it comes before any
			// descriptor-based routing.
			if(IsRequestFrameworkFile())
			{
				ReplyJS();
				return;
			}
			await ProcessNonFrameworkGet();
		}

		private async Task ProcessNonFrameworkGet()
		{
			// An empty module name gives a 404 first. Then an empty tail means a package object,
			// and a non-empty tail names an image inside an image library; an unknown image also
			// gives a 404.
			if(IsEmptyObject())
			{
				ReplyPageNotFound();
			}
			else if(IsUrlObject())
			{
				await ProcessObjectGet();
			}
			else if(IsUrlImage() && GetCompiledImage(out CompiledImage image))
			{
				ProcessImage(image);
			}
			else
			{
				ReplyPageNotFound();
			}
		}

		private async Task ProcessObjectGet()
		{
			// Module name "file" is tested first, so it is never looked up as a form or style.
			// Only modules of type Form count as forms.
			if(IsFileRequest())
			{
				ProcessFileRequest();
			}
			else if(GetCompiledForm(out CompiledModule form))
			{
				await ProcessGetRequest(form);
			}
			else if(GetCompiledStyle(out CompiledStyle style))
			{
				ProcessGetRequest(style);
			}
			else
			{
				ReplyPageNotFound();
			}
		}

		private bool IsEmptyObject()
		{
			return String.IsNullOrEmpty(_context.Descriptor.ModuleName);
		}

		private async Task ProcessPostCatch()
		{
			try
			{
				await ProcessPost();
			}
			catch(Exception e)
			{
				PostEventError(e, Execution?.UnloadStackDump() ?? new List<string>());
			}
		}

		private void PostEventError(Exception e, List<string> stackDump)
		{
			// This path sends the failure inside a delta response and sets no status code, unlike
			// the web service and page error paths, which set 500.
			var deltaResponse = new DeltaResponse(DeltaResponseCode.InternalError);
			deltaResponse.Error = GetInternalErrorMessage(e.Message, stackDump);
			SendReply(deltaResponse.ToJSON(), "application/json; charset=utf-8");
			ReportErrorConsole(e, stackDump);
		}

		private void WebServiceError(Exception e, List<string> stackDump)
		{
			var message = GetInternalErrorMessage(e.Message, stackDump);
			var json = BuildErrorJson(message);
			_context.Listener.Response.StatusCode = InternalServerError;
			SendReply(json, "application/json; charset=utf-8");
			ReportErrorConsole(e, stackDump);
		}

		private void PageGetError(Exception e, List<string> stackDump)
		{
			var reporter = new ErrorReporter(_context.DebugMode, _context.Listener.Request.Url, e, stackDump);
			var pageContent = reporter.BuildErrorPage();
			_context.Listener.Response.StatusCode = InternalServerError;
			SendReply(pageContent, "text/html");
			ReportErrorConsole(e, stackDump);
		}

		private async Task ProcessPost()
		{
			// The second query string value selects keep-alive ("_live") or discard ("_discard");
			// any other POST is a page event.
			if(IsKeepAliveEvent())
			{
				KeepAliveRequest();
			}
			else if(IsDiscardEvent())
			{
				DiscardNotification();
			}
			else
			{
				await ProcessPostEvent();
			}
		}

		private bool IsRequestFrameworkFile()
		{
			string url = _context.Listener.Request.Url.AbsolutePath;
			// For example "/framework/abc/ClientScript.js" matches, while
			// "/framework/ClientScript.css" does not.
			return (!String.IsNullOrWhiteSpace(url) && url.StartsWith("/framework/") && url.EndsWith("ClientScript.js"));
		}

		private void ReplyJS()
		{
			// The script is read from the application's static folder only while the cache is
			// empty; later requests are served from the cache.
			if(!_context.Cache.JSCached)
			{
				var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "static/ClientScript.js");
				_context.Cache.CacheJS(File.ReadAllText(path));
			}
			AddHeaderNeverExpires();
			SendReply(_context.Cache.CachedJS, "text/javascript");
		}

		private void AddHeaderNeverExpires()
		{
			// 31536000 seconds is 365 days.
			_context.Listener.Response.AddHeader("Cache-Control", "public, max-age=31536000");
		}

		public void AddHeaderPreventCaching()
		{
			_context.Listener.Response.AddHeader("Cache-Control", "no-cache, no-store, must-revalidate");
		}

		private void ProcessImage(CompiledImage image)
		{
			ProcessStaticContent(image.ImageData, image.ETag, image.GetContentType());
		}

		private void ProcessStaticContent(byte[] data, string eTagCode, string contentType)
		{
			// If-None-Match must equal the weak tag exactly. With eTagCode abc the tag is W/"abc",
			// so a request sending W/"abc" gets 304 with no body, and any other header value gets
			// the full content.
			var etag = _context.Listener.Request.Headers.Get("If-None-Match");
			var weakEtag = BuildWeakEtag(eTagCode);
			if(etag == weakEtag)
			{
				ReplyStatus(HttpStatusCode.NotModified);
				return;
			}
			var response = _context.Listener.Response;
			response.AddHeader("ETag", weakEtag);
			if(!String.IsNullOrEmpty(contentType))
			{
				response.AddHeader("Content-Type", contentType);
			}
			SendReply(data);
		}

		private static string BuildWeakEtag(string eTag)
		{
			return string.Format("W/\"{0}\"", eTag);
		}

		private void ProcessStaticContent(string data, string eTagCode, string contentType)
		{
			// Text content is sent as UTF-8 bytes, and the ETag logic is shared with byte content.
			byte[] buffer = Encoding.UTF8.GetBytes(data);
			ProcessStaticContent(buffer, eTagCode, contentType);
		}

		public void SendReply(string html, string contentType)
		{
			_context.Listener.Response.AddHeader("Content-Type", contentType);
			var buffer = Encoding.UTF8.GetBytes(html);
			SendReply(buffer);
		}

		private void SendReply(byte[] buffer)
		{
			var response = _context.Listener.Response;
			var output = response.OutputStream;
			// HEAD replies get neither body nor Content-Length, but the stream is still closed,
			// which ends the response in every case.
			if(_context.Listener.Request.HttpMethod != "HEAD")
			{
				response.ContentLength64 = buffer.Length;
				output.Write(buffer, 0, buffer.Length);
			}
			output.Close();
		}

		private async Task ProcessGetRequest(CompiledModule form)
		{
			var handleGet = new GetFormHandler(_context);
			await handleGet.Process(form);
		}

		private void ProcessGetRequest(CompiledStyle style)
		{
			_context.Listener.Response.ContentType = "text/css";
			// The same compiled style serves two CSS bodies under one ETag: the component variant
			// or the normal one.
			if(IsComponentStyleRequested())
			{
				ProcessStaticContent(style.CssCodeComponent, style.ETag, "text/css");
			}
			else
			{
				ProcessStaticContent(style.CssCode, style.ETag, "text/css");
			}
		}

		private void ProcessFileRequest()
		{
			var handler = new GetFileHandler(_context);
			handler.Process();
		}

		private bool IsComponentStyleRequested()
		{
			// Reads the value of the first query parameter, so a query whose first value is
			// embedded selects component CSS; an empty query selects the normal CSS.
			return _context.Listener.Request.QueryString.Count > 0 &&
			_context.Listener.Request.QueryString.Get(0) == "embedded";
		}

		private async Task ProcessPostEvent()
		{
			var handler = new PostEventHandler(_context);
			await handler.Run();
		}

		private void DiscardNotification()
		{
			_context.Server.Connections.DiscardNotification(_context.Listener);
			_context.Listener.Response.Close();
		}

		private void KeepAliveRequest()
		{
			_context.Server.Connections.KeepAliveRequest(_context.Listener);
			_context.Listener.Response.Close();
		}

		private bool IsKeepAliveEvent()
		{
			return IsNamedEvent("_live");
		}

		private bool IsDiscardEvent()
		{
			return IsNamedEvent("_discard");
		}

		private bool IsNamedEvent(string name)
		{
			// Requires at least two query parameters, because the event name is read at index 1.
			return _context.Listener.Request.QueryString.Count > 1 &&
			_context.Listener.Request.QueryString.Get(1) == name;
		}

		/// <summary>
		/// Creates the context first, because SetDocument is called on the Execution property this
		/// assigns.
		/// </summary>
		public void CreateExecutionContext(Connection connection, PageBucket bucket)
		{
			CreateExecutionContext();
			var documentController = new DocumentController(connection, bucket);
			Execution.SetDocument(documentController);
		}

		public void CreateExecutionContext()
		{
			var baseUrl = GetBaseUrl();
			Execution = new ExecutionContext(_context, baseUrl);
			// Background errors are sent to the same console and receiver report used for request
			// errors.
			Execution.BackgroundError += Execution_BackgroundError;
			Execution.SetHttpListenerContext(_context.Listener);
		}

		private void Execution_BackgroundError(object sender, BackgroundErrorEventArgs e)
		{
			ReportErrorConsole(e.BackgroundException, e.StackDump);
		}

		public string GetBaseUrl()
		{
			return GetBaseUrl(_context.Listener.Request.Url);
		}

		internal static string GetBaseUrl(Uri url)
		{
			var baseAddress = url.GetLeftPart(UriPartial.Authority);
			var segmentsLength = Math.Min(2, url.Segments.Length);
			for(int i = 0; i < segmentsLength; i++)
			{
				baseAddress += url.Segments[i];
			}
			return baseAddress.TrimEnd('/');
		}

		/// <summary>
		/// Cuts after the last slash, so "a/b/c" becomes "a/b/". A string with no slash comes back
		/// unchanged.
		/// </summary>
		internal static string GetBaseAddress(string address)
		{
			int index = address.LastIndexOf('/');
			if(index == -1)
			{
				return address;
			}
			return address.Substring(0, index + 1);
		}

		private bool IsUrlObject()
		{
			return _context.Descriptor != null && String.IsNullOrEmpty(_context.Descriptor.Tail);
		}

		private bool IsUrlImage()
		{
			return _context.Descriptor != null && !String.IsNullOrEmpty(_context.Descriptor.Tail);
		}

		private bool IsFileRequest()
		{
			return _context.Descriptor.ModuleName == "file";
		}

		private bool GetCompiledForm(out CompiledModule compiled)
		{
			return GetCompiledModule(out compiled) && (compiled.Type == ModuleType.Form);
		}

		/// <summary>
		/// Loaded modules are tried first. Only in debug mode does a miss raise RequestObject and
		/// retry, so outside debug mode a module that isn't loaded is reported as not found.
		/// </summary>
		public bool GetCompiledModule(out CompiledModule compiled)
		{
			return GetAlreadyLoadedModule(out compiled) ||
				_context.DebugMode && GetModuleFromEnvironment(out compiled);
		}

		private bool GetAlreadyLoadedModule(out CompiledModule compiled)
		{
			compiled = null;
			return _context.System.Packages.TryGetValue(_context.Descriptor.PackageName, out CompiledPackage package) &&
			package.Modules.TryGetValue(_context.Descriptor.ModuleName, out compiled);
		}

		private bool GetModuleFromEnvironment(out CompiledModule compiled)
		{
			RequestCurrentObject();
			return GetAlreadyLoadedModule(out compiled);
		}

		private bool GetCompiledImage(out CompiledImage compiled)
		{
			compiled = null;
			return TryGetImageLib(out CompiledImageLib lib) && lib.Images.TryGetValue(_context.Descriptor.Tail, out compiled);
		}

		/// <summary>
		/// Image libraries and styles retry through RequestObject whatever the debug mode. The
		/// package itself must already be loaded, because a missing package raises no event.
		/// </summary>
		private bool TryGetImageLib(out CompiledImageLib compiled)
		{
			compiled = null;
			return _context.System.Packages.TryGetValue(_context.Descriptor.PackageName, out CompiledPackage package) &&
			(FindImageLib(package, out compiled) || RequestImageLib(package, out compiled));
		}

		private bool FindImageLib(CompiledPackage package, out CompiledImageLib compiled)
		{
			return package.ImageLibs.TryGetValue(_context.Descriptor.ModuleName, out compiled);
		}

		private bool RequestImageLib(CompiledPackage package, out CompiledImageLib compiled)
		{
			RequestCurrentObject();
			return package.ImageLibs.TryGetValue(_context.Descriptor.ModuleName, out compiled);
		}

		private void RequestCurrentObject()
		{
			RequestObject?.Invoke(this, new RequestObjectEventArgs(_context.Descriptor.PackageName, _context.Descriptor.ModuleName));
		}

		private bool GetCompiledStyle(out CompiledStyle compiled)
		{
			compiled = null;
			return _context.System.Packages.TryGetValue(_context.Descriptor.PackageName, out CompiledPackage package) &&
			(FindStyle(package, out compiled) || RequestStyle(package, out compiled));
		}

		private bool FindStyle(CompiledPackage package, out CompiledStyle compiled)
		{
			return package.Styles.TryGetValue(_context.Descriptor.ModuleName, out compiled);
		}

		private bool RequestStyle(CompiledPackage package, out CompiledStyle compiled)
		{
			RequestCurrentObject();
			return package.Styles.TryGetValue(_context.Descriptor.ModuleName, out compiled);
		}

		public void ReplyPageNotFound()
		{
			// The 404 page is marked as not cacheable, so a later request can reach an object that
			// was loaded in the meantime.
			AddHeaderPreventCaching();
			ReplyStatus(HttpStatusCode.NotFound, "<html><h1>404</h1></html>", "text/html");
		}

		public void ReplyStatus(HttpStatusCode code)
		{
			var response = _context.Listener.Response;
			response.StatusCode = (int)code;
			// Closing the output stream without writing sends the status with an empty body.
			response.OutputStream.Close();
		}

		public void ReplyStatus(HttpStatusCode code, string message, string contentType)
		{
			_context.Listener.Response.StatusCode = (int)code;
			SendReply(message, contentType);
		}

		public void ReplyJsonStatus(HttpStatusCode code, string message)
		{
			var data = BuildErrorJson(message);
			ReplyStatus(code, data, "application/json; charset=utf-8");
		}

		public void ReplyLinkExpired(string redirect)
		{
			_context.Listener.Response.StatusCode = 498;
			// With no redirect given, the target is built from the server defaults; for
			// DefaultPackage main and DefaultForm Home it is /main/Home.
			_context.Listener.Response.Redirect(GetRedirect(redirect, "/" + _context.Server.DefaultPackage + "/" + _context.Server.DefaultForm));
			_context.Listener.Response.Close();
		}

		public static string GetRedirect(string redirect, string defaultRedirect)
		{
			// Null and empty count the same, and both select the default.
			if(String.IsNullOrEmpty(redirect))
			{
				return defaultRedirect;
			}
			return redirect;
		}
	}
}
