/*
 * Connects to Jabra cameras through the Jabra SDK and keeps one shared, static picture of the
 * connected camera. Init creates the device service and attaches the static handlers. A
 * device-added event runs UpdateJabraSettings, which fills m_currCameraInfo, stores the
 * video-capable device in m_device with its settings in m_lst, marks the camera ready and replays
 * the stored video mode and zoom speed. Mode, speed and preset requests are recorded in statics
 * before any device check, so values set early are replayed once a device appears or video starts.
 * Device removal clears this state, and EventFromJabra0 tells listeners after device add, removal
 * and logging input.
 */
using System;
using System.Collections.Generic;
using Net.Utils;
using Net.Socket;
using System.Timers;
using Crestron.Net.Utils;
using System.Security.Principal;
using System.Diagnostics;

using JabraSDK;


namespace Crestron.UtsSlaveMgr.Slaves.JabraSlave
{
    public class JabraCamera
    {
        /// <summary>
        /// Parameterless static notification, raised through OnUpdateSlave0 after device add,
        /// device removal and device logging input have changed the shared camera info.
        /// </summary>
        public delegate void Notify0();
        public static event Notify0 EventFromJabra0;

        protected static void OnUpdateSlave0()
        {
            EventFromJabra0?.Invoke();
        }

        public delegate void Notify1();

        /// <summary>
        /// Instance event that hands a JabraCameraInfo to its handlers whenever OnUpdateSlave1 is
        /// called.
        /// </summary>
        public event EventHandler<JabraCameraInfo> EventFromJabra1;


        protected virtual void OnUpdateSlave1(JabraCameraInfo info)
        {
            EventFromJabra1?.Invoke(this, info);
        }
        /// <summary>
        /// Single shared snapshot of the camera, kept as strings; the SDK handlers and the zoom
        /// methods write into it, and listeners read it after EventFromJabra0.
        /// </summary>
        public static JabraCameraInfo m_currCameraInfo = new JabraCameraInfo();

    
        /// <summary>
        /// Set by Init. UpdateJabraSettings reads AvailableDevices from the device service, so a
        /// call made before Init has succeeded only logs an exception.
        /// </summary>
        public static IServiceFactory m_serviceFactory;
        public static IDeviceService m_deviceService;

        /// <summary>
        /// Video-capable device picked by UpdateJabraSettings. It is null until one is found and
        /// again after that device is removed, and most control methods call straight into it.
        /// </summary>
        private static IDevice m_device = null;
        /// <summary>
        /// Settings read from m_device. ProcessAutoZoom edits its "Automatic Zoom mode" entry in
        /// place before sending it.
        /// </summary>
        private static List<ISetting> m_lst = null;
        /// <summary>
        /// True from the moment UpdateJabraSettings stores a device until that device is removed;
        /// IsCameraReady and IsCameraStreaming gate on it.
        /// </summary>
        private static bool m_bCameraReady = false;
        /// <summary>
        /// Once ProcessRebootCamera sets this, nothing in this class clears it, so the camera is
        /// rebooted at most once per process.
        /// </summary>
        private static bool m_bCameraIsRebooted = false;

        /// <summary>
        /// Names for the three video modes, used in ProcessAutoZoom2's trace. A mode outside 0 to 2
        /// has no key, so that lookup throws and the exception is only logged.
        /// </summary>
        public static Dictionary<int, string> VideoModeNames = new Dictionary<int, string>()
        { { 0, "FullScreen" }, { 1, "IntelligentZoom" }, { 2, "ActiveSpeaker" } };

        /// <summary>
        /// Held for the whole of UpdateJabraSettings so that overlapping device-added events
        /// rebuild the shared state one at a time.
        /// </summary>
        private static object JabraCameraLock = new object();

        /// <summary>
        /// Last requested video mode: 0 FullScreen, 1 IntelliZoom, 2 ActiveSpeaker.
        /// ApplyJoinChanges replays it and also passes it to ProcessAutoZoomSpeed as the on flag.
        /// </summary>
        public static  int m_iAutoFocusMode = 0;
        /// <summary>
        /// Last requested zoom speed, from 0 Fast through 4 VerySlow, replayed by ApplyJoinChanges.
        /// </summary>
        public static int m_AutoZoomSpeedMode = 0;

