/*
 * Keeps a shared device model, m_HDevice, in step with the Hydrogen manager by reacting to two
 * kinds of asynchronous input. Download-completion callbacks read a fetched project or firmware
 * hash. They retry failed fetches through DelayHttpDownload and start the real file download only
 * when the hash or version differs. Connection and registration events from _HydrogenMgr set
 * _bConnected, publish status strings through SetHydrogenString, and arm the one-shot
 * m_DelayStartTimer, which later calls OnHydrogenDelayedStartTimer. SendDigital, SendAnalog and
 * SendSerial write incoming joins into the model and push updates only while _bConnected is true
 * and _HydrogenMgr is not null; otherwise the values wait for the full SendDetails made on the
 * next Connected event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Management.Automation;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Timers;
using System.Windows.Forms;
using Crestron.Environs;
using Crestron.UtsSlaveMgr.Slaves.Hydrogen;
using Crestron.Utilities;
using Crestron.Utilities.ErrorLogMgr;
using Crestron.Utilities.Models.ObjectComponents.BoardAccessory;
using Net.IOTHUB.Enums;
using Net.IOTHUB.Hydrogen;
using Net.IOTHUB.Hydrogen.Enums;
using Net.IOTHUB.Hydrogen.Events;
using Newtonsoft.Json;
using Crestron.Device.Models;
using Crestron.Net.Utils;

namespace Crestron.UtsSlaveMgr
{
	//==========================================================================================
	//
	// Class: Hydrogen Slave
	//
	/// <summary>
	/// This is the class for the Hydrogen Slave
	/// </summary>
	//==========================================================================================
	internal partial class SlaveHydrogen : SlaveServerBase
	{

        /// <summary>
        /// Completion callback for the project hash download. On failure it passes itself back to
        /// DelayHttpDownload, so every retry comes back through this same method. On success it
        /// compares the fetched hash with _CurrentProjectHash and, when they differ, starts the
        /// project file download named in _ManifestRootObject.
        /// </summary>
        private void DownloadHashFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            DbgTrace.TraceAlways("[Project install]-In DownloadHashFileCompleted");

            try
            {
                if (e.Error != null)
                {
                    DbgTrace.TraceAlways("[Project install]-Error downloading Project hash file err = " + e.Error.Message);

                    // The counter is checked before it is incremented, so a retry is scheduled for
                    // every value from 0 up to and including MaxFirmwareDownloadTrys. If that
                    // limit were 3, four retries run, and the fifth failure resets the counter to
                    // 0 and stops.
                    if (_DownloadProjectHashRetryCounter <= MaxFirmwareDownloadTrys)
                    {
                        _DownloadProjectHashRetryCounter++;
                        DbgTrace.TraceAlways("[Project install]-Retry downloading Project hash Retry Count=[" + _DownloadProjectHashRetryCounter.ToString() + "]");

                        _DownloaderProjectClient.DelayHttpDownload(_updateProjectHashUrl, _ProjectHastFile, DownloadHashFileCompleted, DownloadProjectHashProgressChanged);
                    }
                    else
                    {
                        DbgTrace.TraceAlways("[Project install]-Finish trying to downloading project hash Retry Count=[" + _DownloadProjectHashRetryCounter.ToString() + "]");
                        // Resetting to zero gives a later, separately started hash download a full
                        // set of retries again.
                        _DownloadProjectHashRetryCounter = 0;
                    }

                }
                else
                {
                    // The whole file text, including any trailing newline, becomes the stored
                    // hash. It is stored before the comparison, so the model holds the fetched
                    // value whether or not a download follows.
                    m_HDevice.UiUserProject.ProjectFileHash = System.IO.File.ReadAllText(_ProjectHastFile);
                    DbgTrace.TraceAlways("[Project install]-DownLoaded Hash file Finish Hash=[" + m_HDevice.UiUserProject.ProjectFileHash + "]");

                    // Plain string inequality is case- and whitespace-sensitive, so any difference
                    // in the text, even a trailing line break, triggers a new project download.
                    if (_CurrentProjectHash != m_HDevice.UiUserProject.ProjectFileHash)
                    {
                        DbgTrace.TraceAlways("[Project install]-Different Hash Value. So will download new project");
                        if (_ManifestRootObject != null)
                        {
                            // Takes the first manifest entry whose FileType is exactly "project".
                            // With no manifest or no such entry, the mismatch is logged and
                            // nothing is downloaded.
                            FilesToUpdate device = _ManifestRootObject.FilesToUpdate.Find(x => x.FileType == "project");
                            if (device != null)
                            {
                                DbgTrace.TraceAlways("[Project install]-Project URL = " + device.FileUrl);
                                // The last '/'-separated segment of the URL becomes the local file
                                // name, e.g. "files/rooms/conf.zip" gives "conf.zip"; a URL ending
                                // in '/' gives an empty name.
                                var split = (device.FileUrl.Split('/'));

                                DownloadProjectFile(device.FileUrl, split[split.Length - 1]);
                            }
                        }

                    }
                    else
                    {
                        DbgTrace.TraceAlways("[Project install]-Project Hash are the same do nothing");
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures while reading the file or starting the download end here, and no retry
                // is scheduled from this path.
                DbgTrace.TraceAlways("[Project install]-Exception on DownloadHashFileCompleted, err=" + ex.ToString());
            }

        }
        /// <summary>
        /// Firmware counterpart of DownloadHashFileCompleted, with the same retry chain through
        /// DelayHttpDownload. On success it normalizes the fetched text into a version string and
        /// downloads new firmware only when versionCompare ranks it above the device's current
        /// version.
        /// </summary>
        private void DownloadFirmwareHashFileCompleted(object sender, AsyncCompletedEventArgs e)
        {

            try
            {
                DbgTrace.TraceAlways("[Firmware Upgrade]-In DownloadFirmwareHashFileCompleted");
                if (e.Error != null)
                {
                    DbgTrace.TraceAlways("[Firmware Upgrade]-Error downloading Firmware hash file err = " + e.Error.Message);

                    // Same check-then-increment rule as the project hash, giving
                    // MaxFirmwareDownloadTrys plus one retries before the counter resets.
                    if (_DownloadFirmwareHashRetryCounter <= MaxFirmwareDownloadTrys)
                    {
                        _DownloadFirmwareHashRetryCounter++;
                        DbgTrace.TraceAlways("[Firmware Upgrade]-Retry downloading Firmware hash Retry Count=[" + _DownloadFirmwareHashRetryCounter.ToString() + "]");
                        _DownloaderFirmwareClient.DelayHttpDownload(_updateFirmwareHashUrl, _FirmwareHashFile, DownloadFirmwareHashFileCompleted, DownloadFirmwareHashProgressChanged);
                    }
                    else
                    {
                        DbgTrace.TraceAlways("[Firmware Upgrade]-Finish trying to downloading firmware hash Retry Count=[" + _DownloadFirmwareHashRetryCounter.ToString() + "]");
                        _DownloadFirmwareHashRetryCounter = 0;
                    }

                }
                else
                {
                    // The text is upper-cased, passed through StripAlpha and stripped of hyphens,
                    // in that order, before comparison. The device version is compared as stored,
                    // without this normalization.
                    string strDownloadedFirmHash = System.IO.File.ReadAllText(_FirmwareHashFile);

                    strDownloadedFirmHash = strDownloadedFirmHash.ToUpper();

                    strDownloadedFirmHash = StripAlpha(strDownloadedFirmHash);

                    strDownloadedFirmHash = strDownloadedFirmHash.Replace("-", "");

                    DbgTrace.TraceAlways("[Firmware Upgrade]-Compare version  Device version=[" + m_HDevice.DeviceInfo.DeviceVersion + "]  Upgrade version=[" + strDownloadedFirmHash + "]");
                    // Only a positive result starts a download; equal or lower versions fall to
                    // the else branch.
                    if (versionCompare(strDownloadedFirmHash, m_HDevice.DeviceInfo.DeviceVersion) > 0)
                    {
                        if (_ManifestRootObject != null)
                        {
                            FilesToUpdate device = _ManifestRootObject.FilesToUpdate.Find(x => x.FileType == "firmware");
                            if (device != null)
                            {

                                DbgTrace.TraceAlways("[Firmware Upgrade]-Firmware URL = " + device.FileUrl);

                                // Unlike the project file, firmware is always saved under
                                // DEFAULT_UPGRADE_FILE rather than a name taken from its URL.
                                DownloadFirmwareFile(device.FileUrl, DEFAULT_UPGRADE_FILE);
                            }
                        }
                    }
                    else
                    {
                        DbgTrace.TraceAlways("[Firmware Upgrade]-Firmware Upgrade not needed ");
                        // If CRESTRON_USB_UPDATE is not set, GetEnvironmentVariable returns null
                        // and the concatenation yields just "\ManifestFirmware.json", a path at
                        // the root of the current drive.
                        string usbDriveLetter = Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE");
                        usbDriveLetter += "\\ManifestFirmware.json";

                        // The manifest file is removed only when no upgrade is needed; when an
                        // upgrade download starts, it is left in place.
                        if (System.IO.File.Exists(usbDriveLetter))
                        {
                            DbgTrace.TraceAlways("[Firmware Upgrade]-Deleting ManifestFirmware.json File");
                            System.IO.File.Delete(usbDriveLetter);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Only the message is logged here, so no stack trace is kept, unlike the project
                // callback, which logs ex.ToString().
                DbgTrace.TraceAlways("[Firmware Upgrade]-Exception on DownloadFirmwareHashFileCompleted, err=" + ex.Message);
            }

        }


        /// <summary>
        /// Handles connection-state changes from _HydrogenMgr. Connected marks the slave online,
        /// publishes the manager's settings, fills and sends the whole model, and cancels any
        /// pending delayed start. Each of the four other handled states marks it offline, blanks
        /// IOTUrl and DFind, and replaces m_DelayStartTimer with a new one-shot timer so
        /// OnHydrogenDelayedStartTimer restarts Hydrogen later. Unlisted statuses change nothing.
        /// </summary>
        private void _HydrogenMgr_HydrogenConnectionStatusEvent(object sender, HydrogenConnectStatusEventArgs e)
		{
			try
			{
				switch (e.Status)
				{
					case HydrogenConnectionStatus.Connected:
						DbgTrace.TraceAlways("Connected to hydrogen and now sending Device state.");
						// Every join handler below checks this flag before pushing to the manager,
						// so from here on model changes are sent as they arrive.
						_bConnected = true;
						SetHydrogenString("Online", "1");
						// Both manager intervals are multiplied by 60 before publishing, so a
						// value of 5 is published as "300".
						SetHydrogenString("IoTHeartbeatInterval", (_HydrogenMgr.IoTHeartbeatInterval * 60).ToString());
						SetHydrogenString("IOTUrl", _HydrogenMgr.IoTHubUri);
						SetHydrogenString("HttpsRegistrationRetryInterval", (_HydrogenMgr.HttpsRegistrationRetryInterval * 60).ToString());
						// Local time is formatted as month/day/year with a 24-hour clock, with no
						// leading zeros on month and day.
						SetHydrogenString("LastIOTconnectTime", string.Format("{0:M/d/yyyy HH:mm:ss}", System.DateTime.Now));
						SetHydrogenString("CurrentStateMachine", "HYDRGN_STATES_HEART_BEAT_LOOP");

						// FillDeviceModelDetails and the camera mode choice below run before
						// SendDetails, so the single full send made on connecting already carries
						// them.
						FillDeviceModelDetails();


						//CameraAccessory.AutoZoom
						string sName = (m_HDevice.CameraAccessory as Crestron.Utilities.Models.ObjectComponents.CameraAccessory.CameraAccessory_2_0_1)?.CameraName ?? string.Empty;
                        // If CameraAccessory is not a CameraAccessory_2_0_1 or CameraName is
                        // null, the name is treated as blank, and SendDetails and the
                        // delayed-start cleanup below still run for this connection.
                        if(sName.Length > 0)
                        {
                            // Upper-casing makes the "HUDDLY" match case-insensitive; any other
                            // non-blank camera name selects the UCEngine mode.
                            sName = sName.ToUpper();
                            if(sName.Contains("HUDDLY"))
                            {
                                m_HDevice.CameraAccessory.AutoZoomMode = Huddly_AutoZoom_Mode;
                                DbgTrace.TraceError("[Sending Device state]CameraAccessory.AutoZoomMode to Huddly_AutoZoom_Mode");
                            }
                            else
                            {
                                m_HDevice.CameraAccessory.AutoZoomMode = UCEngine_AutoZoom_Mode;
                                DbgTrace.TraceError("[Sending Device state]CameraAccessory.AutoZoomMode to UCEngine_AutoZoom_Mode");
                            }


                        }
                        else
                        {
                            DbgTrace.TraceError("[Sending Device state]CameraAccessory Name is blank");
                        }
                        

                        // This full send carries the model changes made through SendDigital,
                        // SendAnalog and SendSerial while disconnected, since those only update
                        // the model when offline.
                        _HydrogenMgr.SendDetails(m_HDevice);

						// Stopping the pending delayed start keeps OnHydrogenDelayedStartTimer
						// from restarting Hydrogen after a connection is already up. Setting the
						// field to null marks that no restart is armed.
						if (m_DelayStartTimer != null)
						{
							try
							{
								// The handler is detached before Stop so the old timer cannot call
								// OnHydrogenDelayedStartTimer after it is dropped; the same three
								// steps repeat in each case below.
								m_DelayStartTimer.Elapsed -= OnHydrogenDelayedStartTimer;
								m_DelayStartTimer.Stop();
								m_DelayStartTimer = null;
							}
							catch (System.Exception eEx)
							{
								DbgTrace.TraceAlways("Exception calling _HydrogenMgr_HydrogenConnectionStatusEvent [Net.IOTHUB.Hydrogen.Enums.HydrogenConnectionStatus.Disconnect], ex= {0}", eEx.Message);
							}
						}
						break;
					case HydrogenConnectionStatus.Disconnected_Retrying:
						DbgTrace.TraceAlways("Disconnected_Retrying from Hydrogen and Azure Client is retrying to connect.");
						_bConnected = false;
						SetHydrogenString("Online", "0");
						SetHydrogenString("CurrentStateMachine", "HYDRGN_STATES_IDLE");
						SetHydrogenString("IOTUrl", " ");
                        SetHydrogenString("DFind", string.Empty);

						if (m_DelayStartTimer != null)
						{
							try
							{
								m_DelayStartTimer.Elapsed -= OnHydrogenDelayedStartTimer;
								m_DelayStartTimer.Stop();
								m_DelayStartTimer = null;
							}
							catch (System.Exception eEx)
							{
								DbgTrace.TraceAlways("Exception calling _HydrogenMgr_HydrogenConnectionStatusEvent [Net.IOTHUB.Hydrogen.Enums.HydrogenConnectionStatus.Disconnect], ex= {0}", eEx.Message);
							}
						}
						// Set a delayed Hydrogen start
						m_DelayStartTimer = new System.Timers.Timer(20 * 60 * 1000);
						// The interval 20 * 60 * 1000 is 1,200,000 ms, i.e. 20 minutes. AutoReset
						// false makes the timer fire once, so each event arms a single restart.
						m_DelayStartTimer.AutoReset = false;
						m_DelayStartTimer.Elapsed += OnHydrogenDelayedStartTimer;
						m_DelayStartTimer.Start();
						break;
					case HydrogenConnectionStatus.Disconnect:
						DbgTrace.TraceAlways("Disconnected from Hydrogen will set a delay and retry to connect.");
						_bConnected = false;
						SetHydrogenString("Online", "0");
						SetHydrogenString("CurrentStateMachine", "HYDRGN_STATES_IDLE");
						DbgTrace.TraceAlways("Received - Disconnect from hydrogen event.");
						SetHydrogenString("IOTUrl", " ");
                        SetHydrogenString("DFind", string.Empty);
                        if (m_DelayStartTimer != null)
						{
							try
							{
								m_DelayStartTimer.Elapsed -= OnHydrogenDelayedStartTimer;
								m_DelayStartTimer.Stop();
								m_DelayStartTimer = null;
							}
							catch (System.Exception eEx)
							{
								DbgTrace.TraceAlways("Exception calling _HydrogenMgr_HydrogenConnectionStatusEvent [Net.IOTHUB.Hydrogen.Enums.HydrogenConnectionStatus.Disconnect], ex= {0}", eEx.Message);
							}
						}
						// Set a delayed Hydrogen start
						m_DelayStartTimer = new System.Timers.Timer(1 * 60 * 1000);
						// Disconnect, UnableToConnect and ReRegister all use 1 * 60 * 1000 =
						// 60,000 ms, so the restart comes after one minute instead of twenty.
						m_DelayStartTimer.AutoReset = false;
						m_DelayStartTimer.Elapsed += OnHydrogenDelayedStartTimer;
						m_DelayStartTimer.Start();
						break;
					case HydrogenConnectionStatus.UnableToConnect:
						_bConnected = false;
						// The fields are first blanked with " ", then Online and
						// CurrentStateMachine are written again. Each call goes out, and the last
						// writes leave Online "0" and CurrentStateMachine "HYDRGN_STATES_IDLE".
						SetHydrogenString("DeviceState", " ");
						SetHydrogenString("HttpsRegistrationRetryInterval", " ");
						SetHydrogenString("IoTHeartbeatInterval", " ");
						SetHydrogenString("IOTUrl", " ");
						SetHydrogenString("CurrentStateMachine", " ");
						SetHydrogenString("Online", " ");
						SetHydrogenString("Online", "0");
						SetHydrogenString("CurrentStateMachine", "HYDRGN_STATES_IDLE");
						SetHydrogenString("DFind", string.Empty);
						DbgTrace.TraceAlways("Received - Unable to Connect To Hydrogen.");

						if (m_DelayStartTimer != null)
						{
							try
							{
								m_DelayStartTimer.Elapsed -= OnHydrogenDelayedStartTimer;
								m_DelayStartTimer.Stop();
								m_DelayStartTimer = null;
							}
							catch (System.Exception eEx)
							{
								DbgTrace.TraceAlways("Exception calling _HydrogenMgr_HydrogenConnectionStatusEvent [Net.IOTHUB.Hydrogen.Enums.HydrogenConnectionStatus.UnableToConnect], ex= {0}", eEx.Message);
							}
						}
						// Set a delayed Hydrogen start
						m_DelayStartTimer = new System.Timers.Timer(1 * 60 * 1000);
						m_DelayStartTimer.AutoReset = false;
						m_DelayStartTimer.Elapsed += OnHydrogenDelayedStartTimer;
						m_DelayStartTimer.Start();
						break;
					case HydrogenConnectionStatus.ReRegister:
						_bConnected = false;
						DbgTrace.TraceAlways("Received - Re-register event [reason: missing XiO Heart Beat response].");
						// Same blanking as UnableToConnect, except that CurrentStateMachine ends
						// as an empty string rather than "HYDRGN_STATES_IDLE", and Online goes
						// straight to "0".
						SetHydrogenString("DeviceState", " ");
						SetHydrogenString("HttpsRegistrationRetryInterval", " ");
						SetHydrogenString("IoTHeartbeatInterval", " ");
						SetHydrogenString("IOTUrl", " ");
						SetHydrogenString("CurrentStateMachine", " ");
						SetHydrogenString("Online", "0");
						SetHydrogenString("CurrentStateMachine", "");
                        SetHydrogenString("DFind", string.Empty);

                        if (m_DelayStartTimer != null)
						{
							try
							{
								m_DelayStartTimer.Elapsed -= OnHydrogenDelayedStartTimer;
								m_DelayStartTimer.Stop();
								m_DelayStartTimer = null;
							}
							catch (System.Exception eEx)
							{
								DbgTrace.TraceAlways("Exception calling _HydrogenMgr_HydrogenConnectionStatusEvent [Net.IOTHUB.Hydrogen.Enums.HydrogenConnectionStatus.ReRegister], ex= {0}", eEx.Message);
							}
						}
						// Set a delayed Hydrogen start
						m_DelayStartTimer = new System.Timers.Timer(1 * 60 * 1000);
						m_DelayStartTimer.AutoReset = false;
						m_DelayStartTimer.Elapsed += OnHydrogenDelayedStartTimer;
						m_DelayStartTimer.Start();
						break;
				}
			}
			catch (System.Exception eEx2)
			{
				DbgTrace.TraceAlways("Exception calling _HydrogenMgr_HydrogenConnectionStatusEvent , ex= {0}", eEx2.Message);
			}
		}
		
		//----------------------------------------------------------
		//
		//  FSC Status changed event handler.
		//
		//
		//----------------------------------------------------------
		private void OnHydrogenMgr_FSCRegistrationStatusEvent(object sender, FCSRegisterStatusEvent e)
		{
			// DeviceState, FCSResponse and the retry interval are published for every status,
			// including statuses outside the switch, which then change nothing else.
			try
			{
				SetHydrogenString("DeviceState", e.eStatus.ToString());
				SetHydrogenString("FCSResponse", e.StatusMessage);
				SetHydrogenString("HttpsRegistrationRetryInterval", (_HydrogenMgr.HttpsRegistrationRetryInterval * 60).ToString());


                switch (e.eStatus)
                {
                    
					case global::Net.IOTHUB.FCS.DeviceRegistrationStatus.RegistrationSuccessful:
						DbgTrace.TraceAlways("SlaveXiO registration, status = {0}", e.eStatus.ToString());
						// The heartbeat interval and hub URL are published only on success; every
						// failure status below blanks them instead.
						SetHydrogenString("IoTHeartbeatInterval", (_HydrogenMgr.IoTHeartbeatInterval * 60).ToString());
						SetHydrogenString("IOTUrl", _HydrogenMgr.IoTHubUri);
						break;
					case global::Net.IOTHUB.FCS.DeviceRegistrationStatus.BlockedInIoTHub:
                    case global::Net.IOTHUB.FCS.DeviceRegistrationStatus.Duplicate_Mac:
                    case global::Net.IOTHUB.FCS.DeviceRegistrationStatus.UnsupportedDevice:
                    case global::Net.IOTHUB.FCS.DeviceRegistrationStatus.BadMacID:
					case global::Net.IOTHUB.FCS.DeviceRegistrationStatus.ThrottlingTimout:
					case global::Net.IOTHUB.FCS.DeviceRegistrationStatus.RegistrationFailed:
					case global::Net.IOTHUB.FCS.DeviceRegistrationStatus.BadCid:
					case global::Net.IOTHUB.FCS.DeviceRegistrationStatus.Device_Invalid:
					case global::Net.IOTHUB.FCS.DeviceRegistrationStatus.UnsupportedFW:
					case global::Net.IOTHUB.FCS.DeviceRegistrationStatus.FWListNotAvailable:

						// All listed failure statuses share one path: blank the heartbeat and URL,
						// and schedule a restart of the manager.
						DbgTrace.TraceAlways("SlaveXiO registration, status = {0} - {1}", e.eStatus.ToString(), e.StatusMessage);
						SetHydrogenString("IoTHeartbeatInterval", "");
						SetHydrogenString("IOTUrl", "");

						// Set a delayed start to restart hydrogen manager.
						int nDelay = _HydrogenMgr.HttpsRegistrationRetryInterval;
						// The restart fires two minutes before the manager's own retry interval:
						// 10 becomes 8, i.e. 8 * 60000 = 480,000 ms. An interval of 2 or less is
						// used unchanged.
						if (nDelay > 2)
						{
							nDelay = nDelay - 2;         //2 minutes smaller than the _HydrogenMgr.HttpsRegistrationRetryInterval
						}
						DbgTrace.TraceAlways("Resetting Hydrogen Delayed Start to = " + _HydrogenMgr.HttpsRegistrationRetryInterval.ToString());
						// The old timer is detached and stopped, and the field is then overwritten
						// by the new timer, so only one pending restart stays subscribed.
						if (m_DelayStartTimer != null)
						{
							m_DelayStartTimer.Elapsed -= OnHydrogenDelayedStartTimer;
							m_DelayStartTimer.Stop();
						}
						// nDelay is in minutes here; multiplying by 60000 converts it to
						// milliseconds.
						m_DelayStartTimer = new System.Timers.Timer(nDelay * 60000);
						m_DelayStartTimer.AutoReset = false;
						m_DelayStartTimer.Elapsed += OnHydrogenDelayedStartTimer;
						m_DelayStartTimer.Start();

						break;
				}
			}
			catch (System.Exception eEx)
			{
				DbgTrace.TraceAlways("Exception calling OnHydrogenMgr_FSCRegistrationStatusEvent , ex={0}", eEx.Message);
			}
		}
		

		//==========================================================================================
		//
		// STATE - SendDigital
		//
		/// <summary>
		/// Called to send a digital value to the Hydrogen Slave
		/// </summary>
		/// <param name="iJoinOut">JoinNumber of the Signal</param>
		/// <param name="iValue">Value being set</param>
		//==========================================================================================
		public override void SendDigital(int iJoinOut, int iValue)
		{
			// Every join follows the same pattern. A Set* helper writes the value into m_HDevice,
			// and an update goes to the manager only when _bConnected is true and _HydrogenMgr is
			// not null. When offline, the value waits in the model for the full send on
			// connection.
			try
			{
				DbgTrace.TraceAlways("[SlaveHydrogen][SendDigital] Rec Digital for Hydrogen Slave j={0} v={1} connectedStatus={2}", iJoinOut, iValue, _bConnected);
				switch ((Digital)iJoinOut)
				{
					case Digital.WIRED_ENABLE_DHCP:
					case Digital.WIFI_ENABLE_DHCP:
						// DHCP and link-loss joins both resend the whole network section through
						// SendNetworkUpdateToHydrogen.
						SetNetworkDigital(iJoinOut, iValue);
						if (_bConnected && (_HydrogenMgr != null))
						{
							_HydrogenMgr.SendNetworkUpdateToHydrogen(m_HDevice);
						}
						break;
					case Digital.WIRED_LINKLOSS:
					case Digital.WIFI_LINKLOSS:
						SetNetworkDigital(iJoinOut, iValue);
						if (_bConnected && (_HydrogenMgr != null))
						{
							_HydrogenMgr.SendNetworkUpdateToHydrogen(m_HDevice);
						}
						break;
					

					case Digital.PRIMARY_CAMERA_CONNECTED:
					case Digital.HUDDLY_CAMERA_CONNECTED:
					case Digital.HUDDLY_CAMERA_HDR_DETECTED:
					case Digital.HUDDLY_CAMERA_HDR_ENABLED:
					case Digital.HUDDLY_CAMERA_AUTODETECTED:
					case Digital.PRIMARY_CAMERA_HDR_DETECTED:
					case Digital.PRIMARY_CAMERA_HDR_ENABLED:
						// A camera update is scheduled only when SetCameraDigital reports true,
						// and it goes through SetCameraSendMsgTimer instead of a direct send.
						if (SetCameraDigital(iJoinOut, iValue))
						{
							if (_bConnected && (_HydrogenMgr != null))
							{
								SetCameraSendMsgTimer();
							}
						}
						break;

					case Digital.PROJECT_FILE_LOADED:
						// Sends the whole UiUserProject section. The project serial joins in
						// SendSerial only update the model and rely on this digital join to push
						// them.
						SetDigitUiUserProjectDetails(iJoinOut, iValue);
						if (_bConnected && (_HydrogenMgr != null))
						{
							_HydrogenMgr.SendUiUserProjectUpdateToHydrogen(m_HDevice);
						}
						break;

					case Digital.UCENGINE_DUAL_DISPLAY_SEAMLESS_SWITCHING:
					case Digital.UCENGINE_DUAL_DISPLAY_VERTICAL_STACK:
					case Digital.UCENGINE_ROUTING_SIMPLE_MODE: //add 2019/08/01
					case Digital.UCENGINE_AUTOZOOM_MODE:
						// UCEngine settings are pushed whenever connected, whether or not
						// SetUCEngineDigital changed anything, since its result is not checked.
						SetUCEngineDigital(iJoinOut, iValue);
						if (_bConnected && (_HydrogenMgr != null))
						{
							_HydrogenMgr.SendUCEngineSettingsToHydrogen(m_HDevice);
						}
						break;

					case Digital.UCPR_CB_ENABLE:
					case Digital.UCPR_CB_CONNECTED:
					case Digital.UCPR_CB_PAIRED:
					case Digital.UCPR_CB_STANDBY:
					case Digital.UCPR_CB_REBOOT:
					case Digital.UCPR_CB_ONLINE:
					case Digital.UCPR_CB_MIC_MUTE:
					case Digital.MTRS_READY_CHECK_POSSIBLE:
					case Digital.UCPR_MM_ENABLE:
					case Digital.UCPR_COHOSTDUO_ENABLE:
						// A false return from SetUCPRDigital skips the send and only logs.
						if (SetUCPRDigital(iJoinOut, iValue))
						{
							if (_bConnected && (_HydrogenMgr != null))
							{
								SetUCPRSendMsgTimer();
							}
						}
						else
						{
							DbgTrace.TraceAlways("[SlaveHydrogen][SendDigital] No Status change for UCPR");
						}
						break;

					case Digital.MTR_NOTSUPPORTED_DEVICE_WITH_MTR: //add 20170721
						// The MTR state is refreshed in the model even when offline; only the send
						// timer depends on the connection.
						SetTeamsAgentCurrentStateDetails();
						if (_bConnected && (_HydrogenMgr != null))
						{
							SetMtrCurrentStateSendMsgTimer();
						}
						break;

					case Digital.CHLD_DEVICE_LIST_CHANGE:      //add 20191210
						// When connected, SetChildDeviceListChange handles the change, but only
						// with a non-null manager. When offline, the list returned by
						// ReadDevicelist is loaded into the model directly, and an empty string
						// leaves the model unchanged.
						if (_bConnected)
						{
							if (_HydrogenMgr != null)
							{
								SetChildDeviceListChange(iJoinOut, iValue);
							}
						}
						else
						{
							DbgTrace.TraceError("[SlaveHydrogen][SendDigital] Got a Child Device List Change and not connected. Just update details to the hydrogen device object");
							string sJson = ReadDevicelist();
							DbgTrace.TraceAlwaysJson("[SlaveHydrogen][SendDigital]  ChildDevices  = " + sJson);

							if (sJson.Length > 0)
							{
								ConvertJsonToDeviceListObject(sJson);
							}
							else
							{
								DbgTrace.TraceAlwaysJson("[SlaveHydrogen][SendDigital]  ChildDevices  list is empty");
							}
						}
						break;
					// These join numbers are accepted but do nothing, the same as the default
					// case.
					case Digital.CHLD_MgrEventReq_COMPASS:
					case Digital.CHLD_MgrEventReq_DLNA_Client:
					case Digital.CHLD_MgrEventReq_HALF_FIVE:
					case Digital.CHLD_MgrEventReq_HYRDOGEN:
					case Digital.CHLD_MgrEventReq_MTR:
					case Digital.CHLD_MgrEventReq_SPARK:
						break;

                    case Digital.UPGRADE_RECEIVED_STARTUP:
                    case Digital.UPGRADE_RECEIVED_DAILY:
                        break;

					default:
						break;
				}
			}
			catch (Exception err)
			{
				DbgTrace.TraceAlways("Exception in Hydrogen Slave SendDigital err=" + err.Message);
			}
		}

		//==========================================================================================
		//
		// STATE - SendAnalog
		//
		/// <summary>
		/// Called to send a analog value to the Hydrogen Slave
		/// </summary>
		/// <param name="iJoinOut">JoinNumber of the Signal</param>
		/// <param name="iValue">Value being set</param>
		//==========================================================================================
		public override void SendAnalog(int iJoinOut, int iValue)
		{
			// Only the four camera analog joins are acted on; TraceFlag and every other join are
			// ignored.
			try
			{
				DbgTrace.TraceAlways("Rec Analog for Hydrogen Slave j={0} v={1} connectedStatus={2}", iJoinOut, iValue, _bConnected);
				switch ((Analog)iJoinOut)
				{

					case Analog.HUDDLY_ROOM_OCCUPANT_COUNT:
					case Analog.UCENGINE_AUTOZOOM_SPEED:
					case Analog.UCENGINE_AUTOZOOM_MODE:
					case Analog.HUDDLY_AUTOZOOM_MODE:

						// As with the camera digitals, a send is scheduled only if SetCameraAnalog
						// reports a change and the slave is connected.
						if (SetCameraAnalog(iJoinOut, iValue))
						{
							if (_bConnected && (_HydrogenMgr != null))
							{
								SetCameraSendMsgTimer();
							}
						}
						break;
					case Analog.TraceFlag:
						break;
					default:
						break;
				}
			}
			catch (Exception err)
			{
				DbgTrace.TraceAlways("Exception in Hydrogen Slave SendAnalog err=" + err.Message);
			}
		}

		//==========================================================================================
		//
		// STATE - SendSerial
		//
		/// <summary>
		/// Called to send a serial value to the Hydrogen Slave
		/// </summary>
		/// <param name="iJoinOut">JoinNumber of the string</param>
		/// <param name="str">String being sent</param>
		//==========================================================================================
		public override void SendSerial(int iJoinOut, string str)
		{
            // The lock serializes whole calls, including any send to the manager and
            // UploadLogFile, so a slow case delays every other serial join until it returns.
            lock (ProcessSerialLock)
            {
                try
                {

						DbgTrace.TraceAlways("Rec Serial for Hydrogen Slave j={0} v={1} connectedStatus={2}", iJoinOut, str, _bConnected);

						switch ((Serial)iJoinOut)
						{
							case Serial.WIRED_MAC_ADDRESS:
								// Each network serial join stores the value and resends the whole
								// network section; the cases differ only in the join number passed
								// to SetNetworkSerial.
								SetNetworkSerial(iJoinOut, str);
								if (_bConnected && (_HydrogenMgr != null))
								{
									_HydrogenMgr.SendNetworkUpdateToHydrogen(m_HDevice);
								}
								break;
							case Serial.WIRED_IP_ADDRESS:
								SetNetworkSerial(iJoinOut, str);
								if (_bConnected && (_HydrogenMgr != null))
								{
									_HydrogenMgr.SendNetworkUpdateToHydrogen(m_HDevice);
								}
								break;
							case Serial.WIRED_SUBNETMASK:
								SetNetworkSerial(iJoinOut, str);
								if (_bConnected && (_HydrogenMgr != null))
								{
									_HydrogenMgr.SendNetworkUpdateToHydrogen(m_HDevice);
								}
								break;
							case Serial.WIFI_MAC_ADDRESS:
								SetNetworkSerial(iJoinOut, str);
								if (_bConnected && (_HydrogenMgr != null))
								{
									_HydrogenMgr.SendNetworkUpdateToHydrogen(m_HDevice);
								}
								break;
							case Serial.WIFI_IP_ADDRESS:
								SetNetworkSerial(iJoinOut, str);
								if (_bConnected && (_HydrogenMgr != null))
								{
									_HydrogenMgr.SendNetworkUpdateToHydrogen(m_HDevice);
								}
								break;
							case Serial.HOST_NAME:
								SetNetworkSerial(iJoinOut, str);
								if (_bConnected && (_HydrogenMgr != null))
								{
									_HydrogenMgr.SendNetworkUpdateToHydrogen(m_HDevice);
								}
								break;
							case Serial.WIRED_DNS_ADDRESS:
								SetNetworkSerial(iJoinOut, str);
								if (_bConnected && (_HydrogenMgr != null))
								{
									_HydrogenMgr.SendNetworkUpdateToHydrogen(m_HDevice);
								}
								break;
							case Serial.CS_SERIAL_TSIS:
								// Nothing is sent here. The prefixed serial number is written into
								// _CCSHydrogenDetails, the SerialNumber property and the manager's
								// registration details.
								global::Net.IOTHUB.Hydrogen.HydrogenDetails details = _HydrogenMgr.HydrogenRegistrationDetails;
								_CCSHydrogenDetails.SerialNumber = SerialNumber = GetHydrogenTSISPrefix() + str;
								details.SerialNumber = SerialNumber;
								break;
							case Serial.WIFI_IPADDR2:
								SetNetworkSerial(iJoinOut, str);
								if (_bConnected && (_HydrogenMgr != null))
								{
									_HydrogenMgr.SendNetworkUpdateToHydrogen(m_HDevice);
								}
								break;

							//System Versions
							case Serial.REBOOT_POLICY:
                            // The reboot policy and version strings are stored through
                            // SetGeneralSerial and pushed as the system-versions section.
                            case Serial.EFIRMWARE_VERSION:
							case Serial.AUDIOCODE_VERSION:
								SetGeneralSerial(iJoinOut, str);
								if (_bConnected && (_HydrogenMgr != null))
								{
									_HydrogenMgr.SendSystemVersionsUpdateToHydrogen(m_HDevice);
								}
								break;

						//----------------------------------------------------------
						//Camera data
						//
						//
						//----------------------------------------------------------
						case Serial.PRIMARY_CAMERA_ID:
                            case Serial.XCAP_VERSION:
                            case Serial.SWIRLIT_VERSION:
							case Serial.TEAMS_VERSION:
							
							case Serial.BRIDGE_VERSION:
							case Serial.PRIMARY_CAMERA_NAME:
							case Serial.PRIMARY_CAMERA_FIRMWARE_VERSION:
							// Each of these joins is stored in general settings first, then
							// offered to SetCameraSerial.
							SetGeneralSerial(iJoinOut, str);

							if (SetCameraSerial(iJoinOut, str))
							{
								// _bCameraChange only ever becomes true in this method. Once it is
								// set, later camera serial joins schedule SetCameraSendMsgTimer
								// even when their own value did not change.
								if (!_bCameraChange)
								{
									_bCameraChange = true;
								}
							}

							if (_bCameraChange)
							{

								if (_bConnected && (_HydrogenMgr != null))
								{
									SetCameraSendMsgTimer();
								}
							}
							else
							{
								DbgTrace.TraceAlways("No Status change for Camera");
							}
                            
							break;


						//Project data 
						case Serial.PROJECT_USER_NAME:
                            case Serial.PROJECT_FILE_NAME:
                            case Serial.PROJECT_FILE_HASH:
                            case Serial.PROJECT_FILE_VERSION:
								// Nothing is pushed here; PROJECT_FILE_LOADED in SendDigital sends
								// the project section.
								SetSerialUiUserProjectDetails(iJoinOut, str);
								break;

							//----------------------------------------------------------
							//IPTable Status data
							// IPTableStatus
							//----------------------------------------------------------
							case Serial.IPTABLE_STATUS:
								// Same sticky-flag pattern as the camera joins, using
								// _bIPTableChange.
								if (SetSerialIPTableDetails(iJoinOut, str))
								{
									if (!_bIPTableChange)
									{
										_bIPTableChange = true;
									}
								}
								if (_bIPTableChange)
								{
									if (_bConnected && (_HydrogenMgr != null))
									{
										SetIPTableSendMsgTimer();
									}
								}
								else
								{
									DbgTrace.TraceAlways("No Change in IPTable Msg detected.");
								}

							break;

							//----------------------------------------------------------
							//MTR Status data
							// 
							//----------------------------------------------------------
							case Serial.MTR_IPADDR_1:
							case Serial.MTR_IPADDR_2:
							case Serial.MTR_IPADDR_3:
							case Serial.MTR_IPADDR_4:
							case Serial.MTR_IPADDR_5:
							case Serial.MTR_IPADDR_6:
							case Serial.MTR_IPADDR_7:
							case Serial.MTR_IPADDR_8:
								// All eight MTR address joins share _bMTRSChange, with the same
								// sticky behaviour.
								if (SetSerialMTRStatusDetails(iJoinOut, str))
								{
									if (!_bMTRSChange)
									{
										_bMTRSChange = true;
									}
								}

								if (_bMTRSChange)
								{
									if (_bConnected && (_HydrogenMgr != null))
									{
										SetMTRSSendMsgTimer();
									}
								}
								else
								{
									DbgTrace.TraceAlways("No Status change for  MTRStatus");
								}

							break;

							//----------------------------------------------------------
							//LOGITECH_SYNC
							//
							//
							//----------------------------------------------------------
							case Serial.LOGITECH_SYNC:

							// LogitechSyncDataToXio holds the last accepted value, so a repeat of
							// the same string is dropped before SetSerialLogitechSyncDetails runs.
							// A new value is recorded only when that call returns true.
							if (LogitechSyncDataToXio.CompareTo(str) != 0)
							{
								if (SetSerialLogitechSyncDetails(iJoinOut, str))
								{
									LogitechSyncDataToXio = str;
									DbgTrace.TraceError("[SlaveHydrogen]Setting delay event for Logitech Sync change");
									// Unlike most other joins, this timer is armed whether or not
									// the slave is connected.
									if (m_LogitechSyncTimer != null)
									{
										m_LogitechSyncTimer.Stop();
										m_LogitechSyncTimer.Elapsed -= OnDelayGarlanixTechSync_Elapsed;
										m_LogitechSyncTimer = null;
									}
									// Each accepted change restarts a 30-second one-shot timer. A
									// burst of changes less than 30 s apart therefore produces a
									// single OnDelayGarlanixTechSync_Elapsed after the last one.
									m_LogitechSyncTimer = new System.Timers.Timer(30 * 1000);
									m_LogitechSyncTimer.AutoReset = false;
									m_LogitechSyncTimer.Elapsed += OnDelayGarlanixTechSync_Elapsed;
									m_LogitechSyncTimer.Start();
								}
								else
								{
									DbgTrace.TraceAlways("[SlaveHydrogen] No Status change for LOGITECH SYNC");
								}
							}
							else
							{
								DbgTrace.TraceAlways("[SlaveHydrogen] No Status change in LOGITECH SYNC Msg");
							}
							break;

						//----------------------------------------------------------
						//UCPR Status data
						case Serial.UCPR_RESPONSE_FROM_RESTART_SERVICE:
							case Serial.UCPR_MIC_MUTE_STATE_FROM_UCPR:
							case Serial.MONITORING_DIAGNOSTIC_GETCALLERES:
							// UCPR serial joins act on the direct change result, with no sticky
							// flag.
							if (SetSerialUCPRDetails(iJoinOut, str))
							{
								if (_bConnected && (_HydrogenMgr != null))
								{
									SetUCPRSendMsgTimer();
								}
							}
							else
							{
								DbgTrace.TraceAlways("No Status change for UCPR");
							}
							break;

						case Serial.DIAGNOSTIC_UPLOAD_ADDRESS:  // Handle Log file gathering
							// The string is passed to UploadLogFile as the upload target, and the
							// serial lock stays held until that call returns.
							UploadLogFile(str);
							break;

							default:
								break;
						}
				}
				catch (Exception err)
				{
					DbgTrace.TraceAlways("[LogFile]-Exception in Hydrogen Slave SendSerial err=" + err.Message);
				}
			}
		}
	}
}
