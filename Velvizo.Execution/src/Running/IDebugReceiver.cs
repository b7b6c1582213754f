/*
 * Receives debug output as either a single Cell value or a tree array.
 */
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Running
{
	public interface IDebugReceiver
	{
		void DebugValue(Cell value);
		void DebugReference(TreeArray tree);
	}
}
