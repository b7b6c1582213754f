/*
 * Pairs one HTTP request with its response.
 */
namespace Velvizo.Execution.Node
{
	public interface IHttpServerContext
	{
		IHttpRequest Request { get; }
		IHttpResponse Response { get; }
	}
}
