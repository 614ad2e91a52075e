/*
 * Runs a top-most Windows Forms window that hosts an IpcServer for the slave processes and relays
 * monitor power changes, USB sound-bar detection and manual test commands to them. Initialize,
 * called from the constructor, sets up logging, lists and watches USB hubs through WMI, starts the
 * join mouse-key service and the IpcServer, signals a named startup event and registers for
 * monitor power notifications, which arrive in WndProc. When the monitor turns off or on, WndProc
 * records the state in MonitorStat and sends standby pulses to the TSV and CCSTx slaves and to the
 * IpcServer itself. A detected sound bar sets device arguments and, after a debounce timer,
 * launches an external helper process whose output is logged. Button handlers drive calibration,
 * volume and mute, join injection and video tests, and DisposeServers releases the notification
 * handle, server, timers and join service.
 */
namespace Crestron.UtsSlaveMgr{
    using Crestron.Net.Utils;
    using Crestron.Net.Utils.SystemInput;
    using Crestron.Net.Utils.Win32;
    using Crestron.Net.Utils.Win32.SysInput.HID;
    using Crestron.Utilities.Models.ObjectComponents.MtrCurrentState;
    using Newtonsoft.Json;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Management;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using System.Security.Principal;
    using System.Timers;
    using System.Windows.Forms;
    using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
    using Timer = System.Timers.Timer;


    public partial class MainWindow : Form
    {

        /// <summary>
        /// Created in Initialize and passed this form; stays null if an earlier Initialize step
        /// throws, in which case the handlers that dereference it throw and log through their catch
        /// blocks or, where there is no catch, raise the exception in the event handler.
        /// </summary>
        private IpcServer m_ipcServer;
        /// <summary>
        /// Serializes OnTestTimer, which runs on a thread-pool thread raised by System.Timers.Timer
        /// rather than on the UI thread.
        /// </summary>
        private object m_syncObj = new object();
        /// <summary>
        /// Holds the handle from RegisterPowerSettingNotification; it stays IntPtr.Zero if
        /// registration never ran, and DisposeServers only unregisters when it is non-zero.
        /// </summary>
        private IntPtr m_hPowerRegHandle = IntPtr.Zero;
        /// <summary>
        /// Starts as true, meaning the monitor is treated as on until a power notification reports
        /// otherwise; read and written only through MonitorStat.
        /// </summary>
        private bool m_bMonitorStat = true;
        private Timer m_testTimer = null;
        private int m_iTestTimerTick = 0;
        /// <summary>
        /// The power setting that WndProc compares incoming WM_POWERBROADCAST data against;
        /// Initialize registers for notifications on this same value, passing it by reference.
        /// </summary>
        private static Guid GUID_MONITOR_POWER_ON = new Guid(0x02731015, 0x4510, 0x4526, 0x99, 0xe6,
                                                               0xe5, 0xa1, 0x7e, 0xbd, 0x1a, 0xea);
        /// <summary>
        /// Guards m_bMonitorStat because it is written from WndProc on the UI thread and read from
        /// timer callbacks on other threads.
        /// </summary>
        private object m_syncPower = new object();
        /// <summary>
        /// Parameterless delegate type used to hand TurnOffDisplay and TurnOnDisplay to
        /// Control.Invoke.
        /// </summary>
        public delegate void MainWndMsgDelegate();
        /// <summary>
        /// Thread-safe view of the last monitor power state; TurnOffDisplay and TurnOnDisplay check
        /// it so they only act when the state would actually change.
        /// </summary>
        internal bool MonitorStat
        {
            get
            {
                bool iValue = true;
                // The copy into a local lets the lock be released before returning.
                lock (m_syncPower) { iValue = m_bMonitorStat; }
                return iValue;
            }
            set
            {
                lock (m_syncPower) { m_bMonitorStat = value; }
            }
        }

        //mouse-key JOIN service
        private JoinMouseKeySrv m_joinMouseKeySrv;

        //Rigel experimental HID interface
        private bool m_bRigelDockConnected = false;

        /// <summary>
        /// Assigned first by AddInsetUSBHandler and then by AddRemoveUSBHandler, so after
        /// Initialize the field refers to the removal watcher.
        /// </summary>
        private ManagementEventWatcher USBEventWatcher;

        //Soundbar Manager
        private Process m_SBManagerProc;
        /// <summary>
        /// One-shot debounce timer for launching the sound-bar helper; null when no launch is
        /// pending.
        /// </summary>
        private Timer m_SetSBDelaytimer = null;
        /// <summary>
        /// Command-line arguments for the helper process, set by USBSoundBarCheck when a matching
        /// device is found; empty until then.
        /// </summary>
        private string m_ActiveSBDevice = string.Empty;

        //Stby test option
        private Timer m_testTimerStby = null;
        /// <summary>
        /// Guards m_bEnableStbyTest for the same cross-thread reason as m_syncPower.
        /// </summary>
        private object m_syncObjStbyTest = new object();
        /// <summary>
        /// When true, a monitor-off notification starts the 30-second standby test timer that turns
        /// the display back on.
        /// </summary>
        private bool m_bEnableStbyTest = false;

        public bool m_HaveteamsAgentDetails = false;

        public Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.MtrCurrentState m_teamsAgentState = new Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.MtrCurrentState();
        public object m_TeamsAgentCurrentStateLock = new object();

        /// <summary>
        /// InitializeComponent must run first because Initialize reads the window Handle and the
        /// form's controls must exist before OnLoad fills them.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Initialize();
        }

