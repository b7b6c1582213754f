/*
 * Reads response headers by name and adds them by the System.Net HttpResponseHeader enum.
 */
using System.Net;

namespace Velvizo.Execution.Node
{
	public interface IResponseHeaders
	{
		string Get(string header);
		void Add(HttpResponseHeader header, string value);
	}
}
