/*
 * Appends numbered, timestamped lines to HuddlyDotNetSrv.log in Program.LogDirectory. The static
 * constructor opens the file once, so Program.LogDirectory must be usable before the first Log
 * call.
 */
using System;
using System.IO;
using System.Threading;
using Huddly.Sdk;
using Huddly.Sdk.Models;


namespace HuddlyDotNetSrv
{
    public static class CSaveMessages
    {
        private static System.IO.StreamWriter writer = null;
        private static int iLineCount           = 0;
        private static readonly object _lock = new object();

        /// <summary>
        /// A log over 102400 bytes is moved over the backup file, so only one older copy is kept,
        /// and an empty file is created in its place. If opening the file fails, writer stays null,
        /// and Log's own catch sends every later message's error to the console instead.
        /// </summary>
        static CSaveMessages()
        {
            string logFilePath = Path.Combine(Program.LogDirectory, "HuddlyDotNetSrv.log");
            string logFilePathBackup = Path.Combine(Program.LogDirectory, "HuddlyDotNetSrvBk.log");
            long maxFileSizeBytes = 102400;
            try
            {
                if (File.Exists(logFilePath) && new FileInfo(logFilePath).Length > maxFileSizeBytes)
                {
                    File.Move(logFilePath, logFilePathBackup, true);
                    File.WriteAllText(logFilePath, string.Empty);
                }
                writer = new StreamWriter(logFilePath, append: true);
                writer.AutoFlush = true;
                string delimiter = "\n----------------------------------------------------------------";
                writer.WriteLine(delimiter);
                Console.WriteLine(delimiter);
            }
            catch (Exception e)
            {
                Log("[CSaveMessagest] Exception caught, error msg:" + e.Message);
            }
        }

        public static void Log(string s)
        {
            // The lock keeps the line counter and the file writes in step across threads.
            lock (_lock)
            {
                iLineCount++;
                try
                {
                    string s1 = iLineCount.ToString().PadRight(5, ' ');
                    
                    // For the 12th call on managed thread 7, the line starts with "12   ", then
                    // the timestamp, then "[Thread:07] ". The counter still advances when the
                    // write fails.
                    s = s1 + DateTime.Now.ToString("yyy-MM-dd HH:mm:ss.fff") + " "   // prepend date time
                          + "[Thread:" + Thread.CurrentThread.ManagedThreadId.ToString("D2")+ "] "                         // prepend thread id
                          + s;

                    writer.WriteLine(s);  // write to file 

                } catch (Exception e) {
                    Console.WriteLine("[CSaveMessagest][Log] Exception caught, error msg:" + e.Message+ "\nstack:"+e.StackTrace);
                }
            }
        }
    }
}
