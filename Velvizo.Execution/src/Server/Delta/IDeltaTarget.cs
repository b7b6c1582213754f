/*
 * Identifies a delta's target by element id, a settable prefix and a target type, finds the
 * element in a virtual document through TryLocate or Locate, and describes itself.
 */
using Velvizo.Execution.Server.VirtualDom;

namespace Velvizo.Execution.Server.Delta
{
	public interface IDeltaTarget
	{
		int Prefix { get; set; }
		string ElementId { get; }
		DeltaTargetType TargetType { get; }
		bool TryLocate(VirtualDocument document, out VirtualElement element);
		VirtualElement Locate(VirtualDocument document);
		string GetDescription();
	}
}
