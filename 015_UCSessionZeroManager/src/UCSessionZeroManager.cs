/*
 * Runs a set of background monitors inside a Windows Forms window and writes what they observe
 * through TagLogger. The constructor logs a banner and a startup snapshot (boot time, USB hubs,
 * network details, displays), then Start builds one thread and one UCManagerMonitorDetails per
 * monitor and starts the network, USB, logon, COM port, process and display threads. Each of these
 * threads hooks a WMI watcher, a NetworkChange or SystemEvents event, or a LogonEvents source. The
 * handlers only push a QueueMessage onto that monitor's static MsgQueue, and the thread polls the
 * queue, pops one message per pass, logs or reprints, and sleeps. Stop, reached from the Stop
 * button and from OnClosed, cancels every KeepRunning flag so the loops end at their next check,
 * and stops the USB and COM port watchers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Management;
using System.Threading;
using System.IO.Ports;

namespace UCSessionZeroManager
{
    public partial class UCSessionZeroManager : Form
    {
        /// <summary>
        /// One thread object per monitor. A successful Start replaces all nine and hands each the
        /// details object of the same name as its start argument.
        /// </summary>
        Thread NetworkMonitor;
        Thread USBDeviceMonitor;
        Thread MemoryMonitor;
        Thread DiskDriveMonitor;
        Thread DisplayMonitor;
        Thread FileMonitor;
        Thread LogonMonitor;
        Thread ComPortMonitor;
        Thread ProcessMonitor;
        /// <summary>
        /// Per-monitor details passed to each thread as its argument. A thread reads Title for its
        /// Start/End log lines and polls KeepRunning, which Stop cancels. Start looks only at
        /// NetworkMonitorDetails to decide whether a set is already running.
        /// </summary>
        UCManagerMonitorDetails NetworkMonitorDetails;
        UCManagerMonitorDetails USBDeviceMonitorDetails;
        UCManagerMonitorDetails LogonMonitorDetails;
        UCManagerMonitorDetails ComPortMonitorDetails;
        UCManagerMonitorDetails ProcessMonitorDetails;
        UCManagerMonitorDetails DisplayMonitorDetails;
        UCManagerMonitorDetails MemoryMonitorDetails;
        UCManagerMonitorDetails DiskDriveMonitorDetails;
        UCManagerMonitorDetails FileMonitorDetails;
        /// <summary>
        /// One static queue per monitor. The static event handlers fill it from whatever thread
        /// raises the event, and the matching monitor thread drains it. Because the queues are
        /// static, they outlive a Start/Stop cycle: messages still queued when a thread ends are
        /// popped by the next thread started on the same queue.
        /// </summary>
        static MsgQueue NetworkEventQueue = new MsgQueue("NetworkEvent");
        static MsgQueue USBDeviceEventQueue = new MsgQueue("USBDeviceEvent");
        static MsgQueue LogonEventQueue = new MsgQueue("LogonEvent");
        static MsgQueue ComPortEventQueue = new MsgQueue("ComPortEvent");
        static MsgQueue ProcessEventQueue = new MsgQueue("ProcessEvent");
        static MsgQueue DisplayMonitorEventQueue = new MsgQueue("DisplayMonitorEvent");
        static MsgQueue MemoryMonitorEventQueue = new MsgQueue("MemoryMonitorEvent");
        static MsgQueue DiskDriveMonitorEventQueue = new MsgQueue("DiskDriveMonitorEvent");
        static MsgQueue FileMonitorDetailsQueue = new MsgQueue("FileMonitorEvent");
        /// <summary>
        /// These watchers are static so that Stop, an instance method, can reach the ones created
        /// inside the static USB and COM port thread methods. Those threads assign them after they
        /// start; Start does not.
        /// </summary>
        static ManagementEventWatcher UsbAddEventWatcher;
        static ManagementEventWatcher UsbRemoveEventWatcher;
        static ManagementEventWatcher CommPortWatcher;
        /// <summary>
        /// Holds the one-shot retry timer that StartCommPortWatcher creates when setting up
        /// CommPortWatcher fails. It is null until the first failure.
        /// </summary>
        static System.Timers.Timer SetupComPortWatcherTimer = null;

        /// <summary>
        /// Display add/remove watchers, assigned by DisplayMonitorThread when it starts.
        /// </summary>
        static ManagementEventWatcher MonitorAddEventWatcher;
        static ManagementEventWatcher MonitorRemoveEventWatcher;


        /// <summary>
        /// All startup runs in the constructor: the controls are built, then the snapshot is logged
        /// and the monitor threads start before the form is shown. Until Stop has been pressed, the
        /// Start button therefore hits the already-running guard.
        /// </summary>
        public UCSessionZeroManager()
        {
            InitializeComponent();
            // Like every log line in this class, the banner is tagged with the calling thread's
            // managed ID, so lines from the UI thread and the monitor threads can be told apart.
            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "UCSessionZeroManager", "\r\n*********************************************\r\n" +
                "\t\tUCManager Started \r\n" +
                "*********************************************\r\n");

            // StartupDetails runs synchronously on the UI thread before any monitor thread exists,
            // so the snapshot always comes before the first monitor event in the log.
            StartupDetails();
            Start();
        }
        ~UCSessionZeroManager()
        {
        }
        /// <summary>
        /// Runs after the window has closed. Threads made with new Thread are foreground by
        /// default, so the process stays alive until each started loop next checks its flag. That
        /// can take up to one sleep interval, which is 5 seconds for the network and display loops.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[UCSessionZeroManager][OnClosed]" , "Closing down UCManager");
            System.Threading.Thread.Sleep(500);
            Stop();
            base.OnClosed(e);
        }
        /// <summary>
        /// Logs a one-off snapshot. The boot time is read from Win32_OperatingSystem and converted
        /// from the WMI datetime string by ManagementDateTimeConverter. Only the time of day
        /// (HH:mm:ss) is logged, not the date.
        /// </summary>
        void StartupDetails()
        {
            try
            {
                SelectQuery q = new SelectQuery(@"SELECT LastBootUpTime FROM  Win32_OperatingSystem WHERE Primary='true'");
                ManagementObjectSearcher objS = new ManagementObjectSearcher(q);
                // The query is limited to the primary OS instance, so this loop normally logs
                // once.
                foreach (ManagementObject mo in objS.Get())
                {
                    DateTime upTime = ManagementDateTimeConverter.ToDateTime(mo.Properties
                    ["LastBootUpTime"].Value.ToString());

                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),"StartupDetails","UpTime:" +
                        upTime.ToString("HH:mm:ss"));
                }

                // All steps share one try, so an exception from the boot-time query skips the USB,
                // network and display listings. PrintUSBDevices and PrintMonitorsDetails catch
                // their own errors, so a failure inside them does not stop the later steps.
                PrintUSBDevices();
                // This NetworkDetails instance is used only for the snapshot; NetworkMonitorThread
                // creates its own instance for reprints.
                NetworkDetails l_NetworkDetails = new NetworkDetails();
                l_NetworkDetails.PrintNetworkDetails();

                PrintMonitorsDetails();
            }
            catch (Exception e)
            {
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), "StartupDetails", "Exception ex="+e.Message);
            }

        }

        /// <summary>
        /// Each call builds new threads and new details objects and overwrites the fields, so a
        /// call made while the previous set has not been stopped returns without starting another.
        /// </summary>
        void Start()
        {
            Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[Start]", "Starting Monitor");

            // The whole set counts as running when the network details exist and are not
            // cancelled. On the first call the field is still null, and after Stop it is
            // cancelled; in both cases execution falls through and a fresh set is built.
            if (NetworkMonitorDetails != null && !NetworkMonitorDetails.KeepRunning.IsCancellationRequested)
            {
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[Start]", "Monitors already running");
                return;
            }

            try
            {
                // The threads are only created here. Each runs a static method and receives its
                // details object through Thread.Start(object) below.
                NetworkMonitor = new Thread(NetworkMonitorThread);
                USBDeviceMonitor = new Thread(USBDeviceMonitorThread);
                LogonMonitor = new Thread(LogonMonitorThread);
                ComPortMonitor = new Thread(ComPortMonitorThread);
                ProcessMonitor = new Thread(ProcessMonitorThread);
                DisplayMonitor = new Thread(DisplayMonitorThread);
                MemoryMonitor = new Thread(MemoryMonitorThread);
                DiskDriveMonitor = new Thread(DiskDriveMonitorThread);
                FileMonitor = new Thread(FileMonitorThread);


                // These titles appear in each thread's Start/End log lines.
                NetworkMonitorDetails = new UCManagerMonitorDetails("NetworkMonitor");
                USBDeviceMonitorDetails = new UCManagerMonitorDetails("USBDeviceMonitor");
                LogonMonitorDetails = new UCManagerMonitorDetails("LogonMonitor");
                ComPortMonitorDetails = new UCManagerMonitorDetails("ComPortMonitor");
                ProcessMonitorDetails = new UCManagerMonitorDetails("ProcessMonitor");
                DisplayMonitorDetails = new UCManagerMonitorDetails("DisplayMonitor");
                MemoryMonitorDetails = new UCManagerMonitorDetails("MemoryMonitor");
                DiskDriveMonitorDetails = new UCManagerMonitorDetails("DiskDriveMonitor");
                FileMonitorDetails = new UCManagerMonitorDetails("FileMonitor");


                // Each started thread gets the details object of its own monitor, and its loop
                // checks only that object's KeepRunning.
                NetworkMonitor.Start(NetworkMonitorDetails);
                USBDeviceMonitor.Start(USBDeviceMonitorDetails);
                LogonMonitor.Start(LogonMonitorDetails);
                ComPortMonitor.Start(ComPortMonitorDetails);
                ProcessMonitor.Start(ProcessMonitorDetails);
                DisplayMonitor.Start(DisplayMonitorDetails);

            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so neither the constructor nor the Start
                // button handler sees them.
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), "[Start]", "Exception ex="+ex.Message);
            }
        }

        /// <summary>
        /// Cancels every monitor's flag, then stops the USB add/remove and COM port watchers. The
        /// loops do not end at once; each notices the cancellation at its next check, after its
        /// current sleep. All calls share one try, so an exception from one of them, such as a
        /// watcher field its thread has not yet assigned, skips the remaining calls and is only
        /// logged.
        /// </summary>
        void Stop()
        {
            try
            {
                NetworkMonitorDetails.KeepRunning.Cancel();
                USBDeviceMonitorDetails.KeepRunning.Cancel();
                LogonMonitorDetails.KeepRunning.Cancel();
                ComPortMonitorDetails.KeepRunning.Cancel();
                ProcessMonitorDetails.KeepRunning.Cancel();
                DisplayMonitorDetails.KeepRunning.Cancel();
                MemoryMonitorDetails.KeepRunning.Cancel();
                DiskDriveMonitorDetails.KeepRunning.Cancel();
                FileMonitorDetails.KeepRunning.Cancel();
                // The USB and COM port threads do not stop these watchers when their loops end, so
                // they are stopped here.
                UsbAddEventWatcher.Stop();
                UsbRemoveEventWatcher.Stop();
                CommPortWatcher.Stop();
            }
            catch (Exception ex)
            {
                Log(Thread.CurrentThread.ManagedThreadId.ToString(), "Stop", "Exception ex=" + ex.Message);
            }
        }
        /// <summary>
        /// Instance wrapper over TagLogger.WriteToLog with the same argument order: thread ID, tag,
        /// message.
        /// </summary>
        void Log(string tID, string tag, string msg)
        {
            TagLogger.WriteToLog(tID, tag,msg);
        }

        #region Network Monitor
        /// <summary>
        /// Subscribes to the static NetworkChange events, then polls NetworkEventQueue every 5
        /// seconds. The content of a popped message is ignored; any message just triggers a fresh
        /// PrintNetworkDetails. Only one message is popped per pass, so three address changes
        /// queued together give three reprints on three passes, 5 seconds apart.
        /// </summary>
        static void NetworkMonitorThread(object arg)
        {
            UCManagerMonitorDetails MonitorDetail = (UCManagerMonitorDetails)arg;
            NetworkDetails l_NetworkDetails = new NetworkDetails();

            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "NetworkMonitorThread", "Start " + MonitorDetail.Title + " Thread");

            // This thread spends its time sleeping in the loop, so the events are raised
            // elsewhere. The handlers only enqueue, which keeps the printing work on this thread.
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(OnNetworkAddressChanged);
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(OnNetworkAvailabilityChanged);

            while (!MonitorDetail.KeepRunning.IsCancellationRequested)
            {
                if (NetworkEventQueue.Count() > 0)
                {
                    object item = null;

                    NetworkEventQueue.PopMsg(ref item);

                   l_NetworkDetails.PrintNetworkDetails();
                }

                Thread.Sleep(5000);
            }
            // Removing with a new delegate works because delegates to the same static method
            // compare equal, so this detaches the handlers added above once the loop ends.
            NetworkChange.NetworkAddressChanged -= new NetworkAddressChangedEventHandler(OnNetworkAddressChanged);
            NetworkChange.NetworkAvailabilityChanged -= new NetworkAvailabilityChangedEventHandler(OnNetworkAvailabilityChanged);

            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "NetworkMonitorThread", "End " + MonitorDetail.Title + " Thread");
        }
        /// <summary>
        /// Pushes a Change message that carries IsAvailable in its last argument. The thread never
        /// reads it, so an availability change and an address change lead to the same reprint.
        /// </summary>
        static void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            NetworkEventQueue.PushMsg(new QueueMessage(OperationType.NetworkMonitor, OperationSubType.Change, "", e.IsAvailable));
        }
        static void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            NetworkEventQueue.PushMsg(new QueueMessage(OperationType.NetworkMonitor, OperationSubType.Change, "", null));
            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "OnNetworkAddressChanged", "Got a Network Event");

        }

        void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            
        }
        #endregion
        #region USB Device Monitoring

        /// <summary>
        /// Prepares a USBDeviceDetails instance, starts two WMI watchers for Win32_USBHub instances
        /// appearing and disappearing, then polls USBDeviceEventQueue every 2 seconds. For each
        /// popped message it looks up the device's PnP caption and logs an Add or Remove line that
        /// begins with the IsSupportedDevice result in brackets.
        /// </summary>
        static void USBDeviceMonitorThread(object arg)
        {
            UCManagerMonitorDetails MonitorDetail = (UCManagerMonitorDetails)arg;

            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "USBDeviceMonitorThread", "Start " + MonitorDetail.Title + " Thread");


            USBDeviceDetails l_USBDeviceDetails = new USBDeviceDetails();
            // init runs before the watchers start, so it completes before the first
            // IsSupportedDevice call below.
            l_USBDeviceDetails.init();

            // WITHIN 2 makes WMI poll for new Win32_USBHub instances every 2 seconds. An insertion
            // can therefore reach the queue up to about 2 seconds late, and this loop's own
            // 2-second sleep can add about as much again before it is logged.
            UsbAddEventWatcher = new ManagementEventWatcher(new WqlEventQuery(
               "SELECT * FROM __InstanceCreationEvent WITHIN 2 " +
               "WHERE TargetInstance ISA 'Win32_USBHub'"));
            UsbAddEventWatcher.EventArrived += new EventArrivedEventHandler(OnUsbAddEventWatcher_EventArrived);
            UsbAddEventWatcher.Start();


            // Uses the same 2-second polling for removals; its handler pushes Remove instead of
            // Add.
            UsbRemoveEventWatcher = new ManagementEventWatcher(new WqlEventQuery(
            "SELECT * FROM __InstanceDeletionEvent WITHIN 2 " +
            "WHERE TargetInstance ISA 'Win32_USBHub'"));
            UsbRemoveEventWatcher.EventArrived += new EventArrivedEventHandler(OnUsbRemoveEventWatcher_EventArrived);
            UsbRemoveEventWatcher.Start();

            while (!MonitorDetail.KeepRunning.IsCancellationRequested)
            {
                if (USBDeviceEventQueue.Count() > 0)
                {
                    object item = null;

                    // Count is checked first and then a single PopMsg follows. The item comes back
                    // through the ref parameter as object and is cast to QueueMessage at each use.
                    USBDeviceEventQueue.PopMsg(ref item);

                    // Runs a WMI query on this thread for every message. If no PnP entity matches
                    // the DeviceID, GetUSBCaptionDevice returns an empty string, so the Caption
                    // field in the log is blank.
                    string class_Type = GetUSBCaptionDevice(((QueueMessage)item).Msg);


                    // Only Add and Remove are logged; any other subtype is popped and dropped.
                    switch (((QueueMessage)item).OperationSubType)
                    {
                        case OperationSubType.Add:
                            TagLogger.WriteToLog( Thread.CurrentThread.ManagedThreadId.ToString(), "USBDeviceMonitorThread",
                            " ["+ l_USBDeviceDetails.IsSupportedDevice(((QueueMessage)item).Msg) + "]"+
                                "\tEvent=Add    DeviceID=" + ((QueueMessage)item).Msg + " USB Caption="+ class_Type + "Class="
                                );
                            break;
                        case OperationSubType.Remove:
                            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "USBDeviceMonitorThread",
                            " [" + l_USBDeviceDetails.IsSupportedDevice(((QueueMessage)item).Msg) + "]" +
                            "\tEvent =Remove DeviceID=" + ((QueueMessage)item).Msg + " USB Caption=" + class_Type);
                            break;
                        default:
                            break;
                    }
                }
                Thread.Sleep(2000);
            }
            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "USBDeviceMonitorThread", "End " + MonitorDetail.Title + " Thread");


        }
        /// <summary>
        /// Runs on a WMI callback thread. It scans every property of the event and treats any
        /// property holding an embedded object, such as TargetInstance, as the hub, pushing that
        /// object's DeviceID as the message text. Errors are caught and logged, so a malformed
        /// event drops only its own message.
        /// </summary>
        private static void OnUsbAddEventWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                foreach (PropertyData pd in e.NewEvent.Properties)
                {
                    // The as cast yields null for plain values such as strings and numbers, so
                    // those properties are skipped.
                    ManagementBaseObject mbo = pd.Value as ManagementBaseObject;
                    if (mbo != null)
                    {
                        USBDeviceEventQueue.PushMsg(new QueueMessage(OperationType.USBDeviceMonitor,
                                                                   OperationSubType.Add, mbo["DeviceID"] as string,null) );

                    }
                }


            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                    "OnUsbAddEventWatcher_EventArrived", " Exception = " + ex.Message);
            }
        }

        /// <summary>
        /// Mirror of the add handler for __InstanceDeletionEvent: it pushes a Remove message
        /// carrying the hub's DeviceID.
        /// </summary>
        private static void OnUsbRemoveEventWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                foreach (PropertyData pd in e.NewEvent.Properties)
                {
                    ManagementBaseObject mbo = pd.Value as ManagementBaseObject;
                    if (mbo != null)
                    {
                        USBDeviceEventQueue.PushMsg(new QueueMessage(OperationType.USBDeviceMonitor,
                                                                   OperationSubType.Remove,
                                                                   mbo["DeviceID"] as string,null)
                                                                   );
                    }
                }

            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                    "OnUsbRemoveEventWatcher_EventArrived", " Exception = " + ex.Message);
            }
        }

        /// <summary>
        /// Lists every Win32_USBHub instance with its Name and DeviceID. An exception, including
        /// one from ToString on a null property of one entry, ends the listing at that point and is
        /// logged. Entries already written stay in the log.
        /// </summary>
        public static void PrintUSBDevices()
        {
            try
            {
                string queryString =
                           "Select * From Win32_USBHub";

                ManagementObjectSearcher searcher =
                    new ManagementObjectSearcher(queryString);

                ManagementObjectCollection queryCollection = searcher.Get();
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "PrintUSBDevices",
                       "List of USB Devices ");
                foreach (ManagementObject mo in queryCollection)
                {
                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "PrintUSBDevices",
                        " USB Name=[" + mo["Name"].ToString() + "] DeviceID=[" + mo["DeviceID"].ToString() );
                }
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "PrintUSBDevices",
                           "End of list of USB Devices ");
            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "PrintUSBDevices",
                    " Exception = " + ex.Message);
            }
        }
        #endregion
        #region Logon Monitor Implementation
        /// <summary>
        /// Creates and initializes a LogonEvents source, subscribes OnLogonEvent, then polls
        /// LogonEventQueue every 500 ms. Each popped message becomes a line such as "Event
        /// =Logoff-User=X", built from the subtype and the user name carried in Msg.
        /// </summary>
        static void LogonMonitorThread(object arg)
        {
            UCManagerMonitorDetails MonitorDetail = (UCManagerMonitorDetails)arg;

            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),"LogonMonitorThread", "Start " + MonitorDetail.Title + " Thread");

            LogonEvents logon = new LogonEvents();
            logon.Initialize();

            logon.LogonEvent += new EventHandler<SensLogonEventArgs>(OnLogonEvent);


            while (!MonitorDetail.KeepRunning.IsCancellationRequested)
            {
                if (LogonEventQueue.Count() > 0)
                {
                    object item = null;

                    LogonEventQueue.PopMsg(ref item);

                    // Subtypes outside the five cases add nothing, including the NONE that
                    // OnLogonEvent sends for unrecognised types, which gives "Event =-User=X".
                    string msg = "Event =";

                    switch (((QueueMessage)item).OperationSubType)
                    {
                        case OperationSubType.Logon:
                            msg += "Logon";
                            break;
                        case OperationSubType.Logoff:
                            msg += "Logoff";
                            break;
                        case OperationSubType.SessionDisconnect:
                            msg += "SessionDisconnect";
                            break;
                        case OperationSubType.SessionReconnect:
                            msg += "SessionReconnect";
                            break;
                        case OperationSubType.PostShell:
                            msg += "PostShell";
                            break;
                    }
                    msg += "-User=" + ((QueueMessage)item).Msg;
                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),"LogonMonitorThread", msg);
                }
                Thread.Sleep(500);
            }
            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),"LogonMonitorThread", "End " + MonitorDetail.Title + " Thread");
        }
        /// <summary>
        /// Maps the SensLogonEventType to the matching OperationSubType, leaving NONE for any other
        /// type, and enqueues it with e.UserName as Msg. It runs on whatever thread raises
        /// LogonEvent and does only this mapping and a log line.
        /// </summary>
        static void OnLogonEvent(object sender, SensLogonEventArgs e)
        {
            try
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),"OnLogonEvent", "Type = " + e.Type.ToString());
                OperationSubType subType = OperationSubType.NONE;
                if( e.Type== SensLogonEventType.Logon)
                {
                    subType = OperationSubType.Logon;
                }
                else if (e.Type == SensLogonEventType.Logoff)
                {
                    subType = OperationSubType.Logoff;
                }
                else if (e.Type == SensLogonEventType.SessionDisconnect)
                {
                    subType = OperationSubType.SessionDisconnect;
                }
                else if (e.Type == SensLogonEventType.SessionReconnect)
                {
                    subType = OperationSubType.SessionReconnect;
                }
                else if (e.Type == SensLogonEventType.PostShell)
                {
                    subType = OperationSubType.PostShell;
                }

                LogonEventQueue.PushMsg(new QueueMessage(OperationType.LogOnMonitor,subType, e.UserName,null));
            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),"OnLogonEvent", "Exception in OnLogonEvent, err=" + ex.Message);
            }
        }
        #endregion

        #region ComPort Monitor Implementation
        /// <summary>
        /// Calls StartCommPortWatcher inside its own try, so an exception escaping the setup is
        /// logged and polling still starts. The loop then polls ComPortEventQueue every 500 ms. Any
        /// popped message, whatever its content, triggers a full re-listing of the serial ports.
        /// </summary>
        static void ComPortMonitorThread(object arg)
        {
            UCManagerMonitorDetails MonitorDetail = (UCManagerMonitorDetails)arg;

            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                "ComPortMonitorThread", "Start " + MonitorDetail.Title + " Thread");

            try
            {
                StartCommPortWatcher();
            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                "ComPortMonitorThread", " Exception = " + ex.Message);
            }

            try
            {

                // The try encloses the whole loop, so an exception in any pass is logged and the
                // thread then ends instead of continuing to poll.
                while (!MonitorDetail.KeepRunning.IsCancellationRequested)
                {
                    if (ComPortEventQueue.Count() > 0)
                    {
                        object item = null;

                        ComPortEventQueue.PopMsg(ref item);

                        // Joins two sources: the names from SerialPort.GetPortNames and the
                        // captions of PnP entities whose caption contains "(COM". Each name is
                        // paired with the first caption that contains it, so "COM3" and "Device X
                        // (COM3)" give "COM3 - Device X (COM3)". A name with no matching caption
                        // gives "COM3 - ", because FirstOrDefault returns null and concatenating
                        // null adds nothing.
                        using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Caption like '%(COM%'"))
                        {
                            var portnames = SerialPort.GetPortNames();
                            // ports is a deferred Select over the materialized list, so the
                            // Caption ToString calls run again for each port name being matched.
                            var ports = searcher.Get().Cast<ManagementBaseObject>().ToList().Select(p => p["Caption"].ToString());

                            var portList = portnames.Select(n => n + " - " + ports.FirstOrDefault(s => s.Contains(n))).ToList();

                            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                                "ComPortMonitorThread", "###### List of Comm Ports ######");
                            foreach (string s in portList)
                            {
                                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                                    "ComPortMonitorThread", "Com Port Event - Name = " + s);

                            }
                            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                                "ComPortMonitorThread", "###### End of List of Comm Ports ######");

                        }
                    }


                    Thread.Sleep(500);
                }

            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                    "ComPortMonitorThread", " Exception = " + ex.Message);
            }
            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
            "ComPortMonitorThread", "End " + MonitorDetail.Title + " Thread");
        }

        /// <summary>
        /// Builds a WMI RegistryKeyChangeEvent watcher on HKLM\HARDWARE\DEVICEMAP\SERIALCOMM, the
        /// key where Windows lists present serial ports. It hooks OnComPortChangeEvent, starts the
        /// watcher and logs the current port list. If anything throws, it schedules a one-shot
        /// 30-second timer whose handler calls this method again, so a failed setup is retried
        /// every 30 seconds until one attempt succeeds.
        /// </summary>
        static void StartCommPortWatcher()
        {
            try
            {
                // The doubled backslashes in this verbatim string are WQL escapes, so WMI receives
                // the key path HARDWARE\DEVICEMAP\SERIALCOMM.
                var query = new WqlEventQuery(@"SELECT * FROM RegistryKeyChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
                   @"AND KeyPath = 'HARDWARE\\DEVICEMAP\\SERIALCOMM' ");


               var portsList = SerialPort.GetPortNames();
                // Each call assigns a new watcher to the static field, so after a retry Stop
                // reaches only the latest one.
                CommPortWatcher = new ManagementEventWatcher(query);
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                    "StartCommPortWatcher", "Starting Comm Port Watcher...");
                CommPortWatcher.EventArrived += new EventArrivedEventHandler(OnComPortChangeEvent);


                CommPortWatcher.Start();

                // Repeats the monitor loop's port listing once when the watcher starts, so the log
                // holds a baseline before the first change.
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Caption like '%(COM%'"))
                {
                    var portnames = SerialPort.GetPortNames();
                    var ports = searcher.Get().Cast<ManagementBaseObject>().ToList().Select(p => p["Caption"].ToString());

                    var portList = portnames.Select(n => n + " - " + ports.FirstOrDefault(s => s.Contains(n))).ToList();

                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                        "ComPortMonitorThread", "###### List of Comm Ports ######");
                    foreach (string s in portList)
                    {
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                            "ComPortMonitorThread", "Com Port Event - Name = " + s);

                    }
                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                        "ComPortMonitorThread", "###### End of List of Comm Ports ######");
                }

               
            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                    "StartCommPortWatcher", " Exception = " + ex.Message);

                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                    "StartCommPortWatcher", " Will set a timer to try to setup watcher in a few again");


                // With AutoReset set to false the timer fires only once. If another retry is
                // needed, it comes from a new timer created by the next failed attempt.
                SetupComPortWatcherTimer = new System.Timers.Timer(30000);
               // Hook up the Elapsed event for the timer.
               SetupComPortWatcherTimer.AutoReset = false;
                SetupComPortWatcherTimer.Elapsed += OnSetupComPortWatcherTimer_Elapsed;
                SetupComPortWatcherTimer.Start();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread raised by System.Timers.Timer, so the retry happens off the
        /// COM port monitor thread.
        /// </summary>
        private static void OnSetupComPortWatcherTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                "OnSetupComPortWatcherTimer_Elapsed", " Try to setup CommPortWatcher again"  );

            StartCommPortWatcher();

        }
        /// <summary>
        /// Called by WMI for each change under the SERIALCOMM key. The message carries no detail
        /// because the monitor thread rebuilds the whole port list on any pop.
        /// </summary>
        static void OnComPortChangeEvent(object sender, EventArrivedEventArgs e)
        {
            try
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                    "OnComPortChangeEvent", "Comm Port  Event !!");

                ComPortEventQueue.PushMsg(new QueueMessage(OperationType.CommPort, OperationSubType.Change, "",null));
            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                    "OnComPortChangeEvent", " Exception = " + ex.Message);
            }
        }
        #endregion

        #region Process Start Monitor Implementation
        /// <summary>
        /// Uses the extrinsic Win32_ProcessStartTrace and Win32_ProcessStopTrace events, which need
        /// no WITHIN polling clause. The watchers are locals started inside the try and stopped
        /// after it, so they are stopped both on cancellation and after an exception in the loop.
        /// Stop does not touch them; they stop only when this thread leaves its loop.
        /// </summary>
        static void ProcessMonitorThread(object arg)
        {
            UCManagerMonitorDetails MonitorDetail = (UCManagerMonitorDetails)arg;

            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                "ProcessMonitorThread", "Start " + MonitorDetail.Title + " Thread");

            ManagementEventWatcher processStartWatcher = new ManagementEventWatcher(
                new WqlEventQuery("SELECT * FROM Win32_ProcessStartTrace"));

            ManagementEventWatcher processStopWatcher = new ManagementEventWatcher(
                new WqlEventQuery("SELECT * FROM Win32_ProcessStopTrace"));

            try
            {
                processStartWatcher.EventArrived += new EventArrivedEventHandler(OnProcessStartWatch_EventArrived);
                processStartWatcher.Start();

                processStopWatcher.EventArrived += new EventArrivedEventHandler(OnProcessStopWatch_EventArrived);
                processStopWatcher.Start();

                while (!MonitorDetail.KeepRunning.IsCancellationRequested)
                {
                    if (ProcessEventQueue.Count() > 0)
                    {
                        object item = null;

                        ProcessEventQueue.PopMsg(ref item);

                        switch (((QueueMessage)item).OperationSubType)
                        {
                            case OperationSubType.Add:
                                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                                    "ProcessMonitorThread", "Statred Process = " + ((QueueMessage)item).Msg);
                                break;
                            case OperationSubType.Remove:
                                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                                    "ProcessMonitorThread", "Stop Process = " + ((QueueMessage)item).Msg);
                                break;
                            default:
                                break;
                        }

                    }
                    // The 100 ms sleep means a queued event is logged within about 100 ms, but a
                    // burst drains at one message per pass; 50 queued process starts take about 5
                    // seconds to log.
                    Thread.Sleep(100);
                }

            }
            catch (Exception ex)
            {
                // Logs the stack trace here, not the message.
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                    "ProcessMonitorThread", " Exception = " + ex.StackTrace.ToString());
            }
            processStartWatcher.Stop();
            processStopWatcher.Stop();
        }
        /// <summary>
        /// Formats the text as the name, then "- PID=", then the ID, giving for example "app.exe-
        /// PID=1234". If a property is missing or null, ToString throws; the exception is logged
        /// and that event is dropped.
        /// </summary>
        static void OnProcessStopWatch_EventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                ProcessEventQueue.PushMsg(new QueueMessage(OperationType.Process, OperationSubType.Remove,
                    e.NewEvent.Properties["ProcessName"].Value.ToString() + "- PID=" +
                    e.NewEvent.Properties["ProcessID"].Value.ToString(),
                    null ));
            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                    "OnProcessStopWatch_EventArrived", " Exception = " + ex.Message);
            }
        }
        /// <summary>
        /// Same formatting as the stop handler, but it pushes Add, which the monitor thread logs as
        /// a started process.
        /// </summary>
        static void OnProcessStartWatch_EventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                ProcessEventQueue.PushMsg(new QueueMessage(OperationType.Process, OperationSubType.Add,
                    e.NewEvent.Properties["ProcessName"].Value.ToString() + "- PID=" +
                    e.NewEvent.Properties["ProcessID"].Value.ToString(),
                    null ));

            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                   "OnProcessStartWatch_EventArrived", " Exception = " + ex.Message);
            }
        }
        #endregion
        #region Display Monitor Implementation
        /// <summary>
        /// Starts WMI watchers for Win32_PnPEntity creation and deletion, polled every 2 seconds,
        /// then hooks the SystemEvents display-settings events and polls DisplayMonitorEventQueue
        /// every 5 seconds. Only Change messages lead to a full PrintMonitorsDetails; the add
        /// handler pushes them when a new entity's Service contains "monitor". The watcher setup
        /// has its own try, so if it fails the SystemEvents hooks and the loop still run.
        /// </summary>
        static void DisplayMonitorThread(object arg)
        {
            UCManagerMonitorDetails MonitorDetail = (UCManagerMonitorDetails)arg;

            try
            {
                MonitorAddEventWatcher = new ManagementEventWatcher(new WqlEventQuery(
                "SELECT * FROM __InstanceCreationEvent WITHIN 2 " +
                "WHERE TargetInstance ISA 'Win32_PnPEntity'" 
                ));
                MonitorAddEventWatcher.EventArrived += new EventArrivedEventHandler(OnMonitorAddEventWatcher_EventArrived);
                MonitorAddEventWatcher.Start();


                MonitorRemoveEventWatcher = new ManagementEventWatcher(new WqlEventQuery(
                "SELECT * FROM __InstanceDeletionEvent WITHIN 2 " +
                "WHERE TargetInstance ISA 'Win32_PnPEntity'"
                ));
                MonitorRemoveEventWatcher.EventArrived += new EventArrivedEventHandler(OnMonitorRemoveEventWatcher_EventArrived);
                MonitorRemoveEventWatcher.Start();
            }
            catch (Exception ex)
            {

                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                    "DisplayMonitorThread", " Exception = " + ex.Message);

            }

            try
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
        "DisplayMonitorThread", "Start " + MonitorDetail.Title + " Thread");

            
                // The handlers attached here only write a log line; they enqueue nothing.
                Microsoft.Win32.SystemEvents.DisplaySettingsChanged += OnSystemEvents_DisplaySettingsChanged;
                 Microsoft.Win32.SystemEvents.DisplaySettingsChanging += OnSystemEvents_DisplaySettingsChanging;

               
                while (!MonitorDetail.KeepRunning.IsCancellationRequested)
                {
                    if (DisplayMonitorEventQueue.Count() > 0)
                    {
                        object item = null;
                        DisplayMonitorEventQueue.PopMsg(ref item);

                        OperationSubType op = ((QueueMessage)item).OperationSubType;

                        switch( op)
                        {
                            case OperationSubType.Change:
                                PrintMonitorsDetails();
                                break;
                            default:
                                break;
                        }
                    }

                    // Each pass handles at most one message and then sleeps 5 seconds, so two
                    // monitor arrivals close together produce two full reprints 5 seconds apart.
                    Thread.Sleep(5000);
                }
            }
            catch (Exception ex2)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                    "DisplayMonitorThread", " Exception ex2= " + ex2.StackTrace.ToString());
            }


            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= OnSystemEvents_DisplaySettingsChanged;
            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
        "DisplayMonitorThread", "End " + MonitorDetail.Title + " Thread");

        }

        /// <summary>
        /// Writes a fixed marker line only; removals of PnP entities never reach the queue.
        /// </summary>
        private static void OnMonitorRemoveEventWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                    "OnMonitorRemoveEventWatcher_EventArrived", "-1");
        }

        private static void OnSystemEvents_DisplaySettingsChanging(object sender, EventArgs e)
        {
            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                    "OnSystemEvents_DisplaySettingsChanging", "Got Session Zero Display changing event");
        }

        /// <summary>
        /// Reads the created entity from TargetInstance. If its Service property is null, it logs
        /// and stops. Otherwise a Service containing "monitor" (case-sensitive string.Contains)
        /// queues a Change for the display thread, and any other service is just logged by name.
        /// The numbered marker lines show in the log which branch ran.
        /// </summary>
        private static void OnMonitorAddEventWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                    "OnMonitorAddEventWatcher_EventArrived", "Got Session Zero Monitor changing event");


                ManagementBaseObject q = (ManagementBaseObject)e.NewEvent.Properties["TargetInstance"].Value;

                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                    "OnMonitorAddEventWatcher_EventArrived", "-3");

                // GetPropertyValue returns null for a property with no value; that case is checked
                // here before the ToString call below would throw.
                if (q.GetPropertyValue("Service") ==null)
                {
                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                        "OnMonitorAddEventWatcher_EventArrived", "(q == null)");
                }
                else
                {
                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                        "OnMonitorAddEventWatcher_EventArrived", "-4");

                    string service_type = q.Properties["Service"].Value.ToString();

                    if (service_type.Contains("monitor"))
                    {
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                            "OnMonitorAddEventWatcher_EventArrived", "-5");

                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                            "OnMonitorAddEventWatcher_EventArrived", "Session Zero Display Change");

                        DisplayMonitorEventQueue.PushMsg(new QueueMessage(OperationType.Process, OperationSubType.Change,"",null));
                    }
                    else
                    {
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                           "OnMonitorAddEventWatcher_EventArrived", "Service Type="+ service_type);
                    }

                }
            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                     "OnMonitorAddEventWatcher_EventArrived", " Exception = " + ex.Message);
            }
        }

        static void OnSystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                "OnSystemEvents_DisplaySettingsChanged", "Got Session Zero Display changed event");

        }
        #endregion

        #region Disk Drive Monitor Implementation
        /// <summary>
        /// Logs its start, waits in 1-second steps until its KeepRunning is cancelled, then logs
        /// its end; it reads no queue.
        /// </summary>
        static void DiskDriveMonitorThread(object arg)
        {
            UCManagerMonitorDetails MonitorDetail = (UCManagerMonitorDetails)arg;

            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                "DiskDriveMonitorThread", "Start " + MonitorDetail.Title + " Thread");


            while (!MonitorDetail.KeepRunning.IsCancellationRequested)
            {
                Thread.Sleep(1000);
            }

            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                "DiskDriveMonitorThread", "End " + MonitorDetail.Title + " Thread");
        }
        #endregion

        #region FileMonitor Implementation
        /// <summary>
        /// Same wait-and-log pattern, in 5-second steps.
        /// </summary>
        static void FileMonitorThread(object arg)
        {
            UCManagerMonitorDetails MonitorDetail = (UCManagerMonitorDetails)arg;

            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                "FileMonitorThread", "Start " + MonitorDetail.Title + " Thread");

            while (!MonitorDetail.KeepRunning.IsCancellationRequested)
            {
                Thread.Sleep(5000);
            }
            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                "FileMonitorThread", "End " + MonitorDetail.Title + " Thread");
        }
        #endregion

        #region Memore Monitor Implementation
        /// <summary>
        /// Same wait-and-log pattern, in 5-second steps.
        /// </summary>
        static void MemoryMonitorThread(object arg)
        {
            UCManagerMonitorDetails MonitorDetail = (UCManagerMonitorDetails)arg;

            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                "MemoryMonitorThread", "Start " + MonitorDetail.Title + " Thread");

            while (!MonitorDetail.KeepRunning.IsCancellationRequested)
            {
                Thread.Sleep(5000);
            }
            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                "MemoryMonitorThread", "End " + MonitorDetail.Title + " Thread");
        }
        #endregion





        /// <summary>
        /// Calls Start, which returns at once while the current set's network flag is not
        /// cancelled; a new set is built only after Stop.
        /// </summary>
        private void StartButton_Click(object sender, EventArgs e)
        {
            Start();
        }

        /// <summary>
        /// Cancels the current set. Each thread ends at its next flag check, after which Start can
        /// build a new set.
        /// </summary>
        private void StopButton_Click(object sender, EventArgs e)
        {
            Stop();
        }

        private void button1_Click(object sender, EventArgs e)
        {
          

        }
        #region Monitor Details
        /// <summary>
        /// Writes display information from four sources in turn: Win32_DesktopMonitor in root\CIMV2
        /// (each field through GetValue), Monitors.GetScreensEx, Screen.AllScreens, and
        /// WmiMonitorBasicDisplayParams in root\wmi. It is called once at startup and by the
        /// display thread on each Change message. One try covers all four sources, so an exception
        /// in any of them, such as a null Active value in the last, skips the rest of the output
        /// and is logged under PrintMonitorsDetails.
        /// </summary>
        static void PrintMonitorsDetails()
        {
            string temp;

            try
            {
                ManagementObjectSearcher searcher =
                    new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_DesktopMonitor");

                foreach (ManagementObject queryObj in searcher.Get())
                {
                    Console.WriteLine("Description: {0}", queryObj["Description"]);

                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                        "DisplayMonitorThread", "=========================== Session Zero  Monitor Details ===========================");

                    // GetValue turns a missing or null property into "Not Available", so one
                    // absent field does not end this listing.
                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                        "DisplayMonitorThread", "Name: " + GetValue(queryObj, "Name"));

                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                       "DisplayMonitorThread", "Description: " + GetValue(queryObj, "Description"));
                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                        "DisplayMonitorThread", "Caption: " + GetValue(queryObj, "Caption"));
                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                        "DisplayMonitorThread", "DeviceID: " + GetValue(queryObj, "DeviceID"));
                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                        "DisplayMonitorThread", "MonitorManufacturer: " + GetValue(queryObj, "MonitorManufacturer"));
                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                        "DisplayMonitorThread", "MonitorType: " + GetValue(queryObj, "MonitorType"));
                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                        "DisplayMonitorThread", "PixelsPerXLogicalInch: " + GetValue(queryObj, "PixelsPerXLogicalInch"));
                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                        "DisplayMonitorThread", "PixelsPerYLogicalInch: " + GetValue(queryObj, "PixelsPerYLogicalInch"));
                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                        "DisplayMonitorThread", "ScreenHeight: " + GetValue(queryObj, "ScreenHeight"));
                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                        "DisplayMonitorThread", "ScreenWidth: " + GetValue(queryObj, "ScreenWidth"));
                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                        "DisplayMonitorThread", "Status: " + GetValue(queryObj, "Status"));
                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                        "DisplayMonitorThread", "Availability: " + GetValue(queryObj, "Availability"));

                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                        "DisplayMonitorThread", "=========================== End of Session Zero Monitor Details ===========================");
                }

                var screens = Monitors.GetScreensEx();
                foreach (var screen in screens)
                {
                  
                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                        "DisplayMonitorThread", "Display Name=" + screen.Name + " IsPrimary=" + screen.IsPrimary.ToString()
                       +" H="+ screen.Height + "W=" + screen.Width);

                }
                Screen[] sc;
                // Bounds are in virtual-screen coordinates, so Left is 0 for a primary screen at
                // the origin and, for example, 1920 for a screen placed to the right of a
                // 1920-pixel-wide primary.
                sc =  System.Windows.Forms.Screen.AllScreens;

                foreach (Screen s in sc)
                {
                    string line = string.Format("EnumDisplays, dp={0}, left={1}, Width={2}, Height={3}, primary={4}",
                     s.DeviceName, s.Bounds.Left, s.Bounds.Width, s.Bounds.Height, s.Primary.ToString());

                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                       "DisplayMonitorThread", line);
                }



                temp = "select * from WmiMonitorBasicDisplayParams";

                // WmiMonitorBasicDisplayParams lives in the root\wmi namespace, not root\CIMV2, so
                // it needs its own searcher scope. The values are logged joined by "-" after the
                // instance name, and a null in any of them makes ToString throw into the outer
                // catch.
                using (ManagementObjectSearcher wmiSearcher = new ManagementObjectSearcher("\\root\\wmi", temp))
                {
                    foreach (ManagementObject queryObj in wmiSearcher.Get())
                    {
                        string InstanceName = (string)queryObj["InstanceName"];
                        object MaxHorizontalImageSize = queryObj["MaxHorizontalImageSize"];
                        object MaxVerticalImageSize = queryObj["MaxVerticalImageSize"];
                        object VideoInputType = queryObj["VideoInputType"];
                        object Active = queryObj["Active"];

                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                            "DisplayMonitorThread", "Display Name=" + InstanceName+"-"+ Active.ToString() + "-"+
                            MaxHorizontalImageSize.ToString() + "-" + MaxVerticalImageSize.ToString() + "-"+ 
                            VideoInputType.ToString());


                    }
                }

            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                    "PrintMonitorsDetails", "Exception ex="+ ex.Message );

            }

        }
        /// <summary>
        /// Returns obj[ItemName] as a string, or "Not Available" when the lookup throws. That
        /// covers a property the class lacks (the indexer throws) and a null value (ToString
        /// throws), and each such case is also logged under GetValue.
        /// </summary>
        static string GetValue(ManagementObject obj, string ItemName)
        {
            string value = "Not Available";
            try
            {
                value = obj[ItemName].ToString();
            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                    "GetValue", "Exception ex="+ ex.Message );
            }
            return value;
        }

        #endregion
        #region USB Utility
        /// <summary>
        /// Looks up the Win32_PnPEntity whose PNPDeviceID matches deviceID and returns its Caption,
        /// or an empty string when nothing matches or the query fails. Backslashes are doubled and
        /// single quotes escaped so the ID can sit inside the WQL string literal: "USB\ABC\1"
        /// becomes "USB\\ABC\\1". A null deviceID throws at Replace; that is caught, so the result
        /// is an empty string.
        /// </summary>
        public static string GetUSBCaptionDevice(string deviceID)
        {
            string ret=string.Empty;

            string queryString = "";

            try
            {
                queryString += "Select * From Win32_PnPEntity WHERE PNPDeviceID LIKE '";
                queryString += deviceID.Replace("\\", "\\\\").Replace("'", "\\'");
                queryString += "'";

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(queryString))
                {
                    //Get exactly ONE object.
                    foreach (ManagementObject mo in searcher.Get())
                    {
                       // The cast yields null when Caption has no value, so callers can receive
                       // null as well as an empty string. Only the first result is read.
                       ret = (string)mo.GetPropertyValue("Caption");
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                    "GetUSBCaptionDevice", "Exception ex=" + ex.Message);

            }
            return ret;
        }
        /// <summary>
        /// Same lookup and escaping as GetUSBCaptionDevice, but it returns the first match's
        /// SystemCreationClassName instead of its Caption, with the same empty-string result on no
        /// match or failure.
        /// </summary>
        public static string GetUSBClassDevice(string deviceID)
        {
            string ret = string.Empty;

            string queryString = "";

            try
            {
                queryString += "Select * From Win32_PnPEntity WHERE PNPDeviceID LIKE '";
                queryString += deviceID.Replace("\\", "\\\\").Replace("'", "\\'");
                queryString += "'";

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(queryString))
                {
                    //Get exactly ONE object.
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        ret = (string)mo.GetPropertyValue("SystemCreationClassName");
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(),
                    "GetUSBClassDevice", "Exception ex="+ex.Message);

            }
            return ret;
        }

        #endregion
    }
}
