/*
 * Host node that creates HTTP servers, either at a given prefix or on a random port whose prefix
 * it reports back, and supplies a certificate manager, an event logger and the full user name.
 */
using Velvizo.CommonUI;

namespace Velvizo.Execution.Node
{
	public interface IExecutionNode : ICommonNode
	{
		IHttpServer CreateServer(string prefix);
		IHttpServer CreateRandomPortServer(out string prefix);
		ICertificateManager GetCertificateManager();
		IEventLog EventLogger { get; }
		string GetFullUserName();
		 
	}
}
