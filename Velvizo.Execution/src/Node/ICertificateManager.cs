/*
 * Queries, deletes, creates and applies certificate bindings on IP endpoints; creating a binding
 * object and binding it are separate calls, and Bind reports its outcome as a bool.
 */
using System;
using System.Net;

namespace Velvizo.Execution.Node
{
	public interface ICertificateManager
	{
		ICertificateBinding[] Query(IPEndPoint ipPort);

		void Delete(IPEndPoint ipPort);

		ICertificateBinding CreateBinding(string thumbprint, string storeName, IPEndPoint ipPort, Guid appId);

		bool Bind(ICertificateBinding binding); 
	}
}
