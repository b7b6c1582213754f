using System.Diagnostics;
using Velvizo.Execution.Node;

namespace Velvizo.Windows
{
    /// <summary>
    /// Errors go to the system event log under the given source (Windows' event log; under Mono
    /// the store that MONO_EVENTLOG_TYPE names, none when unset).
    /// </summary>
    sealed class EventLogger : IEventLog
    {
        public void WriteError(string source, string message)
        {
            EventLog.WriteEntry(source, message, EventLogEntryType.Error);
        }
    }
}
