/*
 * Defines the device document model. DeviceList holds the header fields: identity, ownership,
 * connection state and timestamps. Device extends it with one property per component section, such
 * as networking, audio-video, sensors, monitoring and licensing. FanControl, Preview and
 * ControlPorts are declared in this namespace, most other sections come from
 * Crestron.Component.Models, and the rest come from the imported ObjectComponents namespaces. Both
 * classes carry only data and attributes, so any reading, merging or validation happens in the
 * code that uses them.
 */
using System;
using System.Collections.Generic;
using Crestron.Component.Models;
using Crestron.Utilities.Models.ObjectComponents.AudioConfig;
using Crestron.Utilities.Models.ObjectComponents.AvRouting;
using Crestron.Utilities.Models.ObjectComponents.ChildDevices;
using Crestron.Utilities.Models.ObjectComponents.CheckEngine;
using Crestron.Utilities.Models.ObjectComponents.DeviceOperations;
using Crestron.Utilities.Models.ObjectComponents.Dante;
using Crestron.Utilities.Models.ObjectComponents.DevicePower;
using Crestron.Utilities.Models.ObjectComponents.DeviceSpecific;
using Crestron.Utilities.Models.ObjectComponents.DigitInSensor;
using Crestron.Utilities.Models.ObjectComponents.DiscoveryConfig;
using Crestron.Utilities.Models.ObjectComponents.IpTableV2;
using Crestron.Utilities.Models.ObjectComponents.LogitechSync;
using Crestron.Utilities.Models.ObjectComponents.MtrCurrentState;
using Crestron.Utilities.Models.ObjectComponents.MtrStatus;
using Crestron.Utilities.Models.ObjectComponents.OnScreenDisplay;
using Crestron.Utilities.Models.ObjectComponents.OutputChannels;
using Crestron.Utilities.Models.ObjectComponents.PortSelection;
using Crestron.Utilities.Models.ObjectComponents.PowerController;
using Crestron.Utilities.Models.ObjectComponents.RemoteWebConnection;
using Crestron.Utilities.Models.ObjectComponents.RemoteWebConnectionV2;
using Crestron.Utilities.Models.ObjectComponents.Stream;
using Crestron.Utilities.Models.ObjectComponents.SubDevices;
using Crestron.Utilities.Models.ObjectComponents.UcPresentationBox;
using Crestron.Utilities.Models.ObjectComponents.Usb;
using Crestron.Utilities.Models.ObjectComponents.UCEngine;
using Crestron.Utilities.Models.ObjectComponents.ZoneOutputs;
using Crestron.Utilities;
using Usb = Crestron.Utilities.Models.ObjectComponents.Usb.Usb;
using Dante = Crestron.Utilities.Models.ObjectComponents.Dante.Dante;
using DeviceOperations = Crestron.Utilities.Models.ObjectComponents.DeviceOperations.DeviceOperations;
using Sensors = Crestron.Utilities.Models.ObjectComponents.DigitInSensor.Sensors;

