/*
 * Change to a virtual document with a target and a type; it can apply itself, give a client
 * version, and say whether it is sent after load.
 */
using Velvizo.Execution.Server.VirtualDom;

namespace Velvizo.Execution.Server.Delta
{
	public interface IDelta
	{
		IDeltaTarget Target { get; }
		DeltaType DeltaType { get; }
		void Apply(VirtualDocument document);
		IDelta GetClientVersion();
		bool SendAfterLoad();
	}
}
