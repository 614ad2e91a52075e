/*
 * Keeps this slave in step with the Hydrogen cloud service. It records installed pack versions
 * from the registry, registers the device once a delay timer fires, and routes each Hydrogen
 * update message to a per-setting handler. The shown handlers compare the incoming Device model
 * with m_HDevice, the locally held device state. They then update that state, raise digital,
 * analog or serial join events for the engine, or schedule a reboot. A failed registration sets
 * _HydrogenMgr to null, and the dispatcher's first three message branches check it before using
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.Net.Utils;
using System.Timers;
using System.Management;

using System.Timers;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Crestron.UtsSlaveMgr.Slaves;
using Crestron.UtsSlaveMgr.Slaves.Xio;

namespace Crestron.UtsSlaveMgr
{
    partial class SlaveHydrogen : SlaveServerBase
    {
        /// <summary>
        /// Adds one component per subkey of the Packs registry key to
        /// m_HDevice.SystemVersions.Components. Each component is named "&lt;subkey&gt; Pkg" and
        /// carries that subkey's Version value. For example, a subkey "Foo" holding Version "1.2"
        /// becomes component "Foo Pkg" with version "1.2". Names already in the list are skipped,
        /// so calling this more than once adds no duplicates.
        /// </summary>
        private void SetupPackVersion()
        {
            try
            {
                DbgTrace.TraceAlways(string.Format("Setup Pack Version."));
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine;
                // Opens the key read-only. If the key does not exist, OpenSubKey returns null,
                // GetSubKeyNames then throws, and the catch below logs it with nothing added.
                key = key.OpenSubKey(@"SOFTWARE\Crestron Electronics Inc.\Packs", false);

                string[] subKeys = key.GetSubKeyNames();
                foreach (var subKeyName in subKeys)
                {
                    using (Microsoft.Win32.RegistryKey subKey = key.OpenSubKey(subKeyName))
                    {
                        Crestron.Component.Models.Component Packcomp = new Crestron.Component.Models.Component();

                        // Matches on the exact composed name, so a pack already listed under
                        // "<subkey> Pkg" keeps its earlier version and is not refreshed from the
                        // registry.
                        if (m_HDevice.SystemVersions.Components.Find(x => x.Name == subKeyName + " Pkg") == null)
                        {
                            Packcomp.Name = subKeyName + " Pkg";
                            string[] subValueNames = subKey.GetValueNames();
                            // Walks every value name looking for exactly "Version" (ordinal,
                            // case-sensitive); other values under the pack key are ignored.
                            foreach (var subKeyValueName in subValueNames)
                            {
                                if (subKeyValueName == "Version")
                                {
                                    Packcomp.Version = (string)subKey.GetValue(subKeyValueName);
                                    DbgTrace.TraceAlways("Hydrogen Slave " + subKeyName + "=" + Packcomp.Version);
                                }
                            }
                            // The component is added whether or not a Version value was found, in
                            // which case its Version keeps the model's default.
                            m_HDevice.SystemVersions.Components.Add(Packcomp);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops processing of the remaining subkeys, but components already
                // added stay in the list.
                DbgTrace.TraceAlways(string.Format("Exception SetupPackVersion, err={0}.", ex.Message));
            }

            // Logged on both the normal and the exception path.
            DbgTrace.TraceAlways(string.Format("Finish Pack Version."));
        }

        /// <summary>
        /// Registration step run when the delay timer elapses. Without a serial number it re-arms a
        /// retry timer and returns without contacting Hydrogen. Otherwise it refreshes the serial
        /// from the registry, awaits RegisterDevice and checks IsRegistered. Because this is async
        /// void, the try/catch is the only place an exception, including one thrown after the
        /// await, is observed.
        /// </summary>
        private async void OnDelayRegisterTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                DbgTrace.TraceAlways($"Sending Registering details to Hydrogen.");
                DbgTrace.TraceAlways($"Hydrogen Slave CID={_CCSHydrogenDetails.Cid}");
                DbgTrace.TraceAlways($"Hydrogen Slave Mac={_CCSHydrogenDetails.MacAddress}");
                DbgTrace.TraceAlways($"Hydrogen Slave SerialNumber={_CCSHydrogenDetails.SerialNumber}");

                //Check for valid serial number
                if (_CCSHydrogenDetails.SerialNumber.Length == 0)
                {
                    DbgTrace.TraceAlways($"Cannot register device with XiO because device serial number is not valid or assign Value=[" + _CCSHydrogenDetails.SerialNumber + "]");
                    // Retry after 120000 ms (two minutes) via OnHydrogenDelayedStartTimer;
                    // AutoReset false makes it fire once, and each retry creates a new Timer in
                    // m_DelayStartTimer.
                    m_DelayStartTimer = new System.Timers.Timer(120000);
                    m_DelayStartTimer.AutoReset = false;
                    m_DelayStartTimer.Elapsed += new ElapsedEventHandler(OnHydrogenDelayedStartTimer);
                    m_DelayStartTimer.Start();
                    return;
                }
                else
                {
                    string SerialNumBuff = string.Empty;
                    SerialNumBuff = GetSerialNumberRegistry();
                    // A non-empty registry serial overrides the current one. It is written to the
                    // details object, the SerialNumber property and the manager's registration
                    // details, so all three agree before RegisterDevice reads them. An empty
                    // registry result keeps the existing serial.
                    if(SerialNumBuff.Length>0)
                    {
                        _CCSHydrogenDetails.SerialNumber=SerialNumber=_HydrogenMgr.HydrogenRegistrationDetails.SerialNumber= SerialNumBuff;
                    }
                    
                    // Awaited so that IsRegistered below reflects the outcome of this request. If
                    // _HydrogenMgr is already null, this throws and the catch logs it.
                    await _HydrogenMgr.RegisterDevice();
                }

                if (_HydrogenMgr.IsRegistered)
                {
                    DbgTrace.TraceAlways($"Sent Registering details to Hydrogen.");
                }
                else
                {
                    DbgTrace.TraceAlways($"Sent Registering details to Hydrogen, but request failed.");
                    // On failure the manager is discarded. The FullPayloadApplied, Reboot and
                    // Refresh branches of the update handler then do nothing, and no retry is
                    // scheduled here.
                    _HydrogenMgr = null;
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways(string.Format("Exception SlaveXiO OnDelayRegisterTimer_Elapsed, err={0}.", ex.Message));
            }
        }

        /// <summary>
        /// Dispatches one Hydrogen update by its message type. Only FullPayloadApplied, Reboot and
        /// Refresh require a live _HydrogenMgr; the other branches run without it. Payloads are
        /// cast with "as", so a payload of another type reaches the handler as null. Any exception
        /// from a handler is caught and logged here.
        /// </summary>
        private void OnHydrogenMgr_HydrogenDeviceUpdateEvent(object sender, global::Net.IOTHUB.Hydrogen.Events.HydrogenDeviceUpdateEventArgs e)
        {
            try
            {
                DbgTrace.TraceAlways($"HydrogenMgr request, type={e.Type.ToString()}.");

                switch (e.Type)
                {
                    case global::Net.IOTHUB.Hydrogen.Enums.MessageType.FullPayloadApplied:
                        if (_HydrogenMgr != null)
                        {
                            DbgTrace.TraceAlways($"HydrogenMgr sending get Device State request.");
                            // After Hydrogen reports a full payload applied, the device asks back
                            // for its state.
                            _HydrogenMgr.GetDeviceState();
                        }
                        break;
                    case global::Net.IOTHUB.Hydrogen.Enums.MessageType.Reboot:
                        if (_HydrogenMgr != null)
                        {
                            DbgTrace.TraceAlways($"Reboot request by Hydrogen.");
                            // The reboot is delayed rather than immediate.
                            DelayReboot();
                        }
                        break;
                    case global::Net.IOTHUB.Hydrogen.Enums.MessageType.Refresh:
                        if (_HydrogenMgr != null)
                        {
                            DbgTrace.TraceAlways($"Hydrogen request refresh command.");
                            // Before sending details, the camera name chooses the auto-zoom mode.
                            // The name is upper-cased and checked for "HUDDLY", so "Huddly IQ"
                            // becomes "HUDDLY IQ" and selects Huddly_AutoZoom_Mode; any other
                            // non-empty name selects UCEngine_AutoZoom_Mode. A null or empty name
                            // leaves the mode unchanged, but details are still sent.
                            string CameraAccessoryName = m_HDevice.CameraAccessory.CameraName ?? string.Empty;

                            if (CameraAccessoryName.Length > 0)
                            {
                                CameraAccessoryName = CameraAccessoryName.ToUpper();
                                if (CameraAccessoryName.Contains("HUDDLY"))
                                {
                                    m_HDevice.CameraAccessory.AutoZoomMode = Huddly_AutoZoom_Mode;
                                    DbgTrace.TraceError("[Hydrogen request refresh]CameraAccessory.AutoZoomMode to Huddly_AutoZoom_Mode");
                                }
                                else
                                {
                                    m_HDevice.CameraAccessory.AutoZoomMode = UCEngine_AutoZoom_Mode;
                                    DbgTrace.TraceError("[Hydrogen request refresh]CameraAccessory.AutoZoomMode to UCEngine_AutoZoom_Mode");
                                }
                            }
                            else
                            {
                                DbgTrace.TraceError("[Hydrogen request refresh]CameraAccessory Name is blank");
                            }

                            // Sends the whole m_HDevice, including the mode just set. If
                            // CameraAccessory is null, the lines above throw and nothing is sent.
                            _HydrogenMgr.SendDetails(m_HDevice);
                        }
                        break;
                    case global::Net.IOTHUB.Hydrogen.Enums.MessageType.NetworkChange:
                        {
                            DbgTrace.TraceAlways($"Received NetworkChange from Hydrogen.");
                            // NetworkChange is the one case whose payload is a DeviceList rather
                            // than a single Device.
                            Crestron.Device.Models.DeviceList deviceNetwork = e.Device as Crestron.Device.Models.DeviceList;
                            EthernetChange(deviceNetwork);
                            break;
                        }
                    case global::Net.IOTHUB.Hydrogen.Enums.MessageType.CloudSettings:
                        {
                            DbgTrace.TraceAlways($"Received CloudSettings from Hydrogen.");

                            Crestron.Device.Models.Device changeDevice = e.Device as Crestron.Device.Models.Device;
                            CloudSettingChange(changeDevice);
                            break;
                        }
                    case global::Net.IOTHUB.Hydrogen.Enums.MessageType.ThirdPartyApplications:
                        {
                            DbgTrace.TraceAlways($"Received ThirdPartyApplications from Hydrogen.");

                            Crestron.Device.Models.Device changeDevice = e.Device as Crestron.Device.Models.Device;
                            ModeSwitchChange(changeDevice);
                            break;
                        }
                    case global::Net.IOTHUB.Hydrogen.Enums.MessageType.CameraAccessory:
                        {
                            DbgTrace.TraceAlways($"Received CameraAccessory from Hydrogen.");

                            Crestron.Device.Models.Device changeDevice = e.Device as Crestron.Device.Models.Device;
                            CameraSettingChange(changeDevice);
                            break;
                        }
                    case global::Net.IOTHUB.Hydrogen.Enums.MessageType.AutoUpdateMaster:
                        {
                            DbgTrace.TraceAlways($"Received AutoUpdateMaster from Hydrogen.");

                            Crestron.Device.Models.Device changeDevice = e.Device as Crestron.Device.Models.Device;
                            AutoUpdateMasterChange(changeDevice);
                            break;
                        }

                    case global::Net.IOTHUB.Hydrogen.Enums.MessageType.IpTable:
                        {
                            DbgTrace.TraceAlways($"Received IPTable from Hydrogen.");

                            Crestron.Device.Models.Device changeDevice = e.Device as Crestron.Device.Models.Device;
                            IPTableChange(changeDevice);
                            break;
                        }
                    case global::Net.IOTHUB.Hydrogen.Enums.MessageType.MTRStatus:
                        {
                            DbgTrace.TraceAlways($"Received MTRStatus from Hydrogen.");

                            Crestron.Device.Models.Device changeDevice = e.Device as Crestron.Device.Models.Device;
                            MTRStatusChange(changeDevice);
                            break;
                        }
                    case global::Net.IOTHUB.Hydrogen.Enums.MessageType.UCEngineSettings:
                        {
                            DbgTrace.TraceAlways($"Received UCEngineSettings from Hydrogen.");

                            Crestron.Device.Models.Device changeDevice = e.Device as Crestron.Device.Models.Device;
                            UCEngineSettingsChange(changeDevice);
                            break;
                        }
                    case global::Net.IOTHUB.Hydrogen.Enums.MessageType.LogitechSync:
                        {
                            DbgTrace.TraceAlways($"Received LogitechSync from Hydrogen.");

                            Crestron.Device.Models.Device changeDevice = e.Device as Crestron.Device.Models.Device;
                            LogitechSyncChange(changeDevice);
                            break;
                        }
                    case global::Net.IOTHUB.Hydrogen.Enums.MessageType.UpdateLogitechFirmware:
                        DbgTrace.TraceAlways($"Received Hydrogen request UpdateLogitechFirmware command.");
                        // No payload is read for a firmware upgrade request.
                        LogitechSyncUpgrade();
                        break;
                    case global::Net.IOTHUB.Hydrogen.Enums.MessageType.LogFileUpload:
                        DbgTrace.TraceAlways($"Received Hydrogen request LogFileUpload command.");

                        // Log upload payloads arrive as DeviceCustom, not as a Device model.
                        global::Net.IOTHUB.Hydrogen.DeviceCustom LogFileUploadDevice = e.Device as global::Net.IOTHUB.Hydrogen.DeviceCustom;
                        LogFileUpload(LogFileUploadDevice);
                        break;
                    case global::Net.IOTHUB.Hydrogen.Enums.MessageType.MtrCurrentState:
                        {
                            DbgTrace.TraceAlways($"Received MtrCurrentState from Hydrogen.");

                            Crestron.Device.Models.Device changeDevice = e.Device as Crestron.Device.Models.Device;
                            MtrCurrentStateChange(changeDevice);
                            break;
                        }
                    // Unlisted message types are ignored after the type is logged above.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways($"Exception calling OnHydrogenMgr_HydrogenDeviceUpdateEvent , ex={ex.Message}");
            }
        }

        /// <summary>
        /// Applies the FusionCloud enable flag and URL, then reboots if anything relevant changed.
        /// NeedUpdate is set when the enable state actually flips, or whenever a URL is supplied.
        /// For example, an enabled device receiving enabled with no URL does not reboot; a disabled
        /// device receiving enabled does. CloudEnable is called in either branch, even when the
        /// state is unchanged.
        /// </summary>
        protected void CloudSettingChange(Crestron.Device.Models.Device changeDevice)
        {
            bool NeedUpdate = false;
            try
            {
                //Check FusionCloud

                if (changeDevice.CloudSettings.FusionCloud.IsEnabled == true)
                {
                    DbgTrace.TraceAlways($"Hydrogen Cloud Setting set FusionCloud to enable.");
                    if (!IsCloudEnable())
                    {
                        NeedUpdate = true;
                    }
                    CloudEnable(true);
                }
                else
                {
                    DbgTrace.TraceAlways($"Hydrogen Cloud Setting set FusionCloud to disable.");
                    if (IsCloudEnable())
                    {
                        NeedUpdate = true;
                        // Leaving the enabled state also resets the Registration entry to "0"
                        // before the cloud is disabled.
                        SetFITCString("Registration", "0");
                    }
                    CloudEnable(false);
                }

                if (changeDevice.CloudSettings.FusionCloud.Url != null)
                {
                    SetFITCURLString(changeDevice.CloudSettings.FusionCloud.Url);
                    DbgTrace.TraceAlways($"Hydrogen Cloud Setting set FusionCloud to Url = " + changeDevice.CloudSettings.FusionCloud.Url);
                    // Any non-null URL forces a reboot, even one equal to the current URL, because
                    // no comparison is made.
                    NeedUpdate = true;
                }
                if (NeedUpdate == true)
                {
                    // The reboot is the step that puts the changed settings into effect, so it
                    // runs only after both the flag and the URL are written.
                    DelayReboot();
                }

            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways($"Exception on call CloudSettingChange ex=" + ex.Message);
            }
            // Logged even after an exception.
            DbgTrace.TraceAlways($"Finish processing Hydrogen Cloud Setting changes.");
        }

        /// <summary>
        /// Turns camera accessory settings into engine join events. Each nullable boolean flag is
        /// sent as a pulse (1 then 0) on a join reserved for that setting and direction. A null
        /// flag sends nothing. Zoom speed and mode are sent as analog values only when they differ
        /// from m_HDevice.CameraAccessory, and m_HDevice is not updated here.
        /// </summary>
        protected void CameraSettingChange(Crestron.Device.Models.Device changeDevice)
        {
            try
            {
                if (changeDevice.CameraAccessory != null)
                {                    
                    //IsGeniusFramingEnabled update notification
                    if (changeDevice.CameraAccessory.IsGeniusFramingEnabled == true)
                    {
                        DbgTrace.TraceAlways($"Hydrogen Camera Accessory Setting set GeniusFramingEnable to On.");
                        if (HydrogenDeviceDigital != null)
                        {
                            // GeniusFraming uses join 17351 for on and 17350 for off; the engine
                            // reacts to the pulse on the join, not to a held level.
                            HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(17351, 1));
                            HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(17351, 0));
                        }
                    }
                    else if (changeDevice.CameraAccessory.IsGeniusFramingEnabled == false)
                    {
                        DbgTrace.TraceAlways($"Hydrogen Camera Accessory Setting set GeniusFramingEnable to off.");
                        if (HydrogenDeviceDigital != null)
                        {
                            HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(17350, 1));
                            HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(17350, 0));
                        }
                    }

                    //OccupantCountEnabled
                    if (changeDevice.CameraAccessory.OccupantCountEnabled == true)
                    {
                        DbgTrace.TraceAlways($"Hydrogen Camera Accessory Setting set OCCUPANT COUNT ENABLED to on.");
                        if (HydrogenDeviceDigital != null)
                        {
                            // Occupant count enable uses join 27746 for on and 27747 for off.
                            HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(27746, 1));
                            HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(27746, 0));
                        }
                    }
                    else if (changeDevice.CameraAccessory.OccupantCountEnabled == false)
                    {
                        DbgTrace.TraceAlways($"Hydrogen Camera Accessory Setting set OCCUPANT COUNT ENABLED to off.");
                        if (HydrogenDeviceDigital != null)
                        {
                            HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(27747, 1));
                            HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(27747, 0));
                        }
                    }

                    if (changeDevice.CameraAccessory.OccupantCountConstant == true)
                    {
                        DbgTrace.TraceAlways($"Hydrogen Camera Accessory Setting set OCCUPANT COUNT CONSTANT ENABLED to on.");
                        if (HydrogenDeviceDigital != null)
                        {
                            // Occupant count constant uses join 27748 for on and 27749 for off.
                            HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(27748, 1));
                            HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(27748, 0));
                        }
                    }
                    else if (changeDevice.CameraAccessory.OccupantCountConstant == false)
                    {
                        DbgTrace.TraceAlways($"Hydrogen Camera Accessory Setting set OCCUPANT COUNT CONSTANT ENABLED to off.");
                        if (HydrogenDeviceDigital != null)
                        {
                            HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(27749, 1));
                            HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(27749, 0));
                        }
                    }

                    //AutoZoom Speed update notification
                    if (changeDevice.CameraAccessory.AutoZoomSpeed != null && changeDevice.CameraAccessory.AutoZoomSpeed != m_HDevice.CameraAccessory.AutoZoomSpeed)
                    {    
                        DbgTrace.TraceAlways($"Hydrogen Camera Accessory Setting set AutoZoomSpeed to " + changeDevice.CameraAccessory.AutoZoomSpeed.ToString());
                        if (HydrogenDeviceDigital != null)
                        {
                            // The speed is cast to int and sent on analog join 27705. The guard
                            // above checks the digital event, while the analog event is the one
                            // raised.
                            int AutoZoomSpeedValue = (int)changeDevice.CameraAccessory.AutoZoomSpeed;
                            HydrogenDeviceAnalog(this, new HydrogenDeviceAnalogUpdateEventArgs(27705, AutoZoomSpeedValue));
                        }
                    }

                    //AutoZoom Mode update notification
                    if ((changeDevice.CameraAccessory.AutoZoomMode != null) && (changeDevice.CameraAccessory.AutoZoomMode != m_HDevice.CameraAccessory.AutoZoomMode))
                    {                        
                        DbgTrace.TraceAlways($"Hydrogen Camera Accessory Setting set AutoZoomMode to " + changeDevice.CameraAccessory.AutoZoomMode.ToString());
                        if (HydrogenDeviceDigital != null)
                        {
                           
                            // Mode values above 9 go to join 27809 with 10 subtracted; others go
                            // to join 27706 unchanged. For example, mode 12 sends 2 on 27809, and
                            // mode 3 sends 3 on 27706.
                            int AutoZoomMode_Value = (int)changeDevice.CameraAccessory.AutoZoomMode;
                            if (AutoZoomMode_Value > 9)
                            {
                                HydrogenDeviceAnalog(this, new HydrogenDeviceAnalogUpdateEventArgs(27809, AutoZoomMode_Value - 10));
                            }
                            else
                            {
                                HydrogenDeviceAnalog(this, new HydrogenDeviceAnalogUpdateEventArgs(27706, AutoZoomMode_Value));
                            }                  
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways($"Exception on call CameraSettingChange ex=" + ex.Message);
            }
            // Logged whether or not an exception occurred.
            DbgTrace.TraceAlways($"Finish processing Hydrogen Camera Setting changes.");
        }

        /// <summary>
        /// Starts a manifest download when an AutoUpdateMaster payload carries a ManifestPath. A
        /// null AutoUpdateMaster is skipped silently; a null path is only logged.
        /// </summary>
        protected void AutoUpdateMasterChange(Crestron.Device.Models.Device changeDevice)
        {
            try
            {
                if (changeDevice.AutoUpdateMaster != null)
                {
                    //Manifest file download
                    if (changeDevice.AutoUpdateMaster.ManifestPath != null)
                    {
                        // The whole change device is passed on rather than just the path.
                        DownloadManifestFile(changeDevice);

                    }
                    else
                    {
                        DbgTrace.TraceAlways($"No Manifest url provide.");
                    }
                }

            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways($"Exception on call AutoUpdateMasterChange ex=" + ex.Message);
            }
            DbgTrace.TraceAlways($"Finish processing Hydrogen AutoUpdateMaster Setting changes.");
        }

        /// <summary>
        /// This function is to update the property change from Hydrogen.
        /// Need to update all fields in the IPTABLE class, including current entry list, not only the Entires field.
        /// otherwise the HydrogenMgr will not get the result.
        /// We also need to take care of the Usrname and Password fields.
        /// </summary>
        protected void IPTableChange(Crestron.Device.Models.Device changeDevice)
        {
            try
            {
                // Merges a partial IP table update into m_HDevice.IpTable, applying only the
                // fields that are non-null. Entries are merged first and then pruned by the key
                // list. An entry sent in Entries but absent from an EntriesCurrentKeyList in the
                // same message is therefore dropped.
                if (changeDevice.IpTable != null)
                {
                    DbgTrace.TraceAlways($"IPTableChange - PropertyType =[" + changeDevice.IpTable.PropertyType + "]");
                    //handle Entries change 
                    if (changeDevice.IpTable.Entries != null)
                    {
                        DbgTrace.TraceAlways($"IPTableChange - Change type IpTable.Entries");
                        // Creates the table lazily, so the first update for a fresh device does
                        // not fail on a null dictionary.
                        if (m_HDevice.IpTable.Entries == null)
                            m_HDevice.IpTable.Entries = new Crestron.Component.Models.GenericDictionary<string, Crestron.Component.Models.ClientIpTableEntry>();
                        foreach (KeyValuePair<string,Crestron.Component.Models.ClientIpTableEntry> item in changeDevice.IpTable.Entries)
                        {
                            // A new key gets an empty entry, then only the non-null fields are
                            // copied. For example, an update carrying just Port on an existing key
                            // keeps that entry's Address, IpId and ProgramInstanceId.
                            if (m_HDevice.IpTable.Entries.ContainsKey(item.Key) == false)
                                    m_HDevice.IpTable.Entries[item.Key] = new Crestron.Component.Models.ClientIpTableEntry();
                            
                            if(item.Value.Address != null)
                            {
                                m_HDevice.IpTable.Entries[item.Key].Address=item.Value.Address;
                            }
                            
                            if (item.Value.IpId != null )
                            {
                                m_HDevice.IpTable.Entries[item.Key].IpId = item.Value.IpId;
                            }

                            // Port is nullable, so presence is tested with HasValue instead of a
                            // null comparison.
                            if (item.Value.Port.HasValue == true)
                            {
                                m_HDevice.IpTable.Entries[item.Key].Port = item.Value.Port;
                            }
                            
                            if (item.Value.ProgramInstanceId != null)
                            {
                                m_HDevice.IpTable.Entries[item.Key].ProgramInstanceId = item.Value.ProgramInstanceId;
                            }                            
                        }
                        
                    }
                    
                    //handle EntriesCurrentKeyList
                    if (changeDevice.IpTable.EntriesCurrentKeyList != null)
                    {
                        DbgTrace.TraceAlways($"IPTableChange - Change type IpTable.EntriesCurrentKeyList");

                        //create a new Dictionary, old entries that contain in the new EntriesCurrentKeyList will be copied to the new Dictionary  
                        Crestron.Component.Models.GenericDictionary<string, Crestron.Component.Models.ClientIpTableEntry> KeyListCopyDictionay = new Crestron.Component.Models.GenericDictionary<string, Crestron.Component.Models.ClientIpTableEntry>();

                        // The key list becomes the authoritative list of entries and is stored as
                        // the same list object received.
                        m_HDevice.IpTable.EntriesCurrentKeyList = changeDevice.IpTable.EntriesCurrentKeyList;
                        // Rebuilds the table in key-list order, keeping only listed keys that
                        // already have entries; listed keys without an entry are skipped. For
                        // example, entries {a, b, c} with list [c, a] become {c, a}, which removes
                        // b.
                        foreach (string key in changeDevice.IpTable.EntriesCurrentKeyList)
                        {
                            if (m_HDevice.IpTable.Entries != null && m_HDevice.IpTable.Entries.ContainsKey(key) == true)
                            {
                                KeyListCopyDictionay.Add(key, m_HDevice.IpTable.Entries[key]);
                            }
                        }
                        //use this new Dictionary to override the original one, we can remove the entry or unregister the entry
                        m_HDevice.IpTable.Entries = KeyListCopyDictionay;
                        // An empty key list leaves the table empty, which removes every entry.
                        if (m_HDevice.IpTable.EntriesCurrentKeyList.Count == 0)
                        {
                            m_HDevice.IpTable.Entries.Clear();
                        }
                    }

                    //handle EncryptConnection
                    if(changeDevice.IpTable.EncryptConnection != null)
                    {
                        DbgTrace.TraceAlways($"IPTableChange - Change type IpTable.EncryptConnection");

                        // The table is checked before each field is written because this code does
                        // not assume m_HDevice.IpTable exists.
                        if ((m_HDevice != null) && (m_HDevice.IpTable != null))
                        {
                            m_HDevice.IpTable.EncryptConnection = changeDevice.IpTable.EncryptConnection;
                        }

                    }

                    //cloud server usernem
                    if(changeDevice.IpTable.Username != null)
                    {
                        DbgTrace.TraceAlways($"IPTableChange - Change type IpTable.Username");

                        // Credentials are copied only when sent, so a message without them keeps
                        // the stored username and password.
                        if ((m_HDevice != null) && (m_HDevice.IpTable != null))
                        {
                            m_HDevice.IpTable.Username = changeDevice.IpTable.Username;
                        }
                    }

                    //cloud server password
                    if(changeDevice.IpTable.Password != null)
                    {
                        DbgTrace.TraceAlways($"IPTableChange - Change type IpTable.Password");

                        if ((m_HDevice != null) && (m_HDevice.IpTable != null))
                        {
                            m_HDevice.IpTable.Password = changeDevice.IpTable.Password;
                        }
                    }
                }

                //we use event to send the IP table to Engine directly
                if (HydrogenDeviceSerial != null)
                {
                    // The full table is converted and sent on serial join 33044 whenever a
                    // subscriber exists, even when the message carried no IpTable. The engine
                    // therefore always receives the current merged state, not the delta.
                    DbgTrace.TraceAlways($"Finish processing IPTable Change. Now will convert it to Engine Format.");

                    HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33044, ConvertIPTtoEngineIPT()));
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways($"Exception on call IPTableChange ex=" + ex.Message);
            }
            // Logged on both the normal and the exception path.
            DbgTrace.TraceAlways($"Finish processing Hydrogen IP Table Setting changes.");
        }
    }
}