        /// <summary>
        /// Steps run in a fixed order inside one try block, so an exception in any step skips every
        /// later step and is only logged; for example a failure creating the IpcServer leaves the
        /// power notification unregistered and the standby test timer uncreated.
        /// </summary>
        private void Initialize()
        {
            try
            {
                // The log directory comes from the CRESTRON_LOGS environment variable, falling
                // back to a fixed temp folder; the file name is appended with a backslash, so a
                // variable value ending in a backslash yields a doubled separator.
                var logPath = Environment.GetEnvironmentVariable( @"CRESTRON_LOGS" );
                if (logPath == null)
                {
                    logPath = @"C:\temp";
                }
                logPath += @"\UtsSlaveMgr.log";

                // Logging is configured before anything else so that every later step, including
                // the USB listing, can trace.
                DbgTrace.InitLogBufferSizeSettings();
                DbgTrace.SetLogFilePath( logPath, true );
                // Records the Windows account the process runs under, which matters for the WMI
                // and power calls that follow.
                DbgTrace.TraceAlways( $"{Environment.NewLine}[*** {WindowsIdentity.GetCurrent().Name} Mode ***]{Environment.NewLine}" );
                DbgTrace.TraceAlways( "MainWindow - Initialize" );

                //for rigel debugging
                PrintUSBDevices();
                // Checks once at startup for an already attached sound bar; later insertions are
                // caught by the WMI watcher added next.
                StartUpSBCheck();
                AddInsetUSBHandler();
                AddRemoveUSBHandler();

                InitializeJoinMKSrv();
                m_ipcServer = new IpcServer();
                // The server receives this form so slave traffic can call back into it, for
                // example OnSysKey and SetRigelDockConnected.
                m_ipcServer.Initialize( this );
                // Signalled only after the IpcServer exists, so a process waiting on this named
                // event can rely on the server being up.
                RaiseUSMEvent("UtsSlaveMgrStartEvent");

                // Flags value 0 asks Windows to deliver the notifications as WM_POWERBROADCAST
                // messages to this window's handle; reading Handle here forces the handle to be
                // created if it does not exist yet.
                m_hPowerRegHandle = PInvoke.RegisterPowerSettingNotification( Handle, ref GUID_MONITOR_POWER_ON, 0 );

                // The timer is only created here; WndProc starts it when the monitor goes off and
                // EnableStbyTest is true.
                CreateStbyTestTimer();
            }
            catch( Exception ex )
            {
                DbgTrace.TraceError( "Exception on Initialize, message={0}", ex.Message );
            }
        }

        /// <summary>
        /// Has its own try block, so a failure here is logged and Initialize continues with the
        /// IpcServer; m_joinMouseKeySrv may then be null or only partly initialized.
        /// </summary>
        private void InitializeJoinMKSrv()
        {
            try
            {
                m_joinMouseKeySrv = new JoinMouseKeySrv();
                m_joinMouseKeySrv.Initialize();
            }
            catch( Exception ex )
            {
                DbgTrace.TraceError( "Exception on InitializeJoinMKSrv, err={0}", ex.Message );
            }
        }

        /// <summary>
        /// Interval is 70000 ms (70 seconds) with AutoReset true, but OnTestTimer disposes the
        /// timer on its first tick, so it fires once.
        /// </summary>
        private void StartTestTimer()
        {
            m_testTimer = new Timer( 70000 );
            m_testTimer.AutoReset = true;
            m_testTimer.Elapsed += new ElapsedEventHandler( OnTestTimer );
            m_testTimer.Start();
        }

        private void CreateStbyTestTimer()
        {
            // 30000 ms interval, giving a 30-second delay between monitor off and the forced wake
            // in OnStbyTestTimer; OnStbyTestTimer stops it on its first tick.
            m_testTimerStby = new Timer( 30000 );
            m_testTimerStby.AutoReset = true;
            m_testTimerStby.Elapsed += new ElapsedEventHandler( OnStbyTestTimer );
        }
        /// <summary>
        /// Called from the form's Dispose; teardown runs in reverse of setup, power notification
        /// first and the join service last, all inside one try so a throw stops the remaining
        /// steps.
        /// </summary>
        public void DisposeServers()
        {
            try
            {
                if( m_hPowerRegHandle != IntPtr.Zero )
                {
                    PInvoke.UnregisterPowerSettingNotification( m_hPowerRegHandle );
                }

                if (m_ipcServer != null)
                {
                    m_ipcServer.Dispose();
                    m_ipcServer = null;
                }

                // Releases both the 70-second test timer and the standby test timer.
                DisposeTestTimer();
                DisposeJoinMKSrv();
            }
            catch( Exception ex )
            {
                DbgTrace.TraceError( "Exception on DisposeServers, err={0}", ex.Message );
            }
        }

        /// <summary>
        /// Each timer field is set to null after release so a second call, or a later check for
        /// null, finds nothing to release.
        /// </summary>
        private void DisposeTestTimer()
        {
            if (m_testTimer != null)
            {
                m_testTimer.Dispose();
                m_testTimer.Close();
                m_testTimer = null;
            }

            if (m_testTimerStby != null)
            {
                m_testTimerStby.Dispose();
                m_testTimerStby.Close();
                m_testTimerStby = null;
            }
        }

