/*
 * Looks up a single cookie by name.
 */
using System.Net;

namespace Velvizo.Execution.Node
{
	public interface ICookies
	{
		Cookie Get(string name);
	}
}
