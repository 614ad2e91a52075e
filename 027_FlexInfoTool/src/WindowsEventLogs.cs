using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Management.Automation;

namespace FlexInfoTool
{
    public class WindowsEventLogs
    {
        #region Class Properties
        // Global Variables
        GlobalVars GV = GlobalVars.Instance;

        // Progressbar
        ProgressInfo Progress;
        ErrorLogger ErrorLog;
        PowerShellExecutor psExecute = new PowerShellExecutor();
        #endregion Class Properties
        public WindowsEventLogs(ProgressInfo Progress, ErrorLogger ErrorLog)
        {
            this.ErrorLog = ErrorLog;
            this.Progress = Progress;
        }

        /// <summary>
        /// Exports every event log over 1000 bytes as .evtx under a temp folder, then zips it into
        /// results. Runs on the calling thread with no timeout.
        /// </summary>
        public void GetEventLogs()
        {
            string DestinationPath = GV.GetTempDirectory();
            string DestinationZip = Path.Combine(GV.ResultsLocation, $"WinEvtLogs_{Environment.MachineName}_{GV.LogTime.CrestronTime}.zip");
            string WinEvtPath = Path.Combine(DestinationPath, "Windows", "EventLog");

            // Create directory if doesn't exist
            if (!Directory.Exists(WinEvtPath))
                Directory.CreateDirectory(WinEvtPath);

            // Event Viewer
            EventLogSession evtSession = new EventLogSession();
            // Get all of the Event logs (I.E. Application, Skype, etc.)
            IEnumerable<string> EvtLogs = evtSession.GetLogNames();

            Progress.Increment = 0;
            // Max is twice the log count and Value moves by two per log. Example: 40 logs gives
            // Max 80.
            Progress.Max = EvtLogs.Count() * 2;
            Progress.Value = Progress.Increment;

            // Go through Event Log list and export to provided temp location
            foreach (string log in EvtLogs)
            {
                // A failure on one log is swallowed so the remaining logs are still exported.
                try
                {
                    // Channel names such as Microsoft-Windows-X/Operational contain '/', which a
                    // file name cannot.
                    string LogName = log.Replace("/", "_");
                    // FileSize is nullable, and a null size compares false against 1000, so that
                    // log is skipped.
                    long? LogSize = evtSession.GetLogInformation(log, PathType.LogName).FileSize;

                    // Export event logs larger than 1kb. Event logs are dynamically sized up to 15 MB
                    // so capturing empty or nearly empty event logs is unnecessary.
                    if (LogSize > 1000)
                    {
                        string EventLog = Path.Combine(DestinationPath, "Windows", "EventLog", $"{LogName}.evtx");
                        // The "*" query exports every event, and true tolerates query errors.
                        evtSession.ExportLog(log, PathType.LogName, "*", EventLog, true);
                    }

                    Progress.Increment++;
                    Progress.Value = Progress.Increment*2;
                }
                catch { }
            }

            // Compress temp directory to zip in logs directory
            if (Directory.Exists(DestinationPath))
            {
                Zip Zip = new Zip();
                Zip.ZipFromDirectory(DestinationPath, DestinationZip);
            }

            // Set progress bar
            Progress.Value = Progress.Max;
            Progress.LabelText = "Windows Event Log Gathering Complete";
            System.Threading.Thread.Sleep(1000);
        }
    }
}
