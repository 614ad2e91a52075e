using System.Diagnostics;

namespace Crestron.Net.Utils.DebugHelper
{
    /// <summary>
    /// Trace entry of the library's helpers; the event type is written ahead of the message in
    /// DbgTrace's log.
    /// </summary>
    public static class CnuDbg
    {
        public static void TraceAlways(TraceEventType type, string format, params object[] args)
        {
            DbgTrace.TraceAlways("{0}: {1}", type, string.Format(format, args));
        }
    }
}
