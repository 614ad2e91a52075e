/*
 * Describes one device as a DeviceList extended with one settable property per component document,
 * covering areas from communication, audio and video routing through sensors, cameras, scheduling
 * panels, network and proxy settings. The class has no logic of its own. Every member is an
 * auto-property with no initializer, so each starts at its type's default and holds only what
 * other code assigns. A few members carry the DeviceReadonly attribute, which sets them apart from
 * the rest without changing how they are stored here.
 */
using Crestron.Device.Models;
using Crestron.Utilities;
using Crestron.Utilities.Models;
using Crestron.Utilities.Models.ObjectComponents.AvRouting;
using Crestron.Utilities.Models.ObjectComponents.DeviceSpecific;
using Crestron.Utilities.Models.ObjectComponents.DiscoveryConfig;
using Crestron.Utilities.Models.ObjectComponents.LogitechSync;
using Crestron.Utilities.Models.ObjectComponents.MtrStatus;
using Crestron.Utilities.Models.ObjectComponents.OnScreenDisplay;
using Crestron.Utilities.Models.ObjectComponents.RemoteWebConnection;
using Crestron.Utilities.Models.ObjectComponents.Stream;
using Crestron.Utilities.Models.ObjectComponents.UCEngine;
using Crestron.Utilities.Models.ObjectComponents.Usb;
using Crestron.Component.Models;
using Crestron.Utilities.Models.ObjectComponents.UcPresentationBox;


namespace Net.IOTHUB.Hydrogen
{

    /// <summary>
    /// Inherits DeviceList, so whatever that class declares sits beside the component properties
    /// below; nothing here overrides it.
    /// </summary>
    public class DeviceCustom : DeviceList
    {
        /// <summary>
        /// Communication and CommunicationConfigurations are separate members, so setting one
        /// leaves the other untouched.
        /// </summary>
        public Communication Communication { get; set; }
        public NaxAudio NaxAudio { get; set; }
        public Osd Osd { get; set; }
        public Usb Usb { get; set; }
        public StreamTransmit StreamTransmit { get; set; }
        public StreamReceive StreamReceive { get; set; }
        public VideoConference VideoConference { get; set; }
        public DiscoveryConfig DiscoveryConfig { get; set; }
        public Power Power { get; set; }
        /// <summary>
        /// RegistrationId is the only plain string among these members; every other property is a
        /// component type.
        /// </summary>
        public string RegistrationId { get; set; }
        public NetworkAdapters NetworkAdapters { get; set; }
        public ProximitySensor ProximitySensor { get; set; }
        public ScreenSaver ScreenSaver { get; set; }
        public ParentInfo ParentInfo { get; set; }
        public PowerWarmUpCoolDown PowerWarmUpCoolDown { get; set; }
        public BasicDriverInformation BasicDriverInformation { get; set; }
        public VideoDisplayInputSelection VideoDisplayInputSelection { get; set; }
        public LocalUsb LocalUsb { get; set; }
        public Consumables Consumables { get; set; }
        public PolyComVideoConference PolyComVideoConference { get; set; }
        public TcpPortMonitoring TcpPortMonitoring { get; set; }
        public SnmpMonitoring SnmpMonitoring { get; set; }
        public BasicMonitoring BasicMonitoring { get; set; }
        public CloudOwnedSettings CloudOwnedSettings { get; set; }
        public Volume Volume { get; set; }
        public LogitechSync LogitechSync { get; set; }
        public AppleServices AppleServices { get; set; }
        public Services Services { get; set; }
        public Router Router { get; set; }
        public AvRouting AvRouting { get; set; }
        public UCEngine UCEngine { get; set; }
        public MtrStatus MtrStatus { get; set; }
        public RemoteWebConnection RemoteWebConnection { get; set; }
        public Ieee8021x Ieee8021x { get; set; }
        public WiFi WiFi { get; set; }
        public CommunicationConfigurations CommunicationConfigurations { get; set; }
        /// <summary>
        /// Programs is the first of six members marked DeviceReadonly; the others are
        /// UiUserProject, SystemVersions, UiWebBrowserProjects, UiMobilityProjects and
        /// DeviceCapabilities.
        /// </summary>
        [DeviceReadonly]
        public Programs Programs { get; set; }
        public DeviceSpecific DeviceSpecific { get; set; }
        public Display Display { get; set; }
        public CloudSettings CloudSettings { get; set; }
        public ThirdPartyApplications ThirdPartyApplications { get; set; }
        public App App { get; set; }
        [DeviceReadonly]
        public UiUserProject UiUserProject { get; set; }
        public AudioVideoInputOutput AudioVideoInputOutput { get; set; }
        [DeviceReadonly]
        public SystemVersions SystemVersions { get; set; }
        public SystemClock SystemClock { get; set; }
        /// <summary>
        /// The property is named Sip although its type is FWSIP, so anything that reads members by
        /// name sees Sip.
        /// </summary>
        public FWSIP Sip { get; set; }
        public FusionCloud FusionCloud { get; set; }
        public AutoUpdateMaster AutoUpdateMaster { get; set; }
        public LicenseRegistry LicenseRegistry { get; set; }
        public AirMedia AirMedia { get; set; }
        [DeviceReadonly]
        public UiWebBrowserProjects UiWebBrowserProjects { get; set; }
        [DeviceReadonly]
        public UiMobilityProjects UiMobilityProjects { get; set; }
        public AirBoard AirBoard { get; set; }
        public Camera Camera { get; set; }
        [DeviceReadonly]
        public DeviceCapabilities DeviceCapabilities { get; set; }
        /// <summary>
        /// LogFile resolves to the LogFile class of this namespace, because C# finds a type in the
        /// enclosing namespace before any same-named type from the using directives; it carries the
        /// log path URL, file name, token and headers.
        /// </summary>
        public LogFile LogFile { get; set; }
        public CameraAccessory CameraAccessory { get; set; }
        public SourceSelectionConfiguration SourceSelectionConfiguration { get; set; }
        public PhotoSensor PhotoSensor { get; set; }
        public OccupancySensor OccupancySensor { get; set; }
        public Localization Localization { get; set; }
        public UsbSchedulingPanelAccessory UsbSchedulingPanelAccessory { get; set; }
        public RemoteAccessControl RemoteAccessControl { get; set; }
        public Bluetooth Bluetooth { get; set; }
        public Proxy Proxy { get; set; }
        public SchedulingPanel SchedulingPanel { get; set; }
        public TimeOptions TimeOptions { get; set; }
        public IpTable IpTable { get; set; }
        public CcdConfig CcdConfig { get; set; }
        /// <summary>
        /// UcPresentationBox is taken from the namespace imported by the last using directive.
        /// </summary>
        public UcPresentationBox UcPresentationBox { get; set; }

    }


}
