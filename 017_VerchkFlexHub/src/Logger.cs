/*
 * Appends timestamped lines to one log file, echoes them to the console, and can delete that file.
 * Both methods build the path the same way: a directory from an environment variable plus a fixed
 * file name, or a fixed full path when the variable is unset. Every exception is caught and
 * dropped, so logging failures never reach callers.
 */
using System;
using System.IO;


namespace VerchkFlexHub
{
    public class Logger
    {
        /// <summary>
        /// Shared lock object so that concurrent WriteToLog calls cannot interleave their separate
        /// appends to the file.
        /// </summary>
        private static object WriteLogger = new object();
        private static string type = string.Empty;


        public static void SetType(string ty)
        {
            try
            {
                type = ty;
            }
            catch (Exception ) { }
        }


        public static void DeleteLogFile()
        {
            string logpath = string.Empty;
            try
            {
                logpath = Environment.GetEnvironmentVariable("CRESTRON_LOGS");
                if (logpath == null)
                {
                    logpath = "C:\\Program Files\\Crestron\\CCS400\\User\\Logs\\FlexHubVersionChecker.log";
                }
                else
                {
                    logpath += "\\FlexHubVersionChecker.log";
                }
                // File.Delete does nothing when the file is absent, and any other failure is
                // swallowed by the catch.
                File.Delete(logpath);
            }
            catch (Exception ) { }
        }

        public static void WriteToLog(string text)
        {
            try
            {
                lock (Logger.WriteLogger)
                {
                    string logpath = string.Empty;
                    logpath = Environment.GetEnvironmentVariable("CRESTRON_LOG");
                    if (logpath == null)
                    {
                        logpath = "C:\\Program Files\\Crestron\\CCS400\\User\\Logs\\FlexHubVersionChecker.log";
                    }
                    else
                    {
                        logpath += "\\FlexHubVersionChecker.log";
                    }
                    // Each entry is three appends: the timestamp, a fixed tag, then the text with
                    // CRLF. The time is read separately for the file and the console, so the two
                    // stamps may differ slightly.
                    File.AppendAllText(logpath, DateTime.Now.ToString("MM/d/yyyy HH:mm:ss.ffff"));
                    Console.Write(DateTime.Now.ToString("MM/d/yyyy HH:mm:ss.ffff"));
                    File.AppendAllText(logpath, " [Crestron]");
                    Console.Write(" [Crestron]");
                    File.AppendAllText(logpath, text + "\r\n");
                    Console.Write(text + "\r\n");
                    
                }
            }
            catch (Exception) { }
        }

    }
}
