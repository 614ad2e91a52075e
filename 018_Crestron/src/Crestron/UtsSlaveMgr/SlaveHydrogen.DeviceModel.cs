/*
 * Keeps the device model object m_HDevice populated for this slave. It lays down placeholder
 * sub-objects, fills them from registration details, registry values, an ini file and a JSON
 * device list, and updates single status fields as serial joins arrive. InitDeviceModelDetails
 * writes blank defaults, and FillDeviceModelDetails then overwrites them with real values and
 * creates any sub-object still missing. The SetSerial and SetTeamsAgent methods change fields
 * later and report success or change through their bool result. The three
 * OnCrestronHydrogenDeviceManager_ handlers run the other way, forwarding join updates raised by
 * the device manager to m_ipcServer as Hydrogen slave traffic. Most methods catch every exception,
 * log its message, and carry on or return a failure value.
 */
namespace Crestron.UtsSlaveMgr
{
    using Crestron.Net.Utils;
    using Crestron.UtsSlaveMgr.Slaves.Hydrogen;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Http;
    using System.Net.NetworkInformation;
    using Crestron.Device.Models;
    using Crestron.Component.Models;
    using Component = Crestron.Component;
    using eHydrogenDeviceSerial = EHydrogenDeviceSerial;
    using Crestron.Utilities.Models;
    using Crestron.Utilities.Models.ObjectComponents.UCEngine;
    using Crestron.Utilities.Models.ObjectComponents.MtrStatus;
    using Crestron.Utilities.Models.ObjectComponents.LogitechSync;
    using Crestron.Utilities.Models.ObjectComponents.MtrCurrentState;
    using Crestron.Utilities.Models.ObjectComponents.UcPresentationBox;
    using Crestron.Utilities.Models.ObjectComponents.ChildDevices;
    using System.Timers;
    using HidSharp;

   /// <summary>
   /// Represents a connection to CCS 100 Hydrogen device 
   /// </summary>
    partial class SlaveHydrogen : SlaveServerBase
    {
        #region SetSerialXXXXXDetails

