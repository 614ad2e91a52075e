/*
 * Collects logs and version data from a UC-PR device through external tools. GetUcPrDumpLog runs
 * the setup tool on a worker thread, while a 15-second timer watches the dump log until its size
 * stops changing. Meanwhile the calling thread polls every 100 ms, updating the shared
 * ProgressInfo, until the worker is done and the log is ready, or a timeout hits. GetUcPrVersion
 * runs a version checker and parses its output.
 */
using System;
using System.Linq;
using System.IO;
using System.Timers;
using System.Threading;
using System.Text.RegularExpressions;

namespace FlexInfoTool
{
    public class UcPrTask
    {
        /// <summary>
        /// The timer, size fields, counter and ready flag are shared between the timer callback and
        /// the polling loop in GetUcPrDumpLog; each call resets the counters before starting.
        /// </summary>
        System.Timers.Timer timerGetLogs;
        long LogFileSize, LogFileSizeCheck;
        int LogFileCheckCounter;
        bool LogFileReady;
        FileInfo DumpLogInfo;
        ProgressInfo Progress;
        ErrorLogger ErrorLog;

        private bool _UcPrPresent;
        /// <summary>
        /// Set only by GetUcPrVersion, and left unchanged when no tool or no version line is found.
        /// </summary>
        public bool UcPrPresent
        {
            get { return _UcPrPresent; }
            set { _UcPrPresent = value; }
        }

        GlobalVars GV = GlobalVars.Instance;
        CommandProcess cmdExecute = new CommandProcess();

        public UcPrTask() { }
        public UcPrTask(ErrorLogger ErrorLog, ProgressInfo Progress)
        {
            this.ErrorLog = ErrorLog;
            this.Progress = Progress;
        }

        /// <summary>
        /// Gets the UC-PR device logs
        /// </summary>
        public void GetUcPrDumpLog()
        {
            // Searched on the caller's thread; a missing bin folder gives no file to run.
            var searchFiles = Directory.Exists(Path.Combine(GlobalVars.CrestronLogs_CCS400, "bin"))
                ? Directory.GetFiles(Path.Combine(GlobalVars.CrestronLogs_CCS400, "bin"), "CrestronSetup.exe", SearchOption.AllDirectories)
                : new string[0];
            string foundfile = string.Empty;

            string DumpLogFile = Path.Combine(GlobalVars.CrestronLogs_CCS400, "User", "Logs", "UC-PRDump.log");
            DumpLogInfo = new FileInfo(DumpLogFile);

            Progress.Increment = 0;
            Progress.Value = 0;
            Progress.Max = 1800;        //3 min (180 sec) increment value
            Progress.LabelText = "Gathering UC-PR Logs - Time Remaining: " + TimeSpanHelper.GetTimeSpan(Progress.Max / 10);

            LogFileSize = 0;
            LogFileSizeCheck = 0;
            LogFileCheckCounter = 0;
            LogFileReady = false;
            // The worker takes the first path containing CrestronSetup and deletes any earlier
            // dump log, so the size watch starts from a fresh file. It then calls
            // StartCrestronCommand with that path and -ucprlogs. If nothing was found, it ends at
            // once.
            Thread Task = new Thread(new ThreadStart(
                () =>
                {
                    foreach (string item in searchFiles)
                    {
                        if (item.Contains("CrestronSetup"))
                        {
                            foundfile = item;
                            break;
                        }
                    }

                    if (File.Exists(foundfile))
                    {
                        if (File.Exists(DumpLogFile)) File.Delete(DumpLogFile);
                        cmdExecute.CmdError += CmdExecute_CmdError;
                        cmdExecute.StartCrestronCommand(foundfile, "-ucprlogs");
                    }
                }
            ));
            Task.Start();
            // A timer is created only when none exists. The handler disposes and nulls it once the
            // log is ready, so the next call builds a fresh one.
            if (timerGetLogs == null)
            {
                timerGetLogs = new System.Timers.Timer(15000);  // 15 seconds
                timerGetLogs.Elapsed += TimerGetLogs_Elapsed;
                timerGetLogs.AutoReset = true;
                timerGetLogs.Enabled = true;
            }
            // Each pass adds one step per 100 ms sleep, so the 1800-step maximum times out after
            // about 180 seconds. The label shows (Max - Increment)/10 seconds, so step 600 shows
            // 120 seconds left. Because the worker must finish and the log must be marked ready, a
            // missing tool ends this loop only through a stable existing log or the timeout.
            while (Task.IsAlive || !LogFileReady)
            {
                Progress.Increment++;
                Progress.Value = Progress.Increment;
                double remTime = Progress.Max - Progress.Increment;
                Progress.LabelText = "Gathering UC-PR Logs - Time Remaining: " + TimeSpanHelper.GetTimeSpan(remTime / 10);

                Thread.Sleep(100);                   // Wait 0.1 second
                if (Progress.Value == Progress.Max)
                {
                    ErrorLog.Add(new Exception("UC-PR Dump Log Gather Timeout Occurred"), "UC-PR Dump Log Gather timed out for unknown reason.\r\nVerify existence of \"UC-PRDump.log\" file in final capture results.");
                    Progress.LabelText = "UC-PR Dump Log Gather Timeout Occurred";
                    if (Task.IsAlive) Task.Abort();
                    return;
                }
            }
            Progress.Value = Progress.Max;
            Progress.LabelText = "UC-PR Dump Log Complete";     
            Thread.Sleep(1000);
        }