        /// <summary>
        /// Unlike the other teardown paths, a failure here is written to the console rather than to
        /// DbgTrace.
        /// </summary>
        private void DisposeJoinMKSrv()
        {
            try
            {
                if( m_joinMouseKeySrv != null )
                {
                    m_joinMouseKeySrv.Dispose();
                    m_joinMouseKeySrv = null;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to dispose join-mk mgr, err={0}", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Requires full trust because it overrides the window procedure that receives every
        /// message for this form.
        /// </summary>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref Message m)
        {
            try
            {
                // Every message reaches base.WndProc at the end, including this one and those for
                // which the handling below throws, because the call sits after the try/catch.
                if( m.Msg == 0x218 ) //WM_POWERBROADCAST
                {
                    // LParam points to a POWERBROADCAST_SETTING block that is copied into a
                    // managed struct before its fields are read.
                    PInvoke.POWERBROADCAST_SETTING ps = (PInvoke.POWERBROADCAST_SETTING)Marshal
                        .PtrToStructure( m.LParam, typeof( PInvoke.POWERBROADCAST_SETTING ) );
                    DbgTrace.TraceVerbose( "WM_POWERBROADCAST event, data={0}, tick={1}", ps.Data, DateTime.Now.Ticks );

                    // Check if the event is GUID_MONITOR_POWER_ON and the size of the data is as expected
                    if (ps.PowerSetting == GUID_MONITOR_POWER_ON
                        && ps.DataLength == (ulong)Marshal.SizeOf( typeof( Int32 ) ))
                    {
                        // Data 0 means the monitor went off and 1 means it came on; any other
                        // value is ignored.
                        if( ps.Data == 0 )
                        {
                                // State is recorded before notifying the slaves so that
                                // TurnOnDisplay, if triggered by the standby test, sees the
                                // display as off.
                                MonitorStat = false;

                                // These two traces are written whether or not a TSV slave is
                                // connected.
                                DbgTrace.TraceVerbose( "Send to TSV, j={0}, v={1}", (int)Digital.Hdcs_Enter_Standby, 1 );
                                DbgTrace.TraceVerbose( "Send to TSV, j={0}, v={1}", (int)Digital.Hdcs_Enter_Standby, 0 );

                                // Each join is pulsed, set to 1 and then back to 0, so the
                                // receiving slave sees a press followed by a release.
                                if (m_ipcServer.GetSlave(SlaveType.TSV) != null)
                                {
                                    m_ipcServer.GetSlave(SlaveType.TSV).SendDigital((int)Digital.Hdcs_Enter_Standby, 1);
                                    m_ipcServer.GetSlave(SlaveType.TSV).SendDigital((int)Digital.Hdcs_Enter_Standby, 0);
                                }

                                if (m_ipcServer.GetSlave(SlaveType.CCSTx) != null)
                                {
                                    m_ipcServer.GetSlave(SlaveType.CCSTx).SendDigital((int)Digital.Hdcs_Enter_Standby, 1);
                                    m_ipcServer.GetSlave(SlaveType.CCSTx).SendDigital((int)Digital.Hdcs_Enter_Standby, 0);
                                }

                                // Also reports the standby entry into the IpcServer as a digital
                                // from the SlaveMgr itself, with a single value of 1 and no
                                // release.
                                m_ipcServer.OnDigitalSlave( Digital.System_Enter_Standby, 1, SlaveType.SlaveMgr, null );

                                // Only when the standby test is enabled; the timer then wakes the
                                // display 30 seconds later through OnStbyTestTimer.
                                if( EnableStbyTest )
                                    m_testTimerStby.Start();
                        }
                        else if(ps.Data == 1)
                        {
                                // The exit path mirrors the entry path with the exit joins, and
                                // does not start or stop the standby test timer.
                                MonitorStat = true;

                                DbgTrace.TraceVerbose("Send to TSV, j={0}, v={1}", (int)Digital.Hdcs_Exit_Standby, 1);
                                DbgTrace.TraceVerbose("Send to TSV, j={0}, v={1}", (int)Digital.Hdcs_Exit_Standby, 0);

                                var tsvSlave = m_ipcServer.GetSlave(SlaveType.TSV);
                                if (tsvSlave != null)
                                {
                                    tsvSlave.SendDigital((int)Digital.Hdcs_Exit_Standby, 1);
                                    tsvSlave.SendDigital((int)Digital.Hdcs_Exit_Standby, 0);
                                }

                                // The local is reused for the CCSTx lookup; the send below looks
                                // the slave up again instead of using it.
                                tsvSlave = m_ipcServer.GetSlave(SlaveType.CCSTx);
                                if (tsvSlave != null)
                                {
                                    m_ipcServer.GetSlave(SlaveType.CCSTx).SendDigital((int)Digital.Hdcs_Exit_Standby, 1);
                                    m_ipcServer.GetSlave(SlaveType.CCSTx).SendDigital((int)Digital.Hdcs_Exit_Standby, 0);
                                }

                                m_ipcServer.OnDigitalSlave( Digital.System_Exit_Standby, 1, SlaveType.SlaveMgr, null );
                        }

                    }
                }

            }
            catch( Exception ex )
            {
                DbgTrace.TraceError( "Exception on WndProc, err={0}", ex.Message );
            }
            base.WndProc( ref m );
        }

        /// <summary>
        /// Plain unsynchronized flag, written through SetRigelDockConnected.
        /// </summary>
        public bool IsRigelDockConnected()
        {
            return m_bRigelDockConnected;
        }

        public void SetRigelDockConnected(bool bConnected)
        {
            m_bRigelDockConnected = bConnected;
        }

        /// <summary>
        /// Opens an existing named Windows event and signals it; if no process has created the
        /// event, OpenEvent returns zero and nothing is signalled.
        /// </summary>
        private void RaiseUSMEvent(string strEventName)
        {
            try
            {
                var hEvent = PInvoke.OpenEvent(0x1F0003u, false, strEventName ); //EVENT_ALL_ACCESS
                if (hEvent != IntPtr.Zero)
                {
                    PInvoke.SetEvent(hEvent);
                    // The handle is closed right after SetEvent, so this method keeps no reference
                    // to the event.
                    PInvoke.CloseHandle(hEvent);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise CMP event, err={0}", ex.Message);
            }
        }

        //Rigel experimental routine

        private void PrintUSBDevices()
        {
            // Logs every Win32_USBHub instance present at startup, bracketed by identical marker
            // lines, as a diagnostic snapshot.
            DbgTrace.TraceAlways("-------- Startup USB Devices --------");

            ManagementObjectCollection USBCollection;
            using (var searcherUSB = new ManagementObjectSearcher("Select * From Win32_USBHub"))
            {
                // Get runs the WMI query; the searcher is disposed right after, and the returned
                // collection is disposed explicitly once the loop finishes.
                USBCollection = searcherUSB.Get();
            }

            foreach (var device in USBCollection)
            {

                DbgTrace.TraceAlways(
                    "Device ID: {0}, PNP Device ID: {1}, Description: {2}",
                                      device.GetPropertyValue("DeviceID"),
                                      device.GetPropertyValue("PNPDeviceID"),
                                      device.GetPropertyValue("Description"));
            }

            USBCollection.Dispose();

            DbgTrace.TraceAlways("-------- Startup USB Devices --------");
        }

        /// <summary>
        /// Startup entry to the same detection used when a USB device is inserted.
        /// </summary>
        private void StartUpSBCheck()
        {
            DbgTrace.TraceAlways("[USBSoundBar] Check if SB deviec is connected");
            USBSoundBarCheck();
        }

        /// <summary>
        /// Subscribes to WMI creation events for Win32_USBHub; WITHIN 3 seconds means WMI polls, so
        /// an insertion can be reported up to about 3 seconds late.
        /// </summary>
        private void AddInsetUSBHandler()
        {
            try
            {

                ManagementScope scope = new ManagementScope(@"root\CIMV2");
                // EnablePrivileges lets the WMI connection use the process's privileges for the
                // event subscription.
                scope.Options.EnablePrivileges = true;
                WqlEventQuery queryUSB = new WqlEventQuery();
                queryUSB.EventClassName = "__InstanceCreationEvent";
                queryUSB.WithinInterval = new TimeSpan(0, 0, 3);
                queryUSB.Condition = @"TargetInstance ISA 'Win32_USBHub'";

                USBEventWatcher = new ManagementEventWatcher(scope, queryUSB);
                // EventArrived is raised on a WMI thread, not the UI thread, so USBAdded and
                // anything it calls run off the UI thread.
                USBEventWatcher.EventArrived += new EventArrivedEventHandler(USBAdded);
                USBEventWatcher.Start();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[AddInsetUSBHandler] Exception = " + ex.Message);
                if (USBEventWatcher != null)
                    USBEventWatcher.Stop();
            }

        }

        /// <summary>
        /// Same query as AddInsetUSBHandler but for deletion events, so removals are reported with
        /// the same polling delay.
        /// </summary>
        public void AddRemoveUSBHandler()
        {
            try
            {

                ManagementScope scope = new ManagementScope(@"root\CIMV2");
                scope.Options.EnablePrivileges = true;
                WqlEventQuery queryUSB = new WqlEventQuery();
                queryUSB.EventClassName = "__InstanceDeletionEvent";
                queryUSB.WithinInterval = new TimeSpan(0, 0, 3);
                queryUSB.Condition = @"TargetInstance ISA 'Win32_USBHub'";

                USBEventWatcher = new ManagementEventWatcher(scope, queryUSB);
                USBEventWatcher.EventArrived += new EventArrivedEventHandler(USBRemoved);
                USBEventWatcher.Start();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[AddRemoveUSBHandler] Exception = " + ex.Message);
                if (USBEventWatcher != null)
                    USBEventWatcher.Stop();
                return;
            }

        }

        /// <summary>
        /// Any new USB hub triggers a fresh sound-bar search; the search itself decides whether a
        /// supported device is present.
        /// </summary>
        public void USBAdded(object sender, EventArgs e)
        {
            DbgTrace.TraceAlways("[USBAdded]USB device inserted");
            USBSoundBarCheck();
        }

        /// <summary>
        /// Removal is only logged; m_ActiveSBDevice keeps its last value and no process is stopped.
        /// </summary>
        public void USBRemoved(object sender, EventArgs e)
        {
            DbgTrace.TraceAlways("[USBRemoved]USB device removed");
        }

        /// <summary>
        /// Queries WMI for two product IDs under one vendor ID and, for a match, stores that
        /// device's arguments and arms the launch timer.
        /// </summary>
        public void USBSoundBarCheck()
        {
            try
            {
                // The literal holds two backslashes so that WQL's escaping in the LIKE string
                // leaves one backslash in the pattern.
                string vid = "USB\\\\VID_14BE&PID_0048";	//BitOnyx
                string vid2 = "USB\\\\VID_14BE&PID_0049";	//BitOnyx+

                // Both the device ID and a description containing USB Audio must match, which
                // limits hits to the audio function of the device.
                String WindowsQueryVID = "Select * From Win32_PnPEntity Where DeviceID like '%" + vid + "%' AND Description like  '%USB Audio%'";
                String WindowsQueryVID2 = "Select * From Win32_PnPEntity Where DeviceID like '%" + vid2 + "%' AND Description like  '%USB Audio%'";

                using (var searcherUSBSB = new ManagementObjectSearcher(WindowsQueryVID))
                {
                    foreach (ManagementObject queryObj in searcherUSBSB.Get())
                    {
                        DbgTrace.TraceAlways("[USBSoundBar] Found SB Device[" + queryObj["DeviceID"] + "]");
                        // Only the first matching entry is used, thanks to the break below.
                        m_ActiveSBDevice = "--vid=0x14be --pid=0x0048";

                        SetSBDelayTimer();
                        break;
                    }
                }

                // The second search runs after the first; if both products are present, its
                // arguments overwrite the first and SetSBDelayTimer restarts, so one launch
                // happens with the second device's arguments.
                using (var searcherUSBSB = new ManagementObjectSearcher(WindowsQueryVID2))
                {
                    foreach (ManagementObject queryObj in searcherUSBSB.Get())
                    {
                        DbgTrace.TraceAlways("[USBSoundBar] Found SB Device[" + queryObj["DeviceID"] + "]");
                        m_ActiveSBDevice = "--vid=0x14be --pid=0x0049";
                        SetSBDelayTimer();
                        break;
                    }
                }



            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[USBSoundBarCheck] Exception = " + ex.Message);
                return;
            }
        }

        /// <summary>
        /// Starts the external sound-bar helper with m_ActiveSBDevice as its arguments, with no
        /// window, and logs its output and exit asynchronously.
        /// </summary>
        public void SetSoundBar()
        {
            try
            {
                string strWorkingDir = @"C:\Program Files\Crestron\CCS400\bin";

                // A new Process object is created on every call and replaces the field.
                m_SBManagerProc = new Process();
                // UseShellExecute must be false for standard output redirection to work.
                m_SBManagerProc.StartInfo.UseShellExecute = false;
                m_SBManagerProc.StartInfo.RedirectStandardOutput = true;
                m_SBManagerProc.OutputDataReceived += new DataReceivedEventHandler(SBManagerProc_OutputDataReceived);
                m_SBManagerProc.StartInfo.FileName = @"C:\Program Files\Crestron\CCS400\bin\SBManager.exe";

                m_SBManagerProc.StartInfo.WorkingDirectory = strWorkingDir;
                m_SBManagerProc.StartInfo.Arguments = m_ActiveSBDevice;
                m_SBManagerProc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // Without EnableRaisingEvents the Exited handler would never be raised.
                m_SBManagerProc.EnableRaisingEvents = true;
                m_SBManagerProc.StartInfo.CreateNoWindow = true;
                
                m_SBManagerProc.Exited += new EventHandler(SBManagerProc_Exited);
                m_SBManagerProc.Start();
                // Asynchronous line reading must begin after Start; each line then arrives in
                // SBManagerProc_OutputDataReceived on a background thread.
                m_SBManagerProc.BeginOutputReadLine();

            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[SetSoundBar]SBManagerProc_OutputDataReceived - Exception - " + ex.Message);
                return;
            }
        }

        /// <summary>
        /// A null Data marks the end of the output stream, and empty lines are skipped, so only
        /// non-empty lines are logged.
        /// </summary>
        private void SBManagerProc_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                if (e.Data != null && e.Data.ToString().Length > 0)
                {
                    DbgTrace.TraceAlways("[USBSoundBar]SBManager output[" + e.Data + "]");
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[SetSoundBar]SBManagerProc_OutputDataReceived - Exception - " + ex.Message);
                return;
            }
        }

        /// <summary>
        /// Reads the exit code through the m_SBManagerProc field rather than the sender.
        /// </summary>
        private void SBManagerProc_Exited(object sender, EventArgs e)
        {
            try
            {
                DbgTrace.TraceAlways("[USBSoundBar]SBManager Exit code = " + m_SBManagerProc.ExitCode.ToString());
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[SBManagerProc_Exited]SBManagerProc_Exited - Exception - " + ex.Message);
                return;
            }
        }

        /// <summary>
        /// Debounces helper launches: each call discards any pending timer and starts a fresh
        /// one-shot 1500 ms timer, so only the last detection in a burst leads to a launch. For
        /// example, detections at 0 s and 1.0 s give a single launch at about 2.5 s.
        /// </summary>
        private void SetSBDelayTimer()
        {
            try
            {
                if (m_SetSBDelaytimer != null)
                {
                    // The handler is detached before stopping so the discarded timer cannot launch
                    // the helper if its tick is already racing.
                    m_SetSBDelaytimer.Elapsed -= new ElapsedEventHandler(SetSBtimer_Elapsed);
                    m_SetSBDelaytimer.Stop();
                    m_SetSBDelaytimer = null;
                }
                m_SetSBDelaytimer = new Timer();
                m_SetSBDelaytimer.Interval = 1500;
                // AutoReset false makes the timer fire once.
                m_SetSBDelaytimer.AutoReset = false;
                m_SetSBDelaytimer.Elapsed += new ElapsedEventHandler(SetSBtimer_Elapsed);
                m_SetSBDelaytimer.Start();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[SetSBDelayTimer]SetSBDelayTimer - Exception - " + ex.Message);
                return;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; the field is cleared before launching so a new detection
        /// during the launch arms a new timer.
        /// </summary>
        private void SetSBtimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (m_SetSBDelaytimer != null)
                {
                    m_SetSBDelaytimer.Stop();
                    m_SetSBDelaytimer = null;
                }

                SetSoundBar();
                DbgTrace.TraceAlways("[USBSoundBar]SetSBtimer_Elapsed Timer hit");

            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[SetSBtimer_Elapsed]SetSBtimer_Elapsed - Exception - " + ex.Message);
                return;
            }
        }


        /// <summary>
        /// Marshals the display change onto the UI thread with a synchronous Invoke, which is
        /// needed when called from a timer thread; true turns the display off and false turns it
        /// on.
        /// </summary>
        private void EnterStandby(bool bOff)
        {
            if (bOff)
            {
                var enterLpm = new MainWndMsgDelegate(TurnOffDisplay);
                this.Invoke(enterLpm);
            }
            else
            {
                var exitLpm = new MainWndMsgDelegate( TurnOnDisplay );
                this.Invoke(exitLpm);
            }
        }

        /// <summary>
        /// Posting SC_MONITORPOWER with lParam 2 asks Windows to power the monitor off; the post is
        /// skipped when MonitorStat already says it is off.
        /// </summary>
        private void TurnOffDisplay()
        {
            if( MonitorStat )
            {
                DbgTrace.TraceVerbose( "Post WM_SYSCOMMAND, v=turn off" );
                PInvoke.PostMessage( Handle, CommonConst.WM_SYSCOMMAND, (IntPtr)CommonConst.SC_MONITORPOWER, (IntPtr)2 );
            }
        }

        /// <summary>
        /// Injects a one-pixel mouse move and its reverse, so the cursor ends where it started
        /// while the input wakes the display; skipped when MonitorStat already says it is on.
        /// </summary>
        private void TurnOnDisplay()
        {
            if( !MonitorStat )
            {
                DbgTrace.TraceVerbose( "Mouse event, v=turn on" );
                SysInputMouse.InjectMouseMoveEvent(1, 1, false);
                SysInputMouse.InjectMouseMoveEvent(-1, -1, false);
            }
        }

        /// <summary>
        /// No null check on the slave: with no TSV slave connected the cast gives null and the call
        /// throws, which is caught and logged.
        /// </summary>
        private void StartCalibration(object sender, EventArgs e)
        {
            try
            {
                ((SlaveServerTSV)m_ipcServer.GetSlave( SlaveType.TSV )).RequestCalibration( 0, 0, 1 );
            }
            catch( Exception ex )
            {
                DbgTrace.TraceError( "Exception on StartCalibration, err={0}", ex.Message );
            }
        }

        /// <summary>
        /// The null-conditional chain makes this and the other target handlers do nothing when no
        /// TSV slave or calibration window exists.
        /// </summary>
        private void DrawTarget1(object sender, EventArgs e)
        {
            ((SlaveServerTSV)m_ipcServer.GetSlave( SlaveType.TSV ))?.m_calibWnd?.OnNewTarget( 160, 100 );
        }

        private void EndOK_Click(object sender, EventArgs e)
        {
            ((SlaveServerTSV)m_ipcServer.GetSlave( SlaveType.TSV ))?.m_calibWnd?.OnCalibSucceeded();
        }

        private void EndError_Click(object sender, EventArgs e)
        {
            ((SlaveServerTSV)m_ipcServer.GetSlave( SlaveType.TSV ))?.m_calibWnd?.OnCalibFailed();
        }

        private void DrawSecondTarget_Click( object sender, EventArgs e )
        {
            ((SlaveServerTSV)m_ipcServer.GetSlave( SlaveType.TSV ))?.m_calibWnd?.OnNewTarget( 1120, 100 );
        }

        private void DrawThirdTarget_Click( object sender, EventArgs e )
        {
            ((SlaveServerTSV)m_ipcServer.GetSlave( SlaveType.TSV ))?.m_calibWnd?.OnNewTarget( 1120, 700 );
        }

        /// <summary>
        /// Mouse down sends 1 and mouse up sends 0, so the join stays high for as long as the
        /// button is held; the volume buttons below follow the same pattern.
        /// </summary>
        private void OnMouseDownMute(object sender, MouseEventArgs e)
        {
            m_ipcServer.GetSlave( SlaveType.Lync )?.SendDigital( (int)Digital.Lync_Hardmute, 1 );
        }

        private void OnMouseUpMute(object sender, MouseEventArgs e)
        {
            m_ipcServer.GetSlave( SlaveType.Lync )?.SendDigital( (int)Digital.Lync_Hardmute, 0 );
        }

        private void OnMouseDownVolUp(object sender, MouseEventArgs e)
        {
            m_ipcServer.GetSlave( SlaveType.Lync )?.SendDigital( (int)Digital.Lync_Hardvol_Up, 1 );
        }

        private void OnMouseUpVolUp(object sender, MouseEventArgs e)
        {
            m_ipcServer.GetSlave( SlaveType.Lync )?.SendDigital( (int)Digital.Lync_Hardvol_Up, 0 );
        }

        private void OnMouseDownVolDown(object sender, MouseEventArgs e)
        {
            m_ipcServer.GetSlave( SlaveType.Lync )?.SendDigital( (int)Digital.Lync_Hardvol_Dn, 1);
        }

        private void OnMouseUpVolDown(object sender, MouseEventArgs e)
        {
            m_ipcServer.GetSlave( SlaveType.Lync )?.SendDigital( (int)Digital.Lync_Hardvol_Dn, 0);
        }


        //test only
        private void OnTestTimer(object sender, ElapsedEventArgs e)
        {
            try
            {
                lock( m_syncObj )
                {
                    DisposeTestTimer();
                    DbgTrace.TraceError( "before inject mousemove" );
                    EnterStandby( false );

                    DbgTrace.TraceError( "after inject mouse move" );
                }

            }
            catch( Exception ex )
            {
                DbgTrace.TraceError( "Exception on OnTestTimer, err={0}", ex.Message );
            }
        }

        /// <summary>
        /// Stopping first keeps the AutoReset timer from firing again every 30 seconds;
        /// TurnOnDisplay is called directly on the timer thread rather than through Invoke.
        /// </summary>
        private void OnStbyTestTimer(object sender, ElapsedEventArgs e)
        {
            try
            {
                m_testTimerStby.Stop();
                TurnOnDisplay();
            }
            catch( Exception ex )
            {
                DbgTrace.TraceError( "Exception on OnTestTimer, err={0}", ex.Message );
            }
        }

        /// <summary>
        /// Test buttons that call the display helpers directly on the UI thread, subject to the
        /// same MonitorStat checks.
        /// </summary>
        private void Power_Off_Click( object sender, EventArgs e )
        {
            TurnOffDisplay();
        }

        private void Power_On_Click( object sender, EventArgs e )
        {
            TurnOnDisplay();
        }
        /// <summary>
        /// Forwards a digital key join to the mouse-key service; there is no null check, so a
        /// missing service raises NullReferenceException to the caller.
        /// </summary>
        internal void OnSysKey(DMKJ iJoin, int iValue)
        {
            m_joinMouseKeySrv.OnDigitalKey( iJoin, iValue );
        }

        /// <summary>
        /// Pulses a digital join chosen in the Join Test group: with target Firmware the join is
        /// injected into the IpcServer as if it came from the source slave, otherwise it is sent
        /// out to the target slave. For example target TSV and join text 42 send 42 with 1 and then
        /// 0 to the TSV slave.
        /// </summary>
        private void Btn_SendDigital_Click( object sender, EventArgs e )
        {
            try
            {
                string strSource = JoinTest_Source.SelectedItem as string;
                // GetSlave is called with the combo text; a source with no connected slave gives
                // null, and the Firmware branch then throws on SlaveType, which the catch logs.
                SlaveServerBase sourceSlave = m_ipcServer.GetSlave( strSource );
                string strTarget = JoinTest_Target.SelectedItem as string;
                SlaveServerBase slaveBase = m_ipcServer.GetSlave( strTarget );

                DbgTrace.TraceVerbose( "Simulat digital msg, source={0}, target={1}", strSource, strTarget );

                if( strTarget == SlaveType.Firmware.ToString() )
                {
                    // Convert.ToInt32 throws on empty or non-numeric text, so a blank join box
                    // ends the handler in the catch.
                    int iJoin = Convert.ToInt32( DigitalJoin.Text );
                    m_ipcServer.OnDigitalSlave( (Digital)iJoin, 1, sourceSlave.SlaveType, null );
                    m_ipcServer.OnDigitalSlave( (Digital)iJoin, 0, sourceSlave.SlaveType, null );
                }
                else if( slaveBase != null )
                {
                    int iJoin = Convert.ToInt32( DigitalJoin.Text );
                    m_ipcServer.GetSlave( slaveBase.SlaveType ).SendDigital( iJoin, 1 );
                    m_ipcServer.GetSlave( slaveBase.SlaveType ).SendDigital( iJoin, 0 );
                }
            }
            catch( Exception ex )
            {
                DbgTrace.TraceError( "Exception on Btn_SendDigital_Click, err={0}", ex.Message );
            }

        }

        /// <summary>
        /// Same routing as the digital test but sends one analog value instead of a pulse.
        /// </summary>
        private void Btn_SendAnalog_Click( object sender, EventArgs e )
        {
            try
            {
                string strSource = JoinTest_Source.SelectedItem as string;
                SlaveServerBase sourceSlave = m_ipcServer.GetSlave( strSource );
                string strTarget = JoinTest_Target.SelectedItem as string;
                SlaveServerBase slaveBase = m_ipcServer.GetSlave( strTarget );
                DbgTrace.TraceVerbose( "Simulate analog msg, source={0}, target={1}", strSource, strTarget );

                if( strTarget == SlaveType.Firmware.ToString() )
                {
                    int iJoin = Convert.ToInt32( AnalogJoin.Text );
                    // Convert.ToInt16 limits the value to -32768 through 32767; text such as 40000
                    // throws OverflowException and is logged.
                    short iNewValue = Convert.ToInt16( AnalogValue.Text );
                    m_ipcServer.OnAnalogSlave( (Analog)iJoin, iNewValue, sourceSlave.SlaveType, null );

                }
                else if( slaveBase != null )
                {
                    int iJoin = Convert.ToInt32( AnalogJoin.Text );
                    short iNewValue = Convert.ToInt16( AnalogValue.Text );
                    m_ipcServer.GetSlave( slaveBase.SlaveType ).SendAnalog( iJoin, iNewValue );
                }
            }
            catch( Exception ex )
            {
                DbgTrace.TraceError( "Exception on Btn_SendAnalog_Click, err={0}", ex.Message );
            }

        }

        /// <summary>
        /// Simulates two TSV button presses in sequence, each as a 1 then 0 pulse injected into the
        /// IpcServer.
        /// </summary>
        private void AppButton_Click( object sender, EventArgs e )
        {
            m_ipcServer.OnDigitalSlave( Digital.System_Hardbutton_5, 1, SlaveType.TSV, null );   //launch app button
            m_ipcServer.OnDigitalSlave( Digital.System_Hardbutton_5, 0, SlaveType.TSV, null );   //launch app button
            m_ipcServer.OnDigitalSlave( Digital.Hdcs_Toggle_Project, 1, SlaveType.TSV, null );   //launch HDCP capture button
            m_ipcServer.OnDigitalSlave( Digital.Hdcs_Toggle_Project, 0, SlaveType.TSV, null );   //launch HDCP capture button
        }

        /// <summary>
        /// Sends analog join 21633 to the SlaveMgr slave; the stop handler uses the same join with
        /// a different value, so the value alone selects start or stop.
        /// </summary>
        private void StartDisplayTest_Click( object sender, EventArgs e )
        {
            try
            {
                SlaveServerBase slaveBase = m_ipcServer.GetSlave( SlaveType.SlaveMgr );
                if( slaveBase != null )
                {
                    slaveBase.SendAnalog( 21633, 1033 );
                }
            }
            catch( Exception ex )
            {
                DbgTrace.TraceError( "Exception on StartDisplayTest_Click, err={0}", ex.Message );
            }
        }

        private void StopDisplayTest_Click( object sender, EventArgs e )
        {
            try
            {
                SlaveServerBase slaveBase = m_ipcServer.GetSlave( SlaveType.SlaveMgr );
                if( slaveBase != null )
                {
                    slaveBase.SendAnalog( 21633, 2057 );
                }
            }
            catch( Exception ex )
            {
                DbgTrace.TraceError( "Exception on StopDisplayTest_Click, err={0}", ex.Message );
            }
        }

        /// <summary>
        /// Sends a single 1 on the remote start video join with no trailing 0, unlike the pulsed
        /// joins elsewhere; the stop handler does the same on its own join.
        /// </summary>
        private void BtnStartVideo_Click( object sender, EventArgs e )
        {
            try
            {
                SlaveServerBase slaveBase = m_ipcServer.GetSlave( SlaveType.Lync );
                if( slaveBase != null )
                {

                    slaveBase.SendDigital( (int)Digital.Lync_RmtStartV, 1 );
                }
            }
            catch( Exception ex )
            {
                DbgTrace.TraceError( "Exception on BtnStartVideo_Click, err={0}", ex.Message );
            }
        }

        private void BtnStopVideo_Click_1( object sender, EventArgs e )
        {
            try
            {
                SlaveServerBase slaveBase = m_ipcServer.GetSlave( SlaveType.Lync );
                if( slaveBase != null )
                {
                    slaveBase.SendDigital( (int)Digital.Lync_RmtStopV, 1 );
                }
            }
            catch( Exception ex )
            {
                DbgTrace.TraceError( "Exception on BtnStopVideo_Click, err={0}", ex.Message );
            }

        }

        /// <summary>
        /// Both combo boxes receive the same ten slave type names in the same order; index 0
        /// selects Firmware in each, so by default the join test takes the injection branch.
        /// </summary>
        private void OnLoad( object sender, EventArgs e )
        {
            try
            {
                //add source/sink menu item
                JoinTest_Source.Items.Add( SlaveType.Firmware.ToString() );
                JoinTest_Source.Items.Add( SlaveType.AVBoard.ToString() );
                JoinTest_Source.Items.Add( SlaveType.DmTx.ToString() );
                JoinTest_Source.Items.Add( SlaveType.FusionRV.ToString() );
                JoinTest_Source.Items.Add( SlaveType.Lync.ToString() );
                JoinTest_Source.Items.Add( SlaveType.TSV.ToString() );
                JoinTest_Source.Items.Add( SlaveType.CCSTx.ToString() );
                JoinTest_Source.Items.Add( SlaveType.FITC.ToString() );
                JoinTest_Source.Items.Add( SlaveType.RigelDock.ToString() );
                JoinTest_Source.Items.Add( SlaveType.SfB.ToString() );

                JoinTest_Target.Items.Add( SlaveType.Firmware.ToString() );
                JoinTest_Target.Items.Add( SlaveType.AVBoard.ToString() );
                JoinTest_Target.Items.Add( SlaveType.DmTx.ToString() );
                JoinTest_Target.Items.Add( SlaveType.FusionRV.ToString() );
                JoinTest_Target.Items.Add( SlaveType.Lync.ToString() );
                JoinTest_Target.Items.Add( SlaveType.TSV.ToString() );
                JoinTest_Target.Items.Add( SlaveType.CCSTx.ToString() );
                JoinTest_Target.Items.Add( SlaveType.FITC.ToString() );
                JoinTest_Target.Items.Add( SlaveType.RigelDock.ToString() );
                JoinTest_Target.Items.Add( SlaveType.SfB.ToString() );

                JoinTest_Source.SelectedIndex = 0;
                JoinTest_Target.SelectedIndex = 0;
            }
            catch( Exception ex )
            {
                DbgTrace.TraceError( "Exception on MainWindow Onload, err={0}", ex.Message );
            }

        }

        /// <summary>
        /// Defaults to false; locked because WndProc reads it on the UI thread while it can be set
        /// from other threads.
        /// </summary>
        internal bool EnableStbyTest
        {
            get
            {
                bool iValue = false;
                lock( m_syncObjStbyTest ) { iValue = m_bEnableStbyTest; }
                return iValue;
            }
            set
            {
                lock( m_syncObjStbyTest ) { m_bEnableStbyTest = value; }
            }
        }

    }
}
