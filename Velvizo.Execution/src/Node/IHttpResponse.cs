/*
 * Outgoing HTTP response: status code and description, content type, length or chunked mode,
 * headers and cookies, and the body stream, plus calls to redirect and to close.
 */
using System.IO;

namespace Velvizo.Execution.Node
{
	public interface IHttpResponse
	{
		ICookies Cookies { get; }
		Stream OutputStream { get; }
		IResponseHeaders Headers { get; }
		long ContentLength64 { get; set; }
		bool SendChunked { get; set; }
		string ContentType { get; set; }
		int StatusCode { get; set; }
		string StatusDescription { get; set; }
		void Close();
		void AddHeader(string header, string value);
		void Redirect(string address);
	}
}
