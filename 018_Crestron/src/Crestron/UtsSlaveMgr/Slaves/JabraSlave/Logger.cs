/*
 * Appends lines to Jabra.log in the folder named by the CRESTRON_LOGS environment variable. Each
 * line carries a sequence number, a time, the managed thread id and the message. The first call
 * also writes a date header, and all errors are swallowed.
 */
using System;
using System.IO;

namespace Crestron.UtsSlaveMgr.Slaves.JabraSlave
{

    public static class Logger
    {
        static readonly object _locker = new object();
        static string _logFilePath = null;

        static DateTime start = System.DateTime.Now;
        static TimeSpan tspan;
        static public bool _bSpan = true;
        static int _Count = 0;

        public static void LogMsg(string format, params object[] arg)
        {
            try
            {
                var logMessage = String.Format(format, arg);

                // The path is resolved on first use. The header goes through the public overload,
                // which now sees a path, so it is written before the caller's message.
                if (_logFilePath == null)
                {
                    _logFilePath = Environment.GetEnvironmentVariable("CRESTRON_LOGS") + "\\Jabra.log";
                    LogMsg(String.Format("****** {0} ******", DateTime.Now.ToLongDateString()));
                }
                LogMsg(logMessage, _logFilePath);
            }
            catch (Exception e)
            {
            }
        }

        static void LogMsg(string logMessage, string logFilePath)
        {
            lock (_locker)
            {                
                // Runs under _locker, so _Count numbers stay unique and lines from different
                // threads do not interleave.
                File.AppendAllText(logFilePath, String.Format("{0} {1} {2} {3}\r\n", _Count++, GetTimeString(_bSpan), System.Threading.Thread.CurrentThread.ManagedThreadId, logMessage));
            }
        }

        static string GetTimeString(bool bSpan)
        {
            var curDateTime = DateTime.Now;
            var sSplit = "";

            if (bSpan)
            {
                tspan = System.DateTime.Now - start;
                sSplit = String.Format("{0}.{1}.{2}.{3}", tspan.Hours, tspan.Minutes, tspan.Seconds, tspan.Milliseconds);
            }
            else
            {
                var curr = System.DateTime.Now;
                sSplit = String.Format("{0} {1} {2}. {3} {4}. {5} {6} {7}", curr.Year, curr.Month, curr.Day, curr.Hour, curr.Minute, curr.Second, curr.Millisecond, curr.Kind);
            }

            return sSplit;
        }
    }
}