        /// <summary>
        /// Last preset number requested, stored even when the camera is not ready.
        /// </summary>
        public static int m_iPresetNbr = 0;
        public static bool m_CapacityNotificationEnabled = true;
        public static bool m_CapacityNotificationDisEnabled = false;

        public static bool m_bPeopleCountingEnabled = true;


        /// <summary>
        /// Notification usage applied to every video-capable device in UpdateJabraSettings.
        /// </summary>
        public static NotificationUsage m_JabraUsage = NotificationUsage.LiveView;

        /// <summary>
        /// Started on device add and stopped on removal; updatePeopleCountEvery1Minute reads its
        /// elapsed minutes.
        /// </summary>
        public static Stopwatch m_stopwatch = new Stopwatch();
        /// <summary>
        /// Rounded minute at which the people count was last stored; it is reset to 0 on both add
        /// and removal.
        /// </summary>
        private static long m_prevMinutesCount = 0;

        /// <summary>
        /// Lets OnUseAutoZoomJoinsTimer apply the video mode once per streaming period: it is set
        /// after applying and cleared when streaming stops.
        /// </summary>
        private static bool JoinsApplied = false;


        /// <summary>
        /// Builds the SDK service and attaches the static handlers. Exceptions are only logged, so
        /// after a failure the device service may be null and later UpdateJabraSettings calls just
        /// log their own exception.
        /// </summary>
        public void Init()
        {
            DbgTrace.TraceAlways("[JabraSlave] Init()");

            try
            {
                m_serviceFactory = new ServiceFactory();
                DbgTrace.TraceAlways("[JabraSlave] new ServiceFactory()");
                
                // The client identifier is registered on the factory before the device service is
                // created from it.
                m_serviceFactory.SetClientId("<JABRA_CLIENT_ID>");

                m_deviceService = m_serviceFactory.CreateDeviceService();



                // Handlers are attached here, so add, removal, logging and streaming events from
                // this service all reach the static state.
                m_deviceService.DeviceAdded += handleDeviceAdded;
                m_deviceService.DeviceRemoved += handleDeviceRemoved;
                
                m_deviceService.DeviceLoggingInput += handleDeviceLoggingInput;
                m_deviceService.CameraStreamingStatusChanged += handleCameraStreamingStatusChanged;
                

                // The SDK version is recorded even when no device is attached yet.
                m_currCameraInfo.SdkVersion = m_deviceService.SdkVersion;
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[JabraSlave] Exception in Init: {0}", e.Message);
            }
        }
        /// <summary>
        /// Resets the snapshot to its disconnected defaults. DeviceConnected is left alone, so
        /// callers set it themselves.
        /// </summary>
        private static void ClearAll()
        {
            m_currCameraInfo.Init();
        }

        private static void handleFirstScanDone(object sender, EventArgs e)
        {
            DbgTrace.TraceAlways("[JabraSlave] +handleFirstScanDone ");
            ClearAll();
        }

        /// <summary>
        /// Rebuilds state from all available devices, not only the added one, then restarts the
        /// people-count minute tracking. Stopwatch.Start resumes rather than resets, so Elapsed
        /// still includes time from earlier connections while m_prevMinutesCount restarts at 0.
        /// </summary>
        private static void handleDeviceAdded(object sender, DeviceAddedEventArgs deviceAddedEventArgs)
        {
            int ii = 0;

            DbgTrace.TraceAlways("[JabraSlave] +handleDeviceAdded place1", ++ii);

            UpdateJabraSettings();
            m_stopwatch.Start();
            m_prevMinutesCount = 0L;
        }

