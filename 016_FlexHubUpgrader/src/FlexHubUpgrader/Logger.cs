/*
 * Writes timestamped lines to a log file and the console, and can delete that file. The path is a
 * folder from an environment variable plus a fixed file name, or a fixed default path when the
 * variable is unset. Any exception is caught and discarded, so logging problems never reach
 * callers.
 */
using System;
using System.IO;

namespace FlexHubUpgrader
{
    public class Logger
    {
        /// <summary>
        /// Shared lock, so concurrent WriteToLog calls in this process cannot interleave the three
        /// appends that build one line.
        /// </summary>
        static Object WriteLogger = new Object();
        static string type = string.Empty;

        /// <summary>
        /// Set the type for the logs
        /// </summary>
        /// <param name="ty">log type</param>
        public static void SetType(string ty)
        {
            try
            {
                type = ty;
            }
            catch (Exception e)
            { 
            }
        }

        /// <summary>
        /// Deletes the log file
        /// </summary>
        public static void DeleteLogFile()
        {
            string str = string.Empty;
            try
            {
                str = Environment.GetEnvironmentVariable("CRESTRON_LOGS");
                // GetEnvironmentVariable returns null only when the variable is unset.
                if (str == null)
                {
                    str = "C:\\Program Files\\Crestron\\CCS400\\User\\Logs\\FlexHubUpgrader.log";
                }
                else
                {
                    str += "\\FlexHubUpgrader.log";
                }
                File.Delete(str);
            }
            catch (Exception e)
            { 
            }
        }
        /// <summary>
        /// Write to the FlexHub log file
        /// </summary>
        public static void WriteToLog(string text)
        {
            try
            {
                lock (WriteLogger)
                {
                    string str = string.Empty;
                    str = Environment.GetEnvironmentVariable("CRESTRON_LOG");
                    if (str == null)
                    {
                        str = "C:\\Program Files\\Crestron\\CCS400\\User\\Logs\\FlexHubUpgrader.log";
                    }
                    else
                    {
                        str += "\\FlexHubUpgrader.log";
                    }
                    // The stamp has a two-digit month, an unpadded day, 24-hour time and four
                    // fractional-second digits, followed by the tag, then the text and CRLF.
                    File.AppendAllText(str, DateTime.Now.ToString("MM/d/yyyy HH:mm:ss.ffff"));
                    Console.Write(DateTime.Now.ToString("MM/d/yyyy HH:mm:ss.ffff"));
                    File.AppendAllText(str, " [Crestron]");
                    Console.Write(" [Crestron]");
                    File.AppendAllText(str, text + "\r\n");
                    Console.Write(text + "\r\n");
                }
            }
            catch (Exception e)
            { 
            }
        }
    }
}
