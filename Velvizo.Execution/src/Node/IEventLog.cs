/*
 * Writes an error message, tagged with its source, to an event log.
 */
namespace Velvizo.Execution.Node
{ 
	public interface IEventLog
	{
		void WriteError(string source, string message);
	}
}
