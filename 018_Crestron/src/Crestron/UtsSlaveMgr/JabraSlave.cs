/*
 * Connects a Jabra camera to the control engine over IPC joins. Initialize arms a 10-second timer
 * whose handler calls Init, which creates the camera object and subscribes to its static event.
 * Each camera event, and each tick of the 60-second in-meeting timer, publishes the current camera
 * info and occupant count under JabraSlaveLock. Digital joins from the engine set the auto-frame,
 * zoom, speed, counting and preset state and pass it on to JabraCamera. Timers are replaced, not
 * stacked: StopTheTimer nulls the field, and each Start method first clears any existing timer.
 */
using System;
using System.Timers;
using Crestron.Net.Utils;
using Google.Protobuf;
using System.Threading;
using JabraSDK;
using System.Management.Automation;
using Crestron.UtsSlaveMgr.Slaves.JabraSlave;

namespace Crestron.UtsSlaveMgr
{
    internal class JabraSlave : SlaveServerBase
    {
        /// <summary>
        /// Static lock, so it is shared by every JabraSlave instance; it serializes
        /// HandleCameraStatusMsg between the camera event thread and the in-meeting timer thread.
        /// </summary>
        public static object JabraSlaveLock = new object();
        public IpcServer mIpcServer;
        public MainWindow mMmainWindow;
        public SlaveType mType;
        /// <summary>
        /// Auto-frame flag: 0 after join 17350, 1 after join 17351, and 0 by default before either
        /// arrives.
        /// </summary>
        int m_iHuddlyAutoFrame;
        /// <summary>
        /// Zoom mode: 1 after join 27781, 2 after join 27782, and 0 until one of them arrives.
        /// </summary>
        int m_iJabraAutoZoom;
        JabraCamera m_jabra;
        private bool m_bSlaveReady;

        private bool m_bPresetSave;
        /// <summary>
        /// Last preset number recalled through joins 18540–18542; join 27783 passes it to
        /// ProcessPreset and gets 0 before any recall.
        /// </summary>
        private int m_iCurPresetNbr;

        /// <summary>
        /// Each timer field is null while its timer is stopped; StopTheTimer keeps it that way.
        /// </summary>
        private System.Timers.Timer m_KeepRunningTimer;
        private System.Timers.Timer m_AutoZoomModeTimer;
        private System.Timers.Timer m_InMeetingCountTimer;

        // Constructor
        public JabraSlave(IpcServer ipcServer, MainWindow mainWindow, SlaveType type)
            : base(ipcServer, mainWindow, type)
        {
            DbgTrace.TraceAlways("[JabraSlave]");
            DbgTrace.TraceAlways("[JabraSlave] Entring JabraSlave()");
            // The same arguments passed to the base constructor are also kept in this class's own
            // public fields.
            mIpcServer = ipcServer;
            mMmainWindow = mainWindow;
            mType = type;
        }

        public override void Initialize()
        {
            DbgTrace.TraceAlways("[JabraSlave] Initialize()");
            // Camera setup does not run here; it runs on a timer thread once the 10-second timer
            // elapses and calls Init.
            StartKeepRunningTimer(10);
        }

        public void Init()
        {
            DbgTrace.TraceAlways("[JabraSlave] Entring Init()");
            // In the shown code, Init is only called from OnKeepRunningTimer, so this runs after
            // the first 10-second elapse.
            m_jabra = new JabraCamera();
            m_jabra.Init();
            // The handler goes onto a static event, so it is raised through JabraCamera rather
            // than through the m_jabra instance.
            JabraCamera.EventFromJabra0 += handleJabraEvent;

        }

        /// <summary>
        /// Turns every camera notification into a full status publish; HandleCameraStatusMsg reads
        /// the camera's shared info rather than any event data.
        /// </summary>
        void handleJabraEvent()
        {
            HandleCameraStatusMsg("Message from jabra ");
        }

