/*
 * Runs USB3_Version_Checker.exe from the CRESTRON_FIRMWARE folder and turns a line of its standard
 * output into a small JSON file holding a package name and version. Main takes an optional device
 * type argument, starts the child with redirected output, then polls once a second until the child
 * exits. Output lines arrive on another thread in the output handler. The handler parses a
 * space-separated line, compares the device name with the requested type and writes VerchkHD.json
 * under the Packages folder. A lock and a flag make the first line handled without exception the
 * only one that produces the file.
 */
using System;
using System.Diagnostics;

namespace VersionChecker
{
    /// <summary>
    /// Payload written to VerchkHD.json. Json.NET serializes the two public fields, giving for
    /// example {"PkgName":"X","Version":"005.012"}.
    /// </summary>
    public class Vitem
    {
        public string PkgName = string.Empty;
        public string Version = string.Empty;

        public Vitem(string p, string v)
        {
            PkgName = p;
            Version = v;
        }
    }
    class Program
    {
        static System.Timers.Timer _RunProcesstimer = null;
        static Process VersionChecker = null;
        static string HDVersionChecker = "USB3_Version_Checker.exe";
        static string DeviceType = string.Empty;
        /// <summary>
        /// Set once a non-null output line has been handled without exception, so that later lines
        /// are ignored.
        /// </summary>
        static bool bHaveVerionDetails = false;
        static object m_readLock = new object();


        static int Main(string[] args)
        {
            int exitVal = 0;
            try
            {
                // With no argument DeviceType stays empty, which selects the handler branch that
                // writes to the Packages root rather than to a per-device folder.
                if (args.Length > 0)
                {
                    DeviceType = args[0];
                }

                Logger.DeleteLogFile();

                // A null value concatenates as an empty string, so FileName would become
                // \USB3_Version_Checker.exe, rooted at the current drive.
                string CRESTRON_FIRMWARE = Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE");

                Logger.WriteToLog(@"Staring Version Checker [" + HDVersionChecker + @"]");
                Logger.WriteToLog(@"DeviceType [" + DeviceType + @"]");
                VersionChecker = new Process();
                VersionChecker.StartInfo.UseShellExecute = false;
                VersionChecker.StartInfo.RedirectStandardOutput = true;
                // The handler is attached before Start, and BeginOutputReadLine is called after
                // it, because BeginOutputReadLine needs RedirectStandardOutput set and a started
                // process.
                VersionChecker.OutputDataReceived += new DataReceivedEventHandler(OnVersionCheckerProc_OutputDataReceived);

                VersionChecker.StartInfo.FileName = CRESTRON_FIRMWARE + @"\" + HDVersionChecker;
                VersionChecker.StartInfo.WorkingDirectory = CRESTRON_FIRMWARE;
                VersionChecker.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                // Required for the Exited event to be raised.
                VersionChecker.EnableRaisingEvents = true;
                VersionChecker.Exited += new EventHandler(OnVersionCheckerProc_Exited);
                bool result = VersionChecker.Start();
                VersionChecker.BeginOutputReadLine();


                // sleep to start process
                System.Threading.Thread.Sleep(2 * 1000);

                if (result)
                {
                    // Logs a status line about once a second while the child runs.
                    // WaitForExit(1000) returns false when the timeout passes.
                    do
                    {
                        if (!VersionChecker.HasExited)
                        {
                            Logger.WriteToLog("Version Checker Status = Running ");
                        }
                    } while (VersionChecker.WaitForExit(1000) == false);
                    // The untimed wait also waits for the redirected output to be fully read.
                    VersionChecker.WaitForExit();
                    
                }
                Logger.WriteToLog("Version Checker Done ....");

            }
            catch (Exception ex)
            {
                Logger.WriteToLog(ex.Message);
            }

            Logger.WriteToLog(@"Exiting Version Checker");
            // Environment.Exit(0) ends the process here, so the host always sees exit code 0
            // whatever exitVal holds.
            System.Environment.Exit(0);
            return exitVal;
        }

