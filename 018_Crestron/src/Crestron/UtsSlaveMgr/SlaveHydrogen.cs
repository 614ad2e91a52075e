/*
 * Keeps the state of a slave that links this device to a cloud hub through a HydrogenMgr, and runs
 * its start-up, watchdog, reboot and teardown. Initialize builds an empty device model and starts
 * a 120 second one-shot timer. When that timer fires, InitializeDelayedEvent reads the device
 * details, waits for a usable MAC, replaces the manager and schedules registration 120 seconds
 * later. The watchdog handler restarts this sequence after 60 seconds whenever the manager reports
 * it is disconnected. The reboot handler restarts the machine unless an XiO upgrade is running.
 * m_HDevice, _HydrogenMgr and m_DelayStartTimer are shared by all of these timer callbacks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.AccessControl;
using Net.Socket;

using Net.IOTHUB.Hydrogen;
using System.Timers;

using DbgTrace = Crestron.Net.Utils.DbgTrace;
using Crestron.UtsSlaveMgr.Slaves.Hydrogen;

using Net.IOTHUB.Hydrogen.Events;
using Net.IOTHUB.Hydrogen.Enums;
using Crestron.Device.Models;
using Crestron.Utilities.Models.ObjectComponents.MtrCurrentState;
using Crestron.Utilities.Models.ObjectComponents.ChildDevices;
using Crestron.Component.Models;
using Crestron.Utilities.Controller.Commands;
using Crestron.Utilities.Communication;
using System.Management;
using System.Windows;
using System.Net.NetworkInformation;
using Crestron.Utilities.Models.ObjectComponents.UCEngine;
using LogFile = Net.IOTHUB.Hydrogen.LogFile;

namespace Crestron.UtsSlaveMgr
{
    internal partial class SlaveHydrogen : SlaveServerBase
    {
        /// <summary>
        /// Raised for serial, analog and digital signal updates; Initialize subscribes this class's
        /// own handlers to all three.
        /// </summary>
        public event EventHandler<HydrogenDeviceSerialUpdateEventArgs> HydrogenDeviceSerial;
        public event EventHandler<HydrogenDeviceAnalogUpdateEventArgs> HydrogenDeviceAnalog;
        public event EventHandler<HydrogenDeviceDigitalgUpdateEventArgs> HydrogenDeviceDigital;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on thread-pool threads when no synchronizing object
        /// is set, so the handlers below can run concurrently with each other and with calls from
        /// the IPC side.
        /// </summary>
        Timer m_DelayStartTimer;
        Timer m_DelayRegisterTimer;
        Timer m_RebootTimer;
        Timer m_WatchDogTimer;
        Timer m_IPTableTimer;
        Timer m_DelayRequestProcess;
        Timer m_MTRSTimer;
        Timer m_CameraTimer;
        Timer m_SystemSettingsTimer;
        Timer m_FileUploadRetryTimer;
        Timer m_GetFileDelayTimer;
        Timer m_DelayMtrCurrentStateimer;
        Timer m_DelayUCPRTimer;
        Timer m_DelayChildDeviceTimer;
        Timer m_LogitechSyncTimer;

        /// <summary>
        /// Retry and progress state for log uploads; both start at zero.
        /// </summary>
        int _UploadLogRetryCount = 0;
        int _LogFileProgressPercentage = 0;

        /// <summary>
        /// Device model sent upstream. Initialize gives it every nested object, so later code can
        /// set properties without null checks, and InitializeDelayedEvent fills in its cid.
        /// </summary>
        Crestron.Device.Models.Device m_HDevice = null;
        CCSHydrogenDetails _CCSHydrogenDetails;
        /// <summary>
        /// Replaced on each successful pass of InitializeDelayedEvent, polled by the watchdog and
        /// disposed in Dispose.
        /// </summary>
        HydrogenMgr _HydrogenMgr;
        /// <summary>
        /// Cleared by the watchdog when the manager reports that it has lost its connection.
        /// </summary>
        bool _bConnected = false;

        private ManifestRootObject _ManifestRootObject;
        /// <summary>
        /// Change flags for the IP table, MTRS and camera sections; each starts false.
        /// </summary>
        private bool _bIPTableChange = false;
        private bool _bMTRSChange = false;
        private bool _bCameraChange = false;

        DeviceCustom m_HCustomDevice = new DeviceCustom();
        private String SerialNumber = String.Empty;

        #region Downloader Client

        /// <summary>
        /// Separate download clients, so project, firmware and auto-master downloads each keep
        /// their own state.
        /// </summary>
        DownloaderClient _DownloaderAutoMasterProjectClient = new DownloaderClient();
        DownloaderClient _DownloaderProjectClient = new DownloaderClient();
        DownloaderClient _DownloaderFirmwareClient = new DownloaderClient();
        /// <summary>
        /// Lock object shared by the download code.
        /// </summary>
        object m_objSync = new object();
        int _DownloadProjectRetryCounter;
        int _DownloadFirmwareRetryCounter;
        int _DownloadProjectHashRetryCounter;
        int _DownloadFirmwareHashRetryCounter;

        #endregion

        /// <summary>
        /// Hash file paths and current hashes for the project and firmware packages; empty until a
        /// download sets them.
        /// </summary>
        private string _ProjectHastFile = string.Empty;
        private string _FirmwareHashFile = string.Empty;
        private string _CurrentProjectHash = string.Empty;
        private string _CurrentFirmwareHash = string.Empty;

        private bool _bUpdatingPendingFirmwarePackage = false;

        int UploadLogFileIndex;

        #region XiO State Machine

        private string _ActiveXiOfileName = null;
        /// <summary>
        /// File name of the upgrade package used when no other active XiO file has been chosen.
        /// </summary>
        string DEFAULT_UPGRADE_FILE = "XiOCCS_400.exe";
        private object ProcessSerialLock = new object();
        /// <summary>
        /// Read by Delay_RebootTimer_Elapsed: while this is true a requested reboot is skipped,
        /// leaving the reboot to the upgrade process.
        /// </summary>
        private bool _bStartedXiOUpgradeProcess = false;
        #endregion

        #region Skype settings
        /// <summary>
        /// One-shot request read by the reboot handler, which clears it and saves the skype
        /// settings log before rebooting.
        /// </summary>
        private bool m_bSaveSkypeSettings = false;
        #endregion

        #region Firmware Update
        /// <summary>
        /// Upper limit of three firmware download attempts.
        /// </summary>
        int MaxFirmwareDownloadTrys = 3;
        string updateFirmwareTmpWebDir = String.Empty;
        string _updateFirmwareUrl = string.Empty;
        string _updateProjectUrl = string.Empty;
        string _updateFirmwareHashUrl = string.Empty;
        string _updateProjectHashUrl = string.Empty;
        #endregion

        private string _UCENGINE_CAMERA_NAME = string.Empty;
        private string _UCENGINE_CAMERA_FW_VERSION = string.Empty;

        private string _RIGEL_CAPTURE_HARDWARE_NAME = string.Empty;
        private string _RIGEL_CAPTURE_HARDWARE_VERSION = string.Empty;

        /// <summary>
        /// Pending log file requests, kept in arrival order.
        /// </summary>
        List<LogFile> _LogFileRequestQueue = new List<LogFile>();

        #region Process control
        /// <summary>
        /// Default to true; Initialize recomputes all three from the logon user name, and they
        /// decide AdminDesktopActive.
        /// </summary>
        bool bSkype = true;
        bool bCrestUC = true;
        bool bZoomRooms = true;
        #endregion

        #region Pro5 Child Device Jabra
        /// <summary>
        /// Auto-zoom modes start at 0; PreChildDeviceStr holds the last child-device string, and
        /// LogitechSyncDataToXio holds sync data to send, both empty at first.
        /// </summary>
        UInt16 Huddly_AutoZoom_Mode = 0;
        UInt16 UCEngine_AutoZoom_Mode = 0;
        string PreChildDeviceStr = string.Empty;
        #endregion
        string LogitechSyncDataToXio = string.Empty;

        /// <summary>
        /// Passes everything to the base class; all setup happens in Initialize, which must run
        /// before any timer here exists.
        /// </summary>
        public SlaveHydrogen(IpcServer ipcServer, MainWindow mainWindow, SlaveType type) : base(ipcServer, mainWindow, type)
        {

        }
        /// <summary>
        /// Stops, disposes and nulls the file-upload retry, delayed-start, register, reboot and
        /// watchdog timers, then disposes the manager. Each timer is nulled, so a second call
        /// passes over it. Any exception is logged and not rethrown, so Disconnect never throws
        /// from here.
        /// </summary>
        protected override void Dispose(bool bDisposing)
        {
            try
            {
                if (null != m_FileUploadRetryTimer)
                {
                    m_FileUploadRetryTimer.Stop();
                    m_FileUploadRetryTimer.Dispose();
                    m_FileUploadRetryTimer = null;
                }
                if (m_DelayStartTimer != null)
                {
                    m_DelayStartTimer.Stop();
                    m_DelayStartTimer.Dispose();
                    m_DelayStartTimer = null;
                }

                if (null != m_DelayRegisterTimer)
                {
                    m_DelayRegisterTimer.Stop();
                    m_DelayRegisterTimer.Dispose();
                    m_DelayRegisterTimer = null;
                }

                if (null != m_RebootTimer)
                {
                    m_RebootTimer.Stop();
                    m_RebootTimer.Dispose();
                    m_RebootTimer = null;
                }
                if (null != m_WatchDogTimer)
                {
                    m_WatchDogTimer.Stop();
                    m_WatchDogTimer.Dispose();
                    m_WatchDogTimer = null;
                }

                // The manager is disposed last, after the timers that could call into it have been
                // stopped.
                if (_HydrogenMgr != null)
                {
                    _HydrogenMgr.Dispose();
                    _HydrogenMgr = null;
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception on SlaveXiO Dispose, err={0}.", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Disconnecting tears everything down through Dispose; the same instance is not
        /// reconnected here.
        /// </summary>
        public override void Disconnect()
        {
            Dispose(true);
        }

        /// <summary>
        /// Acts only when a manager exists and reports it is not connected; a null manager, such as
        /// before the first start or after Dispose, is ignored. It resets the published fields to
        /// offline values, then schedules a full restart of the start sequence after 60 seconds.
        /// </summary>
        private void OnHydrogenWatchDogTimer(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (_HydrogenMgr != null && !_HydrogenMgr.ConnectedToHydrogen)
                {
                    DbgTrace.TraceAlways("Hydrogen WatchDog trigger...");
                    _bConnected = false;
                    // Update all fields
                    SetHydrogenString("Online", "0");
                    SetHydrogenString("CurrentStateMachine", "HYDRGN_STATES_IDLE");

                    DbgTrace.TraceAlways("Received - Disconnect from hydrogen event.");
                    SetHydrogenString("IOTUrl", " ");
                    SetHydrogenString("DFind", "");
                    // Detaches and stops any pending start timer so that only one delayed start
                    // can fire. Exceptions are swallowed, because the replacement timer below must
                    // be created either way.
                    if (m_DelayStartTimer != null)
                    {
                        try
                        {
                            m_DelayStartTimer.Elapsed -= OnHydrogenDelayedStartTimer;
                            m_DelayStartTimer.Stop();
                            m_DelayStartTimer = null;
                        }
                        catch (Exception)
                        { }
                    }
                    // One-shot 60 second retry. For example, losing the link at time T starts
                    // InitializeDelayedEvent again at about T+60 s.
                    m_DelayStartTimer = new System.Timers.Timer(60 * 1000); // Reset
                    m_DelayStartTimer.AutoReset = false;
                    m_DelayStartTimer.Elapsed += OnHydrogenDelayedStartTimer;
                    m_DelayStartTimer.Start();
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception calling OnHydrogenWatchDogTimer , ex= {0}", ex.Message);
            }
        }

        /// <summary>
        /// Disposes and nulls the one-shot start timer before starting, so InitializeDelayedEvent
        /// and the watchdog see no pending timer and can create a fresh one.
        /// </summary>
        private void OnHydrogenDelayedStartTimer(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (m_DelayStartTimer != null)
            {
                m_DelayStartTimer.Stop();
                m_DelayStartTimer.Dispose();
                m_DelayStartTimer = null;
            }

            InitializeDelayedEvent();
        }

        /// <summary>
        /// Tears down the one-shot reboot timer first, so a new reboot request made later can
        /// create a new one.
        /// </summary>
        private void Delay_RebootTimer_Elapsed(Object sender, ElapsedEventArgs e)
        {
            m_RebootTimer.Stop();
            m_RebootTimer.Dispose();
            m_RebootTimer = null;

            // The save request is cleared before saving, so it runs once for each reboot request.
            if (m_bSaveSkypeSettings)
            {
                m_bSaveSkypeSettings = false;
                SaveSkypeSettingsLog();
            }

            // Clears MSG and notifies the hub before restarting, so the reboot is reported while
            // the connection still exists.
            SetHydrogenString("MSG", "");
            _HydrogenMgr.SendNotification(NotificationType.Informational, "Device is rebooting");
            // Restart is skipped while an XiO upgrade is running, so the upgrade process is not
            // cut off mid-install.
            if (!_bStartedXiOUpgradeProcess)
                Restart();
            else
                DbgTrace.TraceAlways("Reboot is request but in process of doing an XiO update. So don't reboot and let the upgrade process reboot the device.");
        }

        /// <summary>
        /// Publishes placeholder values (Online "0", single spaces for text), builds the device
        /// model, schedules the first start after 120 seconds, hooks the signal events, checks for
        /// a pending firmware upgrade and sets AdminDesktopActive.
        /// </summary>
        public override void Initialize()
        {
            SetHydrogenString("Online", "0");
            SetHydrogenString("MSG", " ");
            SetHydrogenString("DeviceState", " ");
            SetHydrogenString("FCSResponse", " ");
            // Every nested object, down to the coordinated-meeting audio, video and whiteboard
            // settings and the default devices, is created here, so later updates can assign
            // fields directly.
            m_HDevice = new Crestron.Device.Models.Device();
            m_HDevice.DeviceInfo = new DeviceInfo();
            m_HDevice.CameraAccessory = new Crestron.Utilities.Models.CameraAccessory();
            m_HDevice.UiUserProject = new UiUserProject();
            m_HDevice.IpTable = new IpTable();
            m_HDevice.MtrStatus = new Crestron.Utilities.Models.ObjectComponents.MtrStatus.MtrStatus();
            m_HDevice.UCEngine = new Crestron.Utilities.Models.ObjectComponents.UCEngine.UCEngine();
            m_HDevice.AutoUpdateMaster = new AutoUpdateMaster();
            m_HDevice.LogitechSync = new Crestron.Utilities.Models.ObjectComponents.LogitechSync.LogitechSync();
            m_HDevice.UcPresentationBox = new Crestron.Utilities.Models.ObjectComponents.UcPresentationBox.UcPresentationBox();
            m_HDevice.DeviceCapabilities = new DeviceCapabilities();
            m_HDevice.MtrCurrentState = new Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.MtrCurrentState();
            m_HDevice.ChildDevices = new Crestron.Utilities.Models.ObjectComponents.ChildDevices.ChildDevices();
            
            m_HDevice.MtrCurrentState.Settings = new Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings();
            m_HDevice.MtrCurrentState.Settings.CoordinatedMeetings = new Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.CoordinatedMeetings.CoordinatedMeetings();
            m_HDevice.MtrCurrentState.Settings.CoordinatedMeetings.Settings = new Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.CoordinatedMeetings.Settings();
            m_HDevice.MtrCurrentState.Settings.CoordinatedMeetings.Settings.Audio = new Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.CoordinatedMeetings.Audio();
            m_HDevice.MtrCurrentState.Settings.CoordinatedMeetings.Settings.Video = new Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.CoordinatedMeetings.Video();
            m_HDevice.MtrCurrentState.Settings.CoordinatedMeetings.Settings.Whiteboard = new Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.CoordinatedMeetings.Whiteboard();
            // TrustedAccounts starts as an empty list rather than null.
            m_HDevice.MtrCurrentState.Settings.CoordinatedMeetings.TrustedAccounts = new List<string>();
            
            m_HDevice.MtrCurrentState.Devices = new Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Devices.Devices();
            m_HDevice.MtrCurrentState.Devices.DefaultCommunicationMicrophone = new Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Devices.DefaultCommunicationMicrophone();
            m_HDevice.MtrCurrentState.Devices.DefaultCommunicationSpeaker = new Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Devices.DefaultCommunicationSpeaker();
            m_HDevice.MtrCurrentState.Devices.DefaultSpeaker = new Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Devices.DefaultSpeaker();

            // Runs after the model objects exist, since it works on m_HDevice.
            InitDeviceModelDetails();

            // The first start waits 120 seconds, while later restarts from the watchdog or a
            // missing MAC wait 60.
            m_DelayStartTimer = new System.Timers.Timer(120 * 1000);
            m_DelayStartTimer.AutoReset = false;
            m_DelayStartTimer.Elapsed += OnHydrogenDelayedStartTimer;
            m_DelayStartTimer.Start();

            // Events
            HydrogenDeviceAnalog += OnCrestronHydrogenDeviceManager_HydrogenDeviceAnalog;
            HydrogenDeviceDigital += OnCrestronHydrogenDeviceManager_HydrogenDeviceDigital;
            HydrogenDeviceSerial += OnCrestronHydrogenDeviceManager_HydrogenDeviceSerial;

            // Runs after the timer is armed but long before it fires, so a pending firmware
            // upgrade is handled before the hub connection starts.
            CheckForPendingFirmwareUpgrade();
            string userName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            DbgTrace.TraceAlways("[SlaveHydrogen][Initialize] Logon User Name = " + userName);
            // Case-insensitive substring tests on the logon name. For example, a name such as
            // "PC\Admin" matches none of the three, so AdminDesktopActive becomes true; any match
            // makes it false.
            bSkype = (0 <= userName.IndexOf("Skype", StringComparison.CurrentCultureIgnoreCase));
            bCrestUC = (0 <= userName.IndexOf("CrestUC", StringComparison.CurrentCultureIgnoreCase));
            bZoomRooms = (0 <= userName.IndexOf("ZoomRooms", StringComparison.CurrentCultureIgnoreCase));
            if (true == bSkype || true == bCrestUC || true == bZoomRooms)
            {
                m_HDevice.UCEngine.AdminDesktopActive = false;
                DbgTrace.TraceAlways("[SlaveHydrogen][Initialize] AdminDesktopActive is set to false");
            }
            else
            {
                m_HDevice.UCEngine.AdminDesktopActive = true;
                DbgTrace.TraceAlways("[SlaveHydrogen][Initialize] AdminDesktopActive is set to true");
            }

        }

        /// <summary>
        /// Builds a separate device holding fixed settings and passes it to MtrCurrentStateChange.
        /// m_HDevice is not touched. Where a flag is set twice, the later assignment (true) is the
        /// one passed on.
        /// </summary>
        private void SetMtrCurrentStateTestOnly()
        {
            Crestron.Device.Models.Device m_HTestDevice = new Crestron.Device.Models.Device();
            m_HTestDevice.MtrCurrentState = new Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.MtrCurrentState();
            bool bTrue = true;
            m_HTestDevice.MtrCurrentState.Settings = new Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings();
            m_HTestDevice.MtrCurrentState.Settings.AllowSendLogs = bTrue;
            m_HTestDevice.MtrCurrentState.Settings.ByomAutoAcceptEnabled = bTrue;
            m_HTestDevice.MtrCurrentState.Settings.Theme = "Blue background";
            m_HTestDevice.MtrCurrentState.Settings.AllowSendLogs = bTrue;
            m_HTestDevice.MtrCurrentState.Settings.ContentCameraInverted = bTrue;
            m_HTestDevice.MtrCurrentState.Settings.ContentCameraEnhancementEnabled = bTrue;
            m_HTestDevice.MtrCurrentState.Settings.ContentCameraId = "USB\\VID_046D&amp;PID_0843&amp;MI_00\\7&amp;17446CF2&amp;0&amp;0000";
            m_HTestDevice.MtrCurrentState.Settings.DuplicateIngestDefault = bTrue;
            m_HTestDevice.MtrCurrentState.Settings.DisplayOrder = 1;
            m_HTestDevice.MtrCurrentState.Settings.NoOfFrontOfRoomDisplays = 1;
            m_HTestDevice.MtrCurrentState.Settings.BluetoothAdvertisementEnabled = bTrue;
            m_HTestDevice.MtrCurrentState.Settings.HideMeetingNames = bTrue;
            m_HTestDevice.MtrCurrentState.Settings.AutoExitMeetingEnabled = bTrue;
            m_HTestDevice.MtrCurrentState.Settings.AutoScreenShare = bTrue;
            m_HTestDevice.MtrCurrentState.Settings.AudioRenderDefaultDeviceVolume = 50;
            m_HTestDevice.MtrCurrentState.Settings.AudioRenderCommunicationDeviceVolume = 50;
            m_HTestDevice.MtrCurrentState.Settings.AudioCaptureCommunicationsDevice = "Microsoft LifeChat LX-6000";
            m_HTestDevice.MtrCurrentState.Settings.AudioRenderCommunicationsDevice = "Realtek High Definition Audio";
            m_HTestDevice.MtrCurrentState.Settings.AudioRenderDefaultDevice = "Polycom CX5100";
            m_HTestDevice.MtrCurrentState.Settings.ModernAuthExchangeEnabled = bTrue;
            m_HTestDevice.MtrCurrentState.Settings.ThirdPartyMeetingEmail = "guest.user@mail.example";
            m_HTestDevice.MtrCurrentState.Settings.ThirdPartyMeetingGuestName = "ThirdPName";
            m_HTestDevice.MtrCurrentState.Settings.UseThirdPartyMeetingGuestInfo = bTrue;
            m_HTestDevice.MtrCurrentState.Settings.WebexMeetingsEnabled = bTrue;
            m_HTestDevice.MtrCurrentState.Settings.IsTeamsDefaultClient = bTrue;
            m_HTestDevice.MtrCurrentState.Settings.TeamsMeetingsEnabled = bTrue;
            m_HTestDevice.MtrCurrentState.Settings.DisableTacCommunication = bTrue;
            m_HTestDevice.MtrCurrentState.Settings.CoordinatedMeetings = new Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.CoordinatedMeetings.CoordinatedMeetings();
            m_HTestDevice.MtrCurrentState.Settings.CoordinatedMeetings.Settings = new Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.CoordinatedMeetings.Settings();
            m_HTestDevice.MtrCurrentState.Settings.CoordinatedMeetings.Settings.Audio = new Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.CoordinatedMeetings.Audio();
            m_HTestDevice.MtrCurrentState.Settings.CoordinatedMeetings.Settings.Video = new Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.CoordinatedMeetings.Video();
            m_HTestDevice.MtrCurrentState.Settings.CoordinatedMeetings.Settings.Whiteboard = new Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.CoordinatedMeetings.Whiteboard();
            m_HTestDevice.MtrCurrentState.Settings.CoordinatedMeetings.Settings.Audio.Default = false;
            m_HTestDevice.MtrCurrentState.Settings.CoordinatedMeetings.Settings.Audio.Enabled = false;
            m_HTestDevice.MtrCurrentState.Settings.CoordinatedMeetings.Settings.Audio.Default = bTrue;
            m_HTestDevice.MtrCurrentState.Settings.CoordinatedMeetings.Settings.Audio.Enabled = bTrue;
            m_HTestDevice.MtrCurrentState.Settings.CoordinatedMeetings.Settings.Video.Default = false;
            m_HTestDevice.MtrCurrentState.Settings.CoordinatedMeetings.Settings.Video.Enabled = false;
            m_HTestDevice.MtrCurrentState.Settings.CoordinatedMeetings.Settings.Video.Default = bTrue;
            m_HTestDevice.MtrCurrentState.Settings.CoordinatedMeetings.Settings.Video.Enabled = bTrue;
            m_HTestDevice.MtrCurrentState.Settings.CoordinatedMeetings.Settings.Whiteboard.Default = false;
            m_HTestDevice.MtrCurrentState.Settings.CoordinatedMeetings.Settings.Whiteboard.Enabled = false;
            m_HTestDevice.MtrCurrentState.Settings.CoordinatedMeetings.Settings.Whiteboard.Default = bTrue;
            m_HTestDevice.MtrCurrentState.Settings.CoordinatedMeetings.Settings.Whiteboard.Enabled = bTrue;
            MtrCurrentStateChange(m_HTestDevice);
        }

        /// <summary>
        /// Start sequence: read details, set the cid, refresh the BIOS and pack versions, require a
        /// usable MAC, replace any existing manager, notify the firmware, attach handlers, then
        /// schedule registration. Any exception is logged; while no manager exists, another
        /// attempt is scheduled 60 seconds later.
        /// </summary>
        private void InitializeDelayedEvent()
        {
            // A fresh details object is read on every attempt, so the cid, MAC and serial number
            // reflect the current machine state.
            try
            {
                DbgTrace.TraceAlways("Starting Hydrogen Mgr.");
                _CCSHydrogenDetails = new Crestron.UtsSlaveMgr.Slaves.Hydrogen.CCSHydrogenDetails();
                _CCSHydrogenDetails.GetDetails();
                m_HDevice.cid = _CCSHydrogenDetails.Cid;
                DbgTrace.TraceAlways("Hydrogen Slave CID=" + _CCSHydrogenDetails.Cid);
                DbgTrace.TraceAlways("Hydrogen Slave Mac=" + _CCSHydrogenDetails.MacAddress);
                DbgTrace.TraceAlways("Hydrogen Slave SerialNumber=" + _CCSHydrogenDetails.SerialNumber);
                // Looks up the entry named "BIOS Version", so the list keeps a single entry for
                // it: it is added on the first pass and its version is overwritten on later
                // passes. SystemVersions.Components must already exist.
                Crestron.Component.Models.Component systemBiosVersionComponent = m_HDevice.SystemVersions.Components.Find(
                      delegate (Crestron.Component.Models.Component x)
                      {
                          return x.Name == "BIOS Version";
                      }
                    );
                if (systemBiosVersionComponent == null)
                {
                    Crestron.Component.Models.Component component = new Crestron.Component.Models.Component();
                    component.Name = "BIOS Version";
                    component.Version = _CCSHydrogenDetails.GetBIOSVersion();
                    m_HDevice.SystemVersions.Components.Add(component);
                    DbgTrace.TraceAlways("Hydrogen Slave BIOSVersion=" + component.Version);
                }
                else
                {
                    systemBiosVersionComponent.Version = _CCSHydrogenDetails.GetBIOSVersion();
                }
                
                SetupPackVersion();

                // A MAC of length 0 or 1 counts as not yet available. The method retries in 60
                // seconds and returns before any manager is created, so the existing manager, if
                // any, stays in place.
                if (_CCSHydrogenDetails.MacAddress.Length <= 1)
                {
                    DbgTrace.TraceAlways("Waiting on a valid MAC for Hydrogen Mgr");
                    if (m_DelayStartTimer != null)
                    {
                        try
                        {
                            m_DelayStartTimer.Elapsed -= OnHydrogenDelayedStartTimer;
                            m_DelayStartTimer.Stop();
                            m_DelayStartTimer = null;
                        }
                        catch(Exception ex)
                        {
                            DbgTrace.TraceAlways("Exception calling InitializeDelayedEvent [Checking for valid MAC], ex= {0}", ex.Message);
                        }
                    }

                    m_DelayStartTimer = new System.Timers.Timer(60 * 1000); // Reset
                    m_DelayStartTimer.AutoReset = false;
                    m_DelayStartTimer.Elapsed += OnHydrogenDelayedStartTimer;
                    m_DelayStartTimer.Start();

                    return;// Don't go any further;
                }
        
                // Handlers are detached before Dispose, so the old manager cannot call back into
                // this instance. The two second sleep blocks the timer thread between disposing
                // the old manager and creating the new one.
                if (_HydrogenMgr != null)
                {
                    _HydrogenMgr.FSCRegistrationStatusEvent -= OnHydrogenMgr_FSCRegistrationStatusEvent;
                    _HydrogenMgr.HydrogenDeviceUpdateEvent -= OnHydrogenMgr_HydrogenDeviceUpdateEvent;
                    _HydrogenMgr.HydrogenConnectionStatusEvent -= _HydrogenMgr_HydrogenConnectionStatusEvent;
                    _HydrogenMgr.Dispose();
                    System.Threading.Thread.Sleep(2000);
                    _HydrogenMgr = null;
                }
                 // Initialize runs before the handlers are attached, so any event the new manager
                 // raises during Initialize does not reach the handlers here.
                 _HydrogenMgr = new HydrogenMgr(_CCSHydrogenDetails);
                 _HydrogenMgr.Initialize();

                if (m_ipcServer != null)
                {
                    DbgTrace.TraceAlways("Hydrogen Slave Notify firmware to sync with slave=" + m_slaveType.ToString());
                    // The sync request goes out only when the firmware side is connected;
                    // otherwise nothing is sent here.
                    if(m_ipcServer.FirmwareConnected())
                        m_ipcServer.OnSlaveUpdateRequest(m_slaveType);
                }

                _HydrogenMgr.FSCRegistrationStatusEvent += OnHydrogenMgr_FSCRegistrationStatusEvent;
                _HydrogenMgr.HydrogenDeviceUpdateEvent += OnHydrogenMgr_HydrogenDeviceUpdateEvent;
                _HydrogenMgr.HydrogenConnectionStatusEvent += _HydrogenMgr_HydrogenConnectionStatusEvent;
                // Registration runs as a separate one-shot 120 seconds after the manager starts.
                // For example, a first start at T+120 s leads to registration at about T+240 s.
                m_DelayRegisterTimer = new System.Timers.Timer(120 * 1000);
                m_DelayRegisterTimer.AutoReset = false;
                m_DelayRegisterTimer.Elapsed += OnDelayRegisterTimer_Elapsed;
                m_DelayRegisterTimer.Start();
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Exception SlaveXiO InitializeDelayedEvent, err={0}.", e.Message);
                // A retry is scheduled only when no manager exists. If the exception happened
                // after the new manager was created, no further start attempt is scheduled from
                // here, and the watchdog handles later disconnects.
                if (_HydrogenMgr == null)
                {
                    if (m_DelayStartTimer != null)
                    {
                        m_DelayStartTimer.Elapsed -= OnHydrogenDelayedStartTimer;
                        m_DelayStartTimer.Stop();
                    }
                    // Same 60 second one-shot retry as the MAC branch, re-entering through
                    // OnHydrogenDelayedStartTimer.
                    m_DelayStartTimer = new System.Timers.Timer(60 * 1000); // Reset
                    m_DelayStartTimer.AutoReset = false;
                    m_DelayStartTimer.Elapsed += OnHydrogenDelayedStartTimer;
                    m_DelayStartTimer.Start();
                }
            }
        }

    }
}
