using RoboSharp;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace FlexInfoTool
{
    /// <summary>
    /// Mirrors the Zoom Rooms log folder to a temp directory and zips it into results. Also reads
    /// the Zoom version and room name from Zoom's own logs.
    /// </summary>
    public class ZoomLogs
    {
        #region Class Properties
        // Global Variables
        GlobalVars GV = GlobalVars.Instance;
        ErrorLogger ErrorLog;
        // Progressbar
        ProgressInfo Progress;

        private string CopyTempPath { get; set; }
        private string DestinationZip { get; set; }
        private bool LogFileReady;
        #endregion Class Properties

        /// <summary>
        /// Leaves Progress and ErrorLog null, but GetZoomLogs needs both.
        /// </summary>
        public ZoomLogs() { }
        public ZoomLogs(ProgressInfo Progress, ErrorLogger ErrorLog)
        {
            this.Progress = Progress;
            this.ErrorLog = ErrorLog;
        }

        // Class Methods
        public void GetZoomLogs()
        {
            // Set progress bar
            Progress.Increment = 0;
            // 1200 ticks of 100 ms is a 120-second timeout. No time-remaining label is shown while
            // waiting.
            Progress.Max = 1200;
            Progress.Value = 0;
            // Reset on each call so this run waits for its own zip.
            LogFileReady = false;

            // Use RoboCopy to mirror Zoom Logs
            Thread ZoomCopy = new Thread(() =>
            {
                try
                {
                    // LN models run Zoom under the ZoomRooms account and all others under CrestUC.
                    // GetZoomVersion and GetZoomRoomName choose the same way.
                    string zoomUser = GV.UceModelType == GlobalVars.UcModel.LN ? "ZoomRooms" : "CrestUC";
                    // Both paths are set before RunRoboCopy starts, so the completion handler
                    // reads filled-in values.
                    DestinationZip = Path.Combine(GV.ResultsLocation, $"ZoomLogs_{Environment.MachineName}_{GV.LogTime.CrestronTime}.zip"); ;
                    string DefaultZoomLogPath = Path.Combine(GlobalVars.SystemDrive, "Users", zoomUser, "AppData", "Roaming", "ZoomRooms", "logs");

                    // Create directory
                    CopyTempPath = GV.GetTempDirectory();

                    // Setup Copy options
                    RoboCopy RC = new RoboCopy();
                    RC.FileComplete += RoboCopy_FileComplete;

                    // Setup Log paths for RoboCopy
                    CrestronLogs.Logs Zoomlog = new CrestronLogs.Logs
                    {
                        Source = DefaultZoomLogPath,
                        Destination = CopyTempPath,
                        CopyOpt = new CopyOptions
                        {
                            FileFilter = "*.*",
                            Mirror = true,
                            RemoveAttributes = "R"
                        },
                        SelectOpt = new SelectOptions(),
                        RetryOpt = new RetryOptions(),
                        LoggingOpt = new LoggingOptions()
                    };

                    // Run RoboCopy
                    RC.RunRoboCopy(Zoomlog.Source, Zoomlog.Destination, Zoomlog.CopyOpt, Zoomlog.SelectOpt, Zoomlog.RetryOpt, Zoomlog.LoggingOpt);
                }
                catch (Exception e)
                {
                    ErrorLog.Add(e, "UC-Engine Zoom Log Gather Error");
                }
                return;
            });
            ZoomCopy.Start();


            // Wait for Zoom logs to complete
            while (ZoomCopy.IsAlive || !LogFileReady)
            {
                // The loop exits only when the copy thread is done and the zip exists, so a failed
                // copy runs until the timeout.
                Progress.Increment++;
                Progress.Value = Progress.Increment;
                Thread.Sleep(100);
                if (Progress.Value == Progress.Max)
                {
                    ErrorLog.Add(new Exception("Zoom Log Gather TimeOut Occurred"), "Zoom Log Gather timed out for unknown reason.\r\n" + $"Verify existence of \"ZoomLogs_{Environment.MachineName}_{GV.LogTime.CrestronTime}.zip\" in final capture results.");
                    Progress.LabelText = "Zoom Log Gathering Timeout Occurred";
                    if (ZoomCopy.IsAlive)
                        ZoomCopy.Abort();
                    // Returns before the final label. The temp folder is queued for cleanup only
                    // by the completion handler.
                    return;
                }
            }

            Progress.Value = Progress.Max;
            Progress.LabelText = "Zoom Log Gathering Complete";
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Controls the Zoom Log Archiving created at the completion of 
        /// Robocopy copying logs to temp directory.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RoboCopy_FileComplete(object sender, RoboCommandCompletedEventArgs e)
        {
            // An unsuccessful copy leaves LogFileReady false, so GetZoomLogs waits out its
            // timeout.
            if (e.Results.Status.Successful)
            {
                // If the temp folder is missing, no zip is made and LogFileReady stays false.
                if (Directory.Exists(CopyTempPath))
                {
                    // Add log to tempdirectory to clean up later
                    Zip Zip = new Zip();
                    Zip.ZipFromDirectory(CopyTempPath, DestinationZip);

                    // Add Directory to clean up list
                    GV.TempDirectory.Add(CopyTempPath);

                    // Polls once a second until the zip exists before signalling GetZoomLogs.
                    while (!File.Exists(DestinationZip))
                    {
                        Thread.Sleep(1000);
                    }

                    LogFileReady = true;
                }
            }
        }


        /// <summary>
        /// Returns the version from the newest logsvc log. Returns empty when the files or the
        /// version line are missing, and errors are written to the console, not thrown.
        /// </summary>
        public static string GetZoomVersion(GlobalVars.UcModel UcModel)
        {
            string zoomUser = UcModel == GlobalVars.UcModel.LN ? "ZoomRooms" : "CrestUC";
            string CurrentZoomLogFolderPath = Path.Combine(GlobalVars.SystemDrive, "Users", zoomUser, "AppData", "Roaming", "ZoomRooms", "Logs");
            string CurrentZoomLogPath = Path.Combine(CurrentZoomLogFolderPath, "logsvc_last_log_file_id.txt");
            string CurrentZoomLogId = string.Empty;
            string ZoomVersion = string.Empty;

            // Get latest Zoom log id number to determine log path
            try
            {
                if (File.Exists(CurrentZoomLogPath))
                {
                    CurrentZoomLogId = File.ReadAllText(CurrentZoomLogPath);
                }
                else
                {
                    // Without the id file the id falls back to 0, so logsvc_0.log is tried.
                    CurrentZoomLogId = "0";
                }

                // Open log and lookup string to capture Zoom version
                if (CurrentZoomLogId != string.Empty)
                {
                    // Example: id 17 selects logsvc_17.log in the same folder.
                    string CurrentZoomLogsMostRecentPath = Path.Combine(CurrentZoomLogFolderPath, "logsvc_" + CurrentZoomLogId + ".log");
                    // Only digits and dots are captured. Example: "Current version is: 5.10.3"
                    // yields 5.10.3.
                    string ZoomVersionRegex = @"(?:Current\sversion\sis:\s)(?<version>[\d\.]*)";

                    // Open log and look for Zoom version String
                    if (File.Exists(CurrentZoomLogsMostRecentPath))
                    {
                        // Load log contents into variable and reverse to search from bottom up
                        var ZoomVersionLogs = File.ReadAllLines(CurrentZoomLogsMostRecentPath).Reverse();

                        // Initialize variables to hold ZoomVersion and matched lines
                        string ZoomVersionString = string.Empty;

                        // Find the specific string in the Zoom log for the version
                        foreach (string log in ZoomVersionLogs)
                        {
                            // Searching reversed lines finds the most recent initialization in the
                            // file.
                            if (log.Contains("[CSBInitializer::DoInitialize] Current version is:"))
                            {
                                ZoomVersionString = log;
                                break;
                            }
                        }

                        // Parse out the version match
                        System.Text.RegularExpressions.Match match = Regex.Match(ZoomVersionString, ZoomVersionRegex);
                        if (match.Success)
                        {
                            ZoomVersion = match.Groups["version"].Value;
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Console.WriteLine("Error getting Zoom version: "+e.Message);
            }

            return ZoomVersion;
        }

        /// <summary>
        /// Read the Zoom airhost log to determine Zoom room name.
        /// </summary>
        public string GetZoomRoomName(GlobalVars.UcModel UcModel)
        {
            // Stays empty when the airhost log is missing or has no registration line.
            string ZoomRoomName = string.Empty;

            // Zoom directory
            string zoomUser = UcModel == GlobalVars.UcModel.LN ? "ZoomRooms" : "CrestUC";
            string ZoomConfigPath = Path.Combine(GlobalVars.SystemDrive, "Users", zoomUser, "AppData", "Roaming", "ZoomRooms", "Logs", "share", "airhost-problem.log");
            // The room is the text after the first @. Example: "register at service: 12
            // abc@room-1.local" yields room-1.local.
            string ZoomRoomNameRegex = @"(?:register\sat\sservice:[\d\s\w:]*\@)(?<room>[\w-_.]*)";

            // Open Zoom airhost log and look for registration string
            if (File.Exists(ZoomConfigPath))
            {
                // Load log contents into variable and reverse to search from bottom up
                var ZoomRegistrationLog = File.ReadAllLines(ZoomConfigPath).Reverse();

                // Initialize variables to hold airHost and matched lines
                string ZoomRegistrationString = string.Empty;

                // Find the specific string in the Zoom airHost log and storing it for later.
                foreach (string log in ZoomRegistrationLog)
                {
                    // Find first line containing "register at service:"
                    if (log.Contains("register at service:"))
                    {
                        // Because the lines are reversed, the most recent registration wins.
                        ZoomRegistrationString = log;
                        break;
                    }
                }
                // Take the Zoom Rooms Identity from the string and parse out the Room Account name.
                    // Parse out the room name from the string
                    System.Text.RegularExpressions.Match match = Regex.Match(ZoomRegistrationString, ZoomRoomNameRegex);
                    if (match.Success)
                    {
                        ZoomRoomName = match.Groups["room"].Value;
                    }
            }

            return ZoomRoomName;
        }
    }
}
