/*
 * Entry point that sets up its own logger in the CRESTRON_LOGS folder, runs Form1's message loop
 * on the STA thread, and logs when the loop returns or throws.
 */
using System;
using System.Windows.Forms;

namespace UcUSBManager
{
    internal static class Program
    {
        static public void Log(string threadID, string msg)
        {
            // Skips logging silently if initLogger failed; LocalLogger's own lock orders the
            // writes.
            if (logger != null) logger.WriteToLog(threadID, msg);
        }
        private static void initLogger(string logPath)
        {
            try
            {
                // Writes to a file separate from Form1's log, but LocalLogger's counter is static,
                // so line numbers continue across both files.
                logger = new LocalLogger("USBDeviceWatcherParent.log", logPath, "USBLogger", 5120000);
                Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Main] Logger Succeeded");
            }
            catch (Exception)
            {
            }

        }
        static LocalLogger logger;
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                string loggerPath = System.Environment.GetEnvironmentVariable("CRESTRON_LOGS");
                initLogger(loggerPath);
                Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Main]   Start");
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1());
                // Reached only after the form closes and Application.Run returns.
                Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Main]   Finish");
            }
            catch (Exception ex)
            {
                Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Main] [Exception]  ex: " + ex.StackTrace.ToString());
            }

        }


    }



}
