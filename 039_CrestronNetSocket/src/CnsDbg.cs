/*
 * Routes the library's trace messages to subscribers of the static CnsTraceEvent, which receives
 * the formatted text, a category and the event type. TraceAlways passes every message on under the
 * Diagnostics category. TraceIn, TraceOut and the TraceAll overloads go through FireTraceEvent,
 * which passes on only Critical and Error messages. Nothing is raised while no handler is
 * attached.
 */
#define TRACE
using System;
using System.Diagnostics;

namespace Crestron.Net.Socket
{
	public class CnsDbg
	{
		public const string DIAGNOSTICS = "Diagnostics";
		public const string PERFORMANCE = "Performance";
		public const string DETAILED = "Detailed";

		public static event Action<string, string, TraceEventType> CnsTraceEvent;

		static Trace m_trace;

		static CnsDbg()
		{
			if (m_trace == null)
				m_trace = new Trace();
		}
		//==================================================================================
		public static void ConfigTrace(int inbound, int outbound, int all, int local)
		{
		}
		//==================================================================================
		[Conditional("TRACE")]
		static public void TraceIn(string format, params Object[] arg)
		{
            // Because of the Conditional attribute, calls are dropped at compile time where TRACE
            // is not defined in the calling code. Since FireTraceEvent keeps only errors, these
            // Information messages never reach subscribers.
            FireTraceEvent(DETAILED, TraceEventType.Information, "CNS", format, arg);
		}
		//==================================================================================
		[Conditional("TRACE")]
		static public void TraceOut(string format, params Object[] arg)
		{
            FireTraceEvent(DETAILED, TraceEventType.Information, "CnsContract", format, arg);
		}
		//==================================================================================
		[Conditional("TRACE")]
		static public void TraceAll(string format, params Object[] arg)
		{
            DoTraceAll(DETAILED, TraceEventType.Information, "CnsContract", format, arg);
        }
        //==================================================================================
        static public void TraceAll(string cat, TraceEventType type, string moduleName, string format, params Object[] arg)
        {
            // Unlike the overload that takes only a format, this one is not conditional and lets
            // the caller pick the category, type and module.
            DoTraceAll(cat, type, moduleName, format, arg);
        }
        //==================================================================================
        static public void DoTraceAll(string cat, TraceEventType type, string moduleName, string format, params Object[] arg)
        {
            FireTraceEvent(cat, type, moduleName, format, arg);
		}
        //==================================================================================
        static public void TraceAlways(TraceEventType type, string format, params Object[] arg)
        {
            if (CnsTraceEvent != null)
            {
                // Formatting happens only when someone is listening. A mismatch between format and
                // arguments throws a FormatException to the caller, while FireTraceEvent catches
                // it.
                string str = string.Format(format, arg);
                CnsTraceEvent(str, DIAGNOSTICS, type);
            }
        }
		//==================================================================================
		[Conditional("TRACE")]
        static public void TraceLocal(string format, params Object[] arg)
		{
		}
        //==================================================================================
        static void FireTraceEvent(string cat, TraceEventType type, string moduleName, string format, params Object[] arg)
        {
            try
            {
                // Example: TraceAll("Performance", TraceEventType.Error, "X", "code={0}", 5)
                // raises "code=5" with category Performance; the same call with Warning raises
                // nothing.
                if (type == TraceEventType.Critical ||
                    type == TraceEventType.Error)
                {

                    string str = string.Format(format, arg);

                    if (CnsTraceEvent != null)
                        CnsTraceEvent(str, cat, type);
                }
            }
            catch (Exception ex)
            {
                TraceLocal("Failed to raise cns trace event, err={0}", ex.Message.ToString());
            }
        }
	}
}
