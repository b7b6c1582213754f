/*
 * Read-only view of an incoming HTTP request: URL, query string, method, user agent, headers,
 * cookies, client address and endpoint, and whether a body was sent along with its stream and
 * encoding.
 */
using System;
using System.Collections.Specialized; 
using System.IO;
using System.Net;
using System.Text;

namespace Velvizo.Execution.Node
{
	public interface IHttpRequest
	{
		ICookies Cookies { get; }
		Uri Url { get; }
		string UserHostAddress { get; }
		NameValueCollection QueryString { get; }
		bool HasEntityBody { get; }
		Stream InputStream { get; }
		Encoding ContentEncoding { get; }
		string HttpMethod { get; }
		string UserAgent { get; }
		IPEndPoint RemoteEndPoint { get; }
		IRequestHeaders Headers { get; }
	}
}
