/*
 * Decides, in one unattended run, whether a staged installer executable should be run silently or
 * thrown away. Main first checks that the installer file exists; if it does not, it only starts a
 * cleanup batch file when one is present. If it does, Main reads a registry flag through
 * ReadRegistryIntValue, which reads a missing or unreadable value as 1. A value of 0 leads to
 * deleting the installer and running cleanup. Otherwise the installer's file version is compared
 * with a version stored in the registry, and the installer is either deleted or run silently. Each
 * step is recorded through WriteToLog.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;

namespace JalsaTor
{
    /// <summary>
    /// Holds the entry point plus process, registry and logging helpers; all state is local to each
    /// call, apart from the lock object in Logger.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Command-line arguments are ignored; every path and registry location is fixed in the
        /// code.
        /// </summary>
        static void Main(string[] args)
        {
            WriteToLog("Strat ... CrestOvernightUpdate");

            string CCS400path = @"C:\Progra~1\Crestron\CCS400\UpdateTemp\CCS-400.exe";
            string cleanup = @"C:\Progra~1\Crestron\CCS400\bin\cleanup.bat";
            // Every branch below depends on the staged installer being present; without it, only
            // the cleanup batch may run.
            if (System.IO.File.Exists(CCS400path))
            {
                WriteToLog("Find CCS-400.exe file");
                string rigelpath = @"SOFTWARE\Crestron Electronics Inc.\RigelSettings\";
                string XioFlag = @"C:\Progra~1\Crestron\CCS400\bin\XioUpdate.flg";
                string WindowsUpdateEnabled = @"WindowsUpdateEnabled";

                // Only an explicit 0 takes this branch; a missing key, missing value or
                // unconvertible value reads as 1 and falls through to the version check.
                if (ReadRegistryIntValue(rigelpath, WindowsUpdateEnabled) == 0)
                {
                    WriteToLog("Find WindowsUpdateEnabled = 0 and delete CCS-400.exe ");
                    DelFile(CCS400path);
                    if (System.IO.File.Exists(cleanup))
                    {
                        // The batch file is started but not awaited, so the log line below records
                        // the launch, not its completion.
                        Process.Start(cleanup);
                        WriteToLog("Clean up reg and files");
                    }
                }
                else
                {
                    WriteToLog("Find WindowsUpdateEnabled = 1");

                    // Stays false unless the stored version is equal or higher, so a missing key
                    // or empty version lets the installer run.
                    bool Install = false;
                    string CCS400Ver = FileVersionInfo.GetVersionInfo(CCS400path).FileVersion;

                    string normalFW = @"SOFTWARE\Crestron Electronics Inc.\Packs\Firmware\";
                    RegistryKey key;
                    // OpenSubKey returns null when the key is absent, which skips the comparison
                    // and leaves Install false.
                    key = Registry.LocalMachine.OpenSubKey(normalFW);
                    if (key != null)
                    {
                        string FirmwareVer = (string)key.GetValue("Version");
                        if (!string.IsNullOrEmpty(FirmwareVer))
                        {
                            Version f1 = new Version(FirmwareVer);
                            Version f2 = new Version(CCS400Ver);

                            var compareResult = f1.CompareTo(f2);

                            if (compareResult >= 0)
                            {
                                Install = true;
                                WriteToLog("Current Firmware version:");
                                WriteToLog(FirmwareVer);
                                WriteToLog("Download CCS400.exe version:");
                                WriteToLog(CCS400Ver);
                                WriteToLog("download version is lower than/equal installed version");
                            }
                            else if (compareResult < 0)
                            {
                                Install = false;
                            }
                        }
                    }

                    // Either the flag file or a not-newer download is enough to discard the
                    // installer instead of running it.
                    if (System.IO.File.Exists(XioFlag) | Install)
                    {
                        WriteToLog("Delete CCS-400.exe ");
                        DelFile(CCS400path);
                        if (System.IO.File.Exists(cleanup))
                        {
                            Process.Start(cleanup);
                            WriteToLog("Clean up reg and files");
                        }
                    }
                    else
                    {
                        WriteToLog("Running CCS-400.exe");

                        ProcessStartInfo startinfo = new ProcessStartInfo();
                        startinfo.FileName = @"C:\Program Files\Crestron\CCS400\UpdateTemp\CCS-400.exe";
                        // Switches for an unattended install with no UI; /qn is the Windows
                        // Installer no-UI level, passed on through /v.
                        startinfo.Arguments = "/S /v/qn";
                        startinfo.RedirectStandardOutput = true;
                        startinfo.RedirectStandardError = true;
                        // UseShellExecute must be false for output redirection to be allowed.
                        startinfo.UseShellExecute = false;
                        startinfo.CreateNoWindow = true;

                        Process process = new Process() { StartInfo = startinfo };
                        process.Start();

                        // Blocks until the installer exits, so the closing log lines come after
                        // the install ends.
                        process.WaitForExit();
                        WriteToLog("Finish running CCS-400.exe");
                    }
                }
            }
            else if (System.IO.File.Exists(cleanup))
            {
                System.Diagnostics.Process.Start(cleanup);
                WriteToLog("Clean up reg and files");
            }
            WriteToLog("End ... CrestOvernightUpdate");
        }

        /// <summary>
        /// Returns the value named sKeyName under HKLM\sSubKey as an int, or 1 when the key is
        /// absent, the value is absent (the GetValue default) or it cannot be converted. A string
        /// value "0" converts to 0 as well as a DWORD 0.
        /// </summary>
        private static int ReadRegistryIntValue(string sSubKey, string sKeyName)
        {
            try
            {
                int result = 1;
                RegistryKey RegSubKey = null;
                RegSubKey = Registry.LocalMachine.OpenSubKey(sSubKey);
                if (RegSubKey == null)
                {
                    return result;
                }
                else
                {
                    try
                    {
                        result = System.Convert.ToInt32(RegSubKey.GetValue(sKeyName, 1));
                    }
                    catch (Exception ex)
                    {
                        return 1;
                    }
                    finally
                    {
                        // The finally block runs even when the inner catch returns 1, so the key
                        // handle is released on every path.
                        RegSubKey.Close();
                        RegSubKey.Dispose();
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                return 1;
            }
        }

        /// <summary>
        /// Deletes only when the file exists. An IOException is logged and swallowed; other
        /// exception types reach the caller.
        /// </summary>
        private static void DelFile(string strDelFile)
        {
            if (System.IO.File.Exists(strDelFile))
            {
                try
                {
                    System.IO.File.Delete(strDelFile);
                    WriteToLog("Delete done");
                }
                catch (IOException e)
                {
                    WriteToLog("Delete failed: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Runs a PowerShell script with profiles skipped and the execution policy overridden for
        /// that process only, and waits for it. Any exception is swallowed.
        /// </summary>
        private static void RunScript()
        {
            try
            {
                string Script = @"c:\Progra~1\Crestron\CCS400\bin\CrestLogon.ps1";
                ProcessStartInfo powershellScript = new ProcessStartInfo();
                powershellScript.FileName = @"C:\Windows\System32\WindowsPowerShell\v1.0\powershell.exe";
                powershellScript.Arguments = "-NoProfile -ExecutionPolicy unrestricted -file \"" + Script + "\"";


                powershellScript.RedirectStandardOutput = true;
                powershellScript.RedirectStandardError = true;
                powershellScript.UseShellExecute = false;
                powershellScript.CreateNoWindow = true;
                Process process = new Process() { StartInfo = powershellScript };
                process.Start();

                process.WaitForExit();
            }
            catch (Exception ex)
            {

            }
        }

        private static void DelReg(string keyPath, string keyValue)
        {
            RegistryKey objKey;
            RegistryKey objSubKey;
            objKey = Registry.LocalMachine;
            objSubKey = objKey.OpenSubKey(keyPath);
            objSubKey.DeleteValue(keyPath);
            objSubKey.Close();

            objSubKey.Close();
            objKey.Close();
            // Reopens the key writable (second argument true) so a value can be removed; returns
            // quietly when the key does not exist.
            using (RegistryKey RGSubKey = Registry.LocalMachine.OpenSubKey(keyPath, true))
            {
                if (RGSubKey == null)
                {
                    return;
                }
                else
                {
                    RGSubKey.DeleteValue(keyValue);
                }
            }
        }

        /// <summary>
        /// Runs a command line through cmd /c, echoing its stdout and stderr to the console line by
        /// line with prefixes, then prints the exit code.
        /// </summary>
        static void ExecuteCommand(string command)
        {

            var process = Process.Start(new ProcessStartInfo("cmd.exe", "/c " + command)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            });

            // Handlers are attached before the Begin…ReadLine calls so no line is missed. At end
            // of stream, e.Data is null, which prints a bare prefix.
            process.OutputDataReceived += (sender, e) => Console.WriteLine("output>>" + e.Data);

            process.BeginOutputReadLine();

            process.ErrorDataReceived += (sender, e) =>
            {
                Console.WriteLine("error>>" + e.Data);
            };
            process.BeginErrorReadLine();

            // WaitForExit with no timeout also waits for the asynchronous output handlers to drain
            // before the exit code is read.
            process.WaitForExit();

            Console.WriteLine("ExitCode: {0}", process.ExitCode);
            process.Close();
        }

        /// <summary>
        /// Instance method: runs the installer silently, then a driver batch file through cmd from
        /// the bin folder. The batch starts only after the installer has exited. Exceptions are
        /// swallowed.
        /// </summary>
        void RunInstall()
        {
            try
            {
                ProcessStartInfo startinfo = new ProcessStartInfo();
                startinfo.FileName = @"C:\Program Files\Crestron\CCS400\UpdateTemp\CCS-400.exe";
                startinfo.Arguments = "/S /v/qn";
                startinfo.RedirectStandardOutput = true;
                startinfo.RedirectStandardError = true;
                startinfo.UseShellExecute = false;
                startinfo.CreateNoWindow = true;

                Process process = new Process() { StartInfo = startinfo };
                process.Start();
                process.WaitForExit();

                var driverExe = @"C:\Program Files\Crestron\CCS400\bin\IntelDriver.bat";

                ProcessStartInfo startinfo2 = new ProcessStartInfo();
                startinfo2.CreateNoWindow = true;
                startinfo2.FileName = "cmd.exe";
                startinfo2.WorkingDirectory = @"C:\Program Files\Crestron\CCS400\bin\";
                startinfo2.Verb = "runas";
                startinfo2.Arguments = "/C " + driverExe;


                Process process2 = new Process() { StartInfo = startinfo2 };
                process2.Start();
                process2.WaitForExit();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Appends one line to OvernightInstall.log and echoes it to the console: a 12-hour
        /// timestamp with AM/PM, the tag " [JalsaTor]", then the text directly after the bracket.
        /// The file lives in the folder named by the environment variable, or at a fixed default
        /// path.
        /// </summary>
        public static void WriteToLog(string text)
        {
            {
                try
                {
                    string logFilePath = string.Empty;
                    logFilePath = Environment.GetEnvironmentVariable("CRESTRON_LOG");
                    if (logFilePath == null)
                    {
                        logFilePath = @"C:\Progra~1\Crestron\CCS400\User\Logs\OvernightInstall.log";
                    }
                    else
                    {
                        logFilePath += "\\OvernightInstall.log";
                    }

                    // The line is written in three separate appends, so a failure partway through
                    // leaves a partial line. Every exception is swallowed, so logging never stops
                    // Main.
                    System.IO.File.AppendAllText(logFilePath, DateTime.Now.ToString("MM/dd/yy hh:mm:ss tt"));
                    Console.Write(DateTime.Now.ToString("MM/dd/yy hh:mm:ss tt"));
                    System.IO.File.AppendAllText(logFilePath, " [JalsaTor]");
                    Console.Write(" [JalsaTor]");
                    System.IO.File.AppendAllText(logFilePath, text + "\r\n");
                    Console.Write(text + "\r\n");


                }
                catch (Exception ex)
                {

                }
            }
        }




        /// <summary>
        /// Alternative logger using the same file name, a time-only stamp and the tag "
        /// [Crestron]".
        /// </summary>
        public class Logger
        {
            /// <summary>
            /// Shared lock that serializes Logger.WriteToLog calls within this process, so
            /// concurrent lines do not interleave.
            /// </summary>
            private static object WriteLogger = new object();

            /// <summary>
            /// Removes the log file, taking its folder from a separately named environment
            /// variable. File.Delete does not throw for a missing file, and other failures are
            /// swallowed.
            /// </summary>
            public static void DeleteLogFile()
            {
                string logFilePath1 = string.Empty;
                try
                {
                    logFilePath1 = Environment.GetEnvironmentVariable("CRESTRON_LOGS");
                    if (logFilePath1 == null)
                    {
                        logFilePath1 = @"C:\Program Files\Crestron\CCS400\User\Logs\OvernightInstall.log";
                    }
                    else
                    {
                        logFilePath1 += "\\OvernightInstall.log";
                    }
                    System.IO.File.Delete(logFilePath1);
                }
                catch (Exception ex)
                {

                }
            }

            public static void WriteToLog(string text)
            {
                try
                {
                    // The lock covers the path lookup and all three appends, so one caller's line
                    // is complete before another's starts.
                    lock (WriteLogger)
                    {
                        string logFilePath = string.Empty;
                        logFilePath = Environment.GetEnvironmentVariable("CRESTRON_LOG");
                        if (logFilePath == null)
                        {
                            logFilePath = @"C:\Progra~1\Crestron\CCS400\User\Logs\OvernightInstall.log";
                        }
                        else
                        {
                            logFilePath += "\\OvernightInstall.log";
                        }

                        System.IO.File.AppendAllText(logFilePath, DateTime.Now.ToString("hh:mm:ss tt"));
                        Console.Write(DateTime.Now.ToString("hh:mm:ss tt"));
                        System.IO.File.AppendAllText(logFilePath, " [Crestron]");
                        Console.Write(" [Crestron]");
                        System.IO.File.AppendAllText(logFilePath, text + "\r\n");
                        Console.Write(text + "\r\n");
                    }
                }
                catch (Exception ex)
                {

                }
            }
        }


    }
}
