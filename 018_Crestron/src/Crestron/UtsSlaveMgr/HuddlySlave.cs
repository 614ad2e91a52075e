/*
 * Connects control-system joins to a local camera service. Digital, analog and serial joins set
 * the camera options, and the connect and disconnect signals start or stop the camera app through
 * HuddlyApp. On connect, a listener waits for the huddlyIQ process and opens a WebSocket to port
 * 49308 on localhost. A dedicated thread then decodes JSON messages and republishes the camera
 * status as serial, analog and digital values through m_ipcServer. Whenever the listener fails or
 * ends, a ten-second keep-running timer retries, and after repeated retries it restarts the app.
 * Until the first connect or disconnect join arrives, an update-request timer keeps sending slave
 * update requests to the firmware.
 */
using Google.Protobuf;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using Crestron.Net.Utils;
using System.Diagnostics;
using System.Net.WebSockets;
using System.Timers;
using global::HuddlySlave;
using HuddlyClient;


namespace Crestron.UtsSlaveMgr
{
    /// <summary>
    /// Repeating timer that calls a callback on each tick with the running retry count as a string.
    /// It stops itself once MaxRetries callbacks have been made.
    /// </summary>
    class DeviceTimer
    {
        /// <summary>
        /// Recreated by every StartDeviceTimer call; null whenever the timer is stopped.
        /// </summary>
        System.Timers.Timer m_DeviceTimer;
        Action<string> m_callback;
        /// <summary>
        /// Number of callbacks made since the last start; StartDeviceTimer resets it to 0.
        /// </summary>
        private int currentRetryNbr;
        /// <summary>
        /// With the parameterless constructor this default makes the retry limit effectively
        /// unlimited.
        /// </summary>
        private int MaxRetries = Int32.MaxValue;
        public DeviceTimer()
        {
        }
        /// <summary>
        /// Stores the callback and the limit only; no timer runs until StartDeviceTimer is called.
        /// </summary>
        public DeviceTimer(Action<string> callback, int maxRetries)
        {
            MaxRetries = maxRetries;
            m_callback = callback;
        }
        /// <summary>
        /// Replaces any running timer and restarts counting from zero. Example: maxRetries 3 and
        /// seconds 5 call the callback with "1", "2" and "3" at 5, 10 and 15 seconds; the tick at
        /// 20 seconds finds 3 &gt;= 3 and stops the timer without a callback. With maxRetries 0 the
        /// first tick stops it. Exceptions, such as a zero interval rejected by the Timer
        /// constructor, are only logged.
        /// </summary>
        public void StartDeviceTimer(Action<string> callback, int maxRetries, int seconds)
        {
            try
            {
                // Stopping also clears m_callback, which is why the callback is stored again after
                // this call.
                StopTheTimer();
                MaxRetries = maxRetries;
                m_callback = callback;
                currentRetryNbr = 0;
                m_DeviceTimer = new System.Timers.Timer(seconds * 1000);
                // AutoReset keeps the timer ticking at the same interval until OnDeviceTimer stops
                // it.
                m_DeviceTimer.AutoReset = true;
                m_DeviceTimer.Elapsed += OnDeviceTimer;
                m_DeviceTimer.Start();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Huddly: DeviceTimer Exceptoin StartDeviceTimer: {0}.", ex.Message);
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread for each tick. The limit is checked before the increment,
        /// so the callback sees counts 1 through MaxRetries.
        /// </summary>
        public void OnDeviceTimer(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (currentRetryNbr >= MaxRetries)
                {
                    StopTheTimer();
                }
                else
                {
                    currentRetryNbr++;
                    DbgTrace.TraceAlways("Huddly: DeviceTimer, retry count: {0}", currentRetryNbr);
                    // An exception from the callback is caught and logged below, and the timer
                    // keeps ticking.
                    m_callback(currentRetryNbr.ToString());
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Huddly: DeviceTimer Exceptoin OnDeviceTimer: {0}.", ex.Message);
                return;
            }
        }
        /// <summary>
        /// Stops and disposes the timer and clears the callback; with no timer running it does
        /// nothing.
        /// </summary>
        public void StopTheTimer()
        {
            if (m_DeviceTimer != null)
            {
                m_DeviceTimer.Stop();
                m_DeviceTimer.Dispose();
                m_DeviceTimer = null;
                m_callback = null;
            }
        }
        /// <summary>
        /// Reports running whenever a callback is stored; StopTheTimer clears it.
        /// </summary>
        public bool IsTimerRunning()
        {
            if (m_callback != null)
            {
                return true;
            }
            return false;
        }
    }
    /// <summary>
    /// Keeps the camera option state, forwards it to HuddlyApp and to the WebSocket service, and
    /// republishes the service's status messages as joins.
    /// </summary>
    class HuddlySlave : SlaveServerBase
    {
        /// <summary>
        /// Created in StartListeningThread, read by ListeningThread and written by both
        /// UpdateCameraSetup overloads. ListeningThread disposes it and sets it to null when it
        /// ends.
        /// </summary>
        ClientWebSocket ws;
        /// <summary>
        /// Restarted when the connect join goes to 1 and stopped on the Init message, so the log
        /// shows how long the service took to answer.
        /// </summary>
        Stopwatch m_Stopwatch = new Stopwatch();
        /// <summary>
        /// Non-null while a listener thread runs. StartListeningThread checks it to refuse a second
        /// listener, and ListeningThread clears it on exit.
        /// </summary>
        Thread m_ListeningThread = null;
        /// <summary>
        /// Retry timer armed after any listener failure or exit; its handler stops it on the first
        /// tick.
        /// </summary>
        System.Timers.Timer m_KeepRunningTimer = null;
        /// <summary>
        /// Set by the connect join (27729). The listener loop runs only while it is true, and
        /// CameraStatusReset acts only while it is false.
        /// </summary>
        private bool m_bHuddlyCameraConnected = false;
        /// <summary>
        /// Option values are held as "True"/"False" strings. StartHuddlyApp lowercases them for
        /// HuddlyApp, while the setup message sends them as stored.
        /// </summary>
        private string m_strAutoFrame = "True";
        /// <summary>
        /// 0 normal, 1 plaza, 2 plaza_duplicate, 3 focus, 4 speaker_framing, as mapped in
        /// StartHuddlyApp and UpdateCameraSetup.
        /// </summary>
        private int m_iAutoZoomMode = 0;
        private string m_strCountingEnable = "True";
        /// <summary>
        /// The continuous-count join stores "False" here and the in-meeting join stores "True".
        /// </summary>
        private string m_strCountingMode = "False";
        /// <summary>
        /// Sent unchanged as the throttle field of every setup message built from these fields.
        /// </summary>
        private int m_iThrottle = 60;
        /// <summary>
        /// Becomes true on the first connect or disconnect join and is never cleared, which ends
        /// the update-request retries.
        /// </summary>
        private bool m_bHuddlyUpdateRequestReceived = false;
        private System.Timers.Timer m_UpdateRequestTimer = null;
        private HuddlyApp happ = new HuddlyApp();
        /// <summary>
        /// Number of consecutive camera names containing "Not Connected" seen by
        /// ShouldStartOverAgain.
        /// </summary>
        private int m_iNotAttachedCount = 0;
        /// <summary>
        /// Last room camera name from serial join 33073; CameraStatusReset uses it to decide
        /// whether to blank the camera name.
        /// </summary>
        private string m_strCurCameraName = "";
        /// <summary>
        /// Keep-running ticks with a known serial number since OnKeepRunningTimer last restarted
        /// the app.
        /// </summary>
        private int m_iCountToRestartHuddlyIQ = 0;
        /// <summary>
        /// StartListeningThreadLocked skips its work whenever TryEnter on this returns false.
        /// </summary>
        private CanExecute m_CanExecute = new CanExecute();
        public HuddlySlave(IpcServer ipcServer, MainWindow mainWindow, SlaveType type)
            : base(ipcServer, mainWindow, type)
        {
            DbgTrace.TraceAlways("Huddly: HuddlySlave().");            
        }
        /// <summary>
        /// Sends an update request right away, then arms a 30-second timer that repeats it until a
        /// connect or disconnect join arrives.
        /// </summary>
        public override void Initialize()
        {
            DbgTrace.TraceAlways("Huddly: Initialize().");
            SendUpdateRequest();
            StartUpdateRequestTimer(30);
        }
        /// <summary>
        /// Does nothing when there is no IPC server or the firmware is not connected; the
        /// update-request timer repeats the call.
        /// </summary>
        public void SendUpdateRequest()            
        {
            if (m_ipcServer != null)
            {
                DbgTrace.TraceAlways("Huddly: Slave Notify firmware to sync with slave=" + m_slaveType.ToString());

                if (m_ipcServer.FirmwareConnected())
                {
                    m_ipcServer.OnSlaveUpdateRequest(m_slaveType);
                }
            }
        }
        /// <summary>
        /// Polls for the process up to 10 times, sleeping one second after each miss. It returns
        /// true as soon as the process appears, and false after about ten seconds.
        /// </summary>
        public bool WaitProcessToRun(string processName)
        {
            Process[] ps = null;
            for (int i = 0; i < 10; i++)
            {
                ps = Process.GetProcessesByName(processName);
                if (ps.Length != 0)
                {
                    break;
                }
                DbgTrace.TraceAlways("Huddly: tryCount:{0}, waiting for HuddlyIQ.exe to lounch ", i);
                Thread.Sleep(1000);
            }
            if (ps != null && ps.Length != 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// When TryEnter fails, this call returns at once instead of waiting. Exit runs in finally,
        /// so an exception cannot leave the guard held.
        /// </summary>
        public void StartListeningThreadLocked()
        {
            DbgTrace.TraceAlways("Huddly: StartListeningThreadLocked IN");
            if(!m_CanExecute.TryEnter())
            {
                DbgTrace.TraceAlways("Huddly: will ignore this call because StartListeningThread is in progress");
                return;
            }
            try
            {
                StartListeningThread();
            }
            finally
            {
                m_CanExecute.Exit();
            }
            DbgTrace.TraceAlways("Huddly: StartListeningThreadLocked OUT");
        }
        /// <summary>
        /// Checks run in this order: the connected flag, then an existing thread, then the wait for
        /// huddlyIQ, then the blocking socket connect. A new listener thread starts only after the
        /// socket is open. A failed process wait or connect arms the 10-second keep-running timer.
        /// When not connected, the status is blanked instead, and a running listener makes the call
        /// a no-op.
        /// </summary>
        public void StartListeningThread()
        {
            DbgTrace.TraceAlways("Huddly: StartListeningThread IN");
            try
            {
                if (!m_bHuddlyCameraConnected)
                {
                    DbgTrace.TraceAlways("Huddly: Can not StartListeningThread, m_bHuddlyCameraConnected == false");
                    CameraStatusReset();
                    return;
                }
                if (m_ListeningThread != null)
                {
                    DbgTrace.TraceAlways("Huddly: The StartListeningThread is already running.");
                    return;
                }
                // GetProcessesByName takes the process name without the .exe extension.
                if (!WaitProcessToRun("huddlyIQ"))
                {                    
                    StartKeepRunningTimer(10);
                    return;
                }

                Uri uri = new Uri("ws://localhost:49308");
                ws = new ClientWebSocket();

                // Blocks this thread until the connection attempt finishes; a failed attempt
                // surfaces from Wait as an AggregateException, caught below.
                ws.ConnectAsync(uri, CancellationToken.None).Wait();
                if (ws.State != WebSocketState.Open)
                {
                    // Any state other than Open is treated as a failure and goes to the catch
                    // below, which disposes the socket and schedules a retry.
                    throw new Exception("Connection with huddlyIQ.exe is not open.");
                }
                DbgTrace.TraceAlways("Huddly: Success to open ws");
                // The thread is created only after the socket is open, so ListeningThread can read
                // from ws right away.
                m_ListeningThread = new Thread(ListeningThread);
                m_ListeningThread.Start();
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Huddly: ERROR in StartListeningThread, Verify if huddly is actually connected: {0}.", e.Message);
                ws.Dispose();
                StartKeepRunningTimer(10);
            }
            finally
            {
                DbgTrace.TraceAlways("Huddly: StartListeningThread OUT");
            }
        }
        /// <summary>
        /// Blocks on each receive and assembles fragments into whole messages. It then routes each
        /// message by its JSON "type" field: Init, Pong and CameraStatus go to their handlers, and
        /// other types are ignored. The connected flag is checked only before each receive, so
        /// after a disconnect the loop ends only once a pending receive returns or fails.
        /// </summary>
        public void ListeningThread()
        {
            try
            {
                        // Each receive fills at most 4048 bytes. For example, a 10000-byte message
                        // needs at least three receives (4048 + 4048 + 1904 bytes) before
                        // EndOfMessage is seen.
                        ArraySegment<byte> dataBuffer = new ArraySegment<byte>(new Byte[4048]);
                        var msgStream = new System.IO.MemoryStream();
                        while (m_bHuddlyCameraConnected)
                        {
                            Task<WebSocketReceiveResult> response = ws.ReceiveAsync(dataBuffer, CancellationToken.None);
                            response.Wait();
                            WebSocketReceiveResult result = response.Result;
                            // The bytes of each receive are collected, and the message is decoded
                            // once the receive that ends it arrives.
                            msgStream.Write(dataBuffer.Array, dataBuffer.Offset, result.Count);
                            if (result.EndOfMessage)
                            {
                                byte[] buffer = msgStream.ToArray();
                                // Clearing the stream readies it for the next message while the
                                // current one is decoded from the copied array.
                                msgStream.SetLength(0);
                                string msg = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                                DbgTrace.TraceVerbose("Huddly: Recd: {0}", msg);
                                // Only the type field is read here; each handler deserializes the
                                // full text into its own class.
                                HuddlyMsgType type = null;
                                try
                                {
                                    type = Newtonsoft.Json.JsonConvert.DeserializeObject<HuddlyMsgType>(msg);
                                }
                                catch (Exception e)
                                {
                                    // A message that fails to deserialize leaves type null, so it
                                    // is logged and skipped while the loop keeps receiving.
                                    DbgTrace.TraceAlways("Huddly: Exception ERROR in ListeningThread, DeserializeObject of previous msg: e:{0}", e.Message);
                                }
                                if (type != null)
                                {
                                    if (type.type == "Init")
                                    {
                                        HandleInitMsg(msg);
                                    }
                                    else if (type.type == "Pong")
                                    {
                                        HandleHeartBeatMsg(msg);
                                    }
                                    else if (type.type == "CameraStatus")
                                    {
                                        // Caught here so that a bad status message cannot end the
                                        // listener.
                                        try
                                        {
                                            HandleCameraStatusMsg(msg);
                                        }
                                        catch (Exception)
                                        {
                                            DbgTrace.TraceAlways("Huddly: Exception ERROR processing CameraStatus message in ListeningThread");
                                        }
                                    }
                                }
                            }
                        }
                        
                    }
            catch (Exception e)
            {
                // Any receive or wait failure ends the loop and falls through to the cleanup
                // below.
                DbgTrace.TraceAlways("Huddly: ERROR in ListeningThread, huddly sdk is not running, check if camera is actually connected: {0}\n{1}", e.Message, "Thread will terminate now!");
            }
            finally
            {
                // Cleanup runs on every exit. Status is blanked if the camera is disconnected, and
                // the socket and thread handle are cleared so StartListeningThread can start
                // again. Then the keep-running timer is armed, which keeps retrying while
                // connected.
                DbgTrace.TraceAlways("Huddly: finally: clean up ");
                CameraStatusReset();
                if (ws != null)
                {
                    ws.Dispose();
                }
                ws = null;
                m_ListeningThread = null;

                StartKeepRunningTimer(10);
            }
        }
        /// <summary>
        /// Only logs timing: system uptime from Environment.TickCount, and the time since the
        /// connect join from m_Stopwatch.
        /// </summary>
        public void HandleInitMsg(string msgString)
        {
            DbgTrace.TraceAlways("Huddly: HandleInitMsg: msg: {0}", msgString);
            TimeSpan uptime = TimeSpan.FromMilliseconds(Environment.TickCount);
            DbgTrace.TraceAlways("Huddly: Elapsed time since system started D H:M:S {0} {1}:{2}:{3}", uptime.Days, uptime.Hours, uptime.Minutes, uptime.Seconds);
            m_Stopwatch.Stop();
            DbgTrace.TraceAlways("Huddly: Elapsed time from connnect join to init message: seconds:{0}", m_Stopwatch.Elapsed.TotalSeconds);
        }
        /// <summary>
        /// Sends the stored settings when PongCount is exactly 2; any other count does nothing.
        /// </summary>
        public void HandleHeartBeatMsg(string msgString)
        {
            HeartBeat heartBeat = Newtonsoft.Json.JsonConvert.DeserializeObject<HeartBeat>(msgString);
            if (heartBeat.PongCount == 2)
            {
                UpdateCameraSetup("setup", "");
            }
        }
        /// <summary>
        /// Converts the stored options into the lowercase strings set on HuddlyApp, then starts the
        /// app through it. An autoFrame value other than "True" or "False" leaves happ.autoFrame as
        /// it was. An out-of-range zoom mode falls back to normal, and unknown counting values
        /// become "false". Example: m_iAutoZoomMode 3 gives "focus", and 9 gives "normal".
        /// </summary>
        public void StartHuddlyApp()
        {
            try
            {
                if (m_strAutoFrame == "False")
                {
                    happ.autoFrame = "false";
                }
                else if (m_strAutoFrame == "True")
                {
                    happ.autoFrame = "true";
                }
                if (m_iAutoZoomMode == 0)
                {
                    happ.autoZoomMode = "normal";
                }
                else if (m_iAutoZoomMode == 1)
                {
                    happ.autoZoomMode = "plaza";
                }
                else if (m_iAutoZoomMode == 2)
                {
                    happ.autoZoomMode = "plaza_duplicate";
                }
                else if (m_iAutoZoomMode == 3)
                {
                    happ.autoZoomMode = "focus";
                }
                else if (m_iAutoZoomMode == 4)
                {
                    happ.autoZoomMode = "speaker_framing";
                }
                else
                {
                    happ.autoZoomMode = "normal";
                }
                if (m_strCountingEnable == "False")
                {
                    happ.countingEnable = "false";
                }
                else if (m_strCountingEnable == "True")
                {
                    happ.countingEnable = "true";
                }
                else
                {
                    happ.countingEnable = "false";
                }
                if (m_strCountingMode == "False")
                {
                    happ.countingMode = "false";
                }
                else if (m_strCountingMode == "True")
                {
                    happ.countingMode = "true";
                }
                else
                {
                    happ.countingMode = "false";
                }

                // Built only for the log line below.
                string strCmd = "autoFrame:" + happ.autoFrame + ", autoZoomMode:" + happ.autoZoomMode + ", countingEnable:" + happ.countingEnable + ", countingMode:" + happ.countingMode;
                DbgTrace.TraceAlways("Huddly: " + strCmd);
                happ.StartHuddlyApp();

            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Huddly: ERROR: Exception caught in StartHuddlyApp: {0}", e.Message);
            }
        }

        /// <summary>
        /// Counts consecutive names containing "Not Connected" and restarts the app on the third in
        /// a row, then counts again from zero. Example: three "Not Connected" names give counts 1,
        /// 2 and 3, and 3 &gt; 2 triggers the restart; any other name in between resets the count
        /// to 0.
        /// </summary>
        public void ShouldStartOverAgain(string CameraName)
        {
            if(CameraName.Contains("Not Connected"))
            {
                m_iNotAttachedCount++;
                DbgTrace.TraceAlways("Huddly: ShouldStartOverAgain: m_iNotAttachedCount: {0}", m_iNotAttachedCount);
            }
            else
            {
                m_iNotAttachedCount = 0;
            }
            if(m_iNotAttachedCount > 2)
            {
                DbgTrace.TraceAlways("Huddly: ShouldStartOverAgain: will start over again now, m_iNotAttachedCount: {0}", m_iNotAttachedCount);
                m_iNotAttachedCount = 0;
                StartHuddlyApp();
            }

        }
        /// <summary>
        /// Publishes a valid status as serial, analog and digital values; an invalid one is only
        /// logged. Any exception, such as an occupant value Convert.ToInt16 cannot convert, is
        /// caught and logged. Joins published before the failure keep their new values.
        /// </summary>
        public void HandleCameraStatusMsg(string msgString)
        {
            try
            {
                CameraStatus status = Newtonsoft.Json.JsonConvert.DeserializeObject<CameraStatus>(msgString);

                if (status.ValidStatusMessage())
                {
                    // The camera name is published only when the software version does not start
                    // with "S1 ". IndexOf returns -1 when the text is absent, which also passes.
                    if (status.Huddly_Software_Version.IndexOf("S1 ") != 0)
                    {
                        m_ipcServer.OnSerialSlave(Serial.UCENGINE_CAMERA_NAME, status.Huddly_Camera_Name, SlaveType.HuddlySlave);
                    }
                    // The camera version goes to both the generic camera firmware join and the
                    // HUDDLY_CAMERA_VERSION join.
                    m_ipcServer.OnSerialSlave(Serial.UCENGINE_CAMERA_FW_VERSION, status.Huddly_Camera_Version, SlaveType.HuddlySlave);
                    m_ipcServer.OnSerialSlave(Serial.HUDDLY_SERIAL_NUMBER, status.Huddly_Serial_Number, SlaveType.HuddlySlave);
                    m_ipcServer.OnSerialSlave(Serial.HUDDLY_SOFTWARE_VERSION, status.Huddly_Software_Version, SlaveType.HuddlySlave);
                    m_ipcServer.OnSerialSlave(Serial.HUDDLY_CAMERA_VERSION, status.Huddly_Camera_Version, SlaveType.HuddlySlave);
                    m_ipcServer.OnSerialSlave(Serial.HUDDLY_UPGRADES_STATUS, status.Huddly_Upgrade_Status, SlaveType.HuddlySlave);
                    m_ipcServer.OnAnalogSlave(Analog.HUDDLY_ROOM_OCCUPANT_COUNT, Convert.ToInt16(status.Huddly_Room_Occupant), SlaveType.HuddlySlave);
                    m_ipcServer.OnDigitalSlave(Digital.HUDDLY_ROOM_OCCUPANT_COUNT_ACTIVE, Convert.ToInt16(status.Huddly_PeopleCount_Active), SlaveType.HuddlySlave);
                }
                else
                {
                    DbgTrace.TraceAlways("Huddly: ERROR, Ignore this message received from sdk, contains a field 'Not Connected', {0}", status.Print());
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Huddly: ERROR Exception raised in HandleCameraStatusMsg, e.messge:{0}", e.Message);
            }
        }
        /// <summary>
        /// Acts only while the camera is disconnected, writing "Not Connected" to every status
        /// serial and 0 to the occupant count and its active flag. The generic camera name join is
        /// overwritten only when the room camera name is empty or contains "Huddly", so another
        /// camera's name stays in place.
        /// </summary>
        public void CameraStatusReset()
        {
            if (!m_bHuddlyCameraConnected)
            {
                string strNotConnected = "Not Connected";
                DbgTrace.TraceVerbose("Huddly: CameraStatusReset: m_strCurCameraName {0}", m_strCurCameraName);
                if (m_strCurCameraName.Contains("Huddly") || m_strCurCameraName == "")
                {
                    m_ipcServer.OnSerialSlave(Serial.UCENGINE_CAMERA_NAME, strNotConnected, SlaveType.HuddlySlave);
                }
                m_ipcServer.OnSerialSlave(Serial.HUDDLY_SERIAL_NUMBER, strNotConnected, SlaveType.HuddlySlave);
                m_ipcServer.OnSerialSlave(Serial.HUDDLY_SOFTWARE_VERSION, strNotConnected, SlaveType.HuddlySlave);
                m_ipcServer.OnSerialSlave(Serial.UCENGINE_CAMERA_FW_VERSION, strNotConnected, SlaveType.HuddlySlave);
                m_ipcServer.OnSerialSlave(Serial.HUDDLY_CAMERA_VERSION, strNotConnected, SlaveType.HuddlySlave);
                m_ipcServer.OnSerialSlave(Serial.HUDDLY_UPGRADES_STATUS, strNotConnected, SlaveType.HuddlySlave);
                m_ipcServer.OnAnalogSlave(Analog.HUDDLY_ROOM_OCCUPANT_COUNT, 0, SlaveType.HuddlySlave);
                m_ipcServer.OnDigitalSlave(Digital.HUDDLY_ROOM_OCCUPANT_COUNT_ACTIVE, 0, SlaveType.HuddlySlave);
            }
        }
        /// <summary>
        /// Sends a setup message from the given values instead of the stored fields, leaving
        /// autoZoomMode unset. Unlike the two-argument overload, it neither checks the connected
        /// flag nor catches exceptions, so a null or closed socket throws to the caller.
        /// </summary>
        public void UpdateCameraSetup(string autoFrame, string countingEnable, string countingMode, int throttle)
        {
            CameraSettings csWriteMsg = new CameraSettings();

            csWriteMsg.type = "setup";
            csWriteMsg.autoFrame = autoFrame;  //string - true, false
            csWriteMsg.countingEnable = countingEnable;   //string - true, false
            csWriteMsg.countingMode = countingMode;   //string - true, false
            csWriteMsg.throttle = throttle;

            string msgString = Newtonsoft.Json.JsonConvert.SerializeObject(csWriteMsg);
            byte[] sendBytes = Encoding.UTF8.GetBytes(msgString);
            // Waits on the calling thread until the send finishes.
            ws.SendAsync(new ArraySegment<byte>(sendBytes), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
        }

        /// <summary>
        /// Does nothing while disconnected. A "setup" type builds the full settings from the stored
        /// fields; any other type is sent as a Cmd with the given type and value. Send failures are
        /// logged, not thrown.
        /// </summary>
        public void UpdateCameraSetup(string msgType, string msgValue)
        {
            if (m_bHuddlyCameraConnected)
            {
                try
                {


                    string msgString = "";
                    if (msgType == "setup")
                    {
                        CameraSettings csWriteMsg = new CameraSettings();
                        csWriteMsg.type = msgType;
                        csWriteMsg.autoFrame = m_strAutoFrame;  //string - true, false
                        // The numeric string is kept only when the mode is outside 0 to 4. For
                        // example, mode 7 is sent as "7", while mode 1 is replaced by "plaza"
                        // below.
                        csWriteMsg.autoZoomMode = m_iAutoZoomMode.ToString();//0-normal, 1-plaza, 2-plaza_duplicate, 3-focus, 4-speaker_framing
                        if (m_iAutoZoomMode == 0)
                        {
                            csWriteMsg.autoZoomMode = "normal";
                        }
                        else if (m_iAutoZoomMode == 1)
                        {
                            csWriteMsg.autoZoomMode = "plaza";
                        }
                        else if (m_iAutoZoomMode == 2)
                        {
                            csWriteMsg.autoZoomMode = "plaza_duplicate";
                        }
                        else if (m_iAutoZoomMode == 3)
                        {
                            csWriteMsg.autoZoomMode = "focus";
                        }
                        else if (m_iAutoZoomMode == 4)
                        {
                            csWriteMsg.autoZoomMode = "speaker_framing";
                        }
                        csWriteMsg.countingEnable = m_strCountingEnable;   //string - true, false
                        csWriteMsg.countingMode = m_strCountingMode;   //string - true, false
                        csWriteMsg.throttle = m_iThrottle;

                        msgString = Newtonsoft.Json.JsonConvert.SerializeObject(csWriteMsg);

                        DbgTrace.TraceAlways("Huddly: ******** Setup sent to camera sdk: {0}", csWriteMsg.Print());
                    }
                    else
                    {
                        Cmd cWriteMsg = new Cmd();
                        cWriteMsg.type = msgType;
                        cWriteMsg.value = msgValue;
                        msgString = Newtonsoft.Json.JsonConvert.SerializeObject(cWriteMsg);
                        DbgTrace.TraceAlways("Huddly: ******** Cmd sent to camera sdk: {0}", cWriteMsg.Print());
                    }
                    if(msgString.Length > 0)
                    {
                        byte[] sendBytes = Encoding.UTF8.GetBytes(msgString);
                        // The JSON goes out as one complete text frame, and the call blocks until
                        // the send finishes.
                        ws.SendAsync(new ArraySegment<byte>(sendBytes), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                    }
                    else
                    {
                        DbgTrace.TraceAlways("Huddly: ******** ERROR UpdateCameraSetup");
                    }
                }
                catch (Exception e)
                {
                    DbgTrace.TraceAlways("Huddly: ERROR: Exception caught in UpdateCameraSetup: {0}\n{1}", e.Message, "Failed to send to camera sdk!");
                }
            }
        }

        /// <summary>
        /// Analog join 27809 only stores the zoom mode; nothing is sent until the next setup
        /// message or app start uses it.
        /// </summary>
        public override void SendAnalog(int iJoin, int iValue)
        {
            if (iJoin == 27809)
            {
                m_iAutoZoomMode = iValue;
            }
        }

        /// <summary>
        /// Join 27729 drives connect (value 1) and disconnect (value 0). The other joins act only
        /// on value 1: each stores one option, then sends the full setup, so the camera gets every
        /// stored option, not just the changed one. Value 0 on those joins is ignored.
        /// </summary>
        public override void SendDigital(int iJoin, int iValue)
        {
            bool bSend = false;
            String strType = "setup";
            try
            {
                if (iValue == 1 && iJoin == 27729)
                {
                    DbgTrace.TraceAlways("Huddly: +++++++++++++++++++++++++++++++++++");
                    DbgTrace.TraceAlways("Huddly: Received HUDDLY_CAMERA_CONNECTED  1");
                    // Restarted before connecting so HandleInitMsg measures the time from this
                    // join to the service's Init message.
                    m_Stopwatch.Restart();
                    handleConnect();
                }
                else if (iValue == 0 && iJoin == 27729)
                {
                    DbgTrace.TraceAlways("Huddly: -----------------------------------");
                    DbgTrace.TraceAlways("Huddly: Received HUDDLY_CAMERA_CONNECTED  0");
                    handleDisconnect();
                }
                else if (iValue == 1 && iJoin == 17350)// autoFramingOff from
                {
                    m_strAutoFrame = "False";
                    DbgTrace.TraceAlways("Huddly: Received HUDDLYIQ_AUTO_FRAME_OFF 1");
                    bSend = true;
                }
                else if (iValue == 1 && iJoin == 17351)//autoFramingOffOn from
                {
                    m_strAutoFrame = "True";
                    DbgTrace.TraceAlways("Huddly: Received HUDDLYIQ_AUTO_FRAME_ON 1");
                    bSend = true;
                }
                else if (iValue == 1 && iJoin == 27813)//AutoZoomModeNormal from
                {
                    m_iAutoZoomMode = 0;
                    DbgTrace.TraceAlways("Huddly: Received HUDDLY_AUTOZOOM_NORMAL 1");
                    bSend = true;
                }
                else if (iValue == 1 && iJoin == 27814)//AutoZoomModePlaza from
                {
                    m_iAutoZoomMode = 1;
                    DbgTrace.TraceAlways("Huddly: Received HUDDLY_AUTOZOOM_PLAZA 1");
                    bSend = true;
                }
                else if (iValue == 1 && iJoin == 27815)//autoZoomModePlazaDuplicate from
                {
                    m_iAutoZoomMode = 2;
                    DbgTrace.TraceAlways("Huddly: Received HUDDLY_AUTOZOOM_PLAZA_DUPLICATE 1");
                    bSend = true;
                }
                else if (iValue == 1 && iJoin == 27816)//AutoZoomModeFocus from
                {
                    m_iAutoZoomMode = 3;
                    DbgTrace.TraceAlways("Huddly: Received HUDDLY_AUTOZOOM_FOCUS 1");
                    bSend = true;
                }
                else if (iValue == 1 && iJoin == 27820)//  AutoZoomModeSpeaker
                {
                    m_iAutoZoomMode = 4;
                    DbgTrace.TraceAlways("Huddly: Received HUDDLY_AUTOZOOM_SPEAKER_FRAMING 1");
                    bSend = true;
                }
                else if (iValue == 1 && iJoin == 27746)//occupantCountEnabled from
                {
                    DbgTrace.TraceAlways("Huddly: Received HUDDLY_ROOM_OCCUPANT_COUNT_ENABLED 1");
                    m_strCountingEnable = "True";
                    bSend = true;
                }
                else if (iValue == 1 && iJoin == 27747)//occupantCountDisabled from
                {
                    DbgTrace.TraceAlways("Huddly: Received HUDDLY_ROOM_OCCUPANT_COUNT_DISABLED 1");
                    m_strCountingEnable = "False";
                    bSend = true;
                }
                else if (iValue == 1 && iJoin == 27748)//occupantCountContinuous from
                {
                    DbgTrace.TraceAlways("Huddly: Received HUDDLY_ROOM_OCCUPANT_COUNT_CONTINUOUS 1");
                    // Continuous counting is stored as "False"; the in-meeting join below stores
                    // "True".
                    m_strCountingMode = "False";
                    bSend = true;
                }
                else if (iValue == 1 && iJoin == 27749)//occupantCountInMeeting from
                {
                    DbgTrace.TraceAlways("Huddly: Received HUDDLY_ROOM_OCCUPANT_COUNT_IN_MEETING 1");
                    m_strCountingMode = "True";
                    bSend = true;
                }
                // bSend is set only in branches that already required value 1, so a send happens
                // exactly when one of the option joins above matched.
                if (iValue == 1 & bSend)
                {
                    UpdateCameraSetup(strType, "");
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Huddly: ERROR Exception caught in input, {0}", e.Message);
            }
        }
        /// <summary>
        /// Only serial join 33073, the room camera name, is handled. The name is always stored.
        /// When HuddlyApp accepts it as its camera, the name is passed on, and a change from the
        /// previous name reruns the connect sequence through handleSwitch.
        /// </summary>
        public override void SendSerial(int iJoin, string strValue)
        {
            if (iJoin == 33073)//room camera name
            {
                DbgTrace.TraceAlways("Huddly: SendSerial: got new room camera name:{0}", strValue);
                string strPrevCameraName = m_strCurCameraName;
                m_strCurCameraName = strValue;
                DbgTrace.TraceAlways("Huddly: SendSerial: m_strCurCameraName {0}", m_strCurCameraName);
                if (happ.IsHuddlyCamera(strValue))
                {
                    happ.SetCameraName(strValue);
                    // Compares the name stored before this call with the new name.
                    if (strPrevCameraName != strValue)
                    {
                        handleSwitch();
                    }
                }
            }
        }

        /// <summary>
        /// Order matters here. The app is started first so WaitProcessToRun can find its process,
        /// and the update-request timer is stopped since a connect join has arrived. The connected
        /// flag is set before StartListeningThreadLocked because StartListeningThread returns early
        /// while the flag is false.
        /// </summary>
        private void handleConnect()
        {
            try
            {
                DbgTrace.TraceAlways("Huddly: handleConnect");
                StartHuddlyApp();
                m_bHuddlyUpdateRequestReceived = true;
                StopTheTimer(ref m_UpdateRequestTimer);
                m_bHuddlyCameraConnected = true;
                StartListeningThreadLocked();
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Huddly: ERROR, Exception caught in HuddlySlave.handleConnect, Message:{0}", e.Message);
            }
        }

        /// <summary>
        /// The flag is cleared before CameraStatusReset because the reset acts only while
        /// disconnected. The listener thread sees the cleared flag at its next loop check.
        /// </summary>
        private void handleDisconnect()
        {
            try
            {
                DbgTrace.TraceAlways("Huddly: handleDisconnect is called");
                happ.StopHuddlyApp();
                m_bHuddlyUpdateRequestReceived = true;
                StopTheTimer(ref m_UpdateRequestTimer);
                m_bHuddlyCameraConnected = false;
                CameraStatusReset();
                DbgTrace.TraceAlways("Huddly: handleDisconnect is done");
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Huddly: ERROR, Exception caught in HuddlySlave in handleDisconnect, Message:{0}", e.Message);
            }
        }
        /// <summary>
        /// A switch to a different camera reruns the whole connect sequence, which also marks the
        /// camera connected.
        /// </summary>
        private void handleSwitch()
        {
            DbgTrace.TraceAlways("Huddly: handleDisconnect");
            handleConnect();
        }
        /// <summary>
        /// Replaces any pending keep-running timer. AutoReset is true, but OnKeepRunningTimer stops
        /// the timer on its first tick, so each call gives one attempt after the given delay.
        /// </summary>
        public void StartKeepRunningTimer(int seconds)
        {
            try
            {
                StopTheTimer(ref m_KeepRunningTimer);
                m_KeepRunningTimer = new System.Timers.Timer(seconds * 1000);
                m_KeepRunningTimer.AutoReset = true;
                m_KeepRunningTimer.Elapsed += OnKeepRunningTimer;
                m_KeepRunningTimer.Start();
                DbgTrace.TraceAlways("Huddly: ...StartKeepRunningTimer: {0}", DateTime.Now);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Huddly: Exceptoin StartKeepRunningTimer: {0}.", ex.Message);
            }
        }
        /// <summary>
        /// While connected, a serial number of at most one character sends the slave back through
        /// handleConnect. Otherwise the listener is restarted, and on every seventh such tick the
        /// app is restarted first. Example: counts 1 to 6 only restart the listener; count 7
        /// exceeds 6, restarts the app and resets the count to 0. Ticks while disconnected do
        /// nothing.
        /// </summary>
        private void OnKeepRunningTimer(object sender, ElapsedEventArgs e)
        {
            try
            {
                StopTheTimer(ref m_KeepRunningTimer);
                if (m_bHuddlyCameraConnected)
                {
                    if (happ.cameraSNbr.Length <= 1)
                    {
                        DbgTrace.TraceAlways("Huddly: Need to find camera serial number");
                        handleConnect();
                    }
                    else
                    {
                        m_iCountToRestartHuddlyIQ++;
                        if (m_iCountToRestartHuddlyIQ > 6)
                        {
                            DbgTrace.TraceAlways("Huddly: will try to restart huddlyIQ.exe m_iCountToRestartHuddlyIQ:{0}", m_iCountToRestartHuddlyIQ);
                            StartHuddlyApp();
                            m_iCountToRestartHuddlyIQ = 0;
                        }
                        
                        DbgTrace.TraceAlways("Huddly: Now started StartListeningThread: m_iCountToRestartHuddlyIQ:{0}", m_iCountToRestartHuddlyIQ);
                        StartListeningThreadLocked();
                    }
                }
                else
                {
                    DbgTrace.TraceAlways("Huddly: Because m_bHuddlyCameraConnected:{0}, will not started StartListeningThread: {1}", m_bHuddlyCameraConnected, DateTime.Now);
                }
            }
            catch (Exception ex)
            {
                // After an exception, the timer is rearmed only while connected, so the retry
                // chain continues.
                DbgTrace.TraceAlways("Huddly: Exceptoin OnKeepRunningTimer: {0}.", ex.Message);
                if (m_bHuddlyCameraConnected)
                {
                    DbgTrace.TraceAlways("Huddly: Will StartKeepRunningTimer again because m_bHuddlyCameraConnected:{0}.", m_bHuddlyCameraConnected);
                    StartKeepRunningTimer(10);
                }
                return;
            }
        }
        /// <summary>
        /// Taking the field by ref lets the assignment below null the caller's field, so later null
        /// checks see the timer as gone.
        /// </summary>
        private void StopTheTimer(ref System.Timers.Timer tm)
        {
            if (tm != null)
            {
                tm.Stop();
                tm.Dispose();
                tm = null;
            }
        }
        /// <summary>
        /// Creates a repeating timer only while no connect or disconnect join has arrived; any
        /// older timer is stopped first.
        /// </summary>
        public void StartUpdateRequestTimer(int seconds)
        {
            try
            {
                StopTheTimer(ref m_UpdateRequestTimer);
                if (!m_bHuddlyUpdateRequestReceived)
                {
                    m_UpdateRequestTimer = new System.Timers.Timer(seconds * 1000);
                    m_UpdateRequestTimer.AutoReset = true;
                    m_UpdateRequestTimer.Elapsed += OnUpdateRequestTimer;
                    m_UpdateRequestTimer.Start();
                    DbgTrace.TraceAlways("Huddly: ...StartUpdateRequestTimer: {0}", DateTime.Now);
                }                    
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Huddly: Exceptoin StartUpdateRequestTimer: {0}.", ex.Message);
            }
        }

        /// <summary>
        /// Rechecks the flag because a tick can still arrive after handleConnect or
        /// handleDisconnect stops the timer.
        /// </summary>
        private void OnUpdateRequestTimer(object sender, ElapsedEventArgs e)
        {
            try
            {
                if(!m_bHuddlyUpdateRequestReceived)
                {
                    DbgTrace.TraceAlways("Huddly: OnUpdateRequestTimer is called: {0}", DateTime.Now);
                    SendUpdateRequest();
                }                    
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Huddly: Exceptoin OnUpdateRequestTimer: {0}.", ex.Message);
                return;
            }
        }
    }
}
