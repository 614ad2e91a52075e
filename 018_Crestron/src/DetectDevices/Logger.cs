/*
 * Appends numbered, timestamped lines to DetectDevices.log in the folder named by the
 * CRESTRON_LOGS environment variable. On its first call the public LogMsg sets the path and writes
 * a date header by calling itself once. It then hands the formatted text to the private overload,
 * which adds counter, time and thread id under a lock. Every failure, file errors included, is
 * swallowed.
 */
using System;
using System.IO;
using System.Threading;

namespace DetectDevices
{
    public static class Logger
    {
        private static readonly object _locker = new object();
        private static string _logFilePath = null;
        private static DateTime start = DateTime.Now;
        public static bool _bSpan = true;
        private static int _Count = 0;
        private static TimeSpan tspan;

        public static void LogMsg(string format, params object[] arg)
        {
            try
            {
                string logMessage = string.Format(format, arg);
                if(_logFilePath == null)
                {
                    _logFilePath = Environment.GetEnvironmentVariable("CRESTRON_LOGS") + "\\DetectDevices.log";
                    // log the date
                    LogMsg(string.Format("****** {0} ******", DateTime.Now.ToLongDateString()));
                }
                // Two string arguments bind to the private overload, not the params one.
                LogMsg(logMessage, _logFilePath);
            }
            catch (System.Exception)
            {
            }
        }

        private static void LogMsg(string logMessage, string logFilePath)
        {
            // The counter increment and the append share the lock, so line numbers follow write
            // order.
            lock (_locker)
            {
                File.AppendAllText(logFilePath,
                    String.Format("{0} {1} {2} {3}\r\n",
                    _Count++, GetTimeString(_bSpan), System.Threading.Thread.CurrentThread.ManagedThreadId, logMessage));
            }
        }

        private static string GetTimeString(bool bSpan)
        {
            DateTime now = DateTime.Now;
            string strTimming = "";
            if (bSpan)
            {
                tspan = DateTime.Now - start;
                strTimming = String.Format("{0}.{1}.{2}.{3}", tspan.Hours, tspan.Minutes, tspan.Seconds, tspan.Milliseconds);
            }
            else
            {
                DateTime date = DateTime.Now;
                strTimming = string.Format("{0} {1} {2}. {3} {4}. {5} {6} {7}", date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, date.Millisecond, date.Kind);
            }

            return strTimming;
        }
    }
}
