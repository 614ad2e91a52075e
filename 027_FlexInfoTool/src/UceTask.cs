/*
 * Runs a full log and report collection for a UC-Engine system and exposes its state for WPF
 * binding. A Start method sets the run up on the calling thread, then one worker thread calls a
 * fixed sequence of collectors, each given the same ProgressInfo and ErrorLogger. Branches are
 * chosen from GlobalVars flags read after device info is gathered. The worker ends with
 * SetComplete(true), which writes any errors and fires OnTaskComplete. InProgress stays true until
 * the caller runs DisplayFinalFiles or CreateFinalZip, which clear it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using System.Windows;
using System.Threading;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Reflection;

namespace FlexInfoTool
{
    public class UceTask : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills the name when a setter calls with no argument. Setters here pass
        /// names explicitly, which also lets InProgress notify NotInProgress.
        /// </summary>
        protected virtual void RaisePropertyChanged([CallerMemberName] string PropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }

        #region Binding Properties

        /// <summary>
        /// These auto-properties raise no PropertyChanged, so a bound view only sees values present
        /// when the binding first reads them.
        /// </summary>
        public string UceModelName { get; set; }
        public string UceSerialNo { get; set; }
        public string UceSoftwareVersion { get; set; }
        public string UceClientAppVersion { get; set; }
        public string UceHostname { get; set; }
        public string UceIPAddress { get; set; }
        public string WindowsOS { get; set; }
        public string WindowsBuild { get; set; }

        #endregion Binding Properties

        #region Events

        /// <summary>
        /// OnTaskComplete fires on the worker thread from SetComplete(true), and OnTaskProgress on
        /// whichever thread calls SetProgress. OnFileCreated fires once per file found by
        /// DisplayFinalFiles. Subscribers run on those threads.
        /// </summary>
        public event EventHandler<ProgressEventArgs> OnTaskProgress;
        public event EventHandler<CompleteEventArgs> OnTaskComplete;
        public event EventHandler<FileCreatedEventArgs> OnFileCreated;

        #endregion Events

        private GlobalVars GV = GlobalVars.Instance;

        /// <summary>
        /// This one object is handed to every collector, so all their label and value changes land
        /// on the Progress instance bound to the view.
        /// </summary>
        private ProgressInfo _Progress = new ProgressInfo();

        private static Version V = Assembly.GetExecutingAssembly().GetName().Version;
        private static string BuildVersion
        {
            get
            {
                return string.Format("{0}.{1}.{2}.{3}", V.Major, V.Minor, V.Build, V.Revision);
            }
        }

        private bool _InProgress;
        public bool InProgress
        {
            get
            {
                return _InProgress;
            }
            // Raises both names because NotInProgress has no field of its own and is computed from
            // this one.
            private set
            {
                _InProgress = value;
                RaisePropertyChanged("InProgress");
                RaisePropertyChanged("NotInProgress");
            }
        }
        public bool NotInProgress
        {
            get
            {
                return !InProgress;
            }
        }
        /// <summary>
        /// Stores the state, then fires OnTaskProgress with it. True is sent when a run starts, and
        /// false only from DisplayFinalFiles and CreateFinalZip.
        /// </summary>
        private void SetProgress(bool State)
        {
            InProgress = State;
            OnTaskProgress?.Invoke(this, new ProgressEventArgs(InProgress));
        }

        private bool _IsComplete;
        public bool IsComplete
        {
            get
            {
                return _IsComplete;
            }
            private set
            {
                _IsComplete = value;
                RaisePropertyChanged("IsComplete");
            }
        }
        /// <summary>
        /// False just clears the flag, with no event or label. True sets the final label by
        /// ErrorLog.HasErrors. When errors exist, it first writes the whole ErrorLog as indented
        /// JSON to a timestamped UCE-ErrorLog file in GV.ResultsLocation, so that file exists
        /// before OnTaskComplete subscribers run and before any zip is made.
        /// </summary>
        public void SetComplete(bool State)
        {
            IsComplete = State;
            if (State)
            {
                if (ErrorLog.HasErrors)
                {
                    Progress.LabelText = "UC-ENGINE Log Gathering Complete - Errors Present";

                    File.WriteAllText(Path.Combine(GV.ResultsLocation, "UCE-ErrorLog_" + DateTime.Now.ToString("yyyyMMddTHHmmss") + ".txt"), Newtonsoft.Json.JsonConvert.SerializeObject(ErrorLog, Newtonsoft.Json.Formatting.Indented));
                }
                else
                {
                    Progress.LabelText = "UC-ENGINE Log Gathering Complete";
                }
                OnTaskComplete?.Invoke(this, new CompleteEventArgs(IsComplete));
            }
        }

        public ProgressInfo Progress
        {
            get { return _Progress; }
            set
            {
                _Progress = value;
                RaisePropertyChanged("Progress");
            }
        }

        private ErrorLogger _ErrorLog;
        /// <summary>
        /// Created once in the constructor and cleared at the start of each run, so SetComplete
        /// writes only the latest run's errors.
        /// </summary>
        public ErrorLogger ErrorLog
        {
            get
            {
                return _ErrorLog;
            }
            private set
            {
                _ErrorLog = value;
                RaisePropertyChanged("ErrorLog");
            }
        }

        /// <summary>
        /// The Start methods copy LogTime.GetLogTime() into GV.LogTime, and CreateFinalZip uses
        /// GV.LogTime.CrestronTime in the zip name, so the name comes from the value taken at run
        /// start.
        /// </summary>
        private LogTime _LogTime = new LogTime();
        public LogTime LogTime
        {
            get
            {
                return _LogTime;
            }
            set
            {
                _LogTime = value;
            }
        }

        public UceTask()
        {
            ErrorLog = new ErrorLogger();
        }

        #region Methods

        /// <summary>
        /// One collection sequence: progress is reset and OnTaskProgress raised on the calling
        /// thread. The worker then gathers device info and version JSON, optional UC-PR logs,
        /// system logs, reports, Windows Update data and Zoom-only Windows reports. It falls back
        /// to CrestronLogs when the system log gather reports no bypass and the recheck fails.
        /// </summary>
        public void StartStop_v19()
        {
            UceDeviceInfo UceDeviceInfo = new UceDeviceInfo();
            GV.LogTime = LogTime.GetLogTime();
            SetProgress(true);
            SetComplete(false);

            Progress.IsIndeterminate = false;
            // Reset here on the calling thread, before the worker exists, so the bar is visible
            // and at zero when this method returns; StartStop does the same inside its worker.
            Progress.Value = 0;
            Progress.IsVisible = true;
            Thread Task = new Thread(new ThreadStart(
                    () =>
                    {
                        ErrorLog.Clear();
                        Progress.LabelText = "Gathering UC-Engine Device Info";
                        // Runs before the branches below, which read GV.UcPrPresent,
                        // GV.UceModelType and GV.UceClientAppMode.
                        GV.GetUceDeviceInfo(Progress);
                        UceDeviceInfo.GetDeviceInfo();
                        // Gets null instead of an empty list when GV.PanelTaskList is empty.
                        GV.RemoteClientList = RebuildUiDisplayList();
                        VersionInfo VersionInfo = new VersionInfo(ErrorLog);
                        VersionInfo.BuildJsonFile(VersionInfo.GetVersionInfo());
                        #region UC-PR Version Control
                        // Both flags must be true. GetUcPrDumpLog blocks this worker until the
                        // dump log is stable or its own timeout of about 180 seconds passes.
                        if (GV.UcPrPresent && GV.UcPrEnable)
                        {
                            Progress.LabelText = "Gathering UC-PR Logs";
                            Progress.Max = 240;
                            UcPrTask UcPr = new UcPrTask(ErrorLog, Progress);
                            UcPr.GetUcPrDumpLog();
                        }
                        #endregion UC-PR Version Control

                        #region Copying Crestron Logs
                        Progress.LabelText = "Gathering UC-Engine System Logs";
                        GetAllSystemLogs GetAllLogs = new GetAllSystemLogs(ErrorLog, Progress);
                        // The result is kept until the end, where it decides whether the backup
                        // Crestron log copy runs.
                        bool bypassCrestronLogs = GetAllLogs.GetLogs();
                        #endregion

                        #region Group Policy Logs Collection
                        Progress.LabelText = "Gathering Group Policy Report";
                        GPResult GetGpInfo = new GPResult(Progress, ErrorLog);
                        GetGpInfo.GetGpResults();
                        #endregion

                        #region SrDock Logs & Version Collection
                        if (GV.UceModelType == GlobalVars.UcModel.SR)
                        {
                            Progress.Increment = 0;
                            Progress.LabelText = "Gathering SrDock Logs";
                            SrDock srDock = new SrDock();
                            srDock.GetSrDockLogs();
                        }
                        #endregion

                        #region Task Schedule Report Logs Collection
                        Progress.LabelText = "Gathering Task Schedule Report";
                        TaskSchedulerReport TaskReport = new TaskSchedulerReport(Progress, ErrorLog);
                        TaskReport.GetTaskReport();
                        #endregion

                        #region Culture Info
                        Progress.LabelText = "Gathering Windows OS Culture Report";
                        CultureInfoReport GetCultureInfo = new CultureInfoReport(Progress, ErrorLog);
                        GetCultureInfo.GetCultureReport();
                        #endregion

                        #region Installed Programs Logs Collection
                        Progress.LabelText = "Gathering Installed Programs Report";
                        InstalledPrograms InstalledPrograms = new InstalledPrograms(Progress, ErrorLog);
                        InstalledPrograms.GetInstalledPrograms();
                        #endregion

                        #region Installed Microsoft Store Apps Logs Collection
                        Progress.LabelText = "Gathering Installed Microsoft Store Apps Report";
                        MsStoreApps GetMsStoreApps = new MsStoreApps(Progress, ErrorLog);
                        GetMsStoreApps.GetMsStoreApps();
                        #endregion

                        #region Windows Update Logs Collection
                        Progress.LabelText = "Gathering Windows Update Report";
                        WindowsUpdateLogs WindowsUpdate = new WindowsUpdateLogs(Progress, ErrorLog);
                        WindowsUpdate.GetWindowsUpdateLog();
                        #endregion

                        Progress.LabelText = "Gathering Windows Update Logs";
                        WindowsUpdate.GetWindowsUpdateLogFiles();

                        // In this sequence, Zoom adds only Windows reports; Teams-specific Skype
                        // logs are gathered solely inside the backup branch below.
                        if (GV.UceClientAppMode == GlobalVars.UcAppMode.Zoom)
                        {
                            #region Windows Event Logs Collection
                            Progress.LabelText = "Gathering Windows Event Logs";
                            WindowsEventLogs EventLogs = new WindowsEventLogs(Progress, ErrorLog);
                            EventLogs.GetEventLogs();
                            #endregion

                            #region Windows Device Manager Report
                            Progress.LabelText = "Gathering Windows Device Manger Report";
                            WindowsDeviceLogs GetDeviceInfo = new WindowsDeviceLogs(Progress, ErrorLog);
                            GetDeviceInfo.GetDeviceLogs();
                            #endregion

                            #region Windows DirectX Report
                            Progress.LabelText = "Gathering Windows DirectX Report";
                            WindowsDirectXLogs GetDirectXInfo = new WindowsDirectXLogs(Progress, ErrorLog);
                            GetDirectXInfo.GetDirectXLogs();
                            #endregion

                            #region Windows MsInfo Report
                            Progress.LabelText = "Gathering Windows MsInfo Report";
                            WindowsMsInfoLogs GetMsInfoLogs = new WindowsMsInfoLogs(Progress, ErrorLog);
                            GetMsInfoLogs.MsInfoLogs();
                            #endregion
                        }

                        #region Backup Crestron Logs Collection
                        // Short-circuit: when bypassCrestronLogs is true, RecheckCrestronLogs is
                        // never called and the backup is skipped. When it is false, the backup
                        // runs only if the recheck also returns false: false and true skips, while
                        // false and false copies the logs.
                        if (!(bypassCrestronLogs || GetAllLogs.RecheckCrestronLogs()))
                        {
                            Progress.LabelText = "Gathering UC-Engine System Logs";
                            CrestronLogs CrestronLogs = new CrestronLogs(Progress, ErrorLog);
                            CrestronLogs.GetLogs();         //   Backup In case "GetAllSystemLogs" fails

                            #region Teams (Skype) Logs Collection
                            if (GV.UceClientAppMode == GlobalVars.UcAppMode.Teams)
                            {
                                Progress.LabelText = "Gathering Skype Logs";
                                SkypeLogs SkypeLogs = new SkypeLogs(Progress, ErrorLog);
                                SkypeLogs.GetSkypeLogs();
                            }
                            #endregion
                        }
                        #endregion

                        // Runs on the worker, so the error file write and OnTaskComplete happen on
                        // this thread after every step above.
                        SetComplete(true);
                    }
                ));
            Task.Start();
        }

        /// <summary>
        /// Alternate sequence: progress setup happens inside the worker, CrestronLogs always runs,
        /// and there is no UC-PR step. After Windows Update, the client mode picks Skype logs for
        /// Teams, or Zoom logs plus Windows reports for Zoom; any other mode gets neither.
        /// </summary>
        public void StartStop()
        {
            UceDeviceInfo UceDeviceInfo = new UceDeviceInfo();
            UceTask UceTask = new UceTask();
            GV.LogTime = LogTime.GetLogTime();
            SetProgress(true);
            SetComplete(false);

            Thread Task = new Thread(new ThreadStart(
                    () =>
                    {
                        ErrorLog.Clear();
                        Progress.IsIndeterminate = false;
                        Progress.IsVisible = true;
                        Progress.LabelText = "Gathering UC-Engine Device Info";
                        GV.GetUceDeviceInfo(Progress);
                        UceDeviceInfo.GetDeviceInfo();
                        GV.RemoteClientList = RebuildUiDisplayList();
                        VersionInfo VersionInfo = new VersionInfo(ErrorLog);
                        VersionInfo.BuildJsonFile(VersionInfo.GetVersionInfo());

                        #region Group Policy Logs Collection
                        Progress.LabelText = "Gathering Group Policy Report";
                        GPResult GetGpInfo = new GPResult(Progress, ErrorLog);
                        GetGpInfo.GetGpResults();
                        #endregion

                        #region SrDock Logs & Version Collection
                        if (GV.UceModelType == GlobalVars.UcModel.SR)
                        {
                            Progress.LabelText = "Gathering SrDock Logs";
                            SrDock srDock = new SrDock();
                            srDock.GetSrDockLogs();
                        }
                        #endregion

                        #region Copying Crestron Logs
                        Progress.LabelText = "Gathering UC-Engine System Logs";
                        CrestronLogs CrestronLogs = new CrestronLogs(Progress, ErrorLog);
                        CrestronLogs.GetLogs();
                        #endregion

                        #region Task Schedule Report Logs Collection
                        Progress.LabelText = "Gathering Task Schedule Report";
                        TaskSchedulerReport TaskReport = new TaskSchedulerReport(Progress, ErrorLog);
                        TaskReport.GetTaskReport();
                        #endregion

                        #region Culture Info
                        Progress.LabelText = "Gathering Windows OS Culture Report";
                        CultureInfoReport GetCultureInfo = new CultureInfoReport(Progress, ErrorLog);
                        GetCultureInfo.GetCultureReport();
                        #endregion

                        #region Installed Programs Logs Collection
                        Progress.LabelText = "Gathering Installed Programs Report";
                        InstalledPrograms InstalledPrograms = new InstalledPrograms(Progress, ErrorLog);
                        InstalledPrograms.GetInstalledPrograms();
                        #endregion

                        #region Installed Microsoft Store Apps Logs Collection
                        Progress.LabelText = "Gathering Installed Microsoft Store Apps Report";
                        MsStoreApps GetMsStoreApps = new MsStoreApps(Progress, ErrorLog);
                        GetMsStoreApps.GetMsStoreApps();
                        #endregion

                        #region Windows Update Logs Collection
                        Progress.LabelText = "Gathering Windows Update Report";
                        WindowsUpdateLogs WindowsUpdate = new WindowsUpdateLogs(Progress, ErrorLog);
                        WindowsUpdate.GetWindowsUpdateLog();
                        #endregion

                        Progress.LabelText = "Gathering Windows Update Logs";
                        WindowsUpdate.GetWindowsUpdateLogFiles();

                        #region Teams (Skype) Logs Collection
                        // Teams and Zoom are exclusive through the else-if below, and the Zoom
                        // branch also carries the Windows event, device, DirectX and MsInfo
                        // reports.
                        if (GV.UceClientAppMode == GlobalVars.UcAppMode.Teams)
                        {
                            Progress.LabelText = "Gathering Skype Logs";
                            SkypeLogs SkypeLogs = new SkypeLogs(Progress, ErrorLog);
                            SkypeLogs.GetSkypeLogs();
                        }
                        #endregion

                        #region Zoom Logs Collection
                        else if (GV.UceClientAppMode == GlobalVars.UcAppMode.Zoom)
                        {
                            Progress.LabelText = "Gathering Zoom Logs";
                            ZoomLogs ZoomLogs = new ZoomLogs(Progress, ErrorLog);
                            ZoomLogs.GetZoomLogs();

                            #region Windows Event Logs Collection
                            Progress.LabelText = "Gathering Windows Event Logs";
                            WindowsEventLogs EventLogs = new WindowsEventLogs(Progress, ErrorLog);
                            EventLogs.GetEventLogs();
                            #endregion

                            #region Windows Device Manager Report
                            Progress.LabelText = "Gathering Windows Device Manger Report";
                            WindowsDeviceLogs GetDeviceInfo = new WindowsDeviceLogs(Progress, ErrorLog);
                            GetDeviceInfo.GetDeviceLogs();
                            #endregion

                            #region Windows DirectX Report
                            Progress.LabelText = "Gathering Windows DirectX Report";
                            WindowsDirectXLogs GetDirectXInfo = new WindowsDirectXLogs(Progress, ErrorLog);
                            GetDirectXInfo.GetDirectXLogs();
                            #endregion

                            #region Windows MsInfo Report
                            Progress.LabelText = "Gathering Windows MsInfo Report";
                            WindowsMsInfoLogs GetMsInfoLogs = new WindowsMsInfoLogs(Progress, ErrorLog);
                            GetMsInfoLogs.MsInfoLogs();
                            #endregion
                        }
                        #endregion

                        // As in StartStop_v19, completion runs on the worker; the caller still has
                        // to call DisplayFinalFiles or CreateFinalZip to clear InProgress.
                        SetComplete(true);
                    }
                ));
            Task.Start();
        }

        /// <summary>
        /// Copies each panel task's device IP, MAC, firmware, model and serial into a
        /// JsonClientData via ToString, in list order, so two tasks give a two-entry list. An empty
        /// task list returns null.
        /// </summary>
        private List<JsonClientData> RebuildUiDisplayList()
        {
            if (GV.PanelTaskList.Count > 0)
            {
                var tmpList = new List<JsonClientData>();
                foreach (InfoTask item in GV.PanelTaskList)
                {
                    tmpList.Add(new JsonClientData
                    {
                        IP = item.Device.IpAddress.ToString(),
                        MAC = item.Device.MacAddress.ToString(),
                        Fw = item.Device.Firmware.ToString(),
                        Name = item.Device.ModelName.ToString(),
                        SN = item.Device.SerialNumber.ToString()
                    });
                }
                return tmpList;
            }
            return null;
        }

        /// <summary>
        /// Raises OnFileCreated once per file under GV.ResultsLocation, subfolders included, then
        /// clears InProgress. A missing folder raises no file events but still clears it.
        /// </summary>
        public void DisplayFinalFiles()
        {
            GlobalVars GV = GlobalVars.Instance;
            if (Directory.Exists(GV.ResultsLocation))
            {
                foreach (string item in Directory.GetFiles(GV.ResultsLocation, "*.*", SearchOption.AllDirectories))
                {
                    OnFileCreated?.Invoke(this, new FileCreatedEventArgs(new UploaderFile(item)));
                }
            }
            SetProgress(false);
        }
        public void CreateFinalZip()
        {
            GlobalVars GV = GlobalVars.Instance;
            // The zip path is FinalResultLocation plus "FlexInfo_", the room name, "_",
            // CrestronTime and ".zip", so room Lobby gives FlexInfo_Lobby_ followed by the time.
            // GV.FinalZipFile is set even when no results folder exists and no zip is written.
            GV.FinalZipFile = Path.Combine(GV.FinalResultLocation, "FlexInfo_" + GV.UceRoomName + "_" + GV.LogTime.CrestronTime + ".zip");
            if (Directory.Exists(GV.ResultsLocation))
            {
                new Zip().ZipFromDirectory(GV.ResultsLocation, GV.FinalZipFile);
            }
            // InProgress is cleared whether or not a zip was made.
            SetProgress(false);
        }
        #endregion  //Methods
    }
}
