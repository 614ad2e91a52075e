using System;
using System.Diagnostics;

namespace FlexCare.ErrorHandling
{
	//This Class is used to write exception entries to the Windows Event Log.
	public static class EventLogger
	{
		static EventLog eventLog;
		public static void GenerateEvent(Exception ex, string Title)
		{
			// A new EventLog is made on each call. The source and log are registered machine-wide
			// on first use.
			eventLog = new EventLog();
			if (!EventLog.SourceExists("FlexCareSource"))
			{
				EventLog.CreateEventSource("FlexCareSource", "FlexCareLog");
			}
			eventLog.Source = "FlexCareSource";
			eventLog.Log = "FlexCareLog";

			// A null InnerException formats as an empty string.
			eventLog.WriteEntry(string.Format("{0}\r\nErrorMessage: {1}\r\nStackTrace: {2}\r\nInnerException: {3}", Title,ex.Message, ex.StackTrace, ex.InnerException));
		}
	}
}
