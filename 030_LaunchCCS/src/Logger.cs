using System;
using System.IO;
using System.Security;
using System.Security.Permissions;

namespace LaunchCCS
{
    public class Logger
    {
        private static object WriteLogger = new object();

        public static void DeleteLogFile()
        {
            string szLogFile = string.Empty;
            try
            {
                szLogFile = Environment.GetEnvironmentVariable("CRESTRON_LOGS");

                // If the variable is not set, the fixed default path is used.
                if (szLogFile == null)
                {
                    szLogFile = "C:\\Program Files\\Crestron\\CCS300\\User\\Logs\\CCSStart.log";
                }
                else
                {
                    szLogFile += "\\CCSStart.log";
                }
                File.Delete(szLogFile);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Appends a line stamped with a 12-hour time and AM/PM but no date, e.g. "03:07:09 PM
        /// text". Errors are swallowed so logging never throws, and the lock keeps the three
        /// appends of one line together across threads.
        /// </summary>
        public static void WriteToLog(String text)
        {
            try
            {
                lock (WriteLogger)
                {
                    String crestronLog = string.Empty;
                    crestronLog = Environment.GetEnvironmentVariable("CRESTRON_LOG");

                    if (crestronLog == null)
                    {
                        crestronLog = "C:\\Program Files\\Crestron\\CCS300\\User\\Logs\\CCSStart.log";
                    }
                    else
                    {
                        crestronLog += "\\CCSStart.log";
                    }

                    File.AppendAllText(crestronLog, DateTime.Now.ToString("hh:mm:ss tt"));
                    File.AppendAllText(crestronLog, " ");
                    File.AppendAllText(crestronLog, text + "\r\n");
                    Console.WriteLine(text);
                }
            }
            catch (Exception)
            { }
        }
    }
}