namespace Crestron.Device.Models
{
    /// <summary>
    /// Header fields shared by every device document. Device inherits all of them, so a DeviceList
    /// instance carries the same header without any component sections. Every property here except
    /// Ethernet is marked DeviceReadonly.
    /// </summary>
    [DatabaseDocument]
    public class DeviceList : Crestron.Component.Models.DevicePropertyDocument
    {
        [DeviceReadonly]
        public string DocumentType { get; set; }
        [DeviceReadonly]
        public string UserDeviceName { get; set; }
        [DeviceReadonly]
        public string Region { get; set; }
        /// <summary>
        /// Nullable, so an unset value stays distinct from false. The same holds for every bool?,
        /// Guid? and DateTime? member in both classes.
        /// </summary>
        [DeviceReadonly]
        public bool? ConnectedToIoTHub { get; set; }
        [DeviceReadonly]
        public string ConnectedStatus { get; set; }
        [DeviceReadonly]
        public Crestron.Component.Models.DeviceInfo DeviceInfo { get; set; }
        /// <summary>
        /// AccountId and GroupId are single nullable Guids. LicenseIds, UserPrincipalNames and
        /// TagIds are lists with no initializer, so each can be null as well as empty.
        /// </summary>
        [DeviceReadonly]
        public Guid? AccountId { get; set; }
        [DeviceReadonly]
        public Guid? GroupId { get; set; }
        [DeviceReadonly]
        public List<Guid> LicenseIds { get; set; }
        [DeviceReadonly]
        public List<string> UserPrincipalNames { get; set; }
        [DeviceReadonly]
        public List<Guid> TagIds { get; set; }
        [DeviceReadonly]
        public Crestron.Component.Models.MergeAction Action { get; set; }
        /// <summary>
        /// The only DeviceList property without the DeviceReadonly attribute.
        /// </summary>
        public Crestron.Component.Models.Ethernet Ethernet { get; set; }
        [DeviceReadonly]
        public DateTime? Created { get; set; }
        [DeviceReadonly]
        public DateTime? LastModified { get; set; }
        [DeviceReadonly]
        public DateTime? LastCommunicated { get; set; }
        [DeviceReadonly]
        public string FCSPUFVersion { get; set; }
        [DeviceReadonly]
        public Crestron.Component.Models.ScheduledActionsResult ScheduledActionsResult { get; set; }
        [DeviceReadonly]
        public bool? CloudOwnedDevice { get; set; }
        /// <summary>
        /// Attribute and declaration share one line. It is a separate nullable Guid from AccountId,
        /// and nothing in this class links the two.
        /// </summary>
        [DeviceReadonly] public Guid? PreviousAccountId { get; set; }
        [DeviceReadonly]
        public bool? IsDeleted { get; set; }
    }

