/*
 * Reads a request header value by name.
 */
namespace Velvizo.Execution.Node
{
	public interface IRequestHeaders
	{
		string Get(string name);
	}
}
