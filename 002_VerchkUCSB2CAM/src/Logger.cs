/*
 * Appends timestamped lines to a single log file and echoes each line to the console.
 * DeleteLogFile and WriteToLog each build the file path from an environment variable and fall back
 * to a fixed path when it is unset. Every failure is swallowed, so logging never throws to
 * callers. InitID appends the process id to the shared session tag that prefixes each line.
 */
using System;
using System.IO;

namespace VerchkUCSB2CAM
{
    public class Logger
    {
        private static System.Random rndSessionID = new Random();
        /// <summary>
        /// Session tag shared by every line. InitID appends the process id to it, so lines written
        /// before InitID carry only "PID=".
        /// </summary>
        private static String SessionID = "PID=";
        /// <summary>
        /// Serializes writers within this process, so the timestamp, tag and text of one line are
        /// not interleaved with another thread's output. The receiver thread and the main thread
        /// both log.
        /// </summary>
        private static object WriteLogger = new object();

        public static void InitID()
        {
            string sTmp = string.Empty;

            try
            {
                SessionID += System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
            }

            catch (Exception) { }
        }
        public static void DeleteLogFile()
        {
            string fullPath = string.Empty;
            try
            {
                fullPath = Environment.GetEnvironmentVariable("CRESTRON_LOGS");
                if (fullPath == null)
                {
                    fullPath = "C:\\Program Files\\Crestron\\CCS400\\User\\Logs\\VerchkUCSB2CAM.log";
                }
                else
                {
                    fullPath += "\\VerchkUCSB2CAM.log";
                }
                // File.Delete does not throw for a missing file, so a first run without a log
                // passes quietly.
                File.Delete(fullPath);
            }
            catch (Exception) { }

        }
        public static void WriteToLog(string text)
        {
            try
            {
                lock (WriteLogger)
                {
                    string fullPath = string.Empty;
                    fullPath = Environment.GetEnvironmentVariable("CRESTRON_LOG");
                    if (fullPath == null)
                    {
                        fullPath = "C:\\Program Files\\Crestron\\CCS400\\User\\Logs\\VerchkUCSB2CAM.log";
                    }
                    else
                    {
                        fullPath += "\\VerchkUCSB2CAM.log";
                    }

                    // The timestamp has a two-digit month, an unpadded day, 24-hour time and four
                    // fractional-second digits. Each line is built from three appends and ends
                    // with CRLF.
                    File.AppendAllText(fullPath, DateTime.Now.ToString("MM/d/yyyy HH:mm:ss.ffff"));
                    Console.Write(DateTime.Now.ToString("MM/d/yyyy HH:mm:ss.ffff"));
                    File.AppendAllText(fullPath, " [VerchkUCSB2CAM-" + SessionID + " ]");
                    Console.Write(" [VerchkUCSB2CAM-" + SessionID + " ]");
                    File.AppendAllText(fullPath, text + "\r\n");
                    Console.Write(text + "\r\n");
                }
            }

            catch (Exception) { }
        }
    }
}
