/*
 * Starts the ZoomRooms application when no process of that name is running. It tries the 64-bit
 * Program Files location first, then the x86 one, and raises the started process to high priority.
 * Each outcome is appended to a Maintenance.log file through WriteToLog.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace UserLaunch
{
    class Program
    {
        static void Main(string[] args)
        {
            // GetProcessesByName matches the name without the .exe extension, so any running
            // instance skips the launch.
            if ((Process.GetProcessesByName("ZoomRooms").Length == 0))
            {
                ProcessStartInfo p_info = new ProcessStartInfo();
                string fullPath;
                fullPath = "C:\\Program Files\\ZoomRooms\\bin\\ZoomRooms.exe";
                if (File.Exists(fullPath) == false)
                {
                    WriteToLog("Taskschedular: Could not find the 64bit  ZoomRooms.exe, try 32 bit");
                    // The x86 path replaces the 64-bit one only after the first check fails, and
                    // the second File.Exists decides whether anything is launched.
                    fullPath = "C:\\Program Files (x86)\\ZoomRooms\\bin\\ZoomRooms.exe";
                }

                if (File.Exists(fullPath))
                {

                    p_info.FileName = fullPath;
                    p_info.UseShellExecute = true;
                    Process process = new Process { StartInfo = p_info };
                    WriteToLog("Taskschedular: Start to execute ZoomRooms.exe");
                    process.Start();
                    // The priority is set after Start because PriorityClass needs a started
                    // process.
                    process.PriorityClass = ProcessPriorityClass.High;
                    WriteToLog("Taskschedular: UserLaunch job done and exit ");
           
                 }
                 else
                 {
                    WriteToLog("Taskschedular: Could not find the either 64 or 32 bits ZoomRooms.exe.");
                }
            }
            else
            {
                WriteToLog("Taskschedular: ZoomRooms.exe already run and exit.");
            }
        }

        /// <summary>
        /// Write output message to the Maintenance.log file
        /// </summary>
        /// <param name="text"></param>
        private static void WriteToLog(string text)
        {
            // Any exception while writing is caught and ignored, so a logging problem never ends
            // the program.
            try
            {
                string _logFile = String.Empty;

                // CRESTRON_LOG is treated as a directory, and when it is unset a fixed CCS400 log
                // path is used.
                _logFile = Environment.GetEnvironmentVariable("CRESTRON_LOG");

                if (_logFile != null)
                {
                    _logFile += "\\Maintenance.log";
                }
                else
                {
                    _logFile = @"C:\Progra~1\Crestron\CCS400\User\Logs\Maintenance.log";
                }
                // The timestamp starts the entry, and the next two appends complete it as
                // "timestamp [UserLaunch] : text" with a CRLF.
                if (!File.Exists(_logFile))
                {
                    Directory.CreateDirectory(@"C:\Progra~1\Crestron\CCS400\User\Logs");
                    File.WriteAllText(_logFile, DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"), Encoding.Unicode);
                }
                else
                {
                    File.AppendAllText(_logFile, DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"), Encoding.Unicode);
                }
                File.AppendAllText(_logFile, " [UserLaunch] : ", Encoding.Unicode);
                File.AppendAllText(_logFile, text + "\r\n", Encoding.Unicode);
            }
            catch (Exception e)
            {
            }
        }
    }
}
