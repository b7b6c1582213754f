/*
 * HTTP server exposing its connections, a ProcessRequest event, a default package and form,
 * background running, and closing through Close or Dispose.
 */
using Velvizo.Execution.Server.Front;
using System;

namespace Velvizo.Execution.Node
{
	public interface IHttpServer: IDisposable
	{
		Connections Connections { get; }
		event EventHandler<ServerRequestEventArgs> ProcessRequest;
		string DefaultPackage { get; set; }
		string DefaultForm { get; set; }
		void RunBackground();
		void Close();
	}
}