        /// <summary>
        /// Sets Serial join details of MTRStatus
        /// </summary>
        private bool SetSerialMTRStatusDetails(Int32 iJoinOut, string str)
        {
            // Returns true only when the incoming text differs from the stored field for the
            // matched join. The new value is stored either way, so a repeat of the same text
            // stores it again and yields false.
            DbgTrace.TraceAlways("Rec: status for MTRStatus");
            Boolean retC = false;

            try
            {
                // The status object is created on first use so the comparisons below never
                // dereference null.
                if (m_HDevice.MtrStatus == null)
                {
                    m_HDevice.MtrStatus = new MtrStatus();
                }

                // A join number that matches none of the cases leaves every field untouched and
                // returns false. Strings compare by value, so a null arriving against a stored
                // null counts as unchanged.
                switch (iJoinOut)
                {
                    // Example: if ConferenceMicrophoneStatus holds text A and text A arrives, retC
                    // stays false. If text B arrives, retC becomes true and the field becomes B.
                    case (int)eHydrogenDeviceSerial.MTRConferenceMic:
                        {
                            if (str != m_HDevice.MtrStatus.ConferenceMicrophoneStatus)
                            {
                                retC = true;
                            }
                            m_HDevice.MtrStatus.ConferenceMicrophoneStatus = str;
                            break;
                        }
                    case (int)eHydrogenDeviceSerial.MTRConferenceSpeaker:
                        {
                            if (str != m_HDevice.MtrStatus.ConferenceSpeakerStatus)
                            {
                                retC = true;
                            }
                            m_HDevice.MtrStatus.ConferenceSpeakerStatus = str;
                            break;
                        }
                    case (int)eHydrogenDeviceSerial.MTRDefaultSpk:
                        {
                            if (str != m_HDevice.MtrStatus.DefaultSpeakerStatus)
                            {
                                retC = true;
                            }
                            m_HDevice.MtrStatus.DefaultSpeakerStatus = str;
                            break;
                        }
                    case (int)eHydrogenDeviceSerial.MTRCamera:
                        {
                            if (str != m_HDevice.MtrStatus.CameraStatus)
                            {
                                retC = true;
                            }
                            m_HDevice.MtrStatus.CameraStatus = str;
                            break;
                        }
                    case (int)eHydrogenDeviceSerial.MTRFronofRoomDisplay:
                        {
                            if (str != m_HDevice.MtrStatus.FrontofRoomDisplayStatus)
                            {
                                retC = true;
                            }
                            m_HDevice.MtrStatus.FrontofRoomDisplayStatus = str;
                            break;
                        }
                    case (int)eHydrogenDeviceSerial.MTRMotiomSensor:
                        {
                            if (str != m_HDevice.MtrStatus.MotionSensorStatus)
                            {
                                retC = true;
                            }
                            m_HDevice.MtrStatus.MotionSensorStatus = str;
                            break;
                        }
                    case (int)eHydrogenDeviceSerial.MTRHdmiIngest:
                        {
                            if (str != m_HDevice.MtrStatus.HdmiIngestStatus)
                            {
                                retC = true;
                            }
                            m_HDevice.MtrStatus.HdmiIngestStatus = str;
                            break;
                        }
                    case (int)eHydrogenDeviceSerial.MTRContentCam:
                        {
                            if (str != m_HDevice.MtrStatus.ContentCameraStatus)
                            {
                                retC = true;
                            }
                            m_HDevice.MtrStatus.ContentCameraStatus = str;
                            break;
                        }

                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception calling SetSerialDeviceStatusDetails , ex={0}", ex.Message);
            }
            return retC;
        }

        /// <summary>
        /// Sets UC presentation Box Serial Details
        /// </summary>
        private bool SetSerialUCPRDetails(Int32 iJoinOut, string str)
        {
            // The result is true unless an exception is caught. That includes the cases where
            // UcPresentationBox is null or the join matches none of the three fields, and in those
            // cases nothing is stored.
            bool retC = true;
            try
            {
                if (m_HDevice.UcPresentationBox != null)
                {
                    // Each branch compares first and then always overwrites, so the stored value
                    // tracks the latest text for that join.
                    if (iJoinOut == (int)eHydrogenDeviceSerial.UCPR_FirmwareVersion)
                    {
                        if (str != m_HDevice.UcPresentationBox.FirmwareVersion)
                        {
                            retC = true;
                        }
                        m_HDevice.UcPresentationBox.FirmwareVersion = str;
                    }
                    else if (iJoinOut == (int)eHydrogenDeviceSerial.UCPR_SerialNumber)
                    {
                        if (str != m_HDevice.UcPresentationBox.SerialNumber)
                        {
                            retC = true;   
                        }
                        m_HDevice.UcPresentationBox.SerialNumber = str;

                    }
                    else if (iJoinOut == (int)eHydrogenDeviceSerial.UCPR_DeviceHardware)
                    {
                        if (str != m_HDevice.UcPresentationBox.DeviceHardware)
                        {
                            retC = true;
                        }
                        m_HDevice.UcPresentationBox.DeviceHardware = str;
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception calling SetSerialUCPRDetails , ex={0}", ex.Message);
                retC = false;
            }
            return retC;
        }

        /// <summary>
        /// Sets LogitechSync serial Details
        /// </summary>
        private bool SetSerialLogitechSyncDetails(Int32 iJoinOut, string str)
        {
            bool retC = true;
            try
            {
                // iJoinOut is not used; the whole LogitechSync object is replaced by the JSON
                // payload. Malformed JSON throws before the assignment, so the previous object
                // survives and false is returned. The JSON literal null deserializes to null,
                // which sets LogitechSync to null and still returns true.
                m_HDevice.LogitechSync = JsonConvert.DeserializeObject<LogitechSync>(str);

            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception calling SetSerialLogitechSyncDetails , ex={0}", ex.Message);
                retC = false;
            }
            return retC;
        }
        #endregion

        #region SetTeamsAgent

        /// <summary>
        /// Sets the Teams Agent State
        /// </summary>        
        private bool SetTeamsAgentCurrentStateDetails()
        {
            // Takes the current agent state that the main window holds and stores it in the device
            // model. The result is false only if an exception is caught.
            DbgTrace.TraceAlways("[SetTeamsAgentCurrentStateDetails] Receive join to get MtrCurrentState details");
            bool retC = true;
            try
            {
                if (m_HDevice.MtrCurrentState == null)
                {
                    m_HDevice.MtrCurrentState = new MtrCurrentState();
                }

                // The main window's own lock object guards this read, so the assignment does not
                // interleave with other code that takes the same lock while touching
                // m_teamsAgentState.
                lock (this.m_mainWindow.m_TeamsAgentCurrentStateLock)
                {
                    m_HDevice.MtrCurrentState = this.m_mainWindow.m_teamsAgentState;
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception calling SetTeamsAgentCurrentStateDetails , ex={0}", ex.Message);
                retC = false;
            }

            return retC;
        }
        #endregion       

        #region others
        /// <summary>
        /// Delay the reboot for a while
        /// </summary>
        private void DelayReboot()
        {
            // Any pending timer is stopped and disposed first. Calling again therefore restarts
            // the full countdown instead of letting an earlier timer fire.
            if (m_RebootTimer != null)
            {
                m_RebootTimer.Stop();
                m_RebootTimer.Dispose();
                m_RebootTimer = null;
            }
            // 30000 ms with AutoReset false makes Delay_RebootTimer_Elapsed run once, 30 seconds
            // after Start, and never repeat.
            m_RebootTimer = new System.Timers.Timer(30000);
            m_RebootTimer.AutoReset = false;
            m_RebootTimer.Elapsed += new ElapsedEventHandler(Delay_RebootTimer_Elapsed);
            m_RebootTimer.Start();
            // The pending text is passed to SetHydrogenString under the MSG key right after the
            // timer is armed, not when it fires.
            SetHydrogenString("MSG", "Reboot pending");
        }

        /// <summary>
        /// Function to initialise Device model
        /// </summary>
        private void InitDeviceModelDetails()
        {
            try
            {
                // Identity fields are set to empty strings rather than null until
                // FillDeviceModelDetails supplies real values. DeviceInfo must already exist; if
                // it is null, the exception is caught and every step below is skipped.
                m_HDevice.DeviceInfo.Model = string.Empty;
                m_HDevice.DeviceInfo.Category = string.Empty;
                m_HDevice.DeviceInfo.Manufacturer = string.Empty;
                m_HDevice.DeviceInfo.SerialNumber = string.Empty;
                m_HDevice.DeviceInfo.Name = string.Empty;
                m_HDevice.DeviceInfo.BuildDate = string.Empty;
                m_HDevice.DeviceInfo.DeviceVersion = string.Empty;

                // The version list is built only when SystemVersions is null. The four components
                // are added by name only, and a later call leaves an existing list and its
                // versions alone.
                if (m_HDevice.SystemVersions == null)
                {
                    m_HDevice.SystemVersions = new SystemVersions();
                    m_HDevice.SystemVersions.Components = new System.Collections.Generic.List<Component.Models.Component>();
                    Component.Models.Component compAppVesion = new Component.Models.Component();
                    //RM #21485 -->do not set compAppVesion.Version = string.Empty;
                    compAppVesion.Name = "Software build";
                    m_HDevice.SystemVersions.Components.Add(compAppVesion);
                    Component.Models.Component compAgentVesion = new Component.Models.Component();
                    //RM #21485 -->do not set compAppVesion.Version = string.Empty;
                    compAgentVesion.Name = "Provisioning version";
                    m_HDevice.SystemVersions.Components.Add(compAgentVesion);
                    Component.Models.Component compWindowsBuildVesion = new Component.Models.Component();
                    //RM #21509 -->do not set compAppVesion.Version = string.Empty;
                    compWindowsBuildVesion.Name = "Windows build";
                    m_HDevice.SystemVersions.Components.Add(compWindowsBuildVesion);
                    Component.Models.Component compBIOSVesion = new Component.Models.Component();
                    //RM #21509 -->do not set compAppVesion.Version = string.Empty;
                    compBIOSVesion.Name = "BIOS Version";
                    m_HDevice.SystemVersions.Components.Add(compBIOSVesion);
                }

                // Each remaining sub-object is created only when null, so values already present
                // survive a repeat call.
                if (m_HDevice.ThirdPartyApplications == null)
                {
                    m_HDevice.ThirdPartyApplications = new ThirdPartyApplications();
                }

                if (m_HDevice.DeviceCapabilities == null)
                {
                    m_HDevice.DeviceCapabilities = new DeviceCapabilities();
                    // Capabilities take the device cid only at creation; a cid assigned to the
                    // model later is not copied here.
                    m_HDevice.DeviceCapabilities.cid = m_HDevice.cid;
                }               

                if (m_HDevice.CameraAccessory == null)
                {
                    m_HDevice.CameraAccessory = new Crestron.Utilities.Models.CameraAccessory();
                }

                if (m_HDevice.IpTable == null)
                {
                    m_HDevice.IpTable = new IpTable();
                }

                if (m_HDevice.MtrStatus == null)
                {
                    m_HDevice.MtrStatus = new MtrStatus();
                }

                if (m_HDevice.UCEngine == null)
                {
                    m_HDevice.UCEngine = new UCEngine();
                }

                if (m_HDevice.LogitechSync == null)
                {
                    m_HDevice.LogitechSync = new LogitechSync();
                }

                // Mode is set to the first mode on every call, before FillDeviceModelDetails may
                // change it from the registry.
                m_HDevice.ThirdPartyApplications.Mode = Component.Models.Mode.MicrosoftTeams;


                if (m_HDevice.Ethernet == null)
                {
                    m_HDevice.Ethernet = new Ethernet();
                }

                if (m_HDevice.AutoUpdateMaster == null)
                {
                    m_HDevice.AutoUpdateMaster = new AutoUpdateMaster();
                }


                if (m_HDevice.UcPresentationBox == null)
                {
                    m_HDevice.UcPresentationBox = new UcPresentationBox();
                }

                if (m_HDevice.MtrCurrentState == null)
                {
                    m_HDevice.MtrCurrentState = new MtrCurrentState();
                }

                if (m_HDevice.ChildDevices == null)
                {
                    m_HDevice.ChildDevices = new ChildDevices();
                }

                // This runs only after every sub-object above exists, including AutoUpdateMaster.
                CheckForAutoUpdateMaster();
                if (m_HDevice.Ethernet.Adapters == null)
                {
                    m_HDevice.Ethernet.Adapters = new List<Adapter>();
                }
                // Host and domain names are reset to empty on every call, even when Ethernet
                // already existed.
                m_HDevice.Ethernet.HostName = string.Empty;
                m_HDevice.Ethernet.DomainName = string.Empty;

                // A new placeholder adapter is appended on every call, so each call grows Adapters
                // by one. LinkStatus is set on index 0, which is the adapter just added only when
                // the list was empty beforehand.
                Adapter adapter = new Adapter();
                m_HDevice.Ethernet.Adapters.Add(adapter);
                m_HDevice.Ethernet.Adapters[0].LinkStatus = false;
                adapter.MACAddress = string.Empty;
                adapter.Name = string.Empty;
                adapter.AddressSchema = string.Empty;
                adapter.IsAdapterEnabled = true;
                // IPv4 defaults describe a DHCP adapter whose address text is all empty.
                IPAddr ipA = new IPAddr();
                ipA.IsDhcpEnabled = true;
                adapter.IPv4 = ipA;
                adapter.IPv4.DefaultGateway = string.Empty;
                adapter.IPv4.IsDhcpEnabled = true;

                // Placeholder slot counts are two DNS servers, one current address, two static
                // addresses and two static DNS entries, all holding empty strings.
                adapter.IPv4.DnsServers = new List<string>();
                adapter.IPv4.DnsServers.AddRange(new List<string>() {
                    string.Empty,
                    string.Empty
                });

                adapter.IPv4.Addresses = new List<Addresses>();
                adapter.IPv4.Addresses.Add(new Addresses()
                {
                    Address = string.Empty,
                    SubnetMask = string.Empty
                });

                adapter.IPv4.StaticAddresses = new List<Addresses>();
                adapter.IPv4.StaticAddresses.Add(new Addresses()
                {
                    Address = string.Empty,
                    SubnetMask = string.Empty
                });

                adapter.IPv4.StaticAddresses.Add(new Addresses()
                {
                    Address = string.Empty,
                    SubnetMask = string.Empty
                });

                adapter.IPv4.StaticDefaultGateway = string.Empty;

                adapter.IPv4.StaticDns = new List<string>();
                adapter.IPv4.StaticDns.AddRange(new List<string>() {
                    string.Empty,
                    string.Empty
                });

            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception calling FillDeviceDetails , ex={0}", ex.Message);
            }
        }

        public string ReadDevicelist()
        {
            // Returns the raw text of the device list file from the folder named by the
            // CRESTRON_INTERNAL_SETTINGS environment variable. Any read failure is logged and
            // yields an empty string instead of an exception.
            string sJsonString = string.Empty;
            try
            {
                // If the variable is unset, the null concatenates as an empty string, leaving a
                // path rooted at the current drive.
                sJsonString = File.ReadAllText(Environment.GetEnvironmentVariable("CRESTRON_INTERNAL_SETTINGS")+
                    "\\CRCDeviceList.json");

            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[SlaveHydrogen][ReadDevicelist] " +
                    "Exception in ReadDevicelist ex" + ex.Message);
            }
            return sJsonString;
        }

        public Boolean ConvertJsonToDeviceListObject(string jMsg)
        {
            DbgTrace.TraceAlwaysJson("[SlaveHydrogen][ConvertJsonToDeviceListObject]" +
                "  UCChildDevices  = " + jMsg);
            // Rebuilds ChildDeviceList from the JSON text and returns false if any step throws.
            bool retC = true;
            try
            {
                // The counter starts at 1, so the first stored key ends in 1, not 0.
                int iChildDeviceCount = 1;
                string strChildDevice = "ChildDevice";
                // Malformed JSON throws here, before the Clear below, so the existing list is kept
                // and false is returned. Text that deserializes to null, such as the empty string
                // ReadDevicelist returns on failure, passes this line. The list is then cleared,
                // the foreach throws, and the list is left empty with false returned.
                UCChildDevices deserializedObject = JsonConvert.DeserializeObject<UCChildDevices>(jMsg);

                if (m_HDevice.ChildDevices == null)
                {
                    m_HDevice.ChildDevices = new ChildDevices();
                }
                if (m_HDevice.ChildDevices.ChildDeviceList == null)
                {
                    m_HDevice.ChildDevices.ChildDeviceList = new Dictionary<string, ChildDeviceList>();
                }

                // Clearing first means the result holds only the devices from this message, never
                // a merge with earlier ones.
                m_HDevice.ChildDevices.ChildDeviceList.Clear();
                foreach (KeyValuePair<string, UCChildDevice> item in deserializedObject.ChildDeviceList)
                {
                    // Six fields are copied one to one; the source Firmware field lands in
                    // FirmwareVersion.
                    Crestron.Utilities.Models.ObjectComponents.ChildDevices.ChildDeviceList
                        childDeviceObject = new Crestron.Utilities.Models.ObjectComponents.ChildDevices.ChildDeviceList()
                        {
                            ConnectionStatus = item.Value.ConnectionStatus,
                            Model = item.Value.Model,
                            IpAddress = item.Value.IpAddress,
                            Type = item.Value.Type,
                            Status = item.Value.Status,
                            FirmwareVersion = item.Value.Firmware
                        };
                    // The incoming dictionary keys are discarded. Example: three entries become
                    // ChildDevice1, ChildDevice2 and ChildDevice3 in the order the dictionary
                    // enumerates them. The counter keeps every key unique, so Add never meets a
                    // duplicate.
                    m_HDevice.ChildDevices.ChildDeviceList.Add(strChildDevice +
                        iChildDeviceCount.ToString(), childDeviceObject);
                    iChildDeviceCount++;
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[SlaveHydrogen][ConvertJsonToDeviceListObject] " +
                    "Exception in ConvertJsonToDeviceListObject ex" + ex.Message);
                retC = false;
            }
            return retC;
        }

        #region Form data
        public void SetFITCURLString(string fUrl)
        {
            // The URL is written to the URL key of the FITC section. The path is built the same
            // way as in GetFITCURLString, so both methods use the same file.
            string fITCSettingsPath = string.Empty;
            fITCSettingsPath = Environment.GetEnvironmentVariable("CRESTRON_SETTINGS");
            // When the CRESTRON_SETTINGS variable is unset, a fixed settings folder on drive D is
            // used instead.
            if (fITCSettingsPath == null)
            {
                fITCSettingsPath = "D:\\SETTINGS\\";
            }

            fITCSettingsPath += "\\fitc.ini";

            this.IniWriteValue("FITC", "URL", fUrl, fITCSettingsPath);
        }

        public string GetFITCURLString()
        {
            // The ini path is resolved exactly as in SetFITCURLString, so the value read here is
            // the one that method last wrote.
            string fITCSettingsPath = string.Empty;
            fITCSettingsPath = Environment.GetEnvironmentVariable("CRESTRON_SETTINGS");
            if (fITCSettingsPath == null)
            {
                fITCSettingsPath = "D:\\SETTINGS\\";
            }

            fITCSettingsPath += "\\fitc.ini";

            // This fallback is returned whenever the ini file yields an empty value.
            const string defFITCURLString = "https://api.cloud.example/api/Registration"; // Productions URL
            string fitcURL = this.IniReadValue("FITC", "URL", fITCSettingsPath);
            // A non-empty ini entry always takes precedence over the built-in default.
            if (fitcURL.Length > 0)
                return fitcURL;

            return defFITCURLString;
        }

        private Boolean IsCloudEnable()
        {
            Boolean cloudEnableStatus = true;
            int cloudEnableStatusInt = 1;
            // The default argument 1 is returned when the value is missing; a missing key returns
            // null. A null, a non-integer value, or any integer other than 0 or 1 (for example 2)
            // ends with true. Only a stored integer 0 makes the method return false.
            object cloudEnableValue = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Crestron Electronics Inc.\\UTS\\", "CloudEnable", 1);
            if (cloudEnableValue is int)
            {
                cloudEnableStatusInt = (int)cloudEnableValue;
            }
            if (cloudEnableStatusInt == 1)
            {
                return true;
            }
            else if (cloudEnableStatusInt == 0)
            {
                return false;
            }
            return cloudEnableStatus;
        }

        private void CloudEnable(bool s)
        {
            // Nothing is raised when no handler is attached to HydrogenDeviceDigital.
            if (this.HydrogenDeviceDigital != null)
            {
                // Each branch raises the same join twice, first with 1 and then with 0, so
                // listeners see a high-then-low pulse. s selects the enable join or the disable
                // join.
                if(s==true)
                {
                    this.HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(
                        (int)EHydrogenDeviceSerial.CloudEnable, 1));
                    this.HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(
                    (int)EHydrogenDeviceSerial.CloudEnable, 0));
                }
                else
                {
                    this.HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(
                        (int)EHydrogenDeviceSerial.CloudDisable, 1));
                    this.HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(
                    (int)EHydrogenDeviceSerial.CloudDisable, 0));
                }

            }
        }
        #endregion Browser stuff end