        /// <summary>
        /// Runs under JabraCameraLock. The first listed device fills the snapshot and gets its
        /// people-count report interval set to 5, whether or not it has video. Then each
        /// video-capable device is configured, stored in m_device and announced. An exception
        /// anywhere ends the rest of the scan and is only logged.
        /// </summary>
        public static void UpdateJabraSettings()
        {
            DbgTrace.TraceAlways("[JabraSlave] UpdateJabraSettings");

            lock (JabraCameraLock)
            {
                try
                {
                    var devs = m_deviceService.AvailableDevices;

                    DbgTrace.TraceAlways("[JabraSlave] dev count: {0}", devs.Count);

                    if (devs.Count > 0)
                    {
                        DbgTrace.TraceAlways("[JabraSlave] Before: {0}", m_currCameraInfo.ToString());

                        m_currCameraInfo.SdkVersion = m_deviceService?.SdkVersion?.ToString();
                        m_currCameraInfo.DeviceName = devs[0]?.Name?.ToString();
                        m_currCameraInfo.CurCameraName = devs[0]?.Name?.ToString();
                        m_currCameraInfo.FirmwareVersion = devs[0]?.FirmwareVersion?.ToString();
                        m_currCameraInfo.SerialNumber = devs[0]?.ElectronicSerialNumber;
                        m_currCameraInfo.AutoZoomMode = m_iAutoFocusMode.ToString();

                        // The interval is read before and after setting it so the trace shows
                        // whether the device took the value 5.
                        var fBefore = devs[0]?.GetPeopleCountReportInterval();
                        var fReportInterval = (Int16?)5;
                        devs[0]?.SetPeopleCountReportInterval(fReportInterval);
                        fReportInterval = devs[0]?.GetPeopleCountReportInterval();

                        // The count is read here so the snapshot has a value before any logging
                        // input arrives. If the first entry is null, the null-conditional chain
                        // yields null.
                        m_currCameraInfo.PeopleCount = devs[0]?.GetPeopleCount().ToString();

                        DbgTrace.TraceAlways("[JabraSlave] GetPeopleCountReportInterval: bfore:{0}, after:{1}", fBefore, fReportInterval);

                        DbgTrace.TraceAlways("[JabraSlave] dev[0]: {0}", m_currCameraInfo.ToString());
                    }

                    // Each later video-capable device overwrites the snapshot and m_device, so
                    // when there are several, the last one in the list wins.
                    foreach (var dev in devs)
                    {
                        if (dev.IsFeatureSupported(DeviceFeature.VideoSupport))
                        {
                            dev.DeviceLoggingConfiguration(true);
                            var fLog = dev.IsDeviceLogEnabled;
                            
                            dev.SetNotificationUsage(m_JabraUsage);

                            var fZoom = dev.GetZoom();
                            var fPan  = dev.GetPanTilt();

                            m_currCameraInfo.SdkVersion = m_deviceService.SdkVersion;
                            m_currCameraInfo.DeviceName = dev?.Name;
                            m_currCameraInfo.CurCameraName = dev?.Name;
                            m_currCameraInfo.FirmwareVersion = dev?.FirmwareVersion;
                            m_currCameraInfo.SerialNumber = dev?.ElectronicSerialNumber;
                            m_currCameraInfo.AutoZoomMode = m_iAutoFocusMode.ToString();

                            m_device = dev;
                            // The settings list is cached for ProcessAutoZoom, which refuses to
                            // run while it is null.
                            var setting = dev.GetSettings();
                            m_lst = setting;
                            m_device = dev;
                            // DeviceConnected is set here and cleared only in handleDeviceRemoved,
                            // because ClearAll does not touch it.
                            m_currCameraInfo.DeviceConnected = "1";

                            DbgTrace.TraceAlways("[JabraSlave] Found dev:{0}, lst{1}", dev, setting);
                            OnUpdateSlave0();
                        }
                        else
                        {
                            // This message is per device. The readiness check below still passes
                            // if an earlier device was stored: with a video device followed by a
                            // non-video one, the second pass logs this, yet still replays the mode
                            // and raises the event again.
                            DbgTrace.TraceAlways("[JabraSlave] ERROR: No video device found");
                        }
                        // Once a video-capable device has been stored, the camera is marked ready
                        // and the stored mode and speed are replayed.
                        if (m_device != null)
                        {
                            m_bCameraReady = true;
                            DbgTrace.TraceAlways("[JabraSlave] Camera ready now, {0}", m_bCameraReady);

                            // The replay only takes effect while video is streaming, because
                            // ProcessAutoZoom2 and ProcessAutoZoomSpeed return early otherwise;
                            // handleCameraStreamingStatusChanged replays again when video starts.
                            ApplyJoinChanges();

                            OnUpdateSlave0();
                        }
                        else
                        {
                            DbgTrace.TraceAlways("[JabraSlave] ERROR Camera not ready, {0}", m_bCameraReady);
                        }
                    }
                }
                catch (Exception e)
                {
                    DbgTrace.TraceAlways("[JabraSlave] Exception in UpdateJabraSettings: {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Removal of a different device is ignored while a camera is held. When m_device is
        /// already null, any removal resets the state.
        /// </summary>
        private static void handleDeviceRemoved(object sender, DeviceRemovedEventArgs deviceRemovedEventArgs)
        {
            DbgTrace.TraceAlways("[JabraSlave] +handleDeviceRemoved");

            try
            {
                IDevice device = deviceRemovedEventArgs.Device;
                // A null Device makes this line throw, and the catch only logs it.
                DbgTrace.TraceAlways("[JabraSlave] device -detached: {0}", device.Name);
                if (m_device != null && device != m_device)
                {
                    return;
                }
                

                ClearAll();
                m_device = null;
                m_lst = null;
                m_currCameraInfo.DeviceConnected = "0";

                // Listeners are notified before m_bCameraReady is cleared, so a handler that calls
                // IsCameraReady during the event still gets true.
                OnUpdateSlave0();
                m_bCameraReady = false;
                m_stopwatch.Stop();
                m_prevMinutesCount = 0L;
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[JabraSlave] Exception in handleDeviceRemoved: {0}", e.Message);
            }
        }

        /// <summary>
        /// Stores count only when the rounded elapsed minutes exceed the last stored minute by more
        /// than one. Convert.ToInt64 rounds to nearest: starting from 0, an elapsed 1.6 minutes
        /// rounds to 2, and 2 &gt; 1, so count is stored and the mark becomes 2. The next store
        /// then needs a rounded 4, which is about 3.5 minutes.
        /// </summary>
        public static void updatePeopleCountEvery1Minute(string count)
        {
            var curMinutesCount = Convert.ToInt64(m_stopwatch.Elapsed.TotalMinutes);

            if (curMinutesCount > m_prevMinutesCount+1)
            {
                DbgTrace.TraceAlways("[JabraSlave] updatePeopleCountEvery1Minute curMinutesCount:{0}, m_prevMinutesCount:{1}, peopleCount:{2}", curMinutesCount, m_prevMinutesCount, count);
                m_currCameraInfo.PeopleCount = count;
                m_prevMinutesCount = curMinutesCount;
            }
        }

        /// <summary>
        /// The log text is only traced. The count comes from a fresh GetPeopleCount call on
        /// m_device, and with no device both FirmwareVersion and PeopleCount become null before
        /// listeners are notified.
        /// </summary>
        public static void handleDeviceLoggingInput(object sender, DeviceLoggingEventArgs e)
        {
            DbgTrace.TraceAlways("[JabraSlave]");
            DbgTrace.TraceAlways("[JabraSlave] +handleDeviceLoggingInput");

            try
            {
                string peopleCountMessage = e.Data.Replace("\n", "");
                DbgTrace.TraceAlways("[JabraSlave] handleDeviceLoggingInput: {0}", peopleCountMessage);

                m_currCameraInfo.FirmwareVersion = m_device?.FirmwareVersion;

                string count = m_device?.GetPeopleCount().ToString();
                m_currCameraInfo.PeopleCount = count;

                DbgTrace.TraceAlways("[JabraSlave] handleDeviceLoggingInput GetPeopleCount: {0}", count);
                DbgTrace.TraceAlways("[JabraSlave] handleDeviceLoggingInput IsVideoDeviceStreaming: {0}", m_device?.IsVideoDeviceStreaming());
                DbgTrace.TraceAlways("[JabraSlave] handleDeviceLoggingInput IsCameraStreaming: {0}", m_device?.IsCameraStreaming());

                OnUpdateSlave0();
            }
            catch (Exception exc)
            {
                DbgTrace.TraceAlways("[JabraSlave] Exception in handleDeviceLoggingInput: {0}", exc.Message);
            }
        }

        /// <summary>
        /// When video starts, the stored mode and speed are replayed, since both setters refuse to
        /// act unless the camera is streaming.
        /// </summary>
        private static void handleCameraStreamingStatusChanged(object sender, CameraStreamingStatusEventArgs e)
        {
            DbgTrace.TraceAlways("[JabraSlave] handleCameraStreamingStatusChanged");

            try
            {
                if (e.status == true)
                {
                    DbgTrace.TraceAlways("[JabraSlave] Video started");
                    ApplyJoinChanges();
                }
                else
                {
                    DbgTrace.TraceAlways("[JabraSlave] Video stopted");
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceAlways("[JabraSlave] Exception in handleCameraStreamingStatusChanged: {0}", exc.Message);
            }
        }

        public static void ShowDeviceSettings(IDevice device, List<ISetting> setting)
        {
            try
            {
                if (!device.IsInFirmwareUpdateMode)
                {
                    var settings = device.GetSettings();
                    if (device.ErrorStatus == ErrorStatus.NoError)
                    {
                    }
                }
            }
            catch (Exception e1)
            {
                DbgTrace.TraceAlways("[JabraSlave] Exception in ShowDeviceSettings: {0}", e1.Message);
            }
        }

        /// <summary>
        /// Steps the "Automatic Zoom mode" setting from 0 to 1 to 2 and back to 0, sending only
        /// that setting; any other current value is sent unchanged. Matching uses the exact setting
        /// name and exact string values.
        /// </summary>
        public static void ChangeDeviceSettings(IDevice device, List<ISetting> setting)
        {
            try
            {
                foreach (var s in setting)
                {
                    DbgTrace.TraceAlways("[JabraSlave] item.SettingName:{0}", s.SettingName);

                    if (s.SettingName == "Automatic Zoom mode")
                    {
                        DbgTrace.TraceAlways("[JabraSlave] ****  SettingName:{0}", s.SettingName);

                        if (s.CurrentValue == "0")
                        {
                            s.CurrentValue = "1";
                        }
                        else if (s.CurrentValue == "1")
                        {
                            s.CurrentValue = "2";
                        }
                        else if (s.CurrentValue == "2")
                        {
                            s.CurrentValue = "0";
                        }
                        List<ISetting> settingList = new List<ISetting>();
                        settingList.Add(s);
                        device.SetSettings(settingList);
                    }
                }
            }
            catch (Exception e1)
            {
                DbgTrace.TraceAlways("[JabraSlave] Exception in ChangeDeviceSettings: {0}", e1.Message);
            }
        }

        /// <summary>
        /// Settings-based variant of the zoom change. The mode is stored before the device check so
        /// a later replay uses it. The cached value is compared as a string, for example mode 1
        /// against "1", and nothing is sent when they match; otherwise the entry in m_lst is
        /// changed in place and sent on its own.
        /// </summary>
        public static void ProcessAutoZoom(int mode)
        {
            DbgTrace.TraceAlways("[JabraSlave] ProcessAutoZoom(mode:{0}", mode);

            m_iAutoFocusMode = mode;
            m_currCameraInfo.AutoZoomMode = mode.ToString();

            try
            {
                {
                    if (m_device == null || m_lst == null)
                    {
                        DbgTrace.TraceAlways("[JabraSlave] ERROR in ProcessAutoZoom: device is not ready m_device:{0}, m_lst:{1}", m_device, m_lst);
                        return;
                    }

                    foreach (var s in m_lst)
                    {
                        if (s.SettingName == "Automatic Zoom mode")
                        {
                            DbgTrace.TraceAlways("[JabraSlave] Old AutoZoom mode:{0} ", s.CurrentValue);
                            // The snapshot first takes the device's current value, so an early
                            // return leaves it showing what the device reports.
                            m_currCameraInfo.AutoZoomMode = s.CurrentValue;

                            if (s.CurrentValue == mode.ToString())
                            {
                                DbgTrace.TraceAlways("[JabraSlave] Desired AutoZoom mode:{0} is alread set", mode);
                                return;
                            }

                            s.CurrentValue = mode.ToString();
                            DbgTrace.TraceAlways("[JabraSlave] New AutoZoom mode:{0} ", s.CurrentValue);
                            List<ISetting> settingList = new List<ISetting>();
                            settingList.Add(s);
                            m_device.SetSettings(settingList);
                            m_currCameraInfo.AutoZoomMode = s.CurrentValue;
                            DbgTrace.TraceAlways("[JabraSlave] SetAutoZoom mode:{0} executed, Jabra will reboot", mode);
                        }
                    }
                    return;
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[JabraSlave] Exception in ProcessAutoZoom: {0}", e.Message);
            }
        }

        /// <summary>
        /// Video-mode variant: stores the mode, then sets it on the device only while streaming.
        /// Modes 0, 1 and 2 map to FullScreen, IntelliZoom and ActiveSpeaker. Any other mode sets
        /// nothing, and the name lookup then throws into the catch.
        /// </summary>
        public static void ProcessAutoZoom2(int mode)
        {
            DbgTrace.TraceAlways("[JabraSlave] ProcessAutoZoom2(mode:{0})", mode);

            m_iAutoFocusMode = mode;
            m_currCameraInfo.AutoZoomMode = mode.ToString();

            try
            {
                var iStreaming = IsCameraStreaming();

                if (!iStreaming)
                {
                    DbgTrace.TraceAlways("[JabraSlave] ERROR in ProcessAutoZoom2: device is not ready m_device:{0}, m_lst:{1}", m_device, m_lst);
                    return;
                }

                if (mode == 0)
                {
                    m_device.SetVideoMode(VideoMode.FullScreen);
                }

                if (mode == 1)
                {
                    m_device.SetVideoMode(VideoMode.IntelliZoom);
                }

                if (mode == 2)
                {
                    m_device.SetVideoMode(VideoMode.ActiveSpeaker);
                }

                DbgTrace.TraceAlways("[JabraSlave] ProcessAutoZoom2(VideoMode set to :{0})", VideoModeNames[mode]);
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[JabraSlave] Exception in ProcessAutoZoom2: {0}", e.Message);
            }
        }

        /// <summary>
        /// Sets the video mode at once, with no ready or streaming check. With no device, the
        /// resulting exception is caught and logged, and m_iAutoFocusMode is not changed.
        /// </summary>
        public static void ProcessNextFullScreenMode()
        {
            DbgTrace.TraceAlways("[JabraSlave] ProcessNextFullScreenMode");

            try
            {
                m_device.SetVideoMode(VideoMode.FullScreen);
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[JabraSlave] Exception in ProcessNextFullScreenMode: {0}", e.Message);
            }
        }

        /// <summary>
        /// Same pattern as ProcessNextFullScreenMode, but it selects IntelliZoom.
        /// </summary>
        public static void ProcessNextIntelligentZoomMode()
        {
            DbgTrace.TraceAlways("[JabraSlave] ProcessNextIntelligentZoomMode");

            try
            {
                m_device.SetVideoMode(VideoMode.IntelliZoom);
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[JabraSlave] Exception in ProcessNextIntelligentZoomMode: {0}", e.Message);
            }
        }

        /// <summary>
        /// Same pattern, selecting ActiveSpeaker, which is the video mode ProcessAutoZoom2 uses for
        /// mode 2.
        /// </summary>
        public static void ProcessNextVirtualDirectZoomMode()
        {
            DbgTrace.TraceAlways("[JabraSlave] ProcessNextVirtualDirectZoomMode");

            try
            {
                m_device.SetVideoMode(VideoMode.ActiveSpeaker);
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[JabraSlave] Exception in ProcessNextVirtualDirectZoomMode: {0}", e.Message);
            }
        }

        /// <summary>
        /// On save, stores the current view into slot 1, 2 or 3. On recall, applies that slot, or
        /// for 0 resets to zoom 1 and pan/tilt 0,0. Other numbers do nothing. It needs
        /// IsCameraReady, but m_iPresetNbr is recorded first.
        /// </summary>
        public static void ProcessPreset(bool bSave, int iNbr)
        {
            DbgTrace.TraceAlways("[JabraSlave] ProcessPreset(bSave:{0}, iNbr:{1}", bSave, iNbr);

            m_iPresetNbr = iNbr;

            if (!IsCameraReady())
            {
                return;
            }

            try
            {
                if (m_device != null || m_lst != null)
                {
                    if (bSave)
                    {
                        if (iNbr == 1)
                        {
                            m_device.StorePTZPreset(PTZPresetSlot.FirstPTZPresetSlot);
                        }
                        else if (iNbr == 2)
                        {
                            m_device.StorePTZPreset(PTZPresetSlot.SecondPTZPresetSlot);
                        }
                        else if (iNbr == 3)
                        {
                            m_device.StorePTZPreset(PTZPresetSlot.ThirdPTZPresetSlot);
                        }
                        else { }
                    }
                    else
                    {
                        if (iNbr == 0)
                        {
                            m_device.GetZoomLimits();
                            m_device.GetPanTiltLimits();
                            m_device.SetZoom(1);
                            m_device.SetPanTilt(0,0);
                        }
                        else if (iNbr == 1)
                        {
                            m_device.ApplyPTZPreset(PTZPresetSlot.FirstPTZPresetSlot);
                        }
                        else if (iNbr == 2)
                        {
                            m_device.ApplyPTZPreset(PTZPresetSlot.SecondPTZPresetSlot);
                        }
                        else if (iNbr == 3)
                        {
                            m_device.ApplyPTZPreset(PTZPresetSlot.ThirdPTZPresetSlot);
                        }
                        else { }
                    }
                }
                else
                {
                    DbgTrace.TraceAlways("[JabraSlave] ERROR in ProcessPreset: device is not ready m_device:{0}, m_lst:{1}", m_device, m_lst);
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[JabraSlave] Exception in ProcessPreset: {0}", e.Message);
            }
        }

        /// <summary>
        /// Reports only the flag, logging when it is false; it does not query the device.
        /// </summary>
        public static bool IsCameraReady()
        {
            if (!m_bCameraReady)
            {
                DbgTrace.TraceAlways("[JabraSlave] ERROR Camera is not ready");
            }

            return m_bCameraReady;
        }

        /// <summary>
        /// Asks the device only when the ready flag is set; otherwise it returns false without
        /// touching m_device.
        /// </summary>
        public static bool IsCameraStreaming()
        {
            if (!m_bCameraReady)
            {
                DbgTrace.TraceAlways("[JabraSlave] IsCameraStreaming(): ERROR Camera is not ready");
                return false;
            }
            else
            {
                bool iStreams = m_device.IsCameraStreaming();

                return iStreams;
            }
        }

        /// <summary>
        /// Shaped as an Action&lt;string&gt; for JabraTimer, and it ignores its argument. While
        /// streaming, it applies the stored mode once; when streaming stops, it clears JoinsApplied
        /// so the next streaming period applies it again. It calls m_device directly, so a device
        /// must already be stored.
        /// </summary>
        private static void OnUseAutoZoomJoinsTimer(string str)
        {
            DbgTrace.TraceAlways("[JabraSlave] OnUseAutoZoomJoinsTimer() is called");

            if (m_device.IsCameraStreaming())
            {
                if (!JoinsApplied)
                {
                    ProcessAutoZoom2(m_iAutoFocusMode);
                    JoinsApplied = true;
                }
            }
            else
            {
                JoinsApplied = false;
            }
        }

        /// <summary>
        /// Stores SpeedMode first, then needs the camera to be streaming. Latency is set only when
        /// AutoZoomOn is 1. SpeedMode 0 to 4 maps to Fast, Comfortable, Medium, Slow and VerySlow,
        /// and any other value changes nothing.
        /// </summary>
        public static void ProcessAutoZoomSpeed(int AutoZoomOn, int SpeedMode)
        {
            m_AutoZoomSpeedMode = SpeedMode;

            DbgTrace.TraceAlways("[JabraSlave] ProcessAutoZoomSpeed(AutoZoomOn:{0}, SpeedMode:{1})", AutoZoomOn, SpeedMode);

            if (!IsCameraStreaming())
            {
                DbgTrace.TraceAlways("[JabraSlave] ERROR in ProcessAutoZoomSpeed: device is not ready m_device:{0}, m_lst:{1}", m_device, m_lst);
                return;
            }

            try
            {
                if (AutoZoomOn == 1)
                {
                    var dI = m_device?.GetIntelligentZoomLatency();

                    if (SpeedMode == 0)
                    {
                        m_device?.SetIntelligentZoomLatency(IntelligentZoomLatency.Fast);
                    }
                    else if (SpeedMode == 1)
                    {
                        m_device?.SetIntelligentZoomLatency(IntelligentZoomLatency.Comfortable);
                    }
                    else if (SpeedMode == 2)
                    {
                        m_device?.SetIntelligentZoomLatency(IntelligentZoomLatency.Medium);
                    }
                    else if (SpeedMode == 3)
                    {
                        m_device?.SetIntelligentZoomLatency(IntelligentZoomLatency.Slow);
                    }
                    else if (SpeedMode == 4)
                    {
                        m_device?.SetIntelligentZoomLatency(IntelligentZoomLatency.VerySlow);
                    }
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[JabraSlave] Exception in ProcessNextVirtualDirectZoomMode: {0}", e.Message);
            }
        }

        /// <summary>
        /// Reboots at most once per process. The camera must be ready, and the current Windows
        /// account name must contain one of the three substrings (case-insensitive). The flag is
        /// set before RebootDevice, so a call that throws is not retried.
        /// </summary>
        public static void ProcessRebootCamera()
        {
            DbgTrace.TraceAlways("[JabraSlave] ProcessRebootCamera in");

            try
            {
                var opSystemName = WindowsIdentity.GetCurrent().Name;
                DbgTrace.TraceAlways("[JabraSlave] ProcessRebootCamera Current user name: {0}", opSystemName);

                bool bSkype = opSystemName.IndexOf("Skype", StringComparison.CurrentCultureIgnoreCase) >= 0;
                bool bCrest = opSystemName.IndexOf("GarteNor", StringComparison.CurrentCultureIgnoreCase) >= 0;
                bool bZoom  = opSystemName.IndexOf("ZoomRooms", StringComparison.CurrentCultureIgnoreCase) >= 0;

                if (IsCameraReady())
                {
                    if (!m_bCameraIsRebooted) {
                        if (bSkype || bCrest || bZoom)
                        {
                            DbgTrace.TraceAlways("[JabraSlave] ProcessRebootCamera Camera is rebooted");
                            m_bCameraIsRebooted = true;
                            m_device.RebootDevice();
                        }
                        else
                        {
                            DbgTrace.TraceAlways("[JabraSlave] ProcessRebootCamera Camera is not rebooted for this user");
                        }
                    }
                    else
                    {
                        DbgTrace.TraceAlways("[JabraSlave] ProcessRebootCamera Camera is not rebooted this time, was rebooted earlier:{0}", m_bCameraIsRebooted);
                    }
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[JabraSlave] Exception in ProcessRebootCamera: {0}", e.Message);
            }
            DbgTrace.TraceAlways("[JabraSlave] ProcessRebootCamera out");

        }

        /// <summary>
        /// Mode is applied before speed. Because the mode is passed as AutoZoomOn, latency is
        /// replayed only when the stored mode is 1, IntelliZoom.
        /// </summary>
        private static void ApplyJoinChanges()
        {
            ProcessAutoZoom2(m_iAutoFocusMode);
            ProcessAutoZoomSpeed(m_iAutoFocusMode, m_AutoZoomSpeedMode);
        }
    }
}