        static void handleJabraEvent1(object sender, JabraCameraInfo info)
        {
        }

        public void HandleCameraStatusMsg(string msgString)
        {
            // Nothing is published until the camera reports ready, so early events and timer ticks
            // are dropped silently.
            if (!JabraCamera.IsCameraReady()) return;

            // The same lock guards calls from the camera event and from OnInMeetingCountTimer, so
            // their join updates do not interleave.
            lock (JabraSlaveLock)
            {
                try
                {
                    JabraCameraInfo cameraInfo = JabraCamera.m_currCameraInfo;

                    DbgTrace.TraceAlways("[JabraSlave] HandleCameraStatusMsg: {0}", cameraInfo);

                    // The camera info is mapped onto serial joins, some of which are named for
                    // another camera model; the SDK version goes to the software-version join.
                    m_ipcServer.OnSerialSlave(Serial.HUDDLY_SOFTWARE_VERSION, cameraInfo.SdkVersion, UtsSlaveMgr.SlaveType.JabraSlave, null);

                    m_ipcServer.OnSerialSlave(Serial.UCENGINE_CAMERA_NAME, cameraInfo.DeviceName, UtsSlaveMgr.SlaveType.JabraSlave, null);

                    m_ipcServer.OnSerialSlave(Serial.HUDDLY_SERIAL_NUMBER, cameraInfo.SerialNumber, UtsSlaveMgr.SlaveType.JabraSlave, null);

                    m_ipcServer.OnSerialSlave(Serial.UCENGINE_CAMERA_FW_VERSION, cameraInfo.FirmwareVersion, UtsSlaveMgr.SlaveType.JabraSlave, null);

                    // The firmware version is sent to two joins, the one above and this one.
                    m_ipcServer.OnSerialSlave(Serial.HUDDLY_CAMERA_VERSION, cameraInfo.FirmwareVersion, UtsSlaveMgr.SlaveType.JabraSlave, null);

                    //send analog join
                    if (JabraCamera.m_bPeopleCountingEnabled == false)
                    {
                        // The occupant count and its active flag always go out as a pair. With
                        // counting disabled both are 0 whatever the camera reports.
                        m_ipcServer.OnAnalogSlave(Analog.HUDDLY_ROOM_OCCUPANT_COUNT, Convert.ToInt16("0"), UtsSlaveMgr.SlaveType.JabraSlave, null);
                        m_ipcServer.OnDigitalSlave(Digital.HUDDLY_ROOM_OCCUPANT_COUNT_ACTIVE, Convert.ToInt16("0"), UtsSlaveMgr.SlaveType.JabraSlave, null);
                    }
                    else if (JabraCamera.m_bPeopleCountingEnabled == true)
                    {
                        // DeviceConnected is compared as the string "0"; a disconnected camera
                        // forces 0/0 even though counting is on.
                        if (cameraInfo.DeviceConnected == "0")
                        {
                            m_ipcServer.OnAnalogSlave(Analog.HUDDLY_ROOM_OCCUPANT_COUNT, Convert.ToInt16("0"), UtsSlaveMgr.SlaveType.JabraSlave, null);
                            m_ipcServer.OnDigitalSlave(Digital.HUDDLY_ROOM_OCCUPANT_COUNT_ACTIVE, Convert.ToInt16("0"), UtsSlaveMgr.SlaveType.JabraSlave, null);
                        }
                        else if (JabraCamera.m_JabraUsage == NotificationUsage.PeopleCount)
                        {
                            // In PeopleCount usage the count is sent as Int16 with active 1. A
                            // value that Convert.ToInt16 cannot parse, or one outside
                            // −32768..32767, throws here; the catch below logs it, and the serial
                            // joins above have already been sent.
                            m_ipcServer.OnAnalogSlave(Analog.HUDDLY_ROOM_OCCUPANT_COUNT, Convert.ToInt16(cameraInfo.PeopleCount), UtsSlaveMgr.SlaveType.JabraSlave, null);
                            m_ipcServer.OnDigitalSlave(Digital.HUDDLY_ROOM_OCCUPANT_COUNT_ACTIVE, Convert.ToInt16("1"), UtsSlaveMgr.SlaveType.JabraSlave, null);
                        }
                        else if (JabraCamera.m_JabraUsage == NotificationUsage.Distance)
                        {
                            // In Distance usage the count is reported only while the camera is
                            // streaming; otherwise 0/0 is sent. Any other usage value sends no
                            // occupant joins at all.
                            if (JabraCamera.IsCameraStreaming())
                            {
                                m_ipcServer.OnAnalogSlave(Analog.HUDDLY_ROOM_OCCUPANT_COUNT, Convert.ToInt16(cameraInfo.PeopleCount), UtsSlaveMgr.SlaveType.JabraSlave, null);
                                m_ipcServer.OnDigitalSlave(Digital.HUDDLY_ROOM_OCCUPANT_COUNT_ACTIVE, Convert.ToInt16("1"), UtsSlaveMgr.SlaveType.JabraSlave, null);
                            }
                            else
                            {
                                m_ipcServer.OnAnalogSlave(Analog.HUDDLY_ROOM_OCCUPANT_COUNT, Convert.ToInt16("0"), UtsSlaveMgr.SlaveType.JabraSlave, null);
                                m_ipcServer.OnDigitalSlave(Digital.HUDDLY_ROOM_OCCUPANT_COUNT_ACTIVE, Convert.ToInt16("0"), UtsSlaveMgr.SlaveType.JabraSlave, null);
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and not rethrown, so a failure never reaches the event
                    // source or the timer thread.
                    DbgTrace.TraceAlways("[JabraSlave] Exception in HandleCameraStatusMsg: {0}", ex.Message);
                }
            }
        }

        //**********************************************************************************************************
        public void SetAutoZoomMode()
        {
            DbgTrace.TraceAlways("[JabraSlave] AutoFrameEnabled:{0}, AutoZoomMode:{1}", this.m_iHuddlyAutoFrame, this.m_iJabraAutoZoom);

            try
            {
                // Auto-frame off wins: ProcessAutoZoom2(0) is called whatever the zoom mode is.
                // With auto-frame 1, zoom 1 maps to 1 and zoom 2 maps to 2. Zoom 0, the default
                // before any zoom join, makes no call. Example: join 27782 arrives while
                // auto-frame is 0 and sends 0; a later 17351 recomputes from the stored zoom 2 and
                // sends 2.
                if (this.m_iHuddlyAutoFrame == 0)
                {
                    JabraCamera.ProcessAutoZoom2(0);
                }
                else if (this.m_iHuddlyAutoFrame == 1 && this.m_iJabraAutoZoom == 1)     //<<--  Normal
                {
                    JabraCamera.ProcessAutoZoom2(1);
                }
                else if (this.m_iHuddlyAutoFrame == 1 && this.m_iJabraAutoZoom == 2)        //<<--  Speaker
                {
                    JabraCamera.ProcessAutoZoom2(2);
                }

            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[JabraSlave] Exception in SetAutoZoomMode: {0}", ex.Message);
            }
        }


        //**********************************************************************************************************
        public void SetCountingMode()
        {
            DbgTrace.TraceAlways("[JabraSlave] SetCountingMode");
            // The counting flags have already been written to JabraCamera by SendDigital. If the
            // camera is not ready they are not pushed to the device here.
            if (!JabraCamera.IsCameraReady()) return;

            try
            {
                JabraCamera.UpdateJabraSettings();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[JabraSlave] Exception in SetCountingMode: {0}", ex.Message);
            }
        }

        public override void SendAnalog(int iJoin, int iValue)
        {
            DbgTrace.TraceAlways("[JabraSlave] Analog join from Engine iJoin:{0}, iValue:{1}", iJoin, iValue);
            try
            {
                if (iValue == 1)
                {

                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[JabraSlave] ERROR Exception caught in Analog input, {0}", ex.Message);
            }
        }

        public override void SendDigital(int iJoin, int iValue)
        {
            DbgTrace.TraceAlways("[JabraSlave]");
            DbgTrace.TraceAlways("[JabraSlave] Digital join from Engine iJoin:{0}, iValue:{1}", iJoin, iValue);

            try
            {
                // Only join 27774 acts on value 0, and it only logs. Every other join acts on
                // value 1 alone, and unknown joins are ignored.
                if (iValue == 1 && iJoin == 27774)
                {
                    DbgTrace.TraceAlways("[JabraSlave] +Camera connected messsage received");
                }
                else if (iValue == 0 && iJoin == 27774)
                {
                    DbgTrace.TraceAlways("[JabraSlave] -Camera disconnected message received");
                }
                else if (iValue == 1 && iJoin == 17350)
                {
                    // Joins 17350 and 17351 change only the auto-frame flag. SetAutoZoomMode then
                    // combines it with the stored zoom mode.
                    m_iHuddlyAutoFrame = 0;
                    SetAutoZoomMode();
                }
                else if (iValue == 1 && iJoin == 17351)
                {
                    m_iHuddlyAutoFrame = 1;
                    SetAutoZoomMode();
                }
                else if (iValue == 1 && iJoin == 27781)
                {
                    // Joins 27781 and 27782 change only the zoom mode, which is reapplied together
                    // with the current auto-frame flag.
                    m_iJabraAutoZoom = 1;
                    SetAutoZoomMode();
                }
                else if (iValue == 1 && iJoin == 27782)
                {
                    m_iJabraAutoZoom = 2;
                    SetAutoZoomMode();
                }
                else if (iValue == 1 && iJoin == 27788)
                {
                    DbgTrace.TraceAlways("[JabraSlave] Entring UCENGINE_AUTOZOOM_SPEED_SLOWEST()");
                    // Joins 27788–27792 map in order to speeds 0–4, each passed with the current
                    // auto-frame flag.
                    JabraCamera.ProcessAutoZoomSpeed(this.m_iHuddlyAutoFrame, 0);
                }
                else if (iValue == 1 && iJoin == 27789)
                {
                    DbgTrace.TraceAlways("[JabraSlave] Entring UCENGINE_AUTOZOOM_SPEED_SLOW()");
                    JabraCamera.ProcessAutoZoomSpeed(this.m_iHuddlyAutoFrame, 1);
                }
                else if (iValue == 1 && iJoin == 27790)
                {
                    DbgTrace.TraceAlways("[JabraSlave] Entring UCENGINE_AUTOZOOM_SPEED_MEDIMU()");
                    JabraCamera.ProcessAutoZoomSpeed(this.m_iHuddlyAutoFrame, 2);
                }
                else if (iValue == 1 && iJoin == 27791)
                {
                    DbgTrace.TraceAlways("[JabraSlave] Entring UCENGINE_AUTOZOOM_SPEED_FAST()");
                    JabraCamera.ProcessAutoZoomSpeed(this.m_iHuddlyAutoFrame, 3);
                }
                else if (iValue == 1 && iJoin == 27792)
                {
                    DbgTrace.TraceAlways("[JabraSlave] Entring UCENGINE_AUTOZOOM_SPEED_FASTEST()");
                    JabraCamera.ProcessAutoZoomSpeed(this.m_iHuddlyAutoFrame, 4);
                }
                else if (iValue == 1 && iJoin == 27746)
                {
                    // Enabling counting does not start the in-meeting timer; only join 27749 does
                    // that, and only while counting is enabled.
                    JabraCamera.m_bPeopleCountingEnabled = true;
                    SetCountingMode();
                }
                else if (iValue == 1 && iJoin == 27747)
                {
                    JabraCamera.m_bPeopleCountingEnabled = false;
                    SetCountingMode();
                    // Disabling counting stops the periodic re-publish, so the last occupant
                    // values stay until the next camera event.
                    StopTheTimer(ref this.m_InMeetingCountTimer);
                }
                else if (iValue == 1 && iJoin == 27748)
                {
                    JabraCamera.m_JabraUsage = NotificationUsage.PeopleCount;
                    SetCountingMode();
                    StopTheTimer(ref this.m_InMeetingCountTimer);
                }
                else if (iValue == 1 && iJoin == 27749)
                {
                    // Distance usage is the only mode that refreshes the count every 60 seconds,
                    // and only if counting is already enabled. Selecting it again restarts that
                    // timer.
                    JabraCamera.m_JabraUsage = NotificationUsage.Distance;
                    SetCountingMode();
                    if(JabraCamera.m_bPeopleCountingEnabled == true)
                        StartInMeetingCountTimer(60);
                }
                else if (iValue == 1 && iJoin == 27783)
                {
                    // Passes true with the last recalled preset number, or 0 if no preset from
                    // 18540–18542 has been recalled yet.
                    JabraCamera.ProcessPreset(true, this.m_iCurPresetNbr);
                }
                else if (iValue == 1 && iJoin == 18539)
                {
                    // Join 18539 calls ProcessPreset(false, 0) without changing m_iCurPresetNbr,
                    // so a later 27783 still uses the previous number.
                    JabraCamera.ProcessPreset(false, 0);
                }
                else if (iValue == 1 && iJoin == 18540)
                {
                    // Joins 18540, 18541 and 18542 recall presets 1, 2 and 3 and remember that
                    // number for join 27783.
                    m_iCurPresetNbr = 1;
                    JabraCamera.ProcessPreset(false, 1);
                }
                else if (iValue == 1 && iJoin == 18541)
                {
                    m_iCurPresetNbr = 2;
                    JabraCamera.ProcessPreset(false, 2);
                }
                else if (iValue == 1 && iJoin == 18542)
                {
                    m_iCurPresetNbr = 3;
                    JabraCamera.ProcessPreset(false, 3);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[JabraSlave] ERROR Exception caught in Digital input, {0}", ex.Message);
            }
        }

        public override void SendSerial(int iJoin, string strValue)
        {
            try
            {
                // Serial joins from the engine are only logged; no camera action follows.
                DbgTrace.TraceAlways("[JabraSlave] Serial join from Engine iJoin:{0}, strValue:{1}", iJoin, strValue);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[JabraSlave] Exception in SendSerial: {0}", ex.Message);
            }
        }

   
        //**********************************************************************************************************
        public void StartKeepRunningTimer(int seconds)
        {
            try
            {
                // Any earlier timer is stopped and disposed first, so at most one keep-running
                // timer exists.
                if (this.m_KeepRunningTimer != null)
                {
                    StopTheTimer(ref this.m_KeepRunningTimer);
                }

                // Seconds are turned into milliseconds, e.g. 10 gives 10000. A value of 0 or less
                // makes the Timer constructor throw ArgumentException, which is logged, and then
                // no timer runs.
                this.m_KeepRunningTimer = new System.Timers.Timer(seconds * 1000);

                // AutoReset is true, but OnKeepRunningTimer stops this timer on its first tick, so
                // Init runs only once from here.
                this.m_KeepRunningTimer.AutoReset = true;
                this.m_KeepRunningTimer.Elapsed += new ElapsedEventHandler(OnKeepRunningTimer);
                this.m_KeepRunningTimer.Start();

                DbgTrace.TraceAlways("[JabraSlave] ...StartKeepRunningTimer: {0}", DateTime.Now);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[JabraSlave] Exceptoin StartKeepRunningTimer: {0}.", ex.Message);
            }
        }
        private void OnKeepRunningTimer(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (this.m_KeepRunningTimer != null)
                {
                    // Stopping the timer before Init keeps a slow Init from being entered again by
                    // the next tick.
                    StopTheTimer(ref this.m_KeepRunningTimer);
                }

                DbgTrace.TraceAlways("[JabraSlave] calling Init(): {0}", DateTime.Now);
                // An exception thrown by Init is caught and logged, and no retry is scheduled
                // because the timer is already gone.
                Init();

            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[JabraSlave] Exceptoin OnKeepRunningTimer: {0}.", ex.Message);
            }
        }

        private void StopTheTimer(ref System.Timers.Timer tm)
        {
            if (tm != null)
            {
                // The ref parameter lets this method set the caller's field itself to null, which
                // the null checks in the Start and On methods rely on.
                tm.Stop();
                tm.Dispose();
                tm = null;
            }
        }

        //**********************************************************************************************************
        public void StartAutoZoomModeTimer(int seconds)
        {
            try
            {
                if (this.m_AutoZoomModeTimer != null)
                {
                    StopTheTimer(ref this.m_AutoZoomModeTimer);
                }

                this.m_AutoZoomModeTimer = new System.Timers.Timer(seconds * 1000);

                // One-shot timer: it fires once after the delay and reapplies the stored auto-zoom
                // state.
                this.m_AutoZoomModeTimer.AutoReset = false;
                this.m_AutoZoomModeTimer.Elapsed += new ElapsedEventHandler(OnAutoZoomModeTimer);
                this.m_AutoZoomModeTimer.Start();

                DbgTrace.TraceAlways("[JabraSlave] ...StartAutoZoomModeTimer: {0}", DateTime.Now);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[JabraSlave] Exceptoin StartAutoZoomModeTimer: {0}.", ex.Message);
            }
        }
        private void OnAutoZoomModeTimer(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (this.m_AutoZoomModeTimer != null)
                {
                    StopTheTimer(ref this.m_AutoZoomModeTimer);
                }

                DbgTrace.TraceAlways("[JabraSlave] OnAutoZoomModeTimer: {0}", DateTime.Now);
                // SetAutoZoomMode reads the flags at firing time, so joins received during the
                // delay are included.
                SetAutoZoomMode();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[JabraSlave] Exceptoin OnAutoZoomModeTimer: {0}.", ex.Message);
            }
        }



        //**********************************************************************************************************
        public void StartInMeetingCountTimer(int seconds)
        {
            try
            {
                if (this.m_InMeetingCountTimer != null)
                {
                    StopTheTimer(ref this.m_InMeetingCountTimer);
                }

                this.m_InMeetingCountTimer = new System.Timers.Timer(seconds * 1000);

                // Repeats until join 27747 or 27748 stops it; with 60 seconds from SendDigital it
                // fires every 60000 ms.
                this.m_InMeetingCountTimer.AutoReset = true;
                this.m_InMeetingCountTimer.Elapsed += new ElapsedEventHandler(OnInMeetingCountTimer);
                this.m_InMeetingCountTimer.Start();

                DbgTrace.TraceAlways("[JabraSlave] ...StartInMeetingCountTimer: {0}", DateTime.Now);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[JabraSlave] Exceptoin StartInMeetingCountTimer: {0}.", ex.Message);
            }
        }
        private void OnInMeetingCountTimer(object sender, ElapsedEventArgs e)
        {
            try
            {
                DbgTrace.TraceAlways("[JabraSlave] OnInMeetingCountTimer: {0}", DateTime.Now);
                // The republish still exits early if the camera is not ready, so ticks before
                // readiness send nothing.
                HandleCameraStatusMsg("Msg from OnInMeetingCountTimer");
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[JabraSlave] Exceptoin OnInMeetingCountTimer: {0}.", ex.Message);
            }
        }
        //****************************
    }
}
