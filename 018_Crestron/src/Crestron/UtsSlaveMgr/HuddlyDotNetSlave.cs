/*
 * Supervises an external HuddlyDotNetSrv process that talks to a camera, and relays settings and
 * status between that process and the IPC server as numbered joins. A camera-connected digital
 * join kills any old process, starts a supervisor thread that launches and relaunches the process
 * within a restart limit, and starts a throttle timer that republishes the people count. Once the
 * process reports its connection over the named pipe, a listening thread sends queued setting
 * changes. That thread is woken through a shared ManualResetEvent, which SendAnalog, SendDigital
 * and SendSerial set. Replies arrive on the pipe's MessageReceived event and pass through static
 * handlers, which reach the instance through mThis.
 */
using System;
using System.Linq;

using System.Threading;

using HuddlyNamedPipe;

using Crestron.Net.Utils;
using System.IO.Pipes;
using Newtonsoft.Json;

using System.Diagnostics;
using System.Timers;
using System.Threading.Tasks;
using HuddlyDotNetSlave;

namespace Crestron.UtsSlaveMgr
{
    /// <summary>
    /// The constructor stores each new instance in the static mThis, so the static message handlers
    /// below act on the most recently constructed one.
    /// </summary>
    class HuddlyDotNetSlave : SlaveServerBase
    {
        /// <summary>
        /// Thread running ListeningThread. It is cleared to null when that loop ends or when the
        /// camera disconnects, which lets StartListeningThread create a new one.
        /// </summary>
        private Thread m_ListeningThread;
        /// <summary>
        /// Loop flag for ListeningThread. It is set true when the thread starts, and false on a
        /// camera disconnect or on a Disconnected connection state from the server.
        /// </summary>
        private bool m_bKeepRunningListeningThreadg = false;

        /// <summary>
        /// Supervisor thread running HuddlyDotNetThread. It is set to null on camera disconnect,
        /// which, together with m_bCameraConnected being false, ends its loop.
        /// </summary>
        private Thread m_HuddlyDotNetThread;

        /// <summary>
        /// Last known value of each setting, kept so the settings can be resent to a newly
        /// connected server; -1 means no value has been received yet.
        /// </summary>
        private int m_iCurrentAutoFrameMode = -1;
        private int m_iCurrentAutoZoomMode = -1;
        private int m_iCurrentCountingEnable = -1;
        private int m_iCurrentCountingMode = -1;


        /// <summary>
        /// Pending changes read by ListeningThread. A value of 0 or more means a message still has
        /// to be sent, and the loop sets the field back to -1 after sending. m_iAutoFrame is never
        /// reset that way; it only decides whether the auto-zoom mapping returns Manual.
        /// </summary>
        int m_iAutoFrame = -1;
        int m_iAutoZoomMode = -1;
        int m_iCountingEnable = -1;
        int m_iCountingMode = -1;
        /// <summary>
        /// Set true and false only by the HUDDLY_CAMERA_CONNECTED join in SendDigital. It gates
        /// server relaunches, ends the supervisor loop and stops the throttle timer.
        /// </summary>
        private bool m_bCameraConnected = false;
        /// <summary>
        /// Restarts attempted since the last camera connect or successful pipe connection. Once the
        /// count reaches m_iRestartLimit, the supervisor thread stops relaunching the server and
        /// only sleeps.
        /// </summary>
        private int m_iRestartCount = 0;
        private int m_iRestartLimit = 10;
        /// <summary>
        /// Seconds between occupant-count updates. It sets the throttle timer interval (10 × 1000 =
        /// 10000 ms) and is sent to the server as the Throttle setup item.
        /// </summary>
        private int m_iThrottle = 10;
        /// <summary>
        /// Static handlers for pipe messages use this to reach the instance's IPC server, threads
        /// and pending fields.
        /// </summary>
        protected static HuddlyDotNetSlave mThis;
        /// <summary>
        /// Chooses which auto-zoom mapping GetAutoZoomModeString uses; it is set by the
        /// HUDDLY_CURR_CAMERA_NAME serial join.
        /// </summary>
        private string m_strCurCameraName = "IQ";
        /// <summary>
        /// Time of the last PeopleCount message. It stays DateTime.MinValue until one arrives, so
        /// the first stale-count check finds it old.
        /// </summary>
        private static DateTime m_ActivepeopleCountTime;
        private static System.Timers.Timer PeopleCountTimer;
        private static System.Timers.Timer m_ThrottleTimer;
        /// <summary>
        /// Latest person count from the server. processPeopleCount writes it, and it is cleared by
        /// disabling counting or by a stale count.
        /// </summary>
        private static short m_iPeopleCount;
        /// <summary>
        /// Pending log-collection request from the HUDDLY_COLLECT_DEVICE_LOGS join; empty or "N/A"
        /// means nothing is to be sent.
        /// </summary>
        private string m_sCollectDeviceLogs = "";

        /// <summary>
        /// Named pipe to the server process. Only ConnectPipe connects it, and every ToServer call
        /// checks the connection first.
        /// </summary>
        PipeClient m_pipeClient = new PipeClient("HuddlyDotNetSrvPipe", System.IO.Pipes.PipeDirection.InOut);
        /// <summary>
        /// Starts unset. SendAnalog, SendDigital and SendSerial set it to wake ListeningThread,
        /// which resets it only while the pipe is connected.
        /// </summary>
        private ManualResetEvent m_manualEvent = new ManualResetEvent(false);

