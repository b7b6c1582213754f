using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Services
{
	public static class ErrorLogger
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Log(string message)
		{
			// Falls back to the Application source when no Nodohost source is registered; 500
			// is the event id.
			EventLog.WriteEntry(GetEventSource(), message, EventLogEntryType.Error, 500);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string GetEventSource()
		{
			// SourceExists may need rights to search every log, and this runs on each call.
			if (EventLog.SourceExists("Nodohost"))
			{
				return "Nodohost";
			}

			return "Application";
		}

	}
}
