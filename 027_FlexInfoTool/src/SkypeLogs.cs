using RoboSharp;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;
using System.Net.Security;
using System.Windows.Threading;

namespace FlexInfoTool
{
    /// <summary>
    /// Runs the room system's SRSv2 collection script and moves the resulting zip into the results
    /// folder. Also reads the room's SIP account from the Skype init log.
    /// </summary>
    public class SkypeLogs
    {

        #region Class Properties
        // Global Variables
        ErrorLogger ErrorLog;
        GlobalVars GV = GlobalVars.Instance;

        // Progressbar 
        ProgressInfo Progress;
        // Build Source path based off Account

        private readonly string SourcePath = Path.Combine(GlobalVars.SystemDrive, "Users", "Skype", "AppData", "Local", "Packages", "Microsoft.SkypeRoomSystem_8wekyb3d8bbwe");

        #endregion Class Properties

        /// <summary>
        /// Constructors without Progress suit GetSkypeRoomName only, since GetSkypeLogs uses both
        /// Progress and ErrorLog.
        /// </summary>
        public SkypeLogs() { }
        public SkypeLogs(ErrorLogger ErrorLog)
        {
            this.ErrorLog = ErrorLog;
        }
        public SkypeLogs(ProgressInfo Progress, ErrorLogger ErrorLog)
        {
            this.Progress = Progress;
            this.ErrorLog = ErrorLog;
        }

        /// <summary>
        /// Run script to capture SRSv2 Logs
        /// </summary>
        public bool GetSkypeLogs()
        {
            PowerShellExecutor PS = new PowerShellExecutor();
            PS.PsError += PS_PsError;

            string LogFile = string.Empty;
            string LogPath = string.Empty;
            bool LogComplete = false;

            // Set progress bar
            Progress.Increment = 0;
            // 3000 ticks of 100 ms gives a 300-second timeout.
            Progress.Max = 3000;
            Progress.Value = 0;
            Progress.LabelText = string.Format("Gathering Skype Logs - Time Remaining: {0}", TimeSpanHelper.GetTimeSpan(Progress.Max/10));

            // Launch thread to start log gathering
            Thread GetSRSLogs = new Thread(() =>
            {
                try
                {
                    // The wildcard matches any SRSv2 zip, so older ones are deleted first.
                    // Otherwise the wait below could pick up a stale file.
                    LogFile = "SRSv2-*.zip";
                    LogPath = Path.Combine(GlobalVars.SystemDrive, "Rigel");

                    // Cleanup from previous logs
                    if (Directory.Exists(Path.Combine(GlobalVars.SystemDrive, "Rigel")))
                    {
                        foreach (string file in Directory.GetFiles(LogPath, "SRSv2*.zip", SearchOption.AllDirectories))
                        {
                            // GetFiles returns full paths, and Path.Combine returns its last
                            // argument when that is rooted, so this deletes file itself.
                            if(file.ToUpperInvariant().Contains("SRSV2")) { File.Delete(Path.Combine(GlobalVars.SystemDrive, "Rigel", file)); }
                        }
                    }

                    // Execute Script to capture SRSv2 logs
                    string PowerShellCommand = $@"C:\Rigel\x64\scripts\provisioning\ScriptLaunch.ps1 ""CollectSrsV2Logs.ps1""";
                    // Runs the script on this worker thread. Problems reported through PsError go
                    // to the error log.
                    PS.ExecuteSynchronously(PowerShellCommand, true);


                    // Wait for log file to be created
                    while (!Directory.EnumerateFiles(LogPath, LogFile).Any())
                    {
                        // Polls once a second for the script's zip. If none appears, only the
                        // outer timeout ends this wait.
                        Thread.Sleep(1000);
                    }

                    // Capture SRSv2 log file and move to results directory
                    string ResultsLogFile = Directory.EnumerateFiles(LogPath, LogFile).First();
                    // Keeps the script's file name in the results folder. File.Move throws if a
                    // file of that name already exists there.
                    string DestinationLogFile = Path.Combine(GV.ResultsLocation, new FileInfo(ResultsLogFile).Name);

                    if (File.Exists(ResultsLogFile))
                    {
                        File.Move(ResultsLogFile, DestinationLogFile);
                    }

                    // Validate Skype Log file has been moved
                    while (!File.Exists(DestinationLogFile))
                    {
                        Thread.Sleep(500);
                    }

                    // Set only after the move is confirmed. Any exception leaves it false, and the
                    // caller then waits out the timeout.
                    LogComplete = true;
                }

                catch (Exception e)
                {
                    ErrorLog.Add(e, e.Message);
                }
                return;
            });
            GetSRSLogs.Start();


            // Exits only when the worker has ended with LogComplete set, so reaching the code
            // after the loop means success.
            while (GetSRSLogs.IsAlive || !LogComplete)
            {
                Progress.Increment++;
                Progress.Value = Progress.Increment;
                double TimeRemaining = Progress.Max - Progress.Increment;
                Progress.LabelText = "Gathering Skype Logs - Time Remaining: " + TimeSpanHelper.GetTimeSpan(TimeRemaining / 10);
                Thread.Sleep(100);
                // On timeout the worker is aborted and false is returned.
                if (Progress.Value == Progress.Max)
                {
                    ErrorLog.Add(new Exception("Skype Log Gather Timeout Occurred"), "Skype Log Gather timeout occurred for unknown reason\r\n");
                    Progress.LabelText = "Skype Log Gathering Timeout Occurred";
                    if (GetSRSLogs.IsAlive)
                        GetSRSLogs.Abort();
                    return false;
                }
            }

            Progress.Value = Progress.Max;
            Progress.LabelText = "Skype Log Gathering Complete";

            return LogComplete;
        }

