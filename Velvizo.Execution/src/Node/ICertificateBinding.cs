/*
 * Certificate binding: a thumbprint and an application id bound to an IP endpoint, with a
 * revocation-check switch.
 */
using System;
using System.Net;

namespace Velvizo.Execution.Node
{
	public interface ICertificateBinding
	{
		Guid AppId { get; }
		IPEndPoint IpPort { get; }
		bool DoNotVerifyCertificateRevocation { get; set; }
		string Thumbprint { get; }
	}
}
