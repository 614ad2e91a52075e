/*
 * Appends timestamped, session-tagged lines to a log file and echoes each line to the console.
 * Program calls DeleteLogFile, then InitID, then WriteToLog throughout its run, and every
 * exception inside these methods is swallowed so logging never throws back to the caller.
 */
using System;
using System.IO;

namespace UCSB2CAMUpdate
{
    public class Logger
    {

        private static Random rndSessionID = new Random();
        /// <summary>
        /// Becomes "PID=" plus the process id after InitID, e.g. "PID=4321"; each further InitID
        /// call appends the id again.
        /// </summary>
        private static string SessionID = "PID=";
        private static readonly Object WriteLogger = new Object();

        public static void InitID()
        {
            try
            {
                SessionID += System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
            }
            catch (Exception)
            {
                
            }
           
        }
        /// <summary>
        /// Removes the previous log so a run starts with a fresh file; the folder comes from
        /// CRESTRON_LOGS when that variable is set, otherwise the fixed CCS400 Logs path is used.
        /// </summary>
        public static void DeleteLogFile()
        {
            string path = string.Empty;
            try
            {
                path = System.Environment.GetEnvironmentVariable("CRESTRON_LOGS");
                if (path == null)
                    path = "C:\\Program Files\\Crestron\\CCS400\\User\\Logs\\UCSB2CAMUpdate.log";
                else
                    path += "\\UCSB2CAMUpdate.log";


                System.IO.File.Delete(path);

            }
            catch (Exception ex)
            {

            }
        }
        public static void WriteToLog(string text)
        {
            try
            {
                // The lock keeps the three appends of one line together when several threads log
                // at once. Each line reads "<timestamp> [UCSB2CAMUpdate-PID=4321 ]<text>" followed
                // by CRLF, in the file and on the console.
                lock (WriteLogger)
                {
                    string path = string.Empty;

                    path = System.Environment.GetEnvironmentVariable("CRESTRON_LOG");
                    if (path == null)
                        path = "C:\\Program Files\\Crestron\\CCS400\\User\\Logs\\UCSB2CAMUpdate.log";
                    else
                        path += "\\UCSB2CAMUpdate.log";



                    System.IO.File.AppendAllText(path, DateTime.Now.ToString("MM/d/yyyy HH:mm:ss.ffff"));
                    Console.Write(DateTime.Now.ToString("MM/d/yyyy HH:mm:ss.ffff"));

                    System.IO.File.AppendAllText(path, " [UCSB2CAMUpdate-" + SessionID.ToString() + " ]");
                    Console.Write(" [UCSB2CAMUpdate-" + SessionID.ToString() + " ]");

                    System.IO.File.AppendAllText(path, text + "\r\n");
                    Console.Write(text + "\r\n");


                }

            }
            catch (Exception ex)
            {

            }
        }

    }
}