    /// <summary>
    /// Adds the component sections on top of the DeviceList header. There is no constructor or
    /// initializer, so every section is null until assigned, and code reading a section must allow
    /// for null.
    /// </summary>
    public class Device : DeviceList
    {
        public Crestron.Component.Models.LicenseRegistry LicenseRegistry { get; set; }
        public Crestron.Component.Models.AutoUpdateMaster AutoUpdateMaster { get; set; }
        public Crestron.Component.Models.FusionCloud FusionCloud { get; set; }
        /// <summary>
        /// The property is named Sip while its type is FWSIP, so code that reaches this section by
        /// name must use Sip.
        /// </summary>
        public Crestron.Component.Models.FWSIP Sip { get; set; }
        public Crestron.Component.Models.SystemClock SystemClock { get; set; }
        public Crestron.Component.Models.PeripheralControl PeripheralControl { get; set; }
        public Crestron.Component.Models.EdidMgmnt EdidMgmnt { get; set; }
        /// <summary>
        /// Within Device, only SystemVersions, Programs, the three UI project sections and
        /// DeviceCapabilities carry DeviceReadonly.
        /// </summary>
        [DeviceReadonly]
        public Crestron.Component.Models.SystemVersions SystemVersions { get; set; }
        public Crestron.Component.Models.AirMedia AirMedia { get; set; }
        public Crestron.Component.Models.AudioVideoInputOutput AudioVideoInputOutput { get; set; }
        public Crestron.Component.Models.App App { get; set; }
        public Crestron.Component.Models.ThirdPartyApplications ThirdPartyApplications { get; set; }
        public Crestron.Component.Models.CloudSettings CloudSettings { get; set; }
        public Crestron.Component.Models.Display Display { get; set; }
        /// <summary>
        /// DeviceSpecific, like the other sections written without a namespace prefix
        /// (DiscoveryConfig, MtrStatus, AvRouting and so on), resolves through the ObjectComponents
        /// using directives at the top of the file.
        /// </summary>
        public DeviceSpecific DeviceSpecific { get; set; }
        [DeviceReadonly]
        public Crestron.Component.Models.Programs Programs { get; set; }
        [DeviceReadonly]
        public Crestron.Component.Models.UiUserProject UiUserProject { get; set; }
        [DeviceReadonly]
        public Crestron.Component.Models.UiWebBrowserProjects UiWebBrowserProjects { get; set; }
        [DeviceReadonly]
        public Crestron.Component.Models.UiMobilityProjects UiMobilityProjects { get; set; }
        public Crestron.Component.Models.AirBoard AirBoard { get; set; }
        public Crestron.Component.Models.IpTable IpTable { get; set; }
        public Crestron.Component.Models.TimeOptions TimeOptions { get; set; }
        public Crestron.Component.Models.SchedulingPanel SchedulingPanel { get; set; }
        public Crestron.Component.Models.Proxy Proxy { get; set; }
        public Crestron.Component.Models.Bluetooth Bluetooth { get; set; }
        public Crestron.Component.Models.RemoteAccessControl RemoteAccessControl { get; set; }
        public Crestron.Component.Models.UsbSchedulingPanelAccessory UsbSchedulingPanelAccessory { get; set; }
        public Crestron.Component.Models.Localization Localization { get; set; }
        public Crestron.Component.Models.OccupancySensor OccupancySensor { get; set; }
        public Crestron.Component.Models.PhotoSensor PhotoSensor { get; set; }
        public Crestron.Component.Models.SourceSelectionConfiguration SourceSelectionConfiguration { get; set; }
        /// <summary>
        /// Comes from Crestron.Utilities.Models rather than Crestron.Component.Models, as do
        /// CloudOwnedSettings and CameraDevices further down.
        /// </summary>
        public Crestron.Utilities.Models.CameraAccessory CameraAccessory { get; set; }
        public Crestron.Component.Models.LogFile LogFile { get; set; }
        [DeviceReadonly]
        public Crestron.Component.Models.DeviceCapabilities DeviceCapabilities { get; set; }
        public Crestron.Component.Models.Camera Camera { get; set; }
        public Crestron.Component.Models.CommunicationConfigurations CommunicationConfigurations { get; set; }
        public Crestron.Component.Models.WiFi WiFi { get; set; }
        public Crestron.Component.Models.Ieee8021x Ieee8021x { get; set; }
        public Crestron.Component.Models.BasicDriverInformation BasicDriverInformation { get; set; }
        public Crestron.Component.Models.ParentInfo ParentInfo { get; set; }
        public Crestron.Component.Models.ScreenSaver ScreenSaver { get; set; }
        public Crestron.Component.Models.ProximitySensor ProximitySensor { get; set; }
        public Crestron.Component.Models.NetworkAdapters NetworkAdapters { get; set; }
        /// <summary>
        /// The only scalar property Device adds; every other member it declares is a section
        /// object.
        /// </summary>
        public string RegistrationId { get; set; }
        public Crestron.Component.Models.Power Power { get; set; }
        public Crestron.Component.Models.PowerWarmUpCoolDown PowerWarmUpCoolDown { get; set; }
        public DiscoveryConfig DiscoveryConfig { get; set; }
        public StreamReceive StreamReceive { get; set; }
        public StreamTransmit StreamTransmit { get; set; }
        /// <summary>
        /// Usb resolves to the type named by the using alias at the top of the file. C# looks up
        /// aliases before imported namespaces, so the short name binds to that class even though
        /// its namespace ends in the same word.
        /// </summary>
        public Usb Usb { get; set; }
        public Osd Osd { get; set; }
        public Crestron.Component.Models.NaxAudio NaxAudio { get; set; }
        public Crestron.Component.Models.Communication Communication { get; set; }
        public Crestron.Component.Models.VideoConference VideoConference { get; set; }
        public Crestron.Component.Models.VideoDisplayInputSelection VideoDisplayInputSelection { get; set; }
        public Crestron.Component.Models.Volume Volume { get; set; }
        public Crestron.Component.Models.LocalUsb LocalUsb { get; set; }
        public MtrStatus MtrStatus { get; set; }
        public UCEngine UCEngine { get; set; }
        public AvRouting AvRouting { get; set; }
        public Crestron.Component.Models.Router Router { get; set; }
        public Crestron.Component.Models.Services Services { get; set; }
        public Crestron.Component.Models.AppleServices AppleServices { get; set; }
        public RemoteWebConnection RemoteWebConnection { get; set; }
        public RemoteWebConnectionV2 RemoteWebConnectionV2 { get; set; }
        public LogitechSync LogitechSync { get; set; }
        public Crestron.Utilities.Models.CloudOwnedSettings CloudOwnedSettings { get; set; }
        public Crestron.Component.Models.BasicMonitoring BasicMonitoring { get; set; }
        public Crestron.Component.Models.SnmpMonitoring SnmpMonitoring { get; set; }
        public Crestron.Component.Models.TcpPortMonitoring TcpPortMonitoring { get; set; }
        public Crestron.Component.Models.PolyComVideoConference PolyComVideoConference { get; set; }
        public Crestron.Component.Models.Consumables Consumables { get; set; }
        public Crestron.Component.Models.CcdConfig CcdConfig { get; set; }
        public UcPresentationBox UcPresentationBox { get; set; }
        public Crestron.Component.Models.NetworkManagement NetworkManagement { get; set; }
        public Crestron.Component.Models.Headset Headset { get; set; }
        public Crestron.Component.Models.Diagnostics Diagnostics { get; set; }
        public Crestron.Component.Models.AvioV2 AvioV2 { get; set; }
        public Crestron.Component.Models.AutoPowerConfig AutoPowerConfig { get; set; }
        public MtrCurrentState MtrCurrentState { get; set; }
        public Crestron.Component.Models.AvMatrixRouting AvMatrixRouting { get; set; }
        public PowerController PowerController { get; set; }

