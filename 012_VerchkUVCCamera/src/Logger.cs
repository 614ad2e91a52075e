/*
 * Writes timestamped log lines to both a file and the console, and deletes old log files. Paths
 * come from an environment variable naming a log folder, with a fixed folder used when that
 * variable is unset. SetFileName stores the path that later WriteToLog calls use; until it is
 * called, writes go to a default file name. Every file error is swallowed, so logging never
 * interrupts the caller.
 */
using System;
using System.IO;


namespace VerchkUVCCamera
{
    public class Logger
    {
        public static void DeleteLogFile()
        {
            string tempStr = string.Empty;

            try
            {
                tempStr = Environment.GetEnvironmentVariable("CRESTRON_LOGS");
                // A null variable selects the full fallback path. Otherwise the default file name
                // is appended after a backslash.
                if (tempStr == null)
                    tempStr = "C:\\Program Files\\Crestron\\CCS400\\User\\Logs\\UVCCameraVersionChecker.log";
                else
                    tempStr += "\\UVCCameraVersionChecker.log";

                // File.Delete does nothing when the file is absent. Other failures, such as a
                // locked file, end in the empty catch.
                File.Delete(tempStr);
            }
            catch (Exception ex)
            {
            }

        }
        /// <summary>
        /// Uses the same path rule as SetFileName, so it deletes the file that a matching
        /// SetFileName call will write to. For example, variable "D:\Logs" and fName "X.log" give
        /// "D:\Logs\X.log".
        /// </summary>
        public static void DeleteLogFile(string fName)
        {
            string tempStr = string.Empty;

            try
            {
                tempStr = Environment.GetEnvironmentVariable("CRESTRON_LOGS");
                if (tempStr == null)
                {
                    tempStr = "C:\\Program Files\\Crestron\\CCS400\\User\\Logs\\";
                    tempStr += fName;                    
                }
                else
                {
                    tempStr += "\\";
                    tempStr += fName;
                }

                File.Delete(tempStr);
            }
            catch (Exception ex)
            {
            }

        }
        /// <summary>
        /// Serializes writes, so the three appends of one line are not interleaved with lines from
        /// other threads such as process output callbacks.
        /// </summary>
        private static object WriteLogger = new object();
        /// <summary>
        /// An empty value means no name has been set, and WriteToLog then falls back to the default
        /// file.
        /// </summary>
        private static String FileName = String.Empty;

        public static void SetFileName(string fName)
        {
            try
            {
                FileName = Environment.GetEnvironmentVariable("CRESTRON_LOGS");
                if (FileName == null)
                {
                    FileName = "C:\\Program Files\\Crestron\\CCS400\\User\\Logs\\";
                    FileName += fName;
                }
                else
                {
                    FileName += "\\";
                    FileName += fName;
                }
            }
            catch (Exception ex)
            {
            }
        }


        public static void WriteToLog(string text)
        {
            try
            {
                lock (WriteLogger)
                {
                    string tempStr = string.Empty;
                    tempStr = Environment.GetEnvironmentVariable("CRESTRON_LOGS");
                    if (FileName == String.Empty)
                    {
                        if (tempStr == null)
                            tempStr = "C:\\Program Files\\Crestron\\CCS400\\User\\Logs\\UVCCameraVersionChecker.log";
                        else
                            tempStr += "\\UVCCameraVersionChecker.log";
                    }
                    else
                    {
                        tempStr = FileName;
                    }
                    // If the file append throws here, the console output for that line is skipped
                    // too. Each append reopens the file.
                    File.AppendAllText(tempStr, DateTime.Now.ToString("HH:mm:ss.ffff"));
                    Console.Write(DateTime.Now.ToString("HH:mm:ss.ffff"));
                    File.AppendAllText(tempStr, " [Crestron]");
                    Console.Write(" [Crestron]");
                    File.AppendAllText(tempStr, text + "\r\n");
                    Console.Write(text + "\r\n");
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