        /// <summary>
        /// Called on a thread-pool thread for each output line, and with null Data when the stream
        /// closes. The lock serializes calls so the flag check and the file write cannot race.
        /// </summary>
        private static void OnVersionCheckerProc_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            lock (m_readLock)
            {
                if (bHaveVerionDetails == true)
                {
                    return;
                }
                try
                {
                    if (e.Data != null)
                    {
                        Logger.WriteToLog(e.Data);
                        // Case-insensitive whole-line match. In this case the file records
                        // DeviceType with version 0000.
                        if (String.Compare("No Crestron capture devices detected", e.Data, true) == 0)
                        {
                            Logger.WriteToLog(@"No Crestron capture devices detected");
                            string json = Newtonsoft.Json.JsonConvert.SerializeObject(new Vitem(DeviceType, "0000"));
                            System.IO.File.WriteAllText(@"C:\Program Files\Crestron\CCS400\Packages\" + DeviceType + @"\VerchkHD.json", json);
                        }
                        else
                        {
                            string token = e.Data;
                            string delimiter = " ";
                            // Splits on single spaces, so repeated spaces produce empty entries
                            // and shift the indexes. Token 1 is the device name, token 4 the
                            // checksum and token 7 the version, each padded to three digits, so
                            // version 5 and checksum 12 give 005.012. A line with fewer than eight
                            // tokens throws IndexOutOfRangeException, which is caught below and
                            // leaves the flag unset, so the next line is tried.
                            string[] substrings = token.Split(delimiter[0]);
                            string Checksum = substrings[4].PadLeft(3, '0');
                            string Version = substrings[7].PadLeft(3, '0');
                            Logger.WriteToLog(substrings[1]);
                            // Strips EXT-, so a name of EXT-ABC compares equal to a DeviceType of
                            // ABC.
                            string DevType = substrings[1].Replace("EXT-", "");
                            Logger.WriteToLog(DevType);

                            // A match writes the parsed version under Packages\<DeviceType>. An
                            // empty DeviceType writes whatever device was found to the Packages
                            // root. Any other mismatch records 0000 for the requested type.
                            if (DevType == DeviceType)
                            {
                                string json = Newtonsoft.Json.JsonConvert.SerializeObject(new Vitem(DevType, Version + "." + Checksum));
                                Logger.WriteToLog(json);
                                System.IO.File.WriteAllText(@"C:\Program Files\Crestron\CCS400\Packages\" + DeviceType + @"\VerchkHD.json", json);
                            }
                            else if (DeviceType.Length < 1)
                            {
                                string json = Newtonsoft.Json.JsonConvert.SerializeObject(new Vitem(DevType, Version + "." + Checksum));
                                Logger.WriteToLog(json);
                                System.IO.File.WriteAllText(@"C:\Program Files\Crestron\CCS400\Packages\VerchkHD.json", json);
                            }
                            else
                            {
                                Logger.WriteToLog(@"Device type and device name don't match");
                                string json = Newtonsoft.Json.JsonConvert.SerializeObject(new Vitem(DeviceType, "0000"));
                                System.IO.File.WriteAllText(@"C:\Program Files\Crestron\CCS400\Packages\" + DeviceType + @"\VerchkHD.json", json);
                            }

                        }

                        Logger.WriteToLog(e.Data);
                        // Reached only after the file write succeeded, since any exception above
                        // skips this line.
                        bHaveVerionDetails = true;
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteToLog(" OnVersionCheckerProc_OutputDataReceived - Exception - " + ex.Message);
                }
            }
        }


        /// <summary>
        /// Runs on another thread when the child exits. It stops and clears the timer if one is
        /// set, waits ten seconds, then logs ExitCode.
        /// </summary>
        static void OnVersionCheckerProc_Exited(object sender, EventArgs e)
        {
            try
            {
                if (_RunProcesstimer != null)
                {
                    _RunProcesstimer.Stop();
                    _RunProcesstimer = null;
                }
                System.Threading.Thread.Sleep(1000 * 10);
                Logger.WriteToLog(@"Exit code = " + VersionChecker.ExitCode.ToString());
            }
            catch (Exception ex)
            {
                Logger.WriteToLog(" OnVersionCheckerProc_Exited - Exception - " + ex.Message);
            }

        }

        /// <summary>
        /// Kills every process whose name matches pName, which GetProcessesByName expects without
        /// the .exe extension. An exception from any Kill ends the loop and is logged, leaving
        /// later matches running.
        /// </summary>
        public static void KillProcess(string pName)
        {
            Logger.WriteToLog("Looking to Kill Process " + pName);
            try
            {
                Process[] processes = Process.GetProcessesByName(pName);
                foreach (Process p in processes)
                {
                    Logger.WriteToLog("Found Process and calling kill on it");
                    p.Kill();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception calling KillProcess " + ex.Message);
            }
        }
    }
}