        /// <summary>
        /// Function for fill device model details
        /// </summary>
        private void FillDeviceModelDetails()
        {
            try
            {
                // Nothing happens unless _HydrogenMgr exists. Every step shares one try, so an
                // exception stops the remaining assignments and is only logged.
                if (_HydrogenMgr != null)
                {
                    // The cid from _CCSHydrogenDetails is used only when the model has none yet;
                    // an existing non-empty cid is kept.
                    if (m_HDevice.cid == string.Empty || m_HDevice.cid == null)
                    {
                        m_HDevice.cid = _CCSHydrogenDetails.Cid;
                    }

                    //Fill device information                    
                    m_HDevice.DeviceInfo.Model = _HydrogenMgr.HydrogenRegistrationDetails.Model;//"UTS210";
                    // Identity fields come straight from the manager's registration details and
                    // replace the blanks set by InitDeviceModelDetails.
                    m_HDevice.DeviceInfo.Category = _HydrogenMgr.HydrogenRegistrationDetails.Type; // "Collaboration Device";
                    m_HDevice.DeviceInfo.Manufacturer = _HydrogenMgr.HydrogenRegistrationDetails.Manufacturer;
                    m_HDevice.DeviceInfo.SerialNumber = _HydrogenMgr.HydrogenRegistrationDetails.SerialNumber;
                    m_HDevice.DeviceInfo.Name = _HydrogenMgr.HydrogenRegistrationDetails.Name;// "test name";

                    m_HDevice.DeviceInfo.BuildDate = DateTime.UtcNow.AddDays(-5).ToString();

                    m_HDevice.DeviceInfo.DeviceVersion = _HydrogenMgr.HydrogenRegistrationDetails.FirmwareVersion;//"0.0.0.0";

                    // CloudSettings and FusionCloud are created together. If CloudSettings already
                    // exists, FusionCloud must also exist, because the next lines write through
                    // it.
                    if (m_HDevice.CloudSettings == null)
                    {
                        m_HDevice.CloudSettings = new CloudSettings();
                        m_HDevice.CloudSettings.FusionCloud = new FusionCloud();
                        m_HDevice.CloudSettings.cid = m_HDevice.cid;
                    }
                    // The URL and enabled flag are refreshed on every call, from the ini file and
                    // the registry respectively.
                    m_HDevice.CloudSettings.FusionCloud.Url = GetFITCURLString();
                    m_HDevice.CloudSettings.FusionCloud.IsEnabled = IsCloudEnable();

                    // Sub-objects that InitDeviceModelDetails normally creates are created here if
                    // still null, so this method does not depend on the init having made them.
                    if (m_HDevice.ThirdPartyApplications == null)
                    {
                        m_HDevice.ThirdPartyApplications = new ThirdPartyApplications();
                    }

                    if (m_HDevice.CameraAccessory == null)
                    {
                        m_HDevice.CameraAccessory = new Crestron.Utilities.Models.CameraAccessory();
                    }

                    if (m_HDevice.DeviceCapabilities == null)
                    {
                        m_HDevice.DeviceCapabilities = new DeviceCapabilities();
                        m_HDevice.DeviceCapabilities.cid = m_HDevice.cid;
                    }

                    if (m_HDevice.IpTable == null)
                    {
                        m_HDevice.IpTable = new IpTable();
                    }

                    if (m_HDevice.MtrStatus == null)
                    {
                        m_HDevice.MtrStatus = new MtrStatus();
                    }

                    if (m_HDevice.UCEngine == null)
                    {
                        m_HDevice.UCEngine = new UCEngine();
                    }

                    if (m_HDevice.LogitechSync == null)
                    {
                        m_HDevice.LogitechSync = new LogitechSync();
                    }

                    if (m_HDevice.AutoUpdateMaster == null)
                    {
                        m_HDevice.AutoUpdateMaster = new AutoUpdateMaster();
                    }

                    if (m_HDevice.UcPresentationBox == null)
                    {
                        m_HDevice.UcPresentationBox = new UcPresentationBox();
                    }

                    if (m_HDevice.MtrCurrentState == null)
                    {
                        m_HDevice.MtrCurrentState = new MtrCurrentState();
                    }

                    if (m_HDevice.ChildDevices == null)
                    {
                        m_HDevice.ChildDevices = new ChildDevices();
                    }

                    // This is called only after ChildDevices is guaranteed to be non-null.
                    FillChildDeviceListAtStarttup();
                    // Capability flags are rewritten on every call: config upload off, log upload
                    // on.
                    m_HDevice.DeviceCapabilities.IsConfigFileUploadSupported = false;
                    m_HDevice.DeviceCapabilities.IsLogFileUploadSupported = true;
                    m_HDevice.UCEngine.IsWindowsUpdateEnabled = WindowsUpdateEnabledStatus();
                    m_HDevice.ThirdPartyApplications.Mode = Component.Models.Mode.MicrosoftTeams;
                    // Mode starts as the first mode. It changes only when the registry string
                    // equals one of the two names, ignoring case; any other text, including empty,
                    // keeps the default.
                    string modeString = RegModeImageString();
                    if (String.Compare("Teams", modeString, true) == 0) // If teams
                    {
                        m_HDevice.ThirdPartyApplications.Mode = Component.Models.Mode.MicrosoftTeams;
                    }
                    else if (String.Compare("Zoom", modeString, true) == 0) // If Zoom
                    {
                        m_HDevice.ThirdPartyApplications.Mode = Component.Models.Mode.ZoomRoom;
                    }
                    // The option name and version are copied from the registry on every call,
                    // whatever mode was chosen.
                    m_HDevice.ThirdPartyApplications.ModeOptionsName = RegModeNameString();
                    m_HDevice.ThirdPartyApplications.ModeOptionsVersion = RegModeVersionString();
                    if (m_HDevice.UiUserProject == null)
                    {
                        m_HDevice.UiUserProject = new UiUserProject();
                    }
                    // UiUserProject takes m_HDevice.cid, while UCEngine, MtrStatus and IpTable
                    // below take _CCSHydrogenDetails.Cid directly. The two can differ when the
                    // model already carried its own cid.
                    m_HDevice.UiUserProject.cid = m_HDevice.cid;
                    m_HDevice.UiUserProject.PropertyType = "UiUserProject";
                    m_HDevice.UCEngine.cid = _CCSHydrogenDetails.Cid;

                    // Hardware id and license level are read fresh on every call, so they follow
                    // any change in their sources.
                    m_HDevice.UCEngine.HardwareId = GetHydrogenTSISPrefix();
                    m_HDevice.UCEngine.LicenseLevel = GetLicenseLevelRegistry();

                    m_HDevice.MtrStatus.cid = _CCSHydrogenDetails.Cid;
                    m_HDevice.IpTable.cid = _CCSHydrogenDetails.Cid;
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception calling FillDeviceDetails , ex={0}", ex.Message);
            }
        }


        /// <summary>
        /// Event handlers for Hydrogen serial join update from ipcserver
        /// </summary>
        private void OnCrestronHydrogenDeviceManager_HydrogenDeviceSerial(object sender, HydrogenDeviceSerialUpdateEventArgs e)
        {
            try
            {
                DbgTrace.TraceAlways("From Hydrogen serial={0}, value=[{1}]", e.iJoin, e.str);
                // Join -1 marks an update with nothing to forward and is dropped. Any other number
                // is cast to the Serial enum and passed to m_ipcServer with the Hydrogen slave
                // type.
                if (e.iJoin != -1)
                {
                    m_ipcServer.OnSerialSlave((Serial)e.iJoin, e.str, SlaveType.Hydrogen, null);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception OnCrestronHydrogenDeviceManager_HydrogenDeviceSerial , err={0}", ex.Message);
            }
        }


        /// <summary>
        /// Event handlers for Hydrogen digital join update from IPCServer
        /// </summary>
        private void OnCrestronHydrogenDeviceManager_HydrogenDeviceDigital(object sender,
            HydrogenDeviceDigitalgUpdateEventArgs e)
        {
            try
            {
                DbgTrace.TraceAlways("From Hydrogen Digital={0}, value=[{1}]", e.iJoin, e.iValue);
                // Join -1 is dropped as for serial updates. Otherwise the join is cast to Digital
                // and the int value is narrowed to short before forwarding.
                if (e.iJoin != -1)
                {
                    m_ipcServer.OnDigitalSlave((Digital)e.iJoin, (short)e.iValue, SlaveType.Hydrogen, null);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception OnCrestronHydrogenDeviceManager_HydrogenDeviceDigital , err={0}", ex.Message);
            }
        }

        /// <summary>
        /// Event handlers for Hydrogen analog join update from IPCServer 
        /// </summary>
        private void OnCrestronHydrogenDeviceManager_HydrogenDeviceAnalog(object sender,
            HydrogenDeviceAnalogUpdateEventArgs e)
        {
            try
            {
                DbgTrace.TraceAlways("From Hydrogen Analog={0}, value=[{1}]", e.iJoin, e.iValue);
                // Analog updates follow the same rule: -1 is dropped, and any other join is cast
                // to Analog with its value narrowed to short.
                if (e.iJoin != -1)
                {
                    m_ipcServer.OnAnalogSlave((Analog)e.iJoin, (short)e.iValue, SlaveType.Hydrogen, null);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception OnCrestronHydrogenDeviceManager_HydrogenDeviceAnalog , err={0}", ex.Message);
            }
        }
        #endregion 
    }
}
