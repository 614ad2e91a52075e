/*
 * Collects diagnostic output and log archives from one discovered device and exposes its state to
 * a UI through property-change notifications. StartStop waits for a slot in a semaphore shared by
 * every instance, then opens an SSH or CTP connection. The connection callback starts a worker
 * thread that sends each loaded command and waits on DelimiterEvent, which the data handler and a
 * one-shot timer set when a reply looks finished. The transcript gathered in RxData is written to
 * a log file, and an SFTP download of log directories may follow under SftpMutex. A separate UC2
 * path logs in over HTTPS, carrying cookies and an XSRF header between requests, writes status
 * summaries and can fetch a log archive asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

namespace FlexInfoTool {
    public class InfoTask : System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// Version of the executing assembly, read once in the static constructor and formatted by
        /// BuildVersion into each transcript header.
        /// </summary>
        private static Version V;
        private ErrorLogger _ErrorLog;
        private MiveLor.Helpers.AutoDiscover.DiscoveredDevice _Device;
        private DeviceCapabilities _DeviceCapabilities;
        private string _loginRealm;
        private string _loginRand;
        private string _sessionHeader;
        private bool _UseCustomPort;
        private int _CustomPort;
        private int _SortedPort;
        private string _Username;
        private string _Password;
        private bool _CredentialValid;
        private bool _IsBypassed;
        private int _SortedPlogs;
        private bool _InProgress;
        private bool _IsComplete;
        private bool _IsQueued;
        private bool _EnableAvf;
        private bool _EnablePlog;
        private bool _EnableFirmwareLog;
        /// <summary>
        /// Active SSH or CTP session. StartStop sets it and DeviceConnection_OnConnection clears it
        /// when the link drops, so null here means no session is open.
        /// </summary>
        private IDeviceConnection DeviceConnection;
        /// <summary>
        /// Starts a run as the inverse of the device's plog support. It becomes true when a plog
        /// download succeeds or the user stops a connected session, and RunCommandList starts
        /// DownloadPlogs only while it is still false.
        /// </summary>
        private bool GotPlogs;
        private bool GotAvf;
        private bool GotFirmwareLog;
        private bool GotUc2Logs;
        /// <summary>
        /// Whether the HttpClient cookie session counts as logged in. DownloadAvfLog logs in again
        /// when this is false and clears it when a query returns a failure status.
        /// </summary>
        private bool HttpLoggedIn;
        private System.Net.Http.HttpClient HttpClient;
        private System.Net.Http.HttpClientHandler Handler;
        /// <summary>
        /// Transcript of the whole run: header lines, a banner per command and every received chunk
        /// after ToHex. WriteFile saves it as it stands.
        /// </summary>
        private string RxData;
        private Thread CommandThread;
        private Thread Uc2CommandThread;
        private Thread PlogThread;
        private Thread Uc2LogThread;
        private Timer RepeatTimer;
        /// <summary>
        /// One-shot reply timer, created lazily by RxTimeoutStart and rearmed for each command.
        /// When it fires it releases the waiting command thread.
        /// </summary>
        private Timer TimeoutTimer;
        /// <summary>
        /// Command whose reply is awaited. It is null while waiting for the first prompt and after
        /// the list finishes, and that changes how DeviceConnection_OnDataReceived decides a reply
        /// is complete.
        /// </summary>
        private Command LastCommand;
        /// <summary>
        /// Static, so a single count limits how many instances may hold a connection at once across
        /// the program. The limit comes from ConcurrentTasksLimit.
        /// </summary>
        private static System.Threading.SemaphoreSlim TaskSemaphore;
        /// <summary>
        /// True once this instance has taken a slot from TaskSemaphore. The disconnect handler
        /// releases a slot only when this is set.
        /// </summary>
        private bool HaveSemaphore;
        /// <summary>
        /// Non-null only while a StartStop thread is blocked waiting for a semaphore slot. A second
        /// StartStop call cancels it, which makes the wait throw and returns the task to idle.
        /// </summary>
        private CancellationTokenSource CancelSource;

        /// <summary>
        /// Cookies from the most recent UC2 response that carried any. DownloadUc2Logs copies them
        /// into CookieTin before the file request.
        /// </summary>
        private CookieCollection CookieBakery = new CookieCollection();
        /// <summary>
        /// Cookie store attached to every UC2 request, so a login session set by one call is sent
        /// on the next.
        /// </summary>
        private CookieContainer CookieTin = new CookieContainer();
        private bool _EnableBatch = true;
        private ProgressInfo _Progress = new ProgressInfo();
        private ConnectionType _ConnectType = ConnectionType.UseSsh;
        private bool _IncludePlogs = true;
        private bool _IncludeUc2Logs = true;
        private string _StartStopText = "Start";
        private bool _EnableStartStop = true;
        private CommandLoader _CommandLoader = new CommandLoader();
        /// <summary>
        /// Maps a command's index to the length of RxData just before that command's banner, which
        /// is the character offset where its section starts in the transcript. It is cleared at the
        /// start of each run.
        /// </summary>
        private Dictionary<int, int> CommandResultLocation = new Dictionary<int, int>();
        /// <summary>
        /// Per-instance lock that lets only one SFTP download (plogs, firmware logs or RM contents)
        /// run at a time for this device.
        /// </summary>
        private Mutex SftpMutex = new Mutex();
        /// <summary>
        /// Auto-reset event the command thread waits on after each send. It is set when a prompt
        /// ends the reply or the timeout fires, and reset whenever a new timeout is armed.
        /// </summary>
        private AutoResetEvent DelimiterEvent = new AutoResetEvent(false);
        private System.Diagnostics.Stopwatch CommandListStopwatch = new System.Diagnostics.Stopwatch();
        private GlobalVars GV = GlobalVars.Instance;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The CallerMemberName default supplies the calling property's name, although every setter
        /// here passes the name explicitly.
        /// </summary>
        protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string PropertyName = null) {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(PropertyName));
        }

        public event EventHandler<ProgressEventArgs> OnTaskProgress;
        public event EventHandler<CompleteEventArgs> OnTaskComplete;
        /// <summary>
        /// Raised just before each enabled command is sent, with its index and the CommandList
        /// entry at that index.
        /// </summary>
        public event EventHandler<CommandSentEventArgs> OnCommandSent;

        /// <summary>
        /// Four-part assembly version; for example Major 1, Minor 2, Build 3 and Revision 4 give
        /// 1.2.3.4.
        /// </summary>
        private static string BuildVersion {
            get {
                return string.Format("{0}.{1}.{2}.{3}", V.Major, V.Minor, V.Build, V.Revision);
            }
        }

        public bool EnableBatch {
            get {
                return _EnableBatch;
            }
            set {
                _EnableBatch = value;
                RaisePropertyChanged("EnableBatch");
            }
        }

        public ProgressInfo Progress {
            get {
                return _Progress;
            }
            set {
                _Progress = value;
                RaisePropertyChanged("Progress");
            }
        }

        public ErrorLogger ErrorLog {
            get {
                return _ErrorLog;
            }
            private set {
                _ErrorLog = value;
                RaisePropertyChanged("ErrorLog");
            }
        }

        public MiveLor.Helpers.AutoDiscover.DiscoveredDevice Device {
            get {
                return _Device;
            }
            set {
                _Device = value;
                RaisePropertyChanged("Device");
            }
        }

        /// <summary>
        /// The setter recalculates SortedPlogs, because that sort key depends on the capabilities'
        /// plog support.
        /// </summary>
        public DeviceCapabilities DeviceCapabilities {
            get {
                return _DeviceCapabilities;
            }
            private set {
                _DeviceCapabilities = value;
                CalcSortedPlogs();
                RaisePropertyChanged("DeviceCapabilities");
            }
        }

        public string LoginRealm {
            get {
                return _loginRealm;
            }
            set {
                _loginRealm = value;
            }
        }

        public string LoginRand {
            get {
                return _loginRand;
            }
            set {
                _loginRand = value;
            }
        }

        public string SessionHeader {
            get {
                return _sessionHeader;
            }
            set {
                _sessionHeader = value;
            }
        }

        /// <summary>
        /// Changing this or CustomPort recomputes SortedPort so that a bound list stays ordered.
        /// </summary>
        public bool UseCustomPort {
            get {
                return _UseCustomPort;
            }
            set {
                _UseCustomPort = value;
                CalcSortedPort();
                RaisePropertyChanged("UseCustomPort");
            }
        }

        public int CustomPort {
            get {
                return _CustomPort;
            }
            set {
                _CustomPort = value;
                CalcSortedPort();
                RaisePropertyChanged("CustomPort");
            }
        }

        /// <summary>
        /// Sort key derived by CalcSortedPort. A value set here directly is overwritten on the next
        /// UseCustomPort or CustomPort change.
        /// </summary>
        public int SortedPort {
            get {
                return _SortedPort;
            }
            set {
                _SortedPort = value;
                RaisePropertyChanged("SortedPort");
            }
        }

        public string Username {
            get {
                return _Username;
            }
            set {
                _Username = value;
                RaisePropertyChanged("Username");
            }
        }

        public string Password {
            get {
                return _Password;
            }
            set {
                _Password = value;
                RaisePropertyChanged("Password");
            }
        }

        public bool CredentialValid {
            get {
                return _CredentialValid;
            }
            set {
                _CredentialValid = value;
            }
        }

        public bool IsBypassed {
            get {
                return _IsBypassed;
            }
            set {
                _IsBypassed = value;
            }
        }

        public ConnectionType ConnectType {
            get {
                return _ConnectType;
            }
            set {
                _ConnectType = value;
                RaisePropertyChanged("ConnectType");
            }
        }

        /// <summary>
        /// The setter recalculates SortedPlogs. The constructor forces this off for devices without
        /// plog support.
        /// </summary>
        public bool IncludePlogs {
            get {
                return _IncludePlogs;
            }
            set {
                _IncludePlogs = value;
                CalcSortedPlogs();
                RaisePropertyChanged("IncludePlogs");
            }
        }

        public bool IncludeUc2Logs {
            get {
                return _IncludeUc2Logs;
            }
            set {
                _IncludeUc2Logs = value;
                RaisePropertyChanged("IncludeUc2Logs");
            }
        }

        public int SortedPlogs {
            get {
                return _SortedPlogs;
            }
            set {
                _SortedPlogs = value;
                RaisePropertyChanged("SortedPlogs");
            }
        }

        public string StartStopText {
            get {
                return _StartStopText;
            }
            set {
                _StartStopText = value;
                RaisePropertyChanged("StartStopText");
            }
        }

        /// <summary>
        /// The setter also announces NotInProgress, because that property is computed from this one
        /// and has no setter to raise its own change.
        /// </summary>
        public bool InProgress {
            get {
                return _InProgress;
            }
            private set {
                _InProgress = value;
                RaisePropertyChanged("InProgress");
                RaisePropertyChanged("NotInProgress");
            }
        }

        public bool NotInProgress {
            get {
                return !InProgress;
            }
        }

        public bool IsComplete {
            get {
                return _IsComplete;
            }
            private set {
                _IsComplete = value;
                RaisePropertyChanged("IsComplete");
            }
        }

        public bool IsQueued {
            get {
                return _IsQueued;
            }
            private set {
                _IsQueued = value;
                RaisePropertyChanged("IsQueued");
            }
        }

        public bool EnableStartStop {
            get {
                return _EnableStartStop;
            }
            private set {
                _EnableStartStop = value;
                RaisePropertyChanged("EnableStartStop");
            }
        }

        public bool EnableAvf {
            get {
                return _EnableAvf;
            }
            private set {
                _EnableAvf = value;
                RaisePropertyChanged("EnableAvf");
            }
        }

        public bool EnablePlog {
            get {
                return _EnablePlog;
            }
            private set {
                _EnablePlog = value;
                RaisePropertyChanged("EnablePlog");
            }
        }

        public bool EnableFirmwareLog {
            get {
                return _EnableFirmwareLog;
            }
            private set {
                _EnableFirmwareLog = value;
                RaisePropertyChanged("EnableFirmwareLog");
            }
        }

        public CommandLoader CommandLoader {
            get {
                return _CommandLoader;
            }
            private set {
                _CommandLoader = value;
                RaisePropertyChanged("CommandLoader");
            }
        }

        public string ResultsLocation { get; set; }

        /// <summary>
        /// Runs once before the first use of the class, capturing the version and sizing the shared
        /// semaphore.
        /// </summary>
        static InfoTask() {
            V = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            TaskSemaphore = new System.Threading.SemaphoreSlim(MiveLor.Helpers.AutoDiscover.StaticUtils.ConcurrentTasksLimit);
        }

        /// <summary>
        /// Loads the command list for the model and then derives the capabilities. The
        /// CalcSortedPlogs call below does nothing because DeviceCapabilities is still null; the
        /// later assignment through the property setter computes it. Credentials default from the
        /// capabilities, CTP replaces SSH when SSH is unsupported, and plogs are turned off when
        /// unsupported.
        /// </summary>
        public InfoTask(MiveLor.Helpers.AutoDiscover.DiscoveredDevice Device) {
            this.Device = Device;
            ErrorLog = new ErrorLogger();
            string resource = CommandManager.GetResourceFromDevice(Device.ModelName);
            this.CommandLoader.LoadResource(resource);
            CalcSortedPort();
            CalcSortedPlogs();
            this.DeviceCapabilities = DeviceInfo.GetDeviceCapabilities(Device);
            Username = this.DeviceCapabilities.DefaultUsername;
            Password = this.DeviceCapabilities.DefaultPassword;
            if (!this.DeviceCapabilities.SupportsSsh) {
                ConnectType = ConnectionType.UseCtp;
            }
            if (!this.DeviceCapabilities.SupportsPlogs) {
                IncludePlogs = false;
            }
            if (this.DeviceCapabilities.SupportsUc2Logs) {
                IncludeUc2Logs = true;
            }
            ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ServerVerification);
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            ServicePointManager.Expect100Continue = false;
            // The handler's own cookie container keeps the HTTPS login session between
            // AuthenticateHttps and DownloadAvfLog. It is separate from CookieTin, which the UC2
            // requests use.
            Handler = new System.Net.Http.HttpClientHandler();
            Handler.CookieContainer = new CookieContainer();
            // HttpClient is always null in a new instance, so this check always creates the client
            // here.
            if (HttpClient == null) {
                HttpClient = new System.Net.Http.HttpClient(Handler);
            }
        }

        /// <summary>
        /// Runs on a new thread so the caller returns at once. A blank username logs an error and
        /// completes the task; otherwise the work is handed to a further thread through
        /// StartUc2Commands. Unlike StartStop, this path takes no TaskSemaphore slot.
        /// </summary>
        public void StartUc2() {
            Thread worker = new Thread(() => {
                ErrorLog.Clear();
                if (string.IsNullOrWhiteSpace(Username)) {
                    ErrorLog.Add(new ArgumentException("Username must be specified", "Username"), "Error Connecting", Device.IpAddress.ToString());
                    SetComplete(true);
                    return;
                }
                SetProgress(true);
                SetComplete(false);
                try {
                    StartStopText = "Stop";
                    Progress.Value = 0d;
                    Progress.LabelText = "Queued";
                } catch (OperationCanceledException) {
                    StartStopText = "Start";
                    Progress.LabelText = string.Empty;
                    Progress.Value = 0d;
                    SetProgress(false);
                    SetComplete(true);
                    return;
                }
                StartStopText = "Connecting";
                StartUc2Commands(null);
            });
            worker.Start();
        }

        /// <summary>
        /// Acts as a toggle that depends on state: a connected session is disconnected, a queued
        /// task has its wait cancelled, and an idle task is validated and started. All of it runs
        /// on a new thread because the semaphore wait and Connect can block.
        /// </summary>
        public void StartStop() {
            Thread worker = new Thread(() => {
                // Disconnecting ends the run. Setting the Got flags to true stops RunCommandList
                // from chaining a plog download when its loop exits.
                if (DeviceConnection?.IsConnected ?? false) {
                    DeviceConnection.Disconnect();
                    CancelSource?.Cancel();
                    GotPlogs = true;
                    GotAvf = true;
                    GotFirmwareLog = true;
                    return;
                }
                // CancelSource is non-null only while another StartStop thread sits in
                // TaskSemaphore.Wait. Cancelling it makes that wait throw
                // OperationCanceledException, and that thread then resets the UI.
                if (CancelSource != null) {
                    CancelSource.Cancel();
                    return;
                }
                ErrorLog.Clear();
                // A blank username ends the task at once as complete, with no error logged.
                if (string.IsNullOrWhiteSpace(Username)) {
                    SetComplete(true);
                    return;
                }
                // Checked only when a custom port is in use. Values from 1 to 65535 inclusive
                // pass, so 0 or 70000 log an error and complete the task.
                if (UseCustomPort) {
                    if (CustomPort > 65535 || CustomPort < 1) {
                        ErrorLog.Add(new ArgumentException("Invalid Custom Port", "CustomPort"), "Error Connecting", Device.IpAddress.ToString());
                        SetComplete(true);
                        return;
                    }
                }
                SetProgress(true);
                SetComplete(false);
                try {
                    StartStopText = "Stop";
                    Progress.Value = 0d;
                    Progress.LabelText = "Queued";
                    IsQueued = true;
                    // Any earlier token source is disposed before a new one is created for this
                    // wait.
                    CancelSource?.Dispose();
                    CancelSource = new CancellationTokenSource();
                    // Blocks until a slot in the shared semaphore frees up or a later StartStop
                    // call cancels this token.
                    TaskSemaphore.Wait(CancelSource.Token);
                    HaveSemaphore = true;
                } catch (OperationCanceledException) {
                    StartStopText = "Start";
                    Progress.LabelText = string.Empty;
                    Progress.Value = 0d;
                    SetProgress(false);
                    SetComplete(true);
                    IsQueued = false;
                    return;
                } finally {
                    // This finally runs on both outcomes. Once a slot is held, CancelSource is
                    // null again, so a later StartStop call takes the connected or idle branch
                    // rather than the cancel branch.
                    CancelSource?.Dispose();
                    CancelSource = null;
                    IsQueued = false;
                }
                StartStopText = "Connecting";
                // The capabilities are read again here, so a device without SSH is switched to CTP
                // even if ConnectType was changed to SSH after construction.
                DeviceCapabilities capabilities = DeviceInfo.GetDeviceCapabilities(Device);
                if (!capabilities.SupportsSsh) {
                    ConnectType = ConnectionType.UseCtp;
                }
                switch (ConnectType) {
                    case ConnectionType.UseCtp:
                        // CTP defaults to port 41795 and SSH to port 22 unless a custom port is
                        // set. Any other ConnectType returns without connecting.
                        DeviceConnection = new CtpConnection(Device.IpAddress.ToString(), UseCustomPort ? CustomPort : 41795, Username, Password);
                        break;
                    case ConnectionType.UseSsh:
                        DeviceConnection = new SshConnection(Device.IpAddress.ToString(), UseCustomPort ? CustomPort : 22, Username, Password);
                        break;
                    default:
                        return;
                }
                // All three flags follow SupportsPlogs. A device without plog support starts with
                // them true, so no plog download is chained after its command list.
                GotPlogs = !capabilities.SupportsPlogs;
                GotAvf = !capabilities.SupportsPlogs;
                GotFirmwareLog = !capabilities.SupportsPlogs;
                // The handlers are attached before Connect so they are in place when it reports a
                // result, an error or data.
                DeviceConnection.OnConnection += DeviceConnection_OnConnection;
                DeviceConnection.OnError += DeviceConnection_OnError;
                DeviceConnection.OnDataReceived += DeviceConnection_OnDataReceived;
                DeviceConnection.Connect();
            });
            worker.Start();
        }

        /// <summary>
        /// Any connection error is logged and the task is marked complete, which through
        /// SetComplete also writes the error-log file.
        /// </summary>
        private void DeviceConnection_OnError(object sender, ErrorEventArgs e) {
            ErrorLog.Add(e.Exception, e.Note, e.IpAddress);
            SetComplete(true);
        }

        /// <summary>
        /// Updates InProgress and passes the new state to OnTaskProgress listeners.
        /// </summary>
        private void SetProgress(bool State) {
            InProgress = State;
            OnTaskProgress?.Invoke(this, new ProgressEventArgs(InProgress));
        }

        /// <summary>
        /// Passing false only clears IsComplete. Passing true fills the progress bar and picks the
        /// label, with errors taking precedence over bypassed; it writes the error log when errors
        /// exist and raises OnTaskComplete. Several paths call this more than once per run, so
        /// listeners can receive repeated completion events.
        /// </summary>
        public void SetComplete(bool State) {
            IsComplete = State;
            if (State) {
                Progress.Value = Progress.Max;
                if (ErrorLog.HasErrors) {
                    Progress.LabelText = Device.ModelName + " Log Gathering Complete - Errors Present";
                    // Written as indented JSON to ErrorLog_<hostname>-<ip>-<yyyyMMddTHHmmss>.txt
                    // in GV.ResultsLocation.
                    System.IO.File.WriteAllText(System.IO.Path.Combine(GV.ResultsLocation, string.Format("ErrorLog_{0}-{1}-{2}.txt", Device.Hostname, Device.IpAddress, DateTime.Now.ToString("yyyyMMddTHHmmss"))), Newtonsoft.Json.JsonConvert.SerializeObject(ErrorLog, Newtonsoft.Json.Formatting.Indented));
                } else if (IsBypassed) {
                    Progress.LabelText = Device.ModelName + " Log Gathering Bypassed";
                } else {
                    Progress.LabelText = Device.ModelName + " Log Gathering Complete";
                }
                OnTaskComplete?.Invoke(this, new CompleteEventArgs(IsComplete));
            }
        }

        /// <summary>
        /// Custom ports map to the port itself and default-port tasks to 100000 plus CustomPort, so
        /// for ports up to 65535 every custom-port task sorts before every default one. For
        /// example, custom port 2222 gives 2222, and a task not using a custom port with CustomPort
        /// 0 gives 100000.
        /// </summary>
        private void CalcSortedPort() {
            SortedPort = (UseCustomPort ? 0 : 100000) + CustomPort;
        }

        /// <summary>
        /// Sort key from 0 to 2: one point for device plog support and one for IncludePlogs. For
        /// example, supported and included gives 2, and supported but excluded gives 1. It is
        /// skipped while DeviceCapabilities is null.
        /// </summary>
        private void CalcSortedPlogs() {
            if (this.DeviceCapabilities != null) {
                SortedPlogs = (this.DeviceCapabilities.SupportsPlogs ? 1 : 0) + (IncludePlogs ? 1 : 0);
            }
        }

        /// <summary>
        /// On connect, arms a 5-second timer so the initial prompt wait ends even if no prompt
        /// arrives, then starts the command thread. On disconnect, clears the session and frees
        /// this task's semaphore slot. It also calls the timeout handler directly, so a command
        /// thread blocked on DelimiterEvent wakes at once instead of waiting for its timer.
        /// </summary>
        private void DeviceConnection_OnConnection(object sender, ConnectEventArgs e) {
            if (e.IsConnected) {
                StartStopText = "Stop";
                SetProgress(true);
                RxTimeoutStart(5000L);
                StartCommandList(null);
                return;
            }
            StartStopText = "Start";
            DeviceConnection = null;
            SetProgress(false);
            if (HaveSemaphore) {
                TaskSemaphore.Release();
            }
            if (RepeatTimer != null) {
                RepeatTimer.Change(Timeout.Infinite, Timeout.Infinite);
                RepeatTimer.Dispose();
                RepeatTimer = null;
            }
            if (TimeoutTimer != null) {
                RxTimeoutExpired(null);
            }
        }

        /// <summary>
        /// Each chunk is appended to the transcript. The rule for the current command then either
        /// finishes the reply (stop the timer and signal) or lets it continue by rearming the timer
        /// with the command's timeout, so silence for that long ends it.
        /// </summary>
        private void DeviceConnection_OnDataReceived(object sender, DataEventArgs e) {
            RxData += StringSearchOptions.StringExtensions.ToHex(e.Data);
            // Before the first command, a trailing prompt of ">" or "> " ends the wait; otherwise
            // each chunk extends the wait by 5 seconds.
            if (LastCommand == null) {
                if (RxData.EndsWith(">") || RxData.EndsWith("> ")) {
                    RxTimeoutCancel();
                    return;
                }
                RxTimeoutStart(5000L);
                return;
            }
            // The last command in the list never ends on a prompt. Its reply closes only when its
            // timeout runs out after the last chunk.
            if (this.CommandLoader.IsLastCommand(LastCommand)) {
                RxTimeoutStart(LastCommand.Timeout);
                return;
            }
            // A delay step ignores incoming data and leaves the timer armed by RunCommandList to
            // end it.
            if (LastCommand.Cmd == "{DELAY}") {
                return;
            }
            // For RCON commands the end marker is a trimmed transcript ending in ">[FBh]". CRLFs
            // are then appended until the text ends in a blank line. For example, text ending in
            // ">[FBh]" gains two CRLFs, and text ending in ">[FBh]\r\n" gains one.
            if (LastCommand.Cmd.ToUpper().StartsWith("RCON ")) {
                if (RxData.Trim().EndsWith(">[FBh]")) {
                    while (!RxData.EndsWith("\r\n\r\n")) {
                        RxData += "\r\n";
                    }
                    RxTimeoutCancel();
                    return;
                }
                RxTimeoutStart(LastCommand.Timeout);
                return;
            }
            // These commands do not end on a prompt. Each chunk restarts the timer, so the reply
            // lasts until the device stays quiet for the command's timeout.
            if (LastCommand.Cmd.ToUpper().StartsWith("RFRCON ")) {
                RxTimeoutStart(LastCommand.Timeout);
                return;
            }
            if (LastCommand.Cmd.ToUpper().StartsWith("CPULOAD")) {
                RxTimeoutStart(LastCommand.Timeout);
                return;
            }
            if (LastCommand.Cmd.ToUpper().StartsWith("ERR ")) {
                RxTimeoutStart(LastCommand.Timeout);
                return;
            }
            if (LastCommand.Cmd.ToUpper().StartsWith("REPORTGWTABLE DEBUGLINK")) {
                RxTimeoutStart(LastCommand.Timeout);
                return;
            }
            // Any other non-empty command ends on a trailing prompt. An empty command does nothing
            // here, which leaves the timer from RunCommandList running.
            if (!string.IsNullOrEmpty(LastCommand.Cmd)) {
                if (RxData.EndsWith(">") || RxData.EndsWith("> ")) {
                    RxTimeoutCancel();
                    return;
                }
                RxTimeoutStart(LastCommand.Timeout);
            }
        }

        /// <summary>
        /// Timer callback, which the disconnect handler also calls directly. It stops the timer and
        /// releases the waiting command thread.
        /// </summary>
        private void RxTimeoutExpired(object state) {
            TimeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
            DelimiterEvent.Set();
        }

        /// <summary>
        /// Same effect as expiry, used when a prompt shows that the reply is complete.
        /// </summary>
        private void RxTimeoutCancel() {
            TimeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
            DelimiterEvent.Set();
        }

        /// <summary>
        /// Resets the event first so that an earlier signal cannot end the new wait. It then rearms
        /// the existing timer or creates it once; a period of -1 makes it fire only once.
        /// </summary>
        private void RxTimeoutStart(long DueTime) {
            DelimiterEvent.Reset();
            if (TimeoutTimer != null) {
                TimeoutTimer.Change(DueTime, -1L);
                return;
            }
            TimeoutTimer = new Timer(RxTimeoutExpired, null, DueTime, -1L);
        }

        /// <summary>
        /// Runs the command list on its own thread so the connection callback returns promptly.
        /// </summary>
        private void StartCommandList(object state) {
            CommandThread = new Thread(RunCommandList);
            CommandThread.Start();
        }

        /// <summary>
        /// Builds the header, then sends each enabled command in order while connected and waits
        /// for each reply. Progress is measured with GetElapsedTime against TotalTime rather than
        /// by command count. Afterwards it disconnects, saves the transcript, and either chains a
        /// plog download or marks the task complete.
        /// </summary>
        private void RunCommandList(object state) {
            RxData = string.Format("Crestron Flex Information Tool v{0} Results\r\n", BuildVersion);
            RxData += string.Format("Started at {0} {1}\r\n", DateTime.Now, TimeZone.CurrentTimeZone.IsDaylightSavingTime(DateTime.Now) ? TimeZone.CurrentTimeZone.DaylightName : TimeZone.CurrentTimeZone.StandardName);
            RxData += string.Format("Using {1} Command List: {0}\r\n\r\n", this.CommandLoader.CommandListPath, this.CommandLoader.IsBuiltIn ? "Built-In" : "Custom");
            RxData = RxData + "Discovered Device Info:" + Environment.NewLine;
            if (Device != null) {
                RxData = RxData + Device.GetDeviceSummary() + Environment.NewLine;
            } else {
                RxData = RxData + "Device Discovery Failed" + Environment.NewLine;
            }
            Progress.IsVisible = true;
            Progress.LabelText = string.Empty;
            Progress.Value = 0d;
            Progress.Max = this.CommandLoader.TotalTime;
            CommandResultLocation.Clear();
            try {
                // Keeps Windows from sleeping while the list runs. The finally block sets
                // ES_CONTINUOUS alone, which drops that requirement.
                MiveLor.Helpers.AutoDiscover.NativeMethods.SetThreadExecutionState(MiveLor.Helpers.AutoDiscover.EXECUTION_STATE.ES_CONTINUOUS | MiveLor.Helpers.AutoDiscover.EXECUTION_STATE.ES_SYSTEM_REQUIRED);
                EnableAvf = false;
                EnablePlog = false;
                if (DeviceConnection != null && DeviceConnection.IsConnected) {
                    // An empty send makes the device print its prompt, which the data handler uses
                    // to end the initial wait.
                    DeviceConnection.SendData("");
                }
                // Released by the first prompt or by the 5-second timer armed in the connect
                // handler.
                DelimiterEvent.WaitOne();
                CommandListStopwatch.Restart();
                int index = 0;
                // index runs from 0 to TotalCommands minus 1 and ends equal to TotalCommands,
                // which feeds the final progress value.
                for (; index <= this.CommandLoader.TotalCommands - 1; index++) {
                    LastCommand = this.CommandLoader.GetCommand(index);
                    if (LastCommand != null && LastCommand.Enabled) {
                        if (DeviceConnection != null && DeviceConnection.IsConnected) {
                            OnCommandSent?.Invoke(this, new CommandSentEventArgs(index, this.CommandLoader.CommandList[index]));
                            // The offset is taken before the banner is added, so it points at the
                            // banner line.
                            CommandResultLocation.Add(index, RxData.Length);
                            RxData += string.Format("========== {0} ==========\r\n", LastCommand.Cmd);
                            Progress.LabelText = string.Format("Command: {0}", LastCommand.Cmd);
                            Progress.Value = this.CommandLoader.GetElapsedTime(index);
                            if (!LastCommand.HasSublist) {
                                RxTimeoutStart(LastCommand.Timeout);
                                // A delay still arms its timeout and waits, so it pauses for
                                // exactly that timeout without sending anything.
                                if (LastCommand.Cmd != "{DELAY}") {
                                    DeviceConnection.SendData(LastCommand.Cmd);
                                }
                                DelimiterEvent.WaitOne();
                            } else {
                                // Each sublist item gets its own banner, timeout and wait, and the
                                // loop stops early if the session drops. Progress stays at the
                                // parent command's elapsed time throughout.
                                foreach (Command subCommand in LastCommand.GetSublist()) {
                                    RxData += string.Format("-========= {0} =========-\r\n", subCommand.Cmd);
                                    Progress.LabelText = string.Format("Command: {0}", subCommand.Cmd);
                                    Progress.Value = this.CommandLoader.GetElapsedTime(index);
                                    if (DeviceConnection == null || !DeviceConnection.IsConnected) {
                                        break;
                                    }
                                    RxTimeoutStart(subCommand.Timeout);
                                    DeviceConnection.SendData(subCommand.Cmd);
                                    DelimiterEvent.WaitOne();
                                }
                            }
                        } else if (RepeatTimer != null) {
                            RepeatTimer.Change(Timeout.Infinite, Timeout.Infinite);
                            RepeatTimer.Dispose();
                            RepeatTimer = null;
                        }
                    }
                }
                // Clearing LastCommand puts the data handler back into prompt-only mode for
                // anything that arrives after the list.
                LastCommand = null;
                Progress.Value = this.CommandLoader.GetElapsedTime(index);
                CommandListStopwatch.Stop();
                if (DeviceConnection != null) {
                    DeviceConnection.Disconnect();
                }
            } catch {
            } finally {
                // Runs even when the loop throws, re-enabling the buttons and letting the system
                // sleep again.
                EnableAvf = true;
                EnablePlog = true;
                MiveLor.Helpers.AutoDiscover.NativeMethods.SetThreadExecutionState(MiveLor.Helpers.AutoDiscover.EXECUTION_STATE.ES_CONTINUOUS);
            }
            // The transcript is saved whether the run finished or was cut short.
            WriteFile();
            // Plogs are fetched only when the user wants them and no earlier step has marked them
            // done. GotPlogs is already true for unsupported devices and after a manual stop.
            if (IncludePlogs) {
                if (!GotPlogs) {
                    PlogThread = new Thread(DownloadPlogs);
                    PlogThread.Start();
                } else {
                    SetComplete(true);
                }
            } else {
                SetComplete(true);
            }
        }

        /// <summary>
        /// The file is named hostname_ip_yyyy-MM-dd_HH.mm.ss.log under GV.ResultsLocation. A write
        /// failure is recorded in ErrorLog instead of thrown, so callers carry on.
        /// </summary>
        private void WriteFile() {
            string filePath = string.Format("{0}\\{1}_{2}_{3}.log", GV.ResultsLocation, Device.Hostname, Device.IpAddress, DateTime.Now.ToString("yyyy-MM-dd_HH.mm.ss"));
            try {
                System.IO.File.WriteAllText(filePath, RxData);
            } catch (Exception ex) {
                ErrorLog.Add(ex, string.Format("Error Writing File: {0}", filePath), Device.IpAddress.ToString());
            }
        }

        /// <summary>
        /// Integer division followed by adding one: TotalTime 150000 gives 3, 59999 gives 1 and 0
        /// gives 1.
        /// </summary>
        private int GetMinimumRepeat() {
            return this.CommandLoader.TotalTime / 60000 + 1;
        }

        /// <summary>
        /// Like StartCommandList, this runs the UC2 sequence on a separate thread.
        /// </summary>
        private void StartUc2Commands(object state) {
            Uc2CommandThread = new Thread(RunUc2Commands);
            Uc2CommandThread.Start();
        }

        /// <summary>
        /// Logs in over HTTPS, fetches four status documents and writes a transcript of their
        /// summaries. Progress.Max is 8, and each step moves the bar forward by one. Every failure
        /// path ends in the finally block, which marks the task complete.
        /// </summary>
        private void RunUc2Commands(object state) {
            UC2DeviceInfo uc2 = new UC2DeviceInfo();
            SetProgress(true);
            Progress.Value = 0d;
            Progress.LabelText = "Gathering UC-2 command results";
            Progress.IsVisible = true;
            Progress.Max = 8d;
            try {
                MiveLor.Helpers.AutoDiscover.NativeMethods.SetThreadExecutionState(MiveLor.Helpers.AutoDiscover.EXECUTION_STATE.ES_CONTINUOUS | MiveLor.Helpers.AutoDiscover.EXECUTION_STATE.ES_SYSTEM_REQUIRED);
                // Login is challenge-response. The device supplies a realm and a random value; a
                // secret comes from the base MAC, a derived key from the password and the random
                // value, and an HMAC-SHA256 from the two. The string "user:realm:hmac" is passed
                // through GetSecret and sent as the Secret parameter. Uc2HTTPConnect stores the
                // returned cookies and XSRF header for the later calls.
                LoginRealmRand realmRand = uc2.GetRealmRand(Uc2HTTPConnect(string.Format("https://{0}/manager?action=loginrealm", Device.IpAddress)));
                // A missing MAC or an empty realm skips the login and every query.
                if (!string.IsNullOrEmpty(Device.BaseMacAddress) && !string.IsNullOrEmpty(realmRand.Realm)) {
                    string macSecret = uc2.GetSecret(Device.BaseMacAddress);
                    string derivedKey = uc2.GetDK(Password, realmRand.Rand);
                    string hmac = uc2.GetHmacSha256(macSecret, derivedKey);
                    string credential = Username + ":" + realmRand.Realm + ":" + hmac;
                    string loginUrl = string.Format("https://{0}/manager?action=login&Username={1}&Secret={2}&t=sha&format=json&jsoncallback=", Device.IpAddress, Username, uc2.GetSecret(credential));
                    LoginAuthResponse loginResponse = uc2.LoginAuthorization(Uc2HTTPConnect(loginUrl));
                    if (loginResponse != null) {
                        // Only the exact message "authentication accepted" lets the queries run.
                        if (loginResponse.msg == "authentication accepted") {
                            string deviceStatusUrl = string.Format("https://{0}/manager?action=get-device-status", Device.IpAddress);
                            DeviceStatus deviceStatus = uc2.GetDeviceStatus(Uc2HTTPConnect(deviceStatusUrl));
                            // The status values are copied onto Device before the header is built,
                            // so GetDeviceSummary includes the serial number, firmware and
                            // hostname.
                            Device.SerialNumber = deviceStatus.Data.SerialNumber;
                            Device.Firmware = deviceStatus.Data.FirmwareVersion;
                            Progress.Value = 1d;
                            string networkStatusUrl = string.Format("https://{0}/manager?action=get-network-status", Device.IpAddress);
                            NetworkStatus networkStatus = uc2.GetNetworkStatus(Uc2HTTPConnect(networkStatusUrl));
                            Device.Hostname = networkStatus.Data.Hostname;
                            Progress.Value = 2d;
                            string timeInfoUrl = string.Format("https://{0}/manager?action=get-system-time-info", Device.IpAddress);
                            TimeDateInfo timeDateInfo = uc2.GetTimeDateInfo(Uc2HTTPConnect(timeInfoUrl));
                            Progress.Value = 3d;
                            string systemSetupUrl = string.Format("https://{0}/manager?action=get-systemsetup-info", Device.IpAddress);
                            SystemSetup systemSetup = uc2.GetSystemSetupInfo(Uc2HTTPConnect(systemSetupUrl));
                            Progress.Value = 4d;
                            // The header is rebuilt from scratch, which discards any earlier
                            // transcript. It names a fixed command list file rather than
                            // CommandListPath.
                            RxData = string.Format("Crestron Flex Information Tool v{0} Results\r\n", BuildVersion);
                            RxData += string.Format("Started at {0} {1}\r\n", DateTime.Now, TimeZone.CurrentTimeZone.IsDaylightSavingTime(DateTime.Now) ? TimeZone.CurrentTimeZone.DaylightName : TimeZone.CurrentTimeZone.StandardName);
                            RxData += string.Format("Using {0} Command List: Commands_UC2.txt\r\n\r\n", this.CommandLoader.IsBuiltIn ? "Built-In" : "Custom");
                            RxData = RxData + "Discovered Device Info:" + Environment.NewLine;
                            if (Device != null) {
                                RxData = RxData + Device.GetDeviceSummary() + Environment.NewLine;
                            } else {
                                RxData = RxData + "Device Discovery Failed" + Environment.NewLine;
                            }
                            // Each section is added only when its document parsed to a non-null
                            // object.
                            if (timeDateInfo != null) {
                                RxData += "========== Time/Date ==========\r\n";
                                RxData = RxData + uc2.GetTimeDateSummary(timeDateInfo.Data) + Environment.NewLine;
                            }
                            Progress.Value = 5d;
                            if (deviceStatus != null) {
                                RxData += "========== Version Info ==========\r\n";
                                RxData = RxData + uc2.GetVersionSummary(deviceStatus.Data) + Environment.NewLine;
                            }
                            Progress.Value = 6d;
                            if (networkStatus != null) {
                                RxData += "========== Network Info ==========\r\n";
                                RxData = RxData + uc2.GetNetworkSummary(networkStatus.Data) + Environment.NewLine;
                            }
                            Progress.Value = 7d;
                            if (systemSetup != null) {
                                RxData += "========== AutoUpdate Status ==========\r\n";
                                RxData = RxData + uc2.GetAUpdateSummary(systemSetup.Data) + Environment.NewLine;
                            }
                            Progress.Value = 8d;
                            WriteFile();
                        }
                    }
                }
            } catch (Exception ex) {
                ErrorLog.Add(ex, "Error gathering UC2 command results", Device.IpAddress.ToString());
            } finally {
                // This finally always runs, so the task is marked complete even on failure. The
                // steps after it may mark it complete again.
                MiveLor.Helpers.AutoDiscover.NativeMethods.SetThreadExecutionState(MiveLor.Helpers.AutoDiscover.EXECUTION_STATE.ES_CONTINUOUS);
                EnableStartStop = true;
                SetProgress(false);
                SetComplete(true);
            }
            // Runs after the finally block and outside the try, so the current RxData is saved
            // even when the login failed.
            WriteFile();
            // The log download starts only when it is enabled and not already fetched. When it is
            // disabled, the task is completed again here.
            if (IncludeUc2Logs) {
                if (!GotUc2Logs) {
                    Uc2LogThread = new Thread(DownloadUc2Logs);
                    Uc2LogThread.Start();
                }
            } else {
                SetComplete(true);
            }
        }

        /// <summary>
        /// Public entry point for a manual plog download outside a command run. It uses its own
        /// thread so the caller is not blocked by the mutex or the SFTP transfer.
        /// </summary>
        public void DownloadAll() {
            PlogThread = new Thread(DownloadPlogs);
            PlogThread.Start();
        }

        /// <summary>
        /// Waits for SftpMutex, connects over SFTP with the session credentials, and copies any
        /// root plog or logs directories into a temp folder. It then zips them into the results
        /// folder and deletes the temp copy. GotPlogs is set only on success; the finally block
        /// always completes the task and releases the mutex.
        /// </summary>
        private void DownloadPlogs() {
            bool hasMutex = SftpMutex.WaitOne();
            try {
                MiveLor.Helpers.AutoDiscover.NativeMethods.SetThreadExecutionState(MiveLor.Helpers.AutoDiscover.EXECUTION_STATE.ES_CONTINUOUS | MiveLor.Helpers.AutoDiscover.EXECUTION_STATE.ES_SYSTEM_REQUIRED);
                SetProgress(true);
                EnablePlog = false;
                EnableStartStop = false;
                // A custom port is used only when it lies between 1 and 65534; otherwise port 22
                // is used, whatever the ConnectType.
                Renci.SshNet.SftpClient client = UseCustomPort && CustomPort > 0 && CustomPort < 65535 ? new Renci.SshNet.SftpClient(Device.IpAddress.ToString(), CustomPort, Username, Password) : new Renci.SshNet.SftpClient(Device.IpAddress.ToString(), 22, Username, Password);
                // Each SFTP operation gives up after 5 seconds.
                client.OperationTimeout = TimeSpan.FromSeconds(5d);
                client.Connect();
                // Names match case-insensitively, so "PLOG", "plog" and "Logs" all qualify. The
                // query is lazy and is evaluated over the listing already fetched.
                IEnumerable<Renci.SshNet.Sftp.SftpFile> logDirectories = client.ListDirectory("/").Where(entry => entry.IsDirectory && (entry.Name.ToLower() == "plog" || entry.Name.ToLower() == "logs"));
                string tempDirectory = GV.GetTempDirectory();
                foreach (Renci.SshNet.Sftp.SftpFile directory in logDirectories) {
                    // With more than one matching directory, each goes into its own subfolder so
                    // that files with the same name do not collide. A single match is copied
                    // straight into the temp root.
                    if (logDirectories.Count() > 1) {
                        DownloadDirectory(client, "/" + directory.Name, tempDirectory + "\\" + directory.Name);
                    } else {
                        DownloadDirectory(client, "/" + directory.Name, tempDirectory);
                    }
                }
                // The zip is named hostname_ip_PLogs_timestamp.zip. CreateFromDirectory throws if
                // that file already exists, and the catch block logs the error.
                string zipPath = string.Format("{0}\\{1}_{2}_PLogs_{3}.zip", GV.ResultsLocation, Device.Hostname, Device.IpAddress, DateTime.Now.ToString("yyyy-MM-dd_HH.mm.ss"));
                System.IO.Compression.ZipFile.CreateFromDirectory(tempDirectory, zipPath);
                System.IO.Directory.Delete(tempDirectory, true);
                client.Disconnect();
                GotPlogs = true;
            } catch (Exception ex) {
                ErrorLog.Add(ex, "Error Getting PLOGS", Device.IpAddress.ToString());
            } finally {
                MiveLor.Helpers.AutoDiscover.NativeMethods.SetThreadExecutionState(MiveLor.Helpers.AutoDiscover.EXECUTION_STATE.ES_CONTINUOUS);
                EnablePlog = true;
                EnableStartStop = true;
                SetProgress(false);
                SetComplete(true);
                if (hasMutex) {
                    SftpMutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Logs in the same way as RunUc2Commands, asks the device to prepare a log archive, then
        /// starts an asynchronous download into the results folder. DownloadFileAsync returns at
        /// once, so the finally block marks the task complete while the transfer may still be
        /// running. The progress and completion handlers carry on from there.
        /// </summary>
        private void DownloadUc2Logs() {
            UC2DeviceInfo uc2 = new UC2DeviceInfo();
            SetProgress(true);
            EnablePlog = false;
            Progress.LabelText = "Downloading UC-2 Logs";
            Progress.Value = 0d;
            Progress.Max = 100d;
            try {
                MiveLor.Helpers.AutoDiscover.NativeMethods.SetThreadExecutionState(MiveLor.Helpers.AutoDiscover.EXECUTION_STATE.ES_CONTINUOUS | MiveLor.Helpers.AutoDiscover.EXECUTION_STATE.ES_SYSTEM_REQUIRED);
                LoginRealmRand realmRand = uc2.GetRealmRand(Uc2HTTPConnect(string.Format("https://{0}/manager?action=loginrealm", Device.IpAddress)));
                if (Device.BaseMacAddress != string.Empty) {
                    // realmRand may be null here; the null-conditional turns that into a skipped
                    // login instead of an exception.
                    if (!string.IsNullOrEmpty(realmRand?.Realm)) {
                        string macSecret = uc2.GetSecret(Device.BaseMacAddress);
                        string derivedKey = uc2.GetDK(Password, realmRand.Rand);
                        string hmac = uc2.GetHmacSha256(macSecret, derivedKey);
                        string credential = Username + ":" + realmRand.Realm + ":" + hmac;
                        string loginUrl = string.Format("https://{0}/manager?action=login&Username={1}&Secret={2}&t=sha&format=json&jsoncallback=", Device.IpAddress, Username, uc2.GetSecret(credential));
                        LoginAuthResponse loginResponse = uc2.LoginAuthorization(Uc2HTTPConnect(loginUrl));
                        if (loginResponse != null) {
                            if (loginResponse.msg == "authentication accepted") {
                                string logRequestUrl = string.Format("https://{0}/manager?action=downloadgslog&logtype=0", Device.IpAddress);
                                DownloadResponse downloadResponse = uc2.GetLogFilename(Uc2HTTPConnect(logRequestUrl));
                                // A result of 0 comes with a file name, and the archive URL is
                                // built from that name relative to the device root.
                                if (downloadResponse != null && downloadResponse.result == 0) {
                                    string logUrl = string.Format("https://{0}/{1}", Device.IpAddress, downloadResponse.data.filename);
                                    string resultsLocation = GV.ResultsLocation;
                                    string fileNameFormat = "{0}_{1}_PLogs_{2}.tar.gz";
                                    string hostname = Device.Hostname;
                                    MiveLor.Helpers.AutoDiscover.ComparableIPAddress ipAddress = Device.IpAddress;
                                    DateTime now = DateTime.Now;
                                    // The archive is saved with the PLogs naming pattern and a
                                    // .tar.gz extension.
                                    string destinationPath = System.IO.Path.Combine(resultsLocation, string.Format(fileNameFormat, hostname, ipAddress, now.ToString("yyyy-MM-dd_HH.mm.ss")));
                                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => true;
                                    CookieAwareWebClient webClient = new CookieAwareWebClient();
                                    // Cookies from the last UC2 response are merged into CookieTin
                                    // and the XSRF header is sent again, so the download carries
                                    // the login session set up through Uc2HTTPConnect.
                                    foreach (Cookie cookie in CookieBakery) {
                                        CookieTin.Add(cookie);
                                    }
                                    webClient.CookieContainer = CookieTin;
                                    webClient.Headers.Add("X-CREST-XSRF-TOKEN", SessionHeader);
                                    webClient.DownloadFileCompleted += Uc2Client_DownloadFileCompleted;
                                    webClient.DownloadProgressChanged += Uc2Client_DownloadProgressChanged;
                                    webClient.DownloadFileAsync(new Uri(logUrl), destinationPath);
                                    // Set as soon as the download starts, not when it finishes.
                                    GotUc2Logs = true;
                                }
                            }
                        }
                    }
                }
            } catch (WebException ex) {
                // Only WebException is caught here; other exceptions leave the method after the
                // finally block runs.
                ErrorLog.Add(ex, "Error downloading UC2 Log files", Device.IpAddress.ToString());
            } finally {
                MiveLor.Helpers.AutoDiscover.NativeMethods.SetThreadExecutionState(MiveLor.Helpers.AutoDiscover.EXECUTION_STATE.ES_CONTINUOUS);
                EnablePlog = true;
                EnableStartStop = true;
                SetProgress(false);
                SetComplete(true);
            }
        }

        /// <summary>
        /// ProgressPercentage runs from 0 to 100, which matches the Max of 100 set before the
        /// download.
        /// </summary>
        private void Uc2Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) {
            Progress.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// On error the exception is logged and SetComplete is not called again. On success the
        /// task is completed and GotUc2Logs is confirmed.
        /// </summary>
        private void Uc2Client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs args) {
            if (args.Error != null) {
                ErrorLog.Add(args.Error, args.Error.ToString(), Device.IpAddress.ToString());
                return;
            }
            SetComplete(true);
            GotUc2Logs = true;
        }

        /// <summary>
        /// Synchronous GET that shares CookieTin and has a 5-second timeout. Each call replaces
        /// SessionHeader with the response's XSRF header, which is null when the header is absent,
        /// and replaces CookieBakery only when the response sets cookies. A WebException, which
        /// also covers non-success status codes, yields an empty string that goes on to the
        /// callers' parsers.
        /// </summary>
        private string Uc2HTTPConnect(string Url) {
            try {
                ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => true;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(Url));
                request.Method = "GET";
                request.CookieContainer = CookieTin;
                request.Timeout = 5000;
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                if (response.Cookies.Count > 0) {
                    CookieBakery = response.Cookies;
                }
                SessionHeader = response.Headers.Get("X-CREST-XSRF-TOKEN");
                string body = new System.IO.StreamReader(response.GetResponseStream()).ReadToEnd();
                response.Close();
                return body;
            } catch (WebException ex) {
                Console.WriteLine(ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// List.Contains compares whole strings, so each entry must equal the upper-cased model
        /// name exactly for the download to run.
        /// </summary>
        private void DownloadFirmwareLogs() {
            List<string> supportedModels = new List<string>(new string[] { "DM-MD64X64", "DM-MD128X128", "DMB-" });
            if (!supportedModels.Contains(Device.ModelName.ToUpper())) {
                return;
            }
            bool hasMutex = SftpMutex.WaitOne();
            try {
                MiveLor.Helpers.AutoDiscover.NativeMethods.SetThreadExecutionState(MiveLor.Helpers.AutoDiscover.EXECUTION_STATE.ES_CONTINUOUS | MiveLor.Helpers.AutoDiscover.EXECUTION_STATE.ES_SYSTEM_REQUIRED);
                SetProgress(true);
                EnableFirmwareLog = false;
                EnableStartStop = false;
                Renci.SshNet.SftpClient client = UseCustomPort && CustomPort > 0 && CustomPort < 65535 ? new Renci.SshNet.SftpClient(Device.IpAddress.ToString(), CustomPort, Username, Password) : new Renci.SshNet.SftpClient(Device.IpAddress.ToString(), 22, Username, Password);
                client.Connect();
                // Nothing is downloaded or zipped unless the root has a firmware directory and
                // that directory has entries.
                if (client.ListDirectory("/").Where(entry => entry.IsDirectory && entry.Name.ToLower() == "firmware").Count() > 0) {
                    // Keeps every file and every subdirectory except one named extracted in any
                    // case. "." and ".." pass this filter and are skipped in the loop below.
                    IEnumerable<Renci.SshNet.Sftp.SftpFile> firmwareEntries = client.ListDirectory("/Firmware").Where(entry => !entry.IsDirectory || !(entry.Name.ToLower() == "extracted"));
                    if (firmwareEntries.Count() > 0) {
                        string tempDirectory = GV.GetTempDirectory();
                        foreach (Renci.SshNet.Sftp.SftpFile entry in firmwareEntries) {
                            // Top-level files are saved flat into the temp folder, subdirectories
                            // are copied recursively into matching subfolders, and symbolic links
                            // are skipped.
                            if (!entry.IsDirectory && !entry.IsSymbolicLink) {
                                DownloadFile(client, entry, tempDirectory);
                            } else if (!entry.IsSymbolicLink && entry.Name != "." && entry.Name != "..") {
                                DownloadDirectory(client, "/Firmware/" + entry.Name, tempDirectory + "\\" + entry.Name);
                            }
                        }
                        string zipPath = string.Format("{0}\\{1}_{2}_FirmwareLogs_{3}.zip", GV.ResultsLocation, Device.Hostname, Device.IpAddress, DateTime.Now.ToString("yyyy-MM-dd_HH.mm.ss"));
                        System.IO.Compression.ZipFile.CreateFromDirectory(tempDirectory, zipPath);
                        System.IO.Directory.Delete(tempDirectory, true);
                    }
                }
                client.Disconnect();
            } catch (Exception ex) {
                ErrorLog.Add(ex, "Error Getting Firmware Logs", Device.IpAddress.ToString());
            } finally {
                MiveLor.Helpers.AutoDiscover.NativeMethods.SetThreadExecutionState(MiveLor.Helpers.AutoDiscover.EXECUTION_STATE.ES_CONTINUOUS);
                EnableFirmwareLog = true;
                EnableStartStop = true;
                // Unlike DownloadPlogs, this method does not call SetComplete.
                SetProgress(false);
                if (hasMutex) {
                    SftpMutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Same SFTP pattern as DownloadPlogs, here for a root rm directory and limited to the two
        /// listed models by exact upper-case name. It shares the plog button state and does not
        /// complete the task.
        /// </summary>
        private void DownloadRm() {
            List<string> supportedModels = new List<string>(new string[] { "CP4-R", "MC4-R" });
            if (!supportedModels.Contains(Device.ModelName.ToUpper())) {
                return;
            }
            bool hasMutex = SftpMutex.WaitOne();
            try {
                MiveLor.Helpers.AutoDiscover.NativeMethods.SetThreadExecutionState(MiveLor.Helpers.AutoDiscover.EXECUTION_STATE.ES_CONTINUOUS | MiveLor.Helpers.AutoDiscover.EXECUTION_STATE.ES_SYSTEM_REQUIRED);
                SetProgress(true);
                EnablePlog = false;
                EnableStartStop = false;
                Renci.SshNet.SftpClient client = UseCustomPort && CustomPort > 0 && CustomPort < 65535 ? new Renci.SshNet.SftpClient(Device.IpAddress.ToString(), CustomPort, Username, Password) : new Renci.SshNet.SftpClient(Device.IpAddress.ToString(), 22, Username, Password);
                client.Connect();
                IEnumerable<Renci.SshNet.Sftp.SftpFile> rmDirectories = client.ListDirectory("/").Where(entry => entry.IsDirectory && entry.Name.ToLower() == "rm");
                string tempDirectory = GV.GetTempDirectory();
                foreach (Renci.SshNet.Sftp.SftpFile directory in rmDirectories) {
                    if (rmDirectories.Count() > 1) {
                        DownloadDirectory(client, "/" + directory.Name, tempDirectory + "\\" + directory.Name);
                    } else {
                        DownloadDirectory(client, "/" + directory.Name, tempDirectory);
                    }
                }
                string zipPath = string.Format("{0}\\{1}_{2}_RM_{3}.zip", GV.ResultsLocation, Device.Hostname, Device.IpAddress, DateTime.Now.ToString("yyyy-MM-dd_HH.mm.ss"));
                System.IO.Compression.ZipFile.CreateFromDirectory(tempDirectory, zipPath);
                System.IO.Directory.Delete(tempDirectory, true);
                client.Disconnect();
            } catch (Exception ex) {
                ErrorLog.Add(ex, "Error Getting RM Contents", Device.IpAddress.ToString());
            } finally {
                MiveLor.Helpers.AutoDiscover.NativeMethods.SetThreadExecutionState(MiveLor.Helpers.AutoDiscover.EXECUTION_STATE.ES_CONTINUOUS);
                EnablePlog = true;
                EnableStartStop = true;
                SetProgress(false);
                if (hasMutex) {
                    SftpMutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Posts login and passwd as a URL-encoded form to userlogin.html through the shared
        /// HttpClient, whose handler keeps any session cookie. Success is judged only by a 2xx
        /// status, and the body is read and discarded. A failure status is logged with its code and
        /// reason as the note, for example "401 Unauthorized", and the method returns false. The
        /// parameters hide the properties of the same name.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> AuthenticateHttps(string Username, string Password) {
            Dictionary<string, string> formValues = new Dictionary<string, string>() { { "login", Username }, { "passwd", Password } };
            try {
                System.Net.Http.FormUrlEncodedContent content = new System.Net.Http.FormUrlEncodedContent(formValues);
                string loginUrl = string.Format("https://{0}/userlogin.html", Device.IpAddress);
                using (System.Net.Http.HttpResponseMessage Response = await HttpClient.PostAsync(loginUrl, content)) {
                    if (Response.IsSuccessStatusCode) {
                        HttpLoggedIn = true;
                        await Response.Content.ReadAsStringAsync();
                    } else {
                        HttpLoggedIn = false;
                        ErrorLog.Add(new ArgumentException("HTTP Authentication Error"), ((int)Response.StatusCode).ToString() + " " + Response.ReasonPhrase, Device.IpAddress.ToString());
                    }
                }
            } catch (Exception ex) {
                HttpLoggedIn = false;
                ErrorLog.Add(ex, "HTTP Authentication Error", Device.IpAddress.ToString());
            }
            return HttpLoggedIn;
        }

        /// <summary>
        /// async void, so callers cannot await it, and every error inside the try is logged. It
        /// logs in first when no session is marked, then sends a GET for the path relative to the
        /// device root. A failure status clears HttpLoggedIn so the next call logs in again, and a
        /// blank path does nothing.
        /// </summary>
        private async void DownloadAvfLog(string Path) {
            if (string.IsNullOrWhiteSpace(Path)) {
                return;
            }
            if (!HttpLoggedIn) {
                await AuthenticateHttps(Username, Password);
            }
            try {
                string requestUrl = string.Format("https://{0}/{1}", Device.IpAddress, Path);
                using (System.Net.Http.HttpResponseMessage Response = await HttpClient.GetAsync(requestUrl)) {
                    if (Response.IsSuccessStatusCode) {
                        HttpLoggedIn = true;
                        string body = await Response.Content.ReadAsStringAsync();
                        // Parse errors from a body that is not JSON are thrown inside the try and
                        // logged with the path.
                        ParseAvfLogResponse(body);
                        return;
                    }
                    HttpLoggedIn = false;
                }
            } catch (Exception ex) {
                ErrorLog.Add(ex, string.Format("HTTP Query Path Error ({0})", Path), Device.IpAddress.ToString());
            }
        }

        /// <summary>
        /// Expects a JSON array of objects and writes the Entry value of each as one line; an
        /// object without Entry throws. The result is saved as hostname_ip_AvfLog_timestamp.log.
        /// </summary>
        private void ParseAvfLogResponse(string Data) {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            foreach (Newtonsoft.Json.Linq.JObject entry in Newtonsoft.Json.Linq.JArray.Parse(Data)) {
                builder.AppendLine(entry["Entry"].ToString());
            }
            string logText = builder.ToString();
            string filePath = string.Format("{0}\\{1}_{2}_AvfLog_{3}.log", GV.ResultsLocation, Device.Hostname, Device.IpAddress, DateTime.Now.ToString("yyyy-MM-dd_HH.mm.ss"));
            try {
                System.IO.File.WriteAllText(filePath, logText);
            } catch (Exception ex) {
                ErrorLog.Add(ex, "Error Writing File", Device.IpAddress.ToString());
            }
        }

        private bool ServerVerification(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) {
            return true;
        }

        /// <summary>
        /// Recursively copies a remote directory into Destination. An empty listing still creates
        /// the folder, so empty directories survive in the zip. Subfolders are created before
        /// recursing, and DownloadFile creates a file's folder when needed. Files named photo.scr
        /// in any case are skipped and logged as an IOException, so the run finishes with errors
        /// present.
        /// </summary>
        private void DownloadDirectory(Renci.SshNet.SftpClient Client, string Source, string Destination) {
            IEnumerable<Renci.SshNet.Sftp.SftpFile> entries = Client.ListDirectory(Source);
            if (entries.Count() == 0) {
                System.IO.Directory.CreateDirectory(Destination);
            }
            foreach (Renci.SshNet.Sftp.SftpFile entry in entries) {
                if (!entry.IsDirectory && !entry.IsSymbolicLink) {
                    if (entry.Name.Equals("photo.scr", StringComparison.InvariantCultureIgnoreCase)) {
                        ErrorLog.Add(new System.IO.IOException(), string.Format("Photo.scr found in directory \"{0}\"", Source), Device.IpAddress.ToString());
                    } else {
                        DownloadFile(Client, entry, Destination);
                    }
                } else if (!entry.IsSymbolicLink && entry.Name != "." && entry.Name != "..") {
                    // "." and ".." are excluded so the recursion does not revisit the same
                    // directory or its parent.
                    System.IO.DirectoryInfo subDirectory = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Destination, entry.Name));
                    DownloadDirectory(Client, entry.FullName, subDirectory.FullName);
                }
            }
        }

        /// <summary>
        /// Opens the local file, sets the progress maximum to the remote size from GetAttributes,
        /// and streams the download while SftpDownloadProgress reports bytes. A failure is logged
        /// and the error label stays up for 2 seconds; the caller then moves on to the next entry.
        /// </summary>
        private void DownloadFile(Renci.SshNet.SftpClient Client, Renci.SshNet.Sftp.SftpFile File, string Directory) {
            try {
                if (!System.IO.Directory.Exists(Directory)) {
                    System.IO.Directory.CreateDirectory(Directory);
                }
                using (System.IO.Stream output = System.IO.File.OpenWrite(System.IO.Path.Combine(Directory, File.Name))) {
                    Progress.LabelText = File.Name;
                    Progress.Value = 0d;
                    Renci.SshNet.Sftp.SftpFileAttributes attributes = Client.GetAttributes(File.FullName);
                    Progress.Max = attributes.Size;
                    Client.DownloadFile(File.FullName, output, SftpDownloadProgress);
                }
            } catch (Exception ex) {
                Progress.Value = 0d;
                Progress.LabelText = "Download File Error: " + File.Name;
                ErrorLog.Add(ex, "Error Downloading File: " + File.Name, Device.IpAddress.ToString());
                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Called by the SFTP client with the running byte count, measured against the Max that
        /// DownloadFile set to the file size.
        /// </summary>
        private void SftpDownloadProgress(ulong Downloaded) {
            Progress.Value = Downloaded;
        }
    }
}