        private void PS_PsError(object sender, PsErrorEventArgs e)
        {
            ErrorLog.Add(new Exception(e.Message), e.Message);
        }

        /// <summary>
        /// Returns null when the log is missing or has no matching line. Otherwise returns the
        /// account and domain from the most recent SIP Address line.
        /// </summary>
        public SkypeRoomInfo GetSkypeRoomName()
        {
            // The file name includes the client app version, so only the log for that version is
            // read.
            string SkypeLocalLogPath = Path.Combine(SourcePath, "LocalState", "Tracing", $"SkypeRoom-Init-{GV.UceClientAppVersion}.log");
            string SkypeRoomNameRegex = @"(?:SIP\sAddress:\s')(?<acct>[\w-_.]*)(?:@)(?<domain>[\w-_.]*)";
            SkypeRoomInfo room = null;

            // Open log and look for specific string if it exist
            if (File.Exists(SkypeLocalLogPath))
            {
                // Load log contents into variable and reverse to search from bottom up
                var SkypeLocalLogs = File.ReadAllLines(SkypeLocalLogPath).Reverse();

                // Initialize variables to hold SkypeRoom and matched lines
                string SkypeIdString = string.Empty;

                // Find the specific string in the skype log and storing it for later use.
                foreach (string log in SkypeLocalLogs)
                {
                    // Find first line containing SIP Address
                    if (log.Contains("SIP Address:"))
                    {
                        SkypeIdString = log;
                        break;
                    }
                }
                // Take the Skype SIP Address and parse out the Skype Username in order to get the
                // Tenant information coverage
                    // Parse out the username from the string
                    System.Text.RegularExpressions.Match match = Regex.Match(SkypeIdString, SkypeRoomNameRegex);
                    // An empty SkypeIdString fails to match, leaving room null.
                    if (match.Success)
                    {
                        room = new SkypeRoomInfo();
                        room.RoomName = match.Groups["acct"].Value;
                        room.TenantName = match.Groups["domain"].Value;
                    }
            }

            return room;                
        }
    }

    /// <summary>
    /// Both names start as empty strings, not null.
    /// </summary>
    public class SkypeRoomInfo
    {
        private string _RoomName = string.Empty;
        public string RoomName
        {
            get
            {
                return _RoomName;
            }
            set
            {
                _RoomName = value;
            }
        }
        private string _TenantName = string.Empty;
        public string TenantName
        {
            get
            {
                return _TenantName;
            }
            set
            {
                _TenantName = value;
            }
        }
    }
}
