using System;
using System.IO;

namespace UnZip
{
    /// <summary>
    /// deals with all log message events
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// deletes the application log file to start fresh
        /// </summary>
        public static void DeleteLogFile()
        {
            string linuxlogfile = String.Empty;
            try
            {
                // Check environment variable for logs path if it exists
                linuxlogfile = Environment.GetEnvironmentVariable("CRESTRON_LOGS");
                if (linuxlogfile == null)
                {
                    // Default to User logs folder
                    linuxlogfile = @"C:\Program Files\Crestron\CCS400\User\Logs\UnZip.log";
                }
                else
                    // If environment variable exists, use that path.
                    linuxlogfile += "\\UnZip.log";

                // File.Delete does nothing when the file is absent.
                File.Delete(linuxlogfile);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// main logger, ensures that no log collisions happen, and appends to user log file
        /// </summary>
        /// <param name="text"></param>
        public static void WriteToLog(string text)
        {
            // Any failure is swallowed so logging never stops the caller; a failed file append
            // also skips the console writes after it.
            try
            {
                // The shared lock keeps the three parts of one message together when threads in
                // this process log at once.
                lock (WriteLogger)
                {
                    string linuxlogfile = String.Empty;
                    // Check environment variable for logs path if it exists
                    linuxlogfile = Environment.GetEnvironmentVariable("CRESTRON_LOG");
                    // A set variable is taken as a folder, e.g. D:\Logs becomes D:\Logs\UnZip.log.
                    if (linuxlogfile == null)
                    {
                        // Default to User logs folder
                        linuxlogfile = @"C:\Program Files\Crestron\CCS400\User\Logs\UnZip.log";
                    }
                    else
                        // If environment variable exists, use that path.
                        linuxlogfile += "\\UnZip.log";

                    
                    // Each append opens and closes the file; the stamp is 12-hour, e.g. 03:07:09
                    // PM.
                    File.AppendAllText(linuxlogfile, DateTime.Now.ToString("hh:mm:ss tt"));
                    Console.Write(DateTime.Now.ToString("hh:mm:ss tt"));

                    File.AppendAllText(linuxlogfile, " [Crestron]");
                    Console.Write(" [Crestron]");

                    File.AppendAllText(linuxlogfile, text + "\x0D\x0A");
                    Console.Write(text + "\x0D\x0A");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// object for the primary logger
        /// </summary>
        static object WriteLogger = new object();
    }
}
