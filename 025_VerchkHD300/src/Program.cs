/*
 * Runs a batch script from a device package folder to query a USB converter's firmware, then turns
 * the first line of that script's output.txt into a small JSON record of package name and version.
 * Main takes a named system-wide mutex so that only one such checker runs at a time, waiting up to
 * 15 seconds for it. It then starts the script with a hidden window and redirected output, polls
 * once a second until the script exits, and calls GetVersionDetails before releasing the mutex.
 * Logger appends timestamped lines tagged with a random session number to a log file, echoes them
 * to the console and swallows any failure.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace VerchkHD300
{
    public class Logger
    {
        static Random rndSessionID = new Random();
        /// <summary>
        /// Stays 0 until InitID runs, so lines logged before that carry the tag "Crestron-0".
        /// </summary>
        static int SessionID = 0;

        /// <summary>
        /// Picks a non-negative random number that tags every later log line, so entries from
        /// different runs can be told apart in the same log file.
        /// </summary>
        public static void InitID()
        {
            String str = String.Empty;
            try
            {
                SessionID = rndSessionID.Next();

            }
            catch (Exception e)
            {
                // ignored
            }

        }

        /// <summary>
        /// Removes the previous log at the start of each run. The path comes from the CRESTRON_LOGS
        /// environment variable with the file name appended, or a fixed default when the variable
        /// is unset. File.Delete does not throw for a missing file, and other errors, such as a
        /// missing folder, are ignored.
        /// </summary>
        public static void DeleteLogFile()
        {
            String path = String.Empty;
            try
            {
                path = Environment.GetEnvironmentVariable("CRESTRON_LOGS");
                if (path == null)
                {
                    // if the environment is not there then default to Top
                    path = @"C:\Program Files\Crestron\CCS400\User\Logs\HD300-UpgradeVersionChecker.log";
                }
                else
                {
                    path += @"\HD300-UpgradeVersionChecker.log";
                }

                File.Delete(path);
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        /// <summary>
        /// Serialises writers so the three appends of one entry stay together when the Exited
        /// handlers log from other threads.
        /// </summary>
        private static object WriteLogger = new Object();

        /// <summary>
        /// Each entry is a 12-hour time, a session tag, the text and CRLF, for example "03:15:42 PM
        /// [Crestron-12345 ]Version Checker Done ....". The folder comes from the CRESTRON_LOG
        /// variable. An entry is written as three separate appends, so a failure partway leaves a
        /// partial line, and the exception is swallowed.
        /// </summary>
        public static void WriteToLog(String text)
        {
            try
            {
                lock (WriteLogger)
                {

                    String path = String.Empty;

                    path = Environment.GetEnvironmentVariable("CRESTRON_LOG");
                    if (path == null)
                    {
                        // if the environment is not there then default to Top
                        path = @"C:\Program Files\Crestron\CCS400\User\Logs\HD300-UpgradeVersionChecker.log";
                    }
                    else
                    {
                        path += @"\HD300-UpgradeVersionChecker.log";
                    }

                    File.AppendAllText(path, DateTime.Now.ToString("hh:mm:ss tt"));
                    Console.Write(DateTime.Now.ToString("hh:mm:ss tt"));

                    File.AppendAllText(path, " [Crestron-" + SessionID + " ]");
                    Console.Write(" [Crestron-" + SessionID + " ]");

                    File.AppendAllText(path, text + "\r\n");
                    Console.Write(text + "\r\n");
                    


                }
            }
            catch (Exception e)
            {
                // ignored
            }
}
    }
    /// <summary>
    /// Json.NET serialises the public fields, giving for example
    /// {"PkgName":"HD-CONV-USB-300","Version":"0000"}.
    /// </summary>
    public class Vitem
    {
        public String PkgName = String.Empty;
        public String Version = String.Empty;
        public Vitem(String p, String v)
        {
            PkgName = p;
            Version = v;
        }
    }

    class Program
    {
        
        /// <summary>
        /// Both Exited handlers stop and clear this when it is set.
        /// </summary>
        private static System.Timers.Timer _RunProcesstimer = null;
        private static Process VersionChecker = null;
        private static Process ModeChecker = null;
        private static String HDVersionChecker = "Verchk.bat";
        private static String HDModeChecker = "Modechk.bat";
        private static String DeviceType = "HD-CONV-USB-300";
        /// <summary>
        /// Set only after a JSON file has been written, so a later call in the same process returns
        /// at once, while a failed attempt can be retried.
        /// </summary>
        private static bool bHaveVerionDetails = false;
        private static Object m_readLock = new Object();
        private static Object m_ModereadLock = new Object();

        static int Main(string[] args)
        {
            // The name makes this mutex shared by every process that opens the same name; false
            // means it is not owned on creation.
            Mutex m = new Mutex(false,"Checker_MUTEX_Locker");
            bool bLocked = false;
            try
            {

                Logger.DeleteLogFile();

                // Be friendly and Make sure we don't walk over the other Checkers
                Logger.InitID();

                Logger.WriteToLog("Will try to get lock to run this Checker");
                bLocked = false;
                try
                {
                // Blocks up to 15000 ms for another checker holding the same named mutex to
                // finish.
                bLocked = m.WaitOne(15000);
                }
                catch (AbandonedMutexException e) {
                    bLocked = true;
                    Logger.WriteToLog("Previous holder abandoned the lock; lock acquired");
                }

                if (!bLocked)
                {
                    Logger.WriteToLog("I have timed out acquiring the lock. Exiting!!!!");
                    // Exit code 10 tells the caller the lock timed out; the process ends here.
                    System.Environment.Exit(10);
                    return 0;
                }
                
                Logger.WriteToLog("Have Checker Lock will start ....");

                // If CRESTRON_ROOT is unset, concatenating null yields just the suffix, a path
                // rooted on the current drive.
                String path = Environment.GetEnvironmentVariable("CRESTRON_ROOT");
                path += @"\Packages\HD-CONV-USB-300";

                Logger.WriteToLog("Staring Version Checker [" + HDVersionChecker + "]");
                Logger.WriteToLog("DeviceType [" + DeviceType + "]");

                VersionChecker = new Process();
                VersionChecker.StartInfo.UseShellExecute = false;
                // With BeginOutputReadLine and no OutputDataReceived handler, the script's output
                // is read and discarded, which keeps it from blocking on a full pipe.
                VersionChecker.StartInfo.RedirectStandardOutput = true;
                VersionChecker.StartInfo.FileName = path + "\\" + HDVersionChecker;
                VersionChecker.StartInfo.WorkingDirectory = path;
                VersionChecker.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // Exited is raised only when EnableRaisingEvents is true.
                VersionChecker.EnableRaisingEvents = true;
                VersionChecker.Exited += new System.EventHandler(OnVersionCheckerProc_Exited);


                bool started = VersionChecker.Start();             
                VersionChecker.BeginOutputReadLine();
                Thread.Sleep(2000);

                if (started)
                {
                    // Logs "Running" about once a second until WaitForExit(1000) reports that the
                    // script has ended.
                    do
                    {
                        if (!VersionChecker.HasExited)
                        {
                            Logger.WriteToLog("Version Checker Status = Running ");
                        }

                    } while (!VersionChecker.WaitForExit(1000));
                }


                Logger.WriteToLog("Version Checker Done ....");

              
            }
            catch (Exception e)
            {
                Logger.WriteToLog(e.Message);
            }

            // Runs even if the script failed to start or threw, so it parses whatever output.txt
            // is present.
            GetVersionDetails();


            // Released before exiting so a waiting checker can proceed; exit code 0 reports
            // completion.
            m.ReleaseMutex();
            Logger.WriteToLog("Released Checker lock");
            Logger.WriteToLog("Exiting Version Checker");
            System.Environment.Exit(0);
            return 0;  

        }





        /// <summary>
        /// Runs Modechk.bat the same way Main runs the version script, then reads the same
        /// output.txt. It returns true only when the first line equals "mode: content", ignoring
        /// case. It returns false on any exception, including an empty file, where lines[0] throws.
        /// The lock makes concurrent calls in this process run one at a time.
        /// </summary>
        private static bool  ModeDetails()
        {
            bool bModeConv = false;
            lock (m_ModereadLock)
            {
                try
                {
                    Logger.WriteToLog("Checking for mode type");

                    String path = Environment.GetEnvironmentVariable("CRESTRON_ROOT");
                    path += @"\Packages\HD-CONV-USB-300";
                    ModeChecker = new Process();
                    ModeChecker.StartInfo.UseShellExecute = false;
                    ModeChecker.StartInfo.RedirectStandardOutput = true;
                    
                    Logger.WriteToLog("Calling ->" + path + "\\" + HDModeChecker);

                    ModeChecker.StartInfo.FileName = path + "\\" + HDModeChecker;
                    ModeChecker.StartInfo.WorkingDirectory = path;
                    ModeChecker.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    ModeChecker.EnableRaisingEvents = true;
                    ModeChecker.Exited += new System.EventHandler(OnModeCheckerProc_Exited);

                    Logger.WriteToLog("Running bat file");
                    bool started = ModeChecker.Start();
                    ModeChecker.BeginOutputReadLine();
                    Thread.Sleep(2000);

                    if (started)
                    {
                        do
                        {
                            if (!ModeChecker.HasExited)
                            {
                                Logger.WriteToLog("Mode Checker Status = Running ");
                            }

                        } while (!ModeChecker.WaitForExit(1000));
                    }

                    Logger.WriteToLog("Mode Checker Done ....");


                    



                    // Reads from a fixed Program Files path rather than from CRESTRON_ROOT.
                    String[] lines = System.IO.File.ReadAllLines(@"C:\Program Files\Crestron\CCS400\Packages\" + DeviceType + @"\output.txt");

                    if (String.Compare("mode: content", lines[0], true) == 0)
                    {
                        bModeConv = true;
                    }

                    foreach (String l in lines)
                    {
                        Logger.WriteToLog(l);
                    }

                }
                catch (Exception e)
                {
                    Logger.WriteToLog("ModeDetails - Exception - " + e.Message);
                }
            }

            return bModeConv;

        }




        /// <summary>
        /// Reads output.txt, maps its first line to a version and writes VerchkHD.json next to it.
        /// Any exception, such as a missing or empty file, is logged and leaves no new JSON.
        /// </summary>
        private static void GetVersionDetails()
        {
        
            lock (m_readLock)
            {
                if (bHaveVerionDetails)
                {
                    return;
                }

                try
                {


                    // Read the file line by line.
                    String[] lines = System.IO.File.ReadAllLines(@"C:\Program Files\Crestron\CCS400\Packages\" + DeviceType + @"\output.txt");

                    foreach (String l in lines)
                    {
                        Console.WriteLine(l);
                    }

                    // The two marker lines "DbcIO" and "Unknown", compared ignoring case, both map
                    // to version "0000".
                    if (String.Compare("firmware version: DbcIO", lines[0], true) == 0)
                    {
                        


                        Logger.WriteToLog("firmware version: DbcIO");
                        
                        var vitem = new Vitem(DeviceType, "0000");
                        String json = JsonConvert.SerializeObject(vitem);
                        System.IO.File.WriteAllText(@"C:\Program Files\Crestron\CCS400\Packages\" + DeviceType + @"\VerchkHD.json", json);
                        Logger.WriteToLog(json);
                    }
                    else if (String.Compare("firmware version: Unknown", lines[0], true) == 0)
                    {
                       
                        Logger.WriteToLog("firmware version: Unknown");

                        var vitem = new Vitem(DeviceType, "0000");
                        String json = JsonConvert.SerializeObject(vitem);
                        System.IO.File.WriteAllText(@"C:\Program Files\Crestron\CCS400\Packages\" + DeviceType + @"\VerchkHD.json", json);
                        Logger.WriteToLog(json);
                    }
                    else
                    {
                        // Takes the text after the first colon, with spaces trimmed: "firmware
                        // version: 1.0.25" splits into "firmware version" and " 1.0.25", giving
                        // "1.0.25". A value holding another colon keeps only the part before it. A
                        // line with no colon makes vsplit[1] throw, so no JSON is written.
                        String keysVersion = lines[0];
                        String[] vsplit = keysVersion.Split(':');
                        String versionString = vsplit[1].Trim(' ');
                        Logger.WriteToLog(versionString);

                        // A line such as "firmware version:" leaves an empty string, which also
                        // falls back to "0000".
                        if (versionString.Length > 0)
                        {
                            var vitem = new Vitem(DeviceType, versionString);
                            String json = JsonConvert.SerializeObject(vitem);
                            Logger.WriteToLog(json);

                            System.IO.File.WriteAllText(@"C:\Program Files\Crestron\CCS400\Packages\" + DeviceType + @"\VerchkHD.json", json);
                        }
                        else
                        {
                            Logger.WriteToLog("Device type and device name don't match so return 0000");
                            var vitem = new Vitem(DeviceType, "0000");
                            String json = JsonConvert.SerializeObject(vitem);
                            System.IO.File.WriteAllText(@"C:\Program Files\Crestron\CCS400\Packages\" + DeviceType + @"\VerchkHD.json", json);
                            Logger.WriteToLog(json);

                        }
                    }

                    bHaveVerionDetails = true;
                
                }
                catch (Exception e)
                {
                    Logger.WriteToLog("GetVersionDetails - Exception - " + e.Message);
                }
            }



        }

        /// <summary>
        /// Raised on a pool thread when the version script ends. It stops the timer if one is set,
        /// waits 10 seconds, then logs the exit code; errors are logged rather than thrown.
        /// </summary>
        private static void OnVersionCheckerProc_Exited(object sender, EventArgs e)
        {
            try
            {

                if (_RunProcesstimer != null)
                {
                    _RunProcesstimer.Stop();
                    _RunProcesstimer = null;
                }

                Thread.Sleep(10000);
                Logger.WriteToLog("Exit code = " + VersionChecker.ExitCode);

            }
            catch (Exception ex)
            {
                Logger.WriteToLog(" OnVersionCheckerProc_Exited - Exception - " + ex.Message);
            }

        }

        /// <summary>
        /// Same as the version handler, for the mode script: it stops the timer if set, waits 10
        /// seconds and logs the exit code.
        /// </summary>
        private static void OnModeCheckerProc_Exited(object sender, EventArgs e)
        {
            try
            {

                if (_RunProcesstimer != null)
                {
                    _RunProcesstimer.Stop();
                    _RunProcesstimer = null;
                }

                Thread.Sleep(10000);
                Logger.WriteToLog("Mode Checker Exit code = " + ModeChecker.ExitCode);

            }
            catch (Exception ex)
            {
                Logger.WriteToLog(" OnModeCheckerProc_Exited - Exception - " + ex.Message);
            }

        }
    
  
    }
}