        // Called only once at start of program
        public HuddlyDotNetSlave(IpcServer ipcServer, MainWindow mainWindow, SlaveType type)
          : base(ipcServer, mainWindow, type)
        {
            // Registers a process-wide handler for unobserved task exceptions, publishes an
            // initial value on the camera firmware join, then records this instance in mThis for
            // the static handlers.
            try
            {
                DbgTrace.TraceAlways("[HuddlyDotNet]+++ HuddlyDotNetSlave()");
                TaskScheduler.UnobservedTaskException += HandleUnobservedTaskException;

                m_ipcServer.OnSerialSlave(Serial.UCENGINE_CAMERA_FW_VERSION, "Value", SlaveType.HuddlySlave);
                mThis = this;
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][HuddlyDotNetSlave] Excpetion error: {0}", e);
            }
        }
        /// <summary>
        /// Marks the exception as observed after logging its message, so the runtime treats it as
        /// handled instead of applying its unobserved-exception policy.
        /// </summary>
        private void HandleUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            try
            {
                Exception newExc = e.Exception;
                DbgTrace.TraceAlways("[HuddlyDotNet] ERROR: Unhnadled Exception is raised: {0}", newExc.Message);
                e.SetObserved();
            }
            catch (Exception exp)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][HandleUnobservedTaskException] Excpetion error: {0}", exp);
            }
        }


        // Called by Base class; Called after ipc connection is made
        public override void Initialize()
        {
            // Routes every pipe message to the static FromServer, starts the one-minute
            // people-count timer, and asks the IPC server to replay join values to this slave.
            try
            {
                this.m_pipeClient.MessageReceived += (s, o) => FromServer(o.Message);
                CreatePeopleCountTimer();
                SendUpdateRequest();
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][Initialize] Excpetion error: {0}", e);
            }
        }
        /// <summary>
        /// Asks the IPC server to resend join values for this slave type. It does so only when the
        /// IPC server exists and reports firmware connected; otherwise it just logs that the joins
        /// were not synced.
        /// </summary>
        public void SendUpdateRequest()
        {
            try
            {
                bool bUpdateRequsetSent = false;
                if (m_ipcServer != null)
                {
                    if (m_ipcServer.FirmwareConnected() == true)
                    {
                        bUpdateRequsetSent = true;
                        DbgTrace.TraceAlways("[HuddlyDotNet] SendUpdateRequest made for joins to sync with this slave={0}", m_slaveType.ToString());
                        m_ipcServer.OnSlaveUpdateRequest(m_slaveType);
                    }
                }
                if (bUpdateRequsetSent == false)
                {
                    DbgTrace.TraceAlways("[HuddlyDotNet] SendUpdateRequest is not made, joins not synched - {0}", m_slaveType.ToString());
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][SendUpdateRequest] Excpetion error: {0}", e);
            }
        }
        private void StartHuddlyDotNetThread()
        {
            try
            {
                DbgTrace.TraceAlways("[HuddlyDotNet] StartHuddlyDotNetThread");
                // Creates the supervisor thread only when none is recorded. A disconnect sets the
                // field to null, so the next connect starts a fresh thread.
                if (m_HuddlyDotNetThread == null)
                {
                    m_HuddlyDotNetThread = new Thread(HuddlyDotNetThread);
                    m_HuddlyDotNetThread.Start();
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][StartHuddlyDotNetThread] Excpetion error: {0}", e);
            }
        }
        /// <summary>
        /// Supervisor loop: while the server process exists, or restarts are used up, each pass
        /// sleeps five seconds. Otherwise, if the pipe is down, the pass calls
        /// InitHuddlyInterfaceComm to relaunch the server.
        /// </summary>
        private void HuddlyDotNetThread()
        {
            DbgTrace.TraceAlways("[HuddlyDotNet] HuddlyDotNetThread IN");
            try
            {
                // Keeps running until a disconnect has both nulled m_HuddlyDotNetThread and
                // cleared m_bCameraConnected; either condition alone keeps the loop alive.
                while ((m_HuddlyDotNetThread != null) || (m_bCameraConnected == true))
                {
                    // Example: with the limit at 10 and the count at 10, every pass sleeps five
                    // seconds until a new camera connect resets the count to 0.
                    if ((Process.GetProcessesByName("HuddlyDotNetSrv").Count() != 0) || (m_iRestartCount >= m_iRestartLimit))
                    {
                        Thread.Sleep(5000);
                    }
                    else if ((m_pipeClient.IsConnected() == false) && (m_iRestartCount < m_iRestartLimit))
                    {
                        InitHuddlyInterfaceComm();
                    }
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet] Exception raised in HuddlyDotNetThread, error msg: {0}", e.Message);
            }

            DbgTrace.TraceAlways("[HuddlyDotNet][HuddlyDotNetThread] thread OUT");
        }
        /// <summary>
        /// Creates the shared timer once, with an interval of m_iThrottle seconds. It starts the
        /// timer only when the camera is connected, and later calls reuse the same timer.
        /// </summary>
        private void StartThroatalTimer()
        {
            DbgTrace.TraceAlways("[HuddlyDotNet][StartThrottleTimer] IN");
            try
            {
                if (m_ThrottleTimer == null)
                {
                    m_ThrottleTimer = new System.Timers.Timer(m_iThrottle * 1000);
                    m_ThrottleTimer.Elapsed += ThrottleTimer;

                }

                if ((m_ThrottleTimer != null) && (m_bCameraConnected == true))
                {
                    m_ThrottleTimer.Start();
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][StartThrottleTimer] Excpetion error: {0}", e);
            }
            DbgTrace.TraceAlways("[HuddlyDotNet][StartThrottleTimer] OUT");
        }
        /// <summary>
        /// While the camera is connected, each tick publishes the stored count to the
        /// occupant-count analog join. After a disconnect, the first tick stops the timer and
        /// zeroes both the count join and the active join.
        /// </summary>
        private void ThrottleTimer(Object sender, ElapsedEventArgs e)
        {
            try
            {
                if (m_bCameraConnected == false)
                {
                    m_ThrottleTimer.Stop();
                    mThis.m_ipcServer.OnAnalogSlave(Analog.HUDDLY_ROOM_OCCUPANT_COUNT, 0, SlaveType.HuddlySlave);
                    mThis.m_ipcServer.OnDigitalSlave(Digital.HUDDLY_ROOM_OCCUPANT_COUNT_ACTIVE, 0, SlaveType.HuddlySlave);
                    DbgTrace.TraceAlways("[HuddlyDotNet][ThrottleTimer] ThrottleTimer is stopped");
                }
                else
                {
                    DbgTrace.TraceAlways("[HuddlyDotNet][ThrottleTimer] ThrottleTimer is not stopped count='{0}'", m_iPeopleCount);
                    mThis.m_ipcServer.OnAnalogSlave(Analog.HUDDLY_ROOM_OCCUPANT_COUNT, m_iPeopleCount, SlaveType.HuddlySlave);
                }
            }
            catch (Exception exp)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][ThroatalTimer] Excpetion error: {0}", exp);
            }
        }
        private void StartListeningThread()
        {
            try {
                DbgTrace.TraceAlways("[HuddlyDotNet] StartListeningThread");
                // Starts a listening thread only when none is recorded. ListeningThread clears the
                // field as it exits, so a later Connected message can start another.
                if (m_ListeningThread == null)
                {
                    DbgTrace.TraceAlways("[HuddlyDotNet][StartListeningThread] Starting");
                    m_ListeningThread = new Thread(ListeningThread);
                    m_ListeningThread.Start();
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][StartListeningThread] Excpetion error: {0}", e);
            }
        }

        /// <summary>
        /// Sends pending setting changes to the server, one message per pass, and blocks on
        /// m_manualEvent when none are pending or the pipe is down.
        /// </summary>
        private void ListeningThread()
        {
            DbgTrace.TraceAlways("[HuddlyDotNet][ListeningThread] ListeningThread running");

            m_bKeepRunningListeningThreadg = true;

            // Copies every known setting into the pending fields so all of them are resent to a
            // newly connected server. Settings still at -1 stay unsent.
            m_iAutoFrame = m_iCurrentAutoFrameMode;
            m_iAutoZoomMode = m_iCurrentAutoZoomMode;
            m_iCountingEnable = m_iCurrentCountingEnable;
            m_iCountingMode = m_iCurrentCountingMode;

            try
            {
                while (m_bKeepRunningListeningThreadg)
                {
                    if (m_pipeClient.IsConnected())
                    {
                        // Resetting before the pending fields are checked means a Set that arrives
                        // during the checks still lets the WaitOne below return, so no change is
                        // missed.
                        m_manualEvent.Reset();
                    }
                    if (m_pipeClient.IsConnected() == true)
                    {

                        DbgTrace.TraceAlways("[HuddlyDotNet] AutoFrame Tick - AF:{0} cAF:{1} AZM:{2} cAZM:{3}", m_iAutoFrame, m_iCurrentAutoFrameMode, m_iAutoZoomMode, m_iCurrentAutoZoomMode);
                        string s = "";

                        // Priority order is auto-zoom, then counting enable, counting mode and log
                        // collection. Each pass sends only the first pending one and continues, so
                        // several changes go out over several passes.
                        if (m_iAutoZoomMode >= 0)
                        {
                            DbgTrace.TraceAlways("[HuddlyDotNet] Change to AutoZoomMode:{0} ", m_iAutoZoomMode);
                            string autoZoomModeString;

                            // The string depends on m_iAutoFrame and m_iCurrentAutoZoomMode, not
                            // on the pending value; the pending field only signals that an update
                            // is due.
                            GetAutoZoomModeString(out autoZoomModeString);
                            s = GetUpdateMessage("AutoZoomMode", autoZoomModeString);
                            m_iAutoZoomMode = -1;
                        }
                        else if (m_iCountingEnable >= 0)
                        {
                            // Any value above 0 becomes "true" and 0 becomes "false". Example:
                            // HUDDLY_ROOM_OCCUPANT_COUNT_ENABLED sets 1, which is sent as
                            // CountingEnable=true.
                            s = GetUpdateMessage("CountingEnable", m_iCountingEnable > 0 ? "true" : "false");
                            m_iCountingEnable = -1;
                        }
                        else if (m_iCountingMode >= 0)
                        {
                            // Mode 1 (continuous) is sent as "true" and mode 0 (in meeting) as
                            // "false".
                            s = GetUpdateMessage("CountingMode", m_iCountingMode > 0 ? "true" : "false");
                            m_iCountingMode = -1;
                        }
                        else if ((m_sCollectDeviceLogs.Length > 0) && (m_sCollectDeviceLogs != "N/A"))
                        {
                            // The join's text becomes the value of the CollectDeviceLogs item.
                            // Clearing the field after the message is built consumes the request,
                            // so it is sent once.
                            s = GetUpdateMessage("CollectDeviceLogs", m_sCollectDeviceLogs);
                            mThis.m_ipcServer.OnSerialSlave(Serial.HUDDLY_MESSAGE, "", SlaveType.HuddlySlave);   //reset join so lastvalue is cleared and next time it will be processed
                            m_sCollectDeviceLogs = "";
                        }

                        // A message was sent, so the loop runs again at once to look for another
                        // pending change without waiting.
                        if (s.Length > 0)
                        {
                            ToServer(s);
                            continue;
                        }
                    }

                    // Reached when the pipe is down or nothing is pending. If the event was left
                    // set while the pipe was disconnected, this returns at once.
                    m_manualEvent.WaitOne();


                }
            }
            catch(Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][ListeningThread] ERROR Exception caught in ListeningThread, {0}", e.Message);
            }
            // Leaving the loop also kills the server process and clears the thread field, so
            // StartListeningThread can run again.
            StopHuddlyServer();
            m_ListeningThread = null;

        }

        /// <summary>
        /// Sets the identity and version serial joins to "Not Connected". The Disconnected branch
        /// of processSrvConnection sets these joins plus the feature-list, framing-mode and message
        /// joins.
        /// </summary>
        public void ClearCameraJoins()
        {
            try
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][ClearCameraJoins] Clearing camera joins.");
                m_ipcServer.OnSerialSlave(Serial.HUDDLY_SERIAL_NUMBER, "Not Connected", SlaveType.HuddlySlave);
                m_ipcServer.OnSerialSlave(Serial.UCENGINE_CAMERA_NAME, "Not Connected", SlaveType.HuddlySlave);
                m_ipcServer.OnSerialSlave(Serial.HUDDLY_SOFTWARE_VERSION, "Not Connected", SlaveType.HuddlySlave);
                m_ipcServer.OnSerialSlave(Serial.UCENGINE_CAMERA_FW_VERSION, "Not Connected", SlaveType.HuddlySlave);
                m_ipcServer.OnSerialSlave(Serial.HUDDLY_CAMERA_VERSION, "Not Connected", SlaveType.HuddlySlave);
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][ClearCameraJoins] Excpetion error: {0}", e);
            }
        }   
        public override void SendAnalog(int iJoin, int iValue)
        {
            try
            {
                // Only HUDDLY_AUTOZOOM_MODE is handled. Its value becomes both the pending and the
                // current mode, and then the listening thread is woken to send it.
                switch (iJoin)
                {
                    case (int)Analog.HUDDLY_AUTOZOOM_MODE:
                        DbgTrace.TraceAlways("[HuddlyDotNet] Received HUDDLY_AUTOZOOM_MODE {0} - AF:{1} cAF:{2} AZM:{3} cAZM:{4}", iValue, m_iAutoFrame, m_iCurrentAutoFrameMode, m_iAutoZoomMode, m_iCurrentAutoZoomMode);
                        m_iAutoZoomMode = iValue;
                        m_iCurrentAutoZoomMode = iValue;
                        m_manualEvent.Set();
                        break;

                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][SendAnalog] Excpetion error: {0}", e);
            }
        }
        /// <summary>
        /// Handles joins whose value is 1, plus the camera-connected join at 0. Any other join or
        /// value changes nothing and sets no event.
        /// </summary>
        public override void SendDigital(int iJoin, int iValue)
        {
            bool bSetEvent = false;
            try
            {
                if ((iValue == 1) && (iJoin == (int)Digital.HUDDLY_CAMERA_CONNECTED))
                {
                    DbgTrace.TraceAlways("[HuddlyDotNet] Received HUDDLY_CAMERA_CONNECTED {0} m_bCameraConnected:{1} +++++++++++++++++++++++", iValue, m_bCameraConnected);

                    // Any server left from before is killed and the restart budget is reset, so
                    // the supervisor thread has a full ten relaunches for this connection.
                    StopHuddlyServer();

                    m_iRestartCount = 0; ;
                    m_iRestartLimit = 10;

                    m_bCameraConnected = true;
                    StartHuddlyDotNetThread();

                    //if camera was disconnected , at his conection it should start throttle timer again
                    StartThroatalTimer();
                    bSetEvent = true;
                    DbgTrace.TraceAlways("[HuddlyDotNet] Received HUDDLY_CAMERA_CONNECTED {0} m_bCameraConnected:{1} Complete +++++++++++++++++++++++", iValue, m_bCameraConnected);
                }
                else if ((iValue == 0) && (iJoin == (int)Digital.HUDDLY_CAMERA_CONNECTED))
                {
                    DbgTrace.TraceAlways("[HuddlyDotNet] Received HUDDLY_CAMERA_CONNECTED {0} m_bCameraConnected:{1} -----------------------", iValue, m_bCameraConnected);
                    // The flag is cleared first so that InitHuddlyInterfaceComm does not relaunch
                    // the server, and the throttle timer does not republish, while teardown runs.
                    m_bCameraConnected = false;

                    StopHuddlyServer();

                    ClearCameraJoins();
                    // Nulling both thread fields ends the supervisor loop and lets new threads
                    // start on the next connect. The event set below wakes ListeningThread so it
                    // sees the cleared flag and exits.
                    m_bKeepRunningListeningThreadg = false;
                    m_HuddlyDotNetThread = null;
                    m_ListeningThread = null;
                    bSetEvent = true;

                    DbgTrace.TraceAlways("[HuddlyDotNet] Received HUDDLY_CAMERA_CONNECTED {0} Complete m_bCameraConnected:{1} -----------------------", iValue, m_bCameraConnected);
                }
                else if ((iValue == 1) && (iJoin == (int)Digital.HUDDLYIQ_AUTO_FRAME_OFF))
                {
                    DbgTrace.TraceAlways("[HuddlyDotNet] Received HUDDLYIQ_AUTO_FRAME_OFF 1 - AF:{0} cAF:{1} AZM:{2} cAZM:{3}", m_iAutoFrame, m_iCurrentAutoFrameMode, m_iAutoZoomMode, m_iCurrentAutoZoomMode);
                    // Auto-frame off: m_iAutoFrame at 0 makes every mapping return "Manual", and
                    // setting the pending zoom mode to 0 forces an AutoZoomMode=Manual message.
                    m_iAutoFrame = 0;
                    m_iCurrentAutoFrameMode = 0;
                    m_iAutoZoomMode = 0;
                    bSetEvent = true;
                }
                else if ((iValue == 1) && (iJoin == (int)Digital.HUDDLYIQ_AUTO_FRAME_ON))
                {
                    DbgTrace.TraceAlways("[HuddlyDotNet] Received HUDDLYIQ_AUTO_FRAME_ON 1 - AF:{0} cAF:{1} AZM:{2} cAZM:{3}", m_iAutoFrame, m_iCurrentAutoFrameMode, m_iAutoZoomMode, m_iCurrentAutoZoomMode);
                    // Auto-frame on restores the last known zoom mode as pending. Example: with
                    // cAZM at 3 on an IQ camera the next message is AutoZoomMode=Focus, but with
                    // cAZM at -1 nothing is sent.
                    m_iAutoFrame = 1;
                    m_iCurrentAutoFrameMode = 1;
                    m_iAutoZoomMode = m_iCurrentAutoZoomMode;
                    bSetEvent = true;
                }
                else if ((iValue == 1) && (iJoin == (int)Digital.HUDDLY_ROOM_OCCUPANT_COUNT_DISABLED))
                {
                    DbgTrace.TraceAlways("[HuddlyDotNet] Received HUDDLY_ROOM_OCCUPANT_COUNT_DISABLED 1");
                    // Disabling counting zeroes the stored count at once and clears the active
                    // join here, rather than waiting for either timer.
                    m_iPeopleCount = 0;
                    m_iCountingEnable = 0;
                    m_iCurrentCountingEnable = 0;
                    bSetEvent = true;
                    mThis.m_ipcServer.OnDigitalSlave(Digital.HUDDLY_ROOM_OCCUPANT_COUNT_ACTIVE, 0, SlaveType.HuddlySlave);

                }
                else if ((iValue == 1) && (iJoin == (int)Digital.HUDDLY_ROOM_OCCUPANT_COUNT_ENABLED))
                {
                    DbgTrace.TraceAlways("[HuddlyDotNet] Received HUDDLY_ROOM_OCCUPANT_COUNT_ENABLED 1");
                    m_iCountingEnable = 1;
                    m_iCurrentCountingEnable = 1;
                    bSetEvent = true;
                }
                else if ((iValue == 1) && (iJoin == (int)Digital.HUDDLY_ROOM_OCCUPANT_COUNT_IN_MEETING))
                {
                    DbgTrace.TraceAlways("[HuddlyDotNet] Received HUDDLY_ROOM_OCCUPANT_COUNT_IN_MEETING 1");
                    // In-meeting counting is mode 0, the only mode that the one-minute stale-count
                    // check applies to.
                    m_iCountingMode = 0;
                    m_iCurrentCountingMode = 0;
                    bSetEvent = true;
                }
                else if ((iValue == 1) && (iJoin == (int)Digital.HUDDLY_ROOM_OCCUPANT_COUNT_CONTINUOUS))
                {
                    DbgTrace.TraceAlways("[HuddlyDotNet] Received HUDDLY_ROOM_OCCUPANT_COUNT_CONTINUOUS 1");
                    m_iCountingMode = 1;
                    m_iCurrentCountingMode = 1;
                    bSetEvent = true;
                }
                if (bSetEvent == true)
                {
                    this.m_manualEvent.Set();
                }

            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][SendDigital] Received ERROR Exception caught in input, {0}", e.Message);
            }
        }
        /// <summary>
        /// Stores either the camera name, which picks the auto-zoom mapping, or a log-collection
        /// request. The event is set for every serial join, even unhandled ones, so the listening
        /// loop re-checks its pending fields.
        /// </summary>
        public override void SendSerial(int iJoin, string strValue)
        {
            try
            {
                switch (iJoin)
                {
                    case (int)Serial.HUDDLY_CURR_CAMERA_NAME:
                        m_strCurCameraName = strValue;
                        break;

                    case (int)Serial.HUDDLY_COLLECT_DEVICE_LOGS:
                        m_sCollectDeviceLogs = strValue;
                        break;
                        
                    default:
                        break;
                }
                m_manualEvent.Set();
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][SendSerial] Excpetion error: {0}", e);
            }
        }
        /// <summary>
        /// Kills any running server, launches the executable without a window, and tries up to ten
        /// times to connect the pipe. It sleeps five seconds after each failure, so ten failures
        /// take at least 50 seconds. On the first success it resets the restart count and sends the
        /// setup message built from the current settings.
        /// </summary>
        public void StartHuddlyServer()
        {
            StopHuddlyServer();
            string filename = @"C:\Program Files\Crestron\CCS400\bin\HuddlyDotNetSrv\HuddlyDotNetSrv.exe";

            try
            {
                DbgTrace.TraceAlways("[HuddlyDotNet] Starting {0}", filename);
                //call and forget
                new Process { StartInfo = { FileName = filename, UseShellExecute = false, CreateNoWindow = true }, EnableRaisingEvents = true }.Start();
                DbgTrace.TraceAlways("[HuddlyDotNet][StartHuddlyServer] Started {0}", filename);

                for (int i = 0; i < 10; i++)
                {
                    DbgTrace.TraceAlways("[HuddlyDotNet][StartHuddlyServer] Try to connect with name pipe");
                    if (ConnectPipe() == true)
                    {

                        DbgTrace.TraceAlways("[HuddlyDotNet][StartHuddlyServer] name pipe connection ok");
                        m_iRestartCount = 0;
                        string strMsg = GetSetupMessage();
                        ToServer(strMsg);

                        break;

                    }

                    DbgTrace.TraceAlways("[HuddlyDotNet][StartHuddlyServer] ERROR: m_pipeClient not connected, Setup msg not sent to server");
                    DbgTrace.TraceAlways("[HuddlyDotNet][StartHuddlyServer] ERROR: Delaying before next retry");
                    Thread.Sleep(5000);

                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][StartHuddlyServer] Exception raised starting {0}: error message: {1}", filename, e.Message);
            }
        }
        /// <summary>
        /// Returns true when the pipe was already connected or Connect(2000) returned without
        /// throwing. A timeout or any other exception returns false.
        /// </summary>
        private bool ConnectPipe()
        {
            try
            {
                if (m_pipeClient.IsConnected() == false)
                {
                    m_pipeClient.Connect(2000);

                }
            }
            catch (TimeoutException e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][ConnectPipe] TimeoutException raised starting HuddlyDotNetSrv.exe: error message: {0}", e);
                return false;
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][ConnectPipe] Exception raised: {0}", e);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Kills every process named HuddlyDotNetSrv that has not exited. An exception from any of
        /// them ends the loop and is only logged.
        /// </summary>
        private void StopHuddlyServer()
        {
            try
            {
                //check & end the Sever process
                Process[] process = Process.GetProcessesByName("HuddlyDotNetSrv");
                foreach (Process p in process)
                {
                    if (!p.HasExited)
                    {
                        p.Kill();
                    }
                    DbgTrace.TraceAlways("[HuddlyDotNet][StopHuddlyServer] '{0}' is Killed", p.ProcessName);
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][StopHuddlyServer] Exception raised, error msg: {0}", e.Message);

            }
        }
        /// <summary>
        /// Called by the supervisor thread when the pipe is down. After a one-second pause it
        /// returns if the server is running and does nothing if the camera is disconnected;
        /// otherwise it relaunches the server while the restart count is below the limit.
        /// </summary>
        private void InitHuddlyInterfaceComm()
        {
            try
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][ProcessHasExited] IN");
                Thread.Sleep(1000);

                if (Process.GetProcessesByName("HuddlyDotNetSrv").Count() > 0)
                {

                    DbgTrace.TraceAlways("[HuddlyDotNet][ProcessHasExited] HuddlyDotNetSrv.exe is already running");
                    DbgTrace.TraceAlways("[HuddlyDotNet][ProcessHasExited] ProcessHasExited OUT");
                    return;

                }
                else
                {
                    DbgTrace.TraceAlways("[HuddlyDotNet][ProcessHasExited] HuddlyDotNetSrv.exe is not running, will run it now");

                    if (m_bCameraConnected == false)
                    {
                        DbgTrace.TraceAlways("[HuddlyDotNet][ProcessHasExited] Camera not connected m_bCameraConnected:{0}, will not restart StartHuddlyServer", m_bCameraConnected);
                    }
                    else
                    {
                        if (m_iRestartCount < m_iRestartLimit)
                        {
                            // The count is incremented inside the log call, so successive
                            // relaunches log as 1/10 through 10/10.
                            DbgTrace.TraceAlways("[HuddlyDotNet][ProcessHasExited] Will restart StartHuddlyServer, count:{0}/{1}", ++m_iRestartCount, m_iRestartLimit);
                            StartHuddlyServer();
                        }
                        else
                        {
                            DbgTrace.TraceAlways("[HuddlyDotNet][ProcessHasExited] Restart count reached to limit {0}/{1}, will not restart StartHuddlyServer", ++m_iRestartCount, m_iRestartLimit);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][ProcessHasExited] Excpetion error: {0}", e);
            }
            DbgTrace.TraceAlways("[HuddlyDotNet][ProcessHasExited] OUT");
        }
        /// <summary>
        /// S1 mapping: with auto-frame off the mode is Manual. Otherwise 0 gives GeniusFraming, 4
        /// gives Director, and any other current mode gives an empty string.
        /// </summary>
        void GetAutoZoomModeStringS1( out string s)
        {
            s = "";
            try
            {
                    DbgTrace.TraceAlways("[HuddlyDotNet] GetAutoZoomModeStringS1 IN");
                    s = "";

                    if (m_iAutoFrame == 0)
                    {
                        // Manual
                        s = "Manual";

                    }
                    else
                    {
                        switch (m_iCurrentAutoZoomMode)
                        {
                            case 0:
                                s = "GeniusFraming";
                                break;
                            case 4:
                                s = "Director";
                                break;
                            default:
                                DbgTrace.TraceAlways("[HuddlyDotNet] ERROR: Not supported AutoZoomMode:'{0}'", m_iCurrentAutoZoomMode);
                                break;
                        }

                    }

                    if (s.Length > 0)
                    {
                        DbgTrace.TraceAlways("[HuddlyDotNet] Will switch to AutoZoomMode:'{0}'", s);
                    }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][GetAutoZoomModeStringS1] Excpetion error: {0}", e);
            }
            DbgTrace.TraceAlways("[HuddlyDotNet] GetAutoZoomModeStringS1 OUT");
        }
        /// <summary>
        /// L1 mapping: the same as S1, plus 1 for GalleryView.
        /// </summary>
        void GetAutoZoomModeStringL1(out string s)
        {
            s = "";
            try
            {
                DbgTrace.TraceAlways("[HuddlyDotNet] GetAutoZoomModeStringL1 IN");
                s = "";
                if (m_iAutoFrame == 0)
                {
                    // Manual
                    s = "Manual";

                }
                else
                {
                    switch (m_iCurrentAutoZoomMode)
                    {
                        case 0:
                            s = "GeniusFraming";
                            break;
                        case 4:
                            s = "Director";
                            break;
                        case 1:
                            s = "GalleryView";
                            break;
                        default:
                            DbgTrace.TraceAlways("[HuddlyDotNet] ERROR: Not supported AutoZoomMode:'{0}'", m_iCurrentAutoZoomMode);
                            break;
                    }

                }
                if (s.Length > 0)
                {
                    DbgTrace.TraceAlways("[HuddlyDotNet] Will switch to AutoZoomMode:'{0}'", s);
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][GetAutoZoomModeStringL1] Excpetion error: {0}", e);
            }
            DbgTrace.TraceAlways("[HuddlyDotNet] GetAutoZoomModeStringL1 OUT");
        }
        /// <summary>
        /// IQ mapping, also used as the fallback: 0 gives GeniusFraming, 1 GalleryView and 3 Focus.
        /// Unlisted modes, including 4, give an empty string.
        /// </summary>
        void GetAutoZoomModeStringIQ(out string s)
        {
            s = "";
            try
            {
                DbgTrace.TraceAlways("[HuddlyDotNet] GetAutoZoomModeStringIQ IN");
                if (m_iAutoFrame == 0)
                {
                    // Manual
                    s = "Manual";

                }
                else
                {
                    switch (m_iCurrentAutoZoomMode)
                    {
                        case 0:
                            s = "GeniusFraming";
                            break;
                        case 3:
                            s = "Focus";
                            break;
                        case 1:
                            s = "GalleryView";
                            break;
                        default:
                            DbgTrace.TraceAlways("[HuddlyDotNet] ERROR: Not supported AutoZoomMode:'{0}'", m_iCurrentAutoZoomMode);
                            break;
                    }

                }
                if (s.Length > 0)
                {
                    DbgTrace.TraceAlways("[HuddlyDotNet] Will switch to AutoZoomMode:'{0}'", s);
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][GetAutoZoomModeStringIQ] Excpetion error: {0}", e);
            }
            DbgTrace.TraceAlways("[HuddlyDotNet] GetAutoZoomModeStringIQ OUT");
        }
        /// <summary>
        /// Picks the mapping by substring of m_strCurCameraName, testing IQ, then L1, then S1.
        /// Example: "Huddly L1" uses the L1 mapping, and a name matching none falls back to IQ.
        /// </summary>
        void GetAutoZoomModeString( out string s)
        {
            s = "";
            try
            {
                if (m_strCurCameraName.Contains("IQ"))
                {
                    GetAutoZoomModeStringIQ(out s);
                }
                else if (m_strCurCameraName.Contains("L1"))
                {
                    GetAutoZoomModeStringL1(out s);
                }
                else if (m_strCurCameraName.Contains("S1"))
                {
                    GetAutoZoomModeStringS1(out s);
                }
                else
                {
                    GetAutoZoomModeStringIQ(out s);
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][GetAutoZoomModeString] Excpetion error: {0}", e);
            }
        }
        string GetAutoFramingMsg()
        {
            return "";
        }
        string GetPeopleCountingMsg()
        {
            return "";
        }
        /// <summary>
        /// Builds an update message with the item Update=1 followed by the given pair. Example:
        /// ("CountingMode", "true") gives Update=1 and CountingMode=true.
        /// </summary>
        string GetUpdateMessage(string Key, string Value)
        {
            SrvSlvMsg msg = new SrvSlvMsg();
            try
            {
                msg.AddItem("Update", "1");
                msg.AddItem(Key, Value);
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][GetUpdateMessage] Excpetion error: {0}", e);
            }
            return msg.SerializeToString();
        }
        /// <summary>
        /// Builds the full state sent once the pipe connects: Setup=5, AutoFrameEnable always
        /// "true", the mapped zoom mode, both counting flags and the throttle seconds.
        /// </summary>
        string GetSetupMessage()
        {
            SrvSlvMsg msg = new SrvSlvMsg();
            try
            {
                msg.AddItem("Setup", "5");
                string s = "true";
                msg.AddItem("AutoFrameEnable", s);
                GetAutoZoomModeString(out s);
                msg.AddItem("AutoZoomMode", s);
                // Only a known 0 gives "false"; an unknown -1 is sent as "true" for both counting
                // items.
                s = m_iCurrentCountingEnable == 0 ? "false" : "true";
                msg.AddItem("CountingEnable", s);
                s = m_iCurrentCountingMode == 0 ? "false" : "true";
                msg.AddItem("CountingMode", s);
                msg.AddItem("Throttle", m_iThrottle.ToString());
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][GetSetupMessage] Excpetion error: {0}", e);
            }
            return msg.SerializeToString();
        }
        /// <summary>
        /// Sends only while the pipe is connected. Otherwise the message is logged and dropped,
        /// with no queue or retry.
        /// </summary>
        private void ToServer(string s)
        {
            try
            {
                if (m_pipeClient.IsConnected())
                {
                    DbgTrace.TraceAlways("[HuddlyDotNet] To server, {0}", s);

                    m_pipeClient.Send(s);
                }
                else
                {
                    DbgTrace.TraceAlways("[HuddlyDotNet] To server, ERROR: named pipe is not connected");
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][ToServer] Excpetion error: {0}", e);
            }
        }
        public void HandlePongMsg()
        {
        }
        public void HandleCameraStatusMsg(string msgString)
        {
        }
        public void ResetCameraStatus()
        {
        }
        /// <summary>
        /// "Connected" starts the listening thread. "Disconnected" clears its loop flag and resets
        /// the device joins without setting the event, so a waiting loop exits only on its next
        /// wake-up. Any other value is only logged.
        /// </summary>
        static void processSrvConnection(string Value)
        {
            try
            {
                DbgTrace.TraceAlways("[HuddlyDotNet] processSrvConnection({0})", Value);
                if (Value == "Connected")
                {
                    mThis.StartListeningThread();
                }
                else if (Value == "Disconnected")
                {
                    mThis.m_bKeepRunningListeningThreadg = false;


                    mThis.m_ipcServer.OnSerialSlave(Serial.HUDDLY_SERIAL_NUMBER, "Not Connected", SlaveType.HuddlySlave);
                    mThis.m_ipcServer.OnSerialSlave(Serial.UCENGINE_CAMERA_NAME, "Not Connected", SlaveType.HuddlySlave);
                    mThis.m_ipcServer.OnSerialSlave(Serial.HUDDLY_SOFTWARE_VERSION, "Not Connected", SlaveType.HuddlySlave);
                    mThis.m_ipcServer.OnSerialSlave(Serial.UCENGINE_CAMERA_FW_VERSION, "Not Connected", SlaveType.HuddlySlave);
                    mThis.m_ipcServer.OnSerialSlave(Serial.HUDDLY_CAMERA_VERSION, "Not Connected", SlaveType.HuddlySlave);
                    mThis.m_ipcServer.OnSerialSlave(Serial.HUDDLY_FEATURES_LIST, "Not Connected", SlaveType.HuddlySlave);
                    mThis.m_ipcServer.OnSerialSlave(Serial.HUDDLY_CURR_FRM_MODE, "Not Connected", SlaveType.HuddlySlave);
                    mThis.m_ipcServer.OnSerialSlave(Serial.HUDDLY_MESSAGE, "N/A", SlaveType.HuddlySlave);  //reset join so lastvalue is cleared and next time it will be processed
                } 
                else
                {
                    DbgTrace.TraceAlways("[HuddlyDotNet][processSrvConnection] Uknow Value:{0}", Value);
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][processSrvConnection] Excpetion error: {0}", e);
            }
        }
        /// <summary>
        /// Ignores the message unless Manufacturer contains the expected manufacturer text.
        /// Otherwise ConnectionState drives the connect or disconnect path, and then the serial
        /// number, camera name and version values are published to their joins.
        /// </summary>
        static void processDeviceInfo(SrvSlvMsg msg)
        {
            try
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][processDeviceInfo] IN");
                string DeviceConnState;
                msg.GetValue("Manufacturer", out DeviceConnState);
                if (DeviceConnState.Contains("Huddly"))
                {
                    msg.GetValue("DeviceInfo", out DeviceConnState);
                    msg.GetValue("VendorID", out DeviceConnState);
                    msg.GetValue("ProductID", out DeviceConnState);
                    msg.GetValue("ConnectionState", out DeviceConnState);
                    // Disconnected also publishes 0 on the camera-connected digital join before
                    // the shared disconnect handling runs.
                    if (DeviceConnState == "Connected")
                    {
                        processSrvConnection("Connected");
                    }
                    else if (DeviceConnState == "Disconnected")
                    {
                        mThis.m_ipcServer.OnDigitalSlave(Digital.HUDDLY_CAMERA_CONNECTED, 0, SlaveType.HuddlySlave);
                        processSrvConnection("Disconnected");
                    }


                    msg.GetValue("Serial", out DeviceConnState);
                    mThis.m_ipcServer.OnSerialSlave(Serial.HUDDLY_SERIAL_NUMBER, DeviceConnState, SlaveType.HuddlySlave);

                    msg.GetValue("Manufacturer", out DeviceConnState);
                    msg.GetValue("Model", out DeviceConnState);
                    msg.GetValue("CameraName", out DeviceConnState);
                    // L1 and S1 get a prefix, so the published name reads, for example, "Huddly
                    // L1". Any other name, such as IQ, is published as it is.
                    if((DeviceConnState == "L1") || (DeviceConnState == "S1"))
                    {
                        DeviceConnState = "Huddly " + DeviceConnState;
                    }
                        mThis.m_ipcServer.OnSerialSlave(Serial.UCENGINE_CAMERA_NAME, DeviceConnState, SlaveType.HuddlySlave);

                    msg.GetValue("SoftwareVersion", out DeviceConnState);
                    mThis.m_ipcServer.OnSerialSlave(Serial.HUDDLY_SOFTWARE_VERSION, DeviceConnState, SlaveType.HuddlySlave);

                    msg.GetValue("CameraFwVersion", out DeviceConnState);
                    // The one camera firmware value feeds two joins.
                    mThis.m_ipcServer.OnSerialSlave(Serial.UCENGINE_CAMERA_FW_VERSION, DeviceConnState, SlaveType.HuddlySlave);
                    mThis.m_ipcServer.OnSerialSlave(Serial.HUDDLY_CAMERA_VERSION, DeviceConnState, SlaveType.HuddlySlave);

                    msg.GetValue("UsbAdapterFwVersion", out DeviceConnState);

                    msg.GetValue("LogCollected", out DeviceConnState);
                    mThis.m_ipcServer.OnSerialSlave(Serial.HUDDLY_MESSAGE, "N/A", SlaveType.HuddlySlave);  //reset join so lastvalue is cleared and next time it will be processed
                }
                else
                {
                    DbgTrace.TraceAlways("[HuddlyDotNet][processDeviceInfo] Not a Huddly camera, msg ignored :'msg: {0}'", msg);
                }
                DbgTrace.TraceAlways("[HuddlyDotNet][processDeviceInfo] OUT");
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][processDeviceInfo] Excpetion error: {0}", e);
            }
        }
        /// <summary>
        /// Builds a comma-separated list of framing-mode names and publishes it together with the
        /// current framing mode. It raises the gallery-view support join if any listed mode is
        /// GalleryView.
        /// </summary>
        static void processSupportedFeatures(SrvSlvMsg msg)
        {
            try
            {
                DbgTrace.TraceAlways("[HuddlyDotNet] processSupportedFeatures()");
                string strFeaturesList = "";
                string CurrentFramingMode = "";
                bool bGalleryViewSupported = false;

                for (int i = 0; i < msg.Message.Count; i++)
                {
                    string key = msg.Message.ElementAt(i).Key;
                    string value = msg.Message.ElementAt(i).Value;

                    switch (key)
                    {
                        case "SupportsGeniusFraming":
                            break;
                        case "SupportedFramingModes":
                            break;
                        case "SupportedFeatures":
                            {
                                int iSupportedFeatures = Int32.Parse(value);
                                break;
                            }
                        // Each of FramingMode 0 to 4 checks for GalleryView and then jumps to the
                        // FramingMode 5 case, which appends the value.
                        case "FramingMode 0":
                            if (value == "GalleryView")
                            {
                                bGalleryViewSupported = true;
                            }
                            goto case "FramingMode 5";
                        case "FramingMode 1":
                            if (value == "GalleryView")
                            {
                                bGalleryViewSupported = true;
                            }
                            goto case "FramingMode 5";
                        case "FramingMode 2":
                            if (value == "GalleryView")
                            {
                                bGalleryViewSupported = true;
                            }
                            goto case "FramingMode 5";
                        case "FramingMode 3":
                            if (value == "GalleryView")
                            {
                                bGalleryViewSupported = true;
                            }
                            goto case "FramingMode 5";
                        case "FramingMode 4":
                            if (value == "GalleryView")
                            {
                                bGalleryViewSupported = true;
                            }
                            goto case "FramingMode 5";
                        case "FramingMode 5":
                            strFeaturesList += value;
                            // A comma follows a mode only while more than two entries remain,
                            // counting this one, so the list ends cleanly when exactly one entry
                            // follows the last mode. Example: with 5 entries and modes at
                            // positions 1, 2 and 3, the result is "A, B, C".
                            if ((msg.Message.Count - i) > 2)
                            {
                                strFeaturesList += ", ";
                            }
                            break;
                        case "CurrentFramingMode":
                            CurrentFramingMode = value;
                            break;
                        default:
                            DbgTrace.TraceAlways("[HuddlyDotNet] ERROR processSupportedFeatures unknown messager :'{0}' ", key);
                            break;
                    }
                }
                mThis.m_ipcServer.OnSerialSlave(Serial.HUDDLY_FEATURES_LIST, strFeaturesList, SlaveType.HuddlySlave);
                mThis.m_ipcServer.OnSerialSlave(Serial.HUDDLY_CURR_FRM_MODE, CurrentFramingMode, SlaveType.HuddlySlave);
                // The support join is raised only here; nothing in this class sets it back to 0.
                if(bGalleryViewSupported == true)
                {
                    DbgTrace.TraceAlways("[HuddlyDotNet] SupportedFeatures GALLARVIEW");
                    mThis.m_ipcServer.OnDigitalSlave(Digital.HUDDLY_L1_GALLERY_VIEW_SUPPORT, 1, SlaveType.HuddlySlave);
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][processSupportedFeatures] Excpetion error: {0}", e);
            }
        }
        /// <summary>
        /// Every value is parsed as a 16-bit integer before its key is examined, so a non-numeric
        /// value throws and the remaining entries are skipped. Only PeopleCountPerson updates the
        /// stored count.
        /// </summary>
        static void processPeopleCount(SrvSlvMsg msg)
        {
            try
            {
                DbgTrace.TraceAlways("[HuddlyDotNet] processPeopleCount()");
                for (int i = 0; i < msg.Message.Count; i++)
                {
                    string key = msg.Message.ElementAt(i).Key;
                    short value = Int16.Parse(msg.Message.ElementAt(i).Value);

                    switch (key)
                    {
                        case "PeopleCount":
                            break;
                        case "ElapsedTime":
                            break;
                        case "PeopleCountPerson":
                            DbgTrace.TraceAlways("[HuddlyDotNet] processPeopleCount, :'{0}'", value);
                            m_iPeopleCount = value;
                            break;
                        case "PeopleCountHead":
                            DbgTrace.TraceAlways("[HuddlyDotNet] PeopleCountHead, :'{0}'", value);
                            break;
                        default:
                            DbgTrace.TraceAlways("[HuddlyDotNet] ERROR processPeopleCount unknown message :'{0}' ", key);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][processPeopleCount] Excpetion error: {0}", e);
            }
        }

        /// <summary>
        /// Deserializes the JSON and dispatches on the first key of its Message dictionary.
        /// DeviceLog messages reuse the device-info handler.
        /// </summary>
        static void processServerMsg(string jsonString)
        {
            DbgTrace.TraceAlways("[HuddlyDotNet] processServerMsg :{0} ", jsonString);
            try
            {
                SrvSlvMsg msg = JsonConvert.DeserializeObject<SrvSlvMsg>(jsonString);
                // An empty Message dictionary makes ElementAt(0) throw, which the catch below
                // logs.
                string key = msg.Message.ElementAt(0).Key, value = msg.Message.ElementAt(0).Value;

                if (key == "ConnectionState")
                {
                    processSrvConnection(value);
                }
                else if (key == "DeviceInfo")
                {
                    processDeviceInfo(msg);
                }
                else if (key == "SupportedFeatures")
                {
                    processSupportedFeatures(msg);
                }
                else if (key == "PeopleCount")
                {
                    processPeopleCount(msg);
                    // A PeopleCount message refreshes the timestamp used by the stale-count check
                    // and marks counting as active.
                    m_ActivepeopleCountTime = DateTime.Now;
                    mThis.m_ipcServer.OnDigitalSlave(Digital.HUDDLY_ROOM_OCCUPANT_COUNT_ACTIVE, 1, SlaveType.HuddlySlave);
                    DbgTrace.TraceAlways("[HuddlyDotNet][processServerMsg] PeopleCount message Time:{0}", m_ActivepeopleCountTime);
                }
                else if (key == "DeviceLog")
                {
                    processDeviceInfo(msg);
                }
                else
                {
                    DbgTrace.TraceAlways("[HuddlyDotNet] ERROR processServerMsg unknown message: , {0}", jsonString);
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][processServerMsg] Excpetion error: {0}", e);
            }
        }
        /// <summary>
        /// Entry point for every pipe message, running on whatever thread raises MessageReceived.
        /// Only text that begins with {"Message":{ in any letter case is parsed; for example,
        /// {"Message":{"ConnectionState":"Connected"}} reaches processSrvConnection.
        /// </summary>
        static void FromServer(string s)
        {
            try
            {
                DbgTrace.TraceAlways("[HuddlyDotNet] From server, {0}", s);
                if (s.IndexOf("{\"Message\":{", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    processServerMsg(s);
                }
                else
                {
                    DbgTrace.TraceAlways("[HuddlyDotNet] From server, Message not handled: {0}", s);
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][FromServer] Excpetion error: {0}", e);
            }
        }
        /// <summary>
        /// Creates the repeating one-minute timer used for the stale-count check. It runs from
        /// Initialize onward, whether or not a camera is connected.
        /// </summary>
        private void CreatePeopleCountTimer()
        {
            try
            {
                PeopleCountTimer = new System.Timers.Timer(60000);
                PeopleCountTimer.AutoReset = true;
                PeopleCountTimer.Elapsed += new System.Timers.ElapsedEventHandler(m_PeopleCountTimer_Elapsed);
                PeopleCountTimer.Start();
                DbgTrace.TraceAlways("[HuddlyDotNet][CreatePeopleCountTimer] CreatTimer:Time started");
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][CreatePeopleCountTimer] Excpetion error: {0}", e);
            }
        }
        /// <summary>
        /// Clears the count only for enabled, in-meeting counting, and only when the last
        /// PeopleCount message is at least 60 seconds old. Example: a message at 5 s is still fresh
        /// at the 60 s tick (55 s old) but stale at the 120 s tick (115 s old).
        /// </summary>
        private void m_PeopleCountTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            DateTime CurrentTime = DateTime.Now;
            try
            {
                if ((m_iCurrentCountingEnable == 1) && (m_iCurrentCountingMode == 0))
                {
                    if ((CurrentTime - m_ActivepeopleCountTime).TotalSeconds >= 60)
                    {
                        DbgTrace.TraceAlways("[HuddlyDotNet][m_PeopleCountTimer_Elapsed] Second timer time: {0}", CurrentTime);
                        m_iPeopleCount = 0;
                        mThis.m_ipcServer.OnDigitalSlave(Digital.HUDDLY_ROOM_OCCUPANT_COUNT_ACTIVE, 0, SlaveType.HuddlySlave);
                    }
                }
            }
            catch (Exception exp)
            {
                DbgTrace.TraceAlways("[HuddlyDotNet][m_RetryTimer_Elapsed] Excpetion error: {0}", exp);
            }
        }
    }
}