        /// <summary>
        /// The log counts as ready after four ticks in a row with an unchanged, non-zero size.
        /// Growth resets the counter to 0, then equal sizes raise it to 1, 2 and 3, and the fourth
        /// equal tick sets LogFileReady, about 60 seconds after the last growth. A missing or empty
        /// file changes nothing.
        /// </summary>
        private void TimerGetLogs_Elapsed(object sender, ElapsedEventArgs e)
        {
            DumpLogInfo.Refresh();
            if (DumpLogInfo.Exists)
            {
                LogFileSize = DumpLogInfo.Length;
                if (LogFileSize > 0)    // Don't check until log has some data
                {
                    if (LogFileSize > LogFileSizeCheck)
                    {
                        LogFileSizeCheck = LogFileSize;
                        LogFileCheckCounter = 0;
                    }
                    else if (LogFileSize == LogFileSizeCheck)
                    {
                        if (LogFileCheckCounter < 3) LogFileCheckCounter++;
                        else
                        {
                            LogFileReady = true;
                            timerGetLogs.Stop();        //  Stop timer capture
                            timerGetLogs.Dispose();
                            timerGetLogs = null;
                            return;
                        }
                    }
                }
            }
        }
        private void CmdExecute_CmdError(object sender, CmdErrorEventArgs e)
        {
            ErrorLog.Add(new Exception(e.Message), e.Message);
        }

        public JsonUcPrVer GetUcPrVersion()
        {
            var searchFiles = Directory.GetFiles(@"C:\Progra~1\Crestron", "VerchkUCPR.exe", SearchOption.AllDirectories);
            string foundfile = string.Empty;
            JsonUcPrVer ucPrVer = null;
            foreach (string item in searchFiles)
            {
                if (item.Contains("VerchkUCPR"))
                {
                    foundfile = item;
                    break;
                }
            }

            if (File.Exists(foundfile))
            {
                string CmdOutputInfo = cmdExecute.StartCommandProcess(foundfile);
                // Captures the digits and dots after "Version details", optional spaces or equals
                // signs and "[". So "Version details = [1.2.3]" gives "1.2.3", while "Version
                // details [" gives an empty group, which clears UcPrPresent and returns null.
                const string strRegEx1_0 = @"(?:Version\sdetails[\s=]*\[)(?<ver>[\d.]*)";
                Match match = Regex.Match(CmdOutputInfo, strRegEx1_0);
                if (match.Success)
                {
                    ucPrVer = new JsonUcPrVer();
                    ucPrVer.Version = match.Groups["ver"].Value;
                    if (ucPrVer.Version != string.Empty)
                    {
                        ucPrVer.Model = "UC-PR";
                        UcPrPresent = true;
                    }
                    else { UcPrPresent = false; ucPrVer = null; }
                }
            }
            return ucPrVer;
        }
    }
}