        /// <summary>
        /// FanControl, Preview and ControlPorts are declared in this namespace. Like DeviceList,
        /// each derives from DevicePropertyDocument and is marked DatabaseDocument. FanControl keys
        /// its Fans entries by string.
        /// </summary>
        public FanControl FanControl { get; set; }

        /// <summary>
        /// Preview also supplies SanitizeDependencies. When IsPreviewOutputEnabled is missing, null
        /// or false, that method nulls the status, file and LocalPreview fields of a JObject. It
        /// also clears each ImageList entry's details when that entry's IsImageAvailable is
        /// missing, null or false.
        /// </summary>
        public Preview Preview { get; set; }

        public IpTableV2 IpTableV2 { get; set; }

        /// <summary>
        /// Holds serial, infrared, relay and versiport entries in four string-keyed dictionaries,
        /// any of which may be null.
        /// </summary>
        public ControlPorts ControlPorts { get; set; }

        public Crestron.Component.Models.IconMgmnt IconMgmnt { get; set; }

        public Crestron.Component.Models.ImageMgmnt ImageMgmnt { get; set; }

        public Crestron.Component.Models.ConnectedDevices ConnectedDevices { get; set; }

        public Crestron.Component.Models.DriverMgmnt DriverMgmnt { get; set; }

        /// <summary>
        /// Dante, like DeviceOperations and Sensors below, is written through a using alias so the
        /// short name binds to one specific type.
        /// </summary>
        public Dante Dante { get; set; }

        public Crestron.Component.Models.ParentDevice ParentDevice { get; set; }

        public Crestron.Component.Models.Endpoints Endpoints { get; set; }

        public Crestron.Component.Models.FeatureConfig FeatureConfig { get; set; }

        public Crestron.Component.Models.SnmpConfiguration SnmpConfiguration { get; set; }

        public CheckEngine CheckEngine { get; set; }

        public SubDevices SubDevices { get; set; }

        public Crestron.Component.Models.DeviceLicense DeviceLicense { get; set; }

        public DeviceOperations DeviceOperations { get; set; }

        public Crestron.Component.Models.Schedules Schedules { get; set; }

        public OutputChannels OutputChannels { get; set; }

        public AudioConfig AudioConfig { get; set; }

        public ZoneOutputs ZoneOutputs { get; set; }

        public PortSelection PortSelection { get; set; }

        public Sensors Sensors { get; set; }

        public Crestron.Utilities.Models.CameraDevices CameraDevices { get; set; }
        /// <summary>
        /// Kept separate from the Power, PowerWarmUpCoolDown, PowerController and AutoPowerConfig
        /// sections; nothing here ties their values together.
        /// </summary>
        public DevicePower DevicePower { get; set; }

        /// <summary>
        /// Adding a section means adding a property here, plus a using directive if its type lives
        /// in another ObjectComponents namespace.
        /// </summary>
        public ChildDevices ChildDevices { get; set; }
    }
}
