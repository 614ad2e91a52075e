/*
 * Deletes a log file at startup, and appends timestamped lines both to a log file and to the
 * console. Each log path is built from an environment variable that names a folder, with
 * HD-UpgradeVersionChecker.log appended. When the variable is unset, a fixed default path is used
 * instead.
 */
using System;
using System.IO;

namespace VersionChecker
{
    public class Logger
    {
        /// <summary>
        /// Shared lock so that lines written from the output-reading thread and from the main
        /// thread don't interleave within one log entry.
        /// </summary>
        private static object WriteLogger = new object();
        

        public static void DeleteLogFile()
        {
            string CRESTRON_LOG = string.Empty;
            try
            {
                // Reads CRESTRON_LOGS. A failed delete, including a missing file or folder, is
                // swallowed by the empty catch.
                CRESTRON_LOG = Environment.GetEnvironmentVariable("CRESTRON_LOGS");
                if (CRESTRON_LOG == null)
                {
                    CRESTRON_LOG = @"C:\Program Files\Crestron\CCS400\User\Logs\HD-UpgradeVersionChecker.log";
                }
                else
                {
                    CRESTRON_LOG = CRESTRON_LOG + @"\HD-UpgradeVersionChecker.log";
                }
                File.Delete(CRESTRON_LOG);
            }
            catch (Exception)
            {

            }
        }
        public static void WriteToLog(string text)
        {
            try
            {
                lock (WriteLogger)
                {
                    string CRESTRON_LOG = string.Empty;
                    CRESTRON_LOG = Environment.GetEnvironmentVariable("CRESTRON_LOG");
                    if (CRESTRON_LOG == null)
                    {
                        CRESTRON_LOG = @"C:\Program Files\Crestron\CCS400\User\Logs\HD-UpgradeVersionChecker.log";
                    }
                    else
                    {
                        CRESTRON_LOG = CRESTRON_LOG + @"\HD-UpgradeVersionChecker.log";
                    }
                    // Each entry is a 12-hour time such as 03:07:42 PM, then " [Crestron]", then
                    // the text and CRLF, with no space before the text. An I/O failure partway
                    // through silently drops the rest of that entry.
                    File.AppendAllText(CRESTRON_LOG, DateTime.Now.ToString(@"hh:mm:ss tt"));
                    System.Console.Write(DateTime.Now.ToString(@"hh:mm:ss tt"));
                    File.AppendAllText(CRESTRON_LOG, " [Crestron]");
                    System.Console.Write(" [Crestron]");
                    File.AppendAllText(CRESTRON_LOG, text + "\r\n");
                    System.Console.Write(text + "\r\n");
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
