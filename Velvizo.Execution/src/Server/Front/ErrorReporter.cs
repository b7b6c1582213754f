/*
 * Builds a complete HTML error page in one StringBuilder for a failed request. BuildErrorPage
 * writes the document frame and calls AppendError in the middle of the body. AppendError picks the
 * body text from the debug flag: the request URL with the exception message and stack lines, or a
 * generic message with the URL. The builder is never cleared, so use each instance for one page
 * only, because a second BuildErrorPage call appends a second page after the first.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using System.Web;
using Velvizo.Execution.Server.VirtualDom;

namespace Velvizo.Execution.Server.Front
{
	internal sealed class ErrorReporter
	{
		private readonly StringBuilder _builder;
		private readonly bool _debugMode;
		private readonly Uri _url;
		private readonly Exception _exception;
		private readonly List<string> _stackDump;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ErrorReporter (bool debugMode, Uri url, Exception e, List<string> stackDump)
		{
			_builder = new StringBuilder ();
			_debugMode = debugMode;
			_url = url;
			_exception = e;
			_stackDump = stackDump;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string BuildErrorPage()
		{
			_builder.AppendLine($@"<!DOCTYPE html>");
			_builder.AppendLine($@"<html>");
			_builder.AppendLine($@"<head>");
			_builder.AppendLine($@"<meta charset=""utf-8"">");
			// Keeps search engines from indexing error pages.
			_builder.AppendLine($@"<meta name=""robots"" content=""noindex"">");
			_builder.AppendLine($@"<title>");
			_builder.AppendLine($@"server error");
			_builder.AppendLine($@"</title>");
			_builder.AppendLine($@"</head>");
			_builder.AppendLine($@"<body>");
			AppendError();
			_builder.AppendLine($@"</body>");
			_builder.AppendLine($@"</html>");
			return _builder.ToString();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AppendError()
		{
			// Only debug mode shows the exception message and stack lines to the client.
			if (_debugMode) {
				AppendErrorDetails();
				return;
			}
			AppendGenericError();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AppendGenericError()
		{
			_builder.AppendLine(HttpUtility.HtmlEncode(@"Server error"));
			_builder.AppendLine($@" <p>");
			// This HtmlEncode overload takes an object and encodes the Uri's string form.
			_builder.AppendLine(HttpUtility.HtmlEncode(_url));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AppendErrorDetails()
		{
			_builder.AppendLine(@"Request to:");
			_builder.AppendLine($@" <p>");
			_builder.AppendLine($@" ");
			_builder.AppendLine(HttpUtility.HtmlEncode(_url));
			_builder.AppendLine($@" <p>");
			_builder.AppendLine(@"Server error:");
			_builder.AppendLine($@" <p>");
			_builder.AppendLine(HttpUtility.HtmlEncode(_exception.Message));
			_builder.AppendLine($@"<p>");
			// A br after each stack line makes the browser show the lines one below another
			// instead of running them together.
			foreach (string line in _stackDump) {
				_builder.AppendLine(line);
				_builder.AppendLine($@"<br>");
			}
		}
	}
}
