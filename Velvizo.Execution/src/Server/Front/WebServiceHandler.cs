/*
 * Serves a request whose path ends in ".ws" by running a function of a compiled web service
 * module. Run replies with a JSON 404 when the function is absent and a JSON 405 when the
 * function's declared method differs from the request's HTTP method. Otherwise it hands the
 * context and the function to a WebServiceRunner.
 */
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Interop;
using Velvizo.Execution.Node;
using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Velvizo.Execution.Server.Front
{
	internal sealed class WebServiceHandler
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public WebServiceHandler(RequestContext context)
		{
			_context = context;
		}

		private readonly RequestContext _context;

		public const string WebServiceExtension = ".ws";

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsWebService(IHttpServerContext context)
		{
			return context.Request.Url.AbsolutePath.EndsWith(WebServiceExtension);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task Run()
		{
			if (!TryGetFunction(out CompiledFunction function))
			{
				_context.RequestHandler.ReplyJsonStatus(HttpStatusCode.NotFound, "Web service not found.");
				return;
			}
			if (!MethodMatches(function.OptionalWebServiceMethod))
			{
				_context.RequestHandler.ReplyJsonStatus(HttpStatusCode.MethodNotAllowed, "Wrong web service method: declared method in web service code differs from the HTTP method used in the request.");
				return;
			}

			WebServiceRunner runner = new WebServiceRunner(_context, function);
			await runner.Run();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool TryGetFunction(out CompiledFunction function)
		{
			function = null;
			// The checks short-circuit in this order: a usable name, a compiled module, a module
			// of type WebService, then a function with that name. A miss before the final lookup
			// leaves function null.
			return
					(GetFunctionName(out string name)) &&
					_context.RequestHandler.GetCompiledModule(out CompiledModule module) &&
							module.Type == ModuleType.WebService &&
					module.Functions.TryGetValue(name, out function);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool GetFunctionName(out string name)
		{
			string s = _context.Descriptor.Tail;
			if (string.IsNullOrEmpty(s) || !s.EndsWith(WebServiceExtension))
			{
				name = null;
				return false;
			}
			// Strips the extension from the tail, e.g. "orders.ws" gives "orders", while a bare
			// ".ws" leaves an empty name and returns false.
			name = s.Substring(0, s.Length - WebServiceExtension.Length);
			return !string.IsNullOrEmpty(name);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool MethodMatches(string optionalMethod)
		{
			if (string.IsNullOrEmpty(optionalMethod))
			{
				return false;
			}
			// Only the request side is upper-cased, so a declared "POST" matches a "post" request,
			// but a declared "post" never matches.
			return optionalMethod == _context.Listener.Request.HttpMethod.ToUpperInvariant();
		}
	}
}
