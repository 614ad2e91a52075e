/*
 * Appends numbered, timestamped lines labelled with a thread ID and tag to a per-program log file,
 * and echoes each entry's text to the console. Init swaps the default file name for one built from
 * the running program's friendly name, so it has to run before writes or deletes that should use
 * that name. The log folder is looked up from an environment variable on every call, with a fixed
 * folder as fallback. Every exception is swallowed, so a failed write or delete goes unreported.
 */
using System;
using System.IO;


namespace EvveVik
{
    public class TagLogger
    {
        /// <summary>
        /// Counts entries written in this process, so numbering restarts at 1 on each run and does
        /// not continue from the file.
        /// </summary>
        static ulong LineCounter = 0;
        /// <summary>
        /// Serializes writers within this process so the three appends of one entry are not
        /// interleaved with another thread's.
        /// </summary>
        private static Object WriteLogger = new Object();
        /// <summary>
        /// The service agent writes UCServiceAgent.log; a helper program that calls Init writes a
        /// log of its own name (e.g. UCCresStore.log) in the same folder.
        /// </summary>
        static string LogFileName = "UCServiceAgent.log";
        public static void Init()
        {
            LogFileName = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName) + ".log";
        }
        public static void DeleteLogFile()
        {
            string CrestronLogPath = string.Empty;
            try
            {
                CrestronLogPath = @Environment.GetEnvironmentVariable("CRESTRON_LOGS");
                if (CrestronLogPath == null)
                {
                    CrestronLogPath = "C:\\Program Files\\Crestron\\CCS400\\User\\Logs\\" + LogFileName;
                }
                else
                {
                    CrestronLogPath += "\\" + LogFileName;
                }
                // File.Delete does not throw when the file is missing, so deleting a log that was
                // never written is harmless.
                File.Delete(CrestronLogPath);
            }
            catch (Exception e)
            {

            }
        }
        public static void WriteToLog(string threadID, string tag, string text)
        {
            try
            {

                lock (WriteLogger)
                {
                    string CrestronLogPath = string.Empty;
                    CrestronLogPath = @Environment.GetEnvironmentVariable("CRESTRON_LOG");
                    if (CrestronLogPath == null)
                    {
                        CrestronLogPath = "C:\\Program Files\\Crestron\\CCS400\\User\\Logs\\" + LogFileName;

                    }
                    else
                    {
                        CrestronLogPath += "\\" + LogFileName;
                    }


                    LineCounter++;
                    // Each entry takes three separate appends: number and timestamp, then a tab
                    // with the thread and tag labels, then the text with CRLF.
                    File.AppendAllText(CrestronLogPath, LineCounter.ToString()
                        + ". " + DateTime.Now.ToString("MM/d/yyyy HH:mm:ss.ffff"));

                    File.AppendAllText(CrestronLogPath, "\t[TID-" + threadID + "][" + tag + "]");
                    File.AppendAllText(CrestronLogPath, text + "\r\n");
                    Console.Write(text + "\r\n");
                }
            }
            catch (Exception e)
            {

            }
        }
    }


}
