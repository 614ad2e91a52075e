/*
 * Defines JSON document models for device properties such as streams, network and proxy settings,
 * router port maps, programs, run-time UI settings and power schedules, all read and written
 * through Newtonsoft.Json. The versioned classes convert a JObject between schema levels by
 * deserializing it into the POCO of one level and serializing it back, and some hand older input
 * to the base class first. The SanitizeDependencies methods clear a dependent value when the flag
 * that governs it is off or unset. A separate extension stamps every program IP table entry with
 * the key of the program slot that owns it.
 */
using Crestron.Component.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron.Component;
using Crestron.Utilities;
using System.Collections.Generic;
using System;
using Crestron.Utilities.Models.ObjectComponents.RunTimeSettings;
using Crestron.Utilities.Models.ObjectComponents.PolyComVideoConference;
using System.Threading.Tasks;
using Crestron.Utilities.VersionComparison;

namespace Crestron.Component.Models
{

    /// <summary>
    /// Plain property bag with no logic; every value is nullable, so deserializing JSON that lacks
    /// a key leaves that property null instead of a default such as false or 0.
    /// </summary>
    public class TxStreamObject
    {

        public bool? IsDisabled { get; set; }

        public bool? IsMuted { get; set; }

        public string SessionNameRequested { get; set; }

        public string SessionNameStatus { get; set; }

        public string SessionId { get; set; }

        public string NetworkAddressRequested { get; set; }

        public string NetworkAddressStatus { get; set; }

        public int? PortRequested { get; set; }

        public int? PortStatus { get; set; }

        public string EncodingFormat { get; set; }

        public int? EncodingSampleRate { get; set; }

        public int? BitRate { get; set; }

        public int? Channels { get; set; }

        public bool? IsEncryptionEnabled { get; set; }

        public bool? IsAutomaticInitiationEnabled { get; set; }

        public bool? StartRequested { get; set; }

        public bool? StopRequested { get; set; }

        public string StreamStatus { get; set; }

        public string ErrorCode { get; set; }

        public string DiagnosticMessage { get; set; }
    }
}
namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class SecondaryAudioRx : DevicePropertyDocument
    {
        /// <summary>
        /// AudioMode
        /// </summary>
        public string AudioMode { get; set; }
    }
}
namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class SecondaryAudioTx : DevicePropertyDocument
    {
        /// <summary>
        /// AudioMode
        /// </summary>
        public string AudioMode { get; set; }
    }
}
namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class NetworkManagement : DevicePropertyDocument
    {
        private string CurrentVersion = "2.0.0";

        /// <summary>
        /// The property name starts lower case, so serialization writes the key as "isLldpEnabled";
        /// Newtonsoft falls back to a case-insensitive match when reading, so an input key
        /// "IsLldpEnabled" still binds here.
        /// </summary>
        public bool? isLldpEnabled { get; set; }

        public string DeviceMode { get; set; }

        public bool? isCiscoDiscoveryProtocolEnabled { get; set; }

        public string CourtesyNetworkPortVlanTag { get; set; }
    }
}
namespace Crestron.Component.Models
{
    /// <summary>
	/// ParentDevice object
	/// </summary>
    public class ParentDevice : DevicePropertyDocument
    {
        /// <summary>
        /// SerialNumber
        /// </summary>
        [DeviceReadonly]
        public string SerialNumber { get; set; }

        /// <summary>
        /// SlotInParent
        /// </summary>
        [DeviceReadonly]
        public string SlotInParent { get; set; }
    }
}
namespace Crestron.Component.Models
{
    /// <summary>
	/// PeripheralControl object
	/// </summary>
    [DatabaseDocument]
    public class PeripheralControl : DevicePropertyDocument
    {
        /// <summary>
        /// FrontPanelLedsEnabled
        /// </summary>
        public bool? IsFrontPanelLedsEnabled { get; set; }

        /// <summary>
        /// FrontPanelLockoutEnabled
        /// </summary>
        public bool? IsFrontPanelLockoutEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether USB Service port on the device's hardware is enabled.
        /// </summary>
        public bool? IsUsbServicePortEnabled { get; set; }
    }

}
namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class PolyComVideoConference : DevicePropertyDocument
    {
        public string StandbyState { get; set; }

        public PolyComSip Sip { get; set; }

        /// <summary>
        /// Calls are keyed by a string; the dictionary itself may be null when the document has no
        /// such key.
        /// </summary>
        public Dictionary<string, PolyComCallDetails> ConnectedCalls { get; set; }

        public PolyComCallSettings CallSettings { get; set; }

        public PolyComMicrophones Microphones { get; set; }

        public PolyComVideo Video { get; set; }
    }

}
namespace Crestron.Component.Models
{
    internal static class ProgamExtensions
    {
        /// <summary>
        /// Copies each program slot key into the CloudReferenceDeviceSlot of every IP table entry
        /// under that slot, changing the objects in place and returning the same Programs instance.
        /// For example, an entry under library key "App1" ends with CloudReferenceDeviceSlot
        /// "App1". A null or empty library returns programs untouched.
        /// </summary>
        public static async Task<Programs> AssignSlotInformation(this Programs programs)
        {
            if (programs.ProgramInstanceLibrary != null && programs.ProgramInstanceLibrary.Count > 0)
            {
                await programs.ProgramInstanceLibrary.ForEachAsync(
                    async (deviceSlot) =>
                    {
                        // The null-conditional skips a slot whose value is null; such a slot, or
                        // one whose table or entries are null, is passed over without error.
                        var slotIpTable = deviceSlot.Value?.IpTable;
                        if (slotIpTable != null && slotIpTable.Entries != null)
                        {
                            await slotIpTable.Entries.ForEachAsync((entry) =>
                            {
                                // Overwrites whatever slot reference the entry already held, so
                                // the library key always wins.
                                entry.Value.CloudReferenceDeviceSlot = deviceSlot.Key;
                            });
                        }
                    }
                );
            }

            return programs;
        }
    }
}
namespace Crestron.Component.Models
{
    public class Programs_2_4_0 : Programs_2_1_6
    {
        private string CurrentVersion = "2.4.0";

        public Dictionary<string, ProgramInstanceObject_2_4_0> ProgramInstanceLibrary { get; set; }

        /// <summary>
        /// Brings a Programs document of any level into the 2.4.0 shape. Newer or equal documents
        /// are only rounded through this POCO; older ones, including one with no or an empty
        /// Version, are first upscaled by the 2.1.6 base and then rounded through this POCO.
        /// </summary>
        public override JObject Upscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            // Documents at 2.4.0 or later are only normalized to this shape.
            // A missing Version goes through the 2.1.6 upscale first.
            if (!string.IsNullOrEmpty(version) && (version.Compare(CurrentVersion) >= 0))
            {
                // The round trip drops any JSON key that has no matching property here, since
                // Newtonsoft ignores unknown members by default, and adds every known property
                // that was absent as an explicit null.
                Programs_2_4_0 poco_2_4_0 = JsonConvert.DeserializeObject<Programs_2_4_0>(originalObject.ToString());
                return JObject.FromObject(poco_2_4_0);
            }

            //Upscale From version 2.1.6 to 2.4.0
            Programs_2_4_0 upscaled_poco_2_4_0 = JsonConvert.DeserializeObject<Programs_2_4_0>(base.Upscale(originalObject).ToString());
            return JObject.Parse(JsonConvert.SerializeObject(upscaled_poco_2_4_0));
        }

        /// <summary>
        /// Keeps a document at 2.4.0 or later in this shape; an older, empty or missing Version is
        /// passed unchanged to the 2.1.6 Downscale, so this level adds nothing for older targets.
        /// </summary>
        public override JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");

            // The comparison uses the Version inside the document itself, not any version
            // argument.
            if (!String.IsNullOrEmpty(version) && (version.Compare(CurrentVersion) >= 0))
            {
                Programs_2_4_0 poco_2_4_0 = JsonConvert.DeserializeObject<Programs_2_4_0>(originalObject.ToString());
                return JObject.FromObject(poco_2_4_0);

            }
            return base.Downscale(originalObject);
        }
    }
}
namespace Crestron.Component.Models
{
    public class ProgramInstanceObject_2_4_0 : ProgramInstanceObject_2_1_6
    {
        /// <summary>
        /// Gets or sets the Program Details
        /// </summary>
        public ProgramDetails ProgramDetails { get; set; }

        public string DownloadStatus { get; set; }

        public string DownloadedFile { get; set; }

        public string DownloadedFilePath { get; set; }

        public Programs_IpTable IpTable { get; set; }

        [DeviceReadonly]
        public bool? DoNotCopyIpTable { get; set; }
    }

    public class ProgramDetails : ProgramDetails_2_1_6
    {
        public string MinimumFirmwareVersion { get; set; }

        public string ProgramTool { get; set; }

        public string DesignToolId { get; set; }

        public string ProgramToolId { get; set; }

        public string ArchiveName { get; set; }

        public string PlugInVersion { get; set; }
    }

    public class Programs_IpTable
    {
        public bool? IsReadOnly { get; set; }

        public string MaxEntries { get; set; }

        public List<string> EntriesCurrentKeyList { get; set; }

        public GenericDictionary<string, ProgramsIpTableEntryObject> Entries { get; set; }
    }

    public class ProgramsIpTableEntryObject : GenericDictionaryEntry
    {
        public string ProgramInstanceId { get; set; }

        public string IpId { get; set; }

        public string Address { get; set; }

        public string Type { get; set; }

        public string DeviceId { get; set; }

        public int? Port { get; set; }

        public string ConnectionType { get; set; }

        public string Status { get; set; }

        public string Model { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Filled by AssignSlotInformation with the library key of the program instance whose IP
        /// table holds this entry.
        /// </summary>
        [DeviceReadonly]
        public string CloudReferenceDeviceSlot { get; set; }
    }
}
namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class Proxy : Proxy_2_0_2
    {
        private string CurrentVersion = "2.1.0";

        public bool? IsExcludeLocalEnabled { get; set; }

        /// <summary>
        /// Ignores the document's Version and never calls the base Upscale: every input is rounded
        /// through the 2.1.0 POCO, so unknown keys are dropped and missing known keys come back as
        /// null.
        /// </summary>
        public override JObject Upscale(JObject originalObject)
        {
            var proxy = JsonConvert.DeserializeObject<Proxy>(originalObject.ToString());
            return JObject.FromObject(proxy);
        }

        /// <summary>
        /// Unlike the other Downscale methods, this one does no conversion at all: the same JObject
        /// instance comes back for a new enough Version, and null comes back otherwise.
        /// </summary>
        public override JObject Downscale(JObject originalObject)
        {
            string version = (string)originalObject.SelectToken("Version");
            // Documents at 2.1.0 or later are returned as the same object,
            // not copied.
            if (!String.IsNullOrEmpty(version) && (version.Compare(CurrentVersion) >= 0))
            {
                return originalObject;
            }
            else
            {
                // A Version below 2.1.0, or an empty or missing one, yields null, so callers
                // receive no document for older targets.
                originalObject = null;
                return originalObject;
            }
        }
    }
}
namespace Crestron.Component.Models
{
    [DatabaseDocument]
    public class Router : DevicePropertyDocument
    {
        public int? AdapterId { get; set; }

        public bool? AutomaticMode { get; set; }

        public string RouterPrefix { get; set; }

        public bool? RouterOnlineDelay { get; set; }

        public bool? IsIsolationModeEnabled { get; set; }

        public List<string> PortMapCurrentKeyList { get; set; }

        public GenericDictionary<string, PortMapObject> PortMap { get; set; }

        /// <summary>
        /// Works on the raw JObject rather than on this instance, mutates it in place and returns
        /// the same object. When AutomaticMode is present and its text lowercases to "true",
        /// RouterPrefix is set to JSON null. A boolean true prints as "True" and a string "TRUE"
        /// also matches; false, a null token or a missing key leave RouterPrefix as it was.
        /// </summary>
        public virtual JObject SanitizeDependencies(JObject originalObject)
        {
            var automaticModeValue = originalObject.SelectToken("AutomaticMode");
            if (automaticModeValue != null && automaticModeValue.Type != JTokenType.Null)
            {
                if (automaticModeValue.ToString().ToLower() == "true")
                {
                    // Adds the key with a null value if the document did not contain RouterPrefix
                    // before.
                    originalObject["RouterPrefix"] = null;
                }
            }
            return originalObject;
        }

    }

    public class PortMapObject : GenericDictionaryEntry
    {
        public string PortMapId { get; set; }

        public int? ExternalPort { get; set; }

        public int? InternalPort { get; set; }

        public string Destination { get; set; }

        public string Protocol { get; set; }
    }

}
namespace Crestron.Component.Models
{
    public class Background : Background240
    { 
        public Dictionary<string, CustomBackgroundItems> CustomBackgroundItems { get; set; }

        public string Version { get; set; }
    }
}
namespace Crestron.Component.Models
{
    public class Background200
    {
        public bool? EnableCustomBackgrounds { get; set; }

        public int? IntervalBetweenBackgroundsSeconds { get; set; }

        public List<CustomBackground> CustomBackgroundList { get; set; }

        public bool? BackGroundOverlay { get; set; }

        /// <summary>
        /// Applies three cases by flag state: unset drops the whole list, false keeps each entry
        /// but blanks its URL, and true leaves everything. For example, a false flag with two
        /// entries leaves two entries whose URL is "".
        /// </summary>
        public virtual void SanitizeDependencies()
        {
            if (!EnableCustomBackgrounds.HasValue)
            {
                // An empty list is left as an empty list rather than turned into null, because of
                // the Count check.
                if (CustomBackgroundList != null && CustomBackgroundList.Count > 0)
                {
                    this.CustomBackgroundList = null;
                }
            }

            if (EnableCustomBackgrounds.HasValue && !EnableCustomBackgrounds.Value)
                if (this.CustomBackgroundList != null && this.CustomBackgroundList.Count > 0)
                {
                    // Entries are kept so their other fields survive; only URL is replaced, with
                    // an empty string rather than null.
                    for (int i = 0; i < this.CustomBackgroundList.Count; i++)
                        this.CustomBackgroundList[i].URL = "";
                }
        }
    }
}
namespace Crestron.Component.Models
{
    public class RunTimeSettings : RunTimeSettings_2_7_0
    {
        private string CurrentVersion = "3.2.0";

        public bool? PinPointUxHelpEnabled { get; set; }

        public string PinPointUxHelpText { get; set; }

        /// <summary>
        /// The settingsVersion argument is not read; every document is rounded through the 3.2.0
        /// POCO with no base call, so keys this POCO lacks are dropped.
        /// </summary>
        public override JObject Upscale(JObject originalObject, string settingsVersion)
        {
            var poco_3_2_0 = JsonConvert.DeserializeObject<RunTimeSettings>(originalObject.ToString());
            return JObject.FromObject(poco_3_2_0);
        }

        /// <summary>
        /// Decides by the runtimeVersion argument, not the document's Version. A runtime at 3.2.0
        /// or later keeps this shape; a lower, empty or null runtime goes to the 2.7.0 Downscale.
        /// </summary>
        public override JObject Downscale(JObject originalObject, string runtimeVersion)
        {
            if (!String.IsNullOrEmpty(runtimeVersion) && (runtimeVersion.Compare(CurrentVersion) >= 0))
            {
                var poco_3_2_0 = JsonConvert.DeserializeObject<RunTimeSettings>(originalObject.ToString());
                return JObject.FromObject(poco_3_2_0);
            }

            return base.Downscale(originalObject, runtimeVersion);
        }

        /// <summary>
        /// Base sanitizing runs first, then the touch-screen backgrounds, then the help text rule.
        /// Each shown level also sanitizes TouchScreenBackgrounds after its base, so that step runs
        /// once per level in the chain and has to give the same result when repeated.
        /// </summary>
        public override void SanitizeDependencies()
        {
            base.SanitizeDependencies();

            if (this.TouchScreenBackgrounds != null)
                this.TouchScreenBackgrounds.SanitizeDependencies();

            // Only an unset flag clears the text; a false flag keeps it.
            if (!PinPointUxHelpEnabled.HasValue)
                PinPointUxHelpText = null;
        }
    }

    public class RunTimeSettings_2_6_0 : RunTimeSettings_2_5_0
    {
        private string CurrentVersion = "2.6.0";

        public bool? IsReserveNowButtonShown { get; set; }

        public string PinPointUxTheme { get; set; }

        public TouchPanelSelection TouchPanelSelection { get; set; }

        /// <summary>
        /// The settingsVersion argument is not read; every document is rounded through the 2.6.0
        /// POCO.
        /// </summary>
        public override JObject Upscale(JObject originalObject, string settingsVersion)
        {
            var poco_2_6_0 = JsonConvert.DeserializeObject<RunTimeSettings_2_6_0>(originalObject.ToString());
            return JObject.FromObject(poco_2_6_0);
        }

        /// <summary>
        /// A runtime at 2.6.0 or later keeps this shape; anything lower, empty or null is handed to
        /// the 2.5.0 Downscale, which repeats the same test one level down.
        /// </summary>
        public override JObject Downscale(JObject originalObject, string runtimeVersion)
        {
            if (!String.IsNullOrEmpty(runtimeVersion) && (runtimeVersion.Compare(CurrentVersion) >= 0))
            {
                var poco_2_6_0 = JsonConvert.DeserializeObject<RunTimeSettings_2_6_0>(originalObject.ToString());
                return JObject.FromObject(poco_2_6_0);
            }

            return base.Downscale(originalObject, runtimeVersion);
        }

        public override void SanitizeDependencies()
        {
            base.SanitizeDependencies();

            if (this.TouchScreenBackgrounds != null)
                this.TouchScreenBackgrounds.SanitizeDependencies();
        }
    }

    public class RunTimeSettings_2_4_0 : RunTimeSettings_2_3_0
    {
        private string CurrentVersion = "2.4.0";

        public Background240 Backgrounds { get; set; }

        /// <summary>
        /// Uses the document's own Version, not settingsVersion, both for the early return and as
        /// the version passed to the base Upscale. Documents at 2.4.0 or later come back as the
        /// same JObject instance without a round trip.
        /// </summary>
        public override JObject Upscale(JObject originalObject, string settingsVersion)
        {
            string version = (string)originalObject.SelectToken("Version");
            // Only a null Version skips the early return test; an empty string still reaches
            // Compare.
            if (version != null && (Utilities.VersionComparison.CompareVersionsExtension.Compare(version, CurrentVersion) >= 0))
                return originalObject;

            //After running the POCO to read version 2.0.0 and below, POCO will contain the CurrentVersion object
            var poco_2_0_0 = JsonConvert.DeserializeObject<RunTimeSettings_2_0_0>(base.Upscale(originalObject, version).ToString());
            var jObject_2_0_0 = JObject.Parse(JsonConvert.SerializeObject(poco_2_0_0));

            //Need to create the BackGroundOverlay POCO in order to prevent null exceptions
            //when reading from DB
            var back240 = new Background240();

            //New POCO containing the Background overlay (No longer being transformed)
            if (poco_2_0_0.Backgrounds != null)
            {
                // The converted document's background values are not carried over: any non-null
                // Backgrounds is replaced by a freshly serialized default Background240. For
                // example, a 2.3.0 document with custom background fields ends with only the
                // defaults of a new Background240.
                jObject_2_0_0["Backgrounds"] = JObject.Parse(JsonConvert.SerializeObject(back240));
            }
            else
                jObject_2_0_0["Backgrounds"] = null;

            // The final round trip through the 2.4.0 POCO drops keys this level does not define
            // and fills missing ones with null.
            var latest_poco = JsonConvert.DeserializeObject<RunTimeSettings_2_4_0>(jObject_2_0_0.ToString());
            return JObject.Parse(JsonConvert.SerializeObject(latest_poco));
        }

        /// <summary>
        /// A runtime at 2.4.0 or later keeps this shape; anything lower, empty or null goes to the
        /// 2.3.0 Downscale.
        /// </summary>
        public override JObject Downscale(JObject originalObject, string runtimeVersion)
        {
            if (!String.IsNullOrEmpty(runtimeVersion) && (runtimeVersion.Compare(CurrentVersion) >= 0))
            {
                var poco_2_4_0 = JsonConvert.DeserializeObject<RunTimeSettings_2_4_0>(originalObject.ToString());
                return JObject.FromObject(poco_2_4_0);
            }

            return base.Downscale(originalObject, runtimeVersion);
        }

        public override void SanitizeDependencies()
        {
            base.SanitizeDependencies();

            if (this.TouchScreenBackgrounds != null)
                this.TouchScreenBackgrounds.SanitizeDependencies();
        }
    }
}
namespace Crestron.Component.Models
{
    public class CustomHelp
    {
        public Dictionary<string, CustomHelpItems> CustomHelpItems { get; set; }

        /// <summary>
        /// Only the item under the exact key "CustomHelpItem1" is checked; any other key is left as
        /// it is.
        /// </summary>
        public void SanitizeDependencies()
        {
            if (this.CustomHelpItems != null && this.CustomHelpItems.Count > 0)
            {
                CustomHelpItems helpItem;
                // The URL is cleared only when IsEnabled is null; an item with IsEnabled false
                // keeps its URL, and a null item is skipped.
                if (this.CustomHelpItems.TryGetValue("CustomHelpItem1", out helpItem) && helpItem != null && !helpItem.IsEnabled.HasValue)
                {
                    helpItem.CustomHelpPageUrl = null;
                }
            }
        }
    }

    public class CustomHelpItems
    {
        public bool? IsEnabled { get; set; }

        public string CustomHelpPageUrl { get; set; }
    }
}
namespace Crestron.Component.Models
{
    /// <summary>
    /// Occupany Sensor Object
    /// </summary>
    public class OccupancySensor2
    {
        /// <summary>
        /// Gets or sets the Occupancy Sensors.
        /// </summary>
        public Dictionary<string, Sensors> Sensors { get; set; }
    }

    /// <summary>
    /// Sensors oject containing status and configuration of Sensor
    /// </summary>
    public class Sensors
    {
        /// <summary>
        /// Gets or sets a value indicating whether or not sensor is enabled.
        /// </summary>
        public bool? IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets the Device IPId.
        /// </summary>
        public ushort? IpId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether ot not sensor timeout is enabled.
        /// </summary>
        public bool? IsSensorTimeoutEnabled { get; set; }

        /// <summary>
        /// Gets or sets the timeout in seconds of the sensor/
        /// </summary>
        public uint? Timeout { get; set; }

        /// <summary>
        /// Gets or sets the model of the sensor.
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// Gets or sets the connection status of the sensor.
        /// </summary>
        public string ConnectionStatus { get; set; }

        /// <summary>
        /// Gets or sets the Status of the sensor in the room.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the type of sensor.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the display name for the sensor.
        /// </summary>
        public string DisplayName { get; set; }
    }
}
namespace Crestron.Component.Models
{
    /// <summary>
    /// RunTimeSettings object version 2.2.0
    /// </summary>
    public class RunTimeSettings_2_2_0 : RunTimeSettings_2_0_3
    {
        private string CurrentVersion = "2.2.0";

        public CustomHelp CustomHelp { get; set; }

        /// <summary>
        /// Upscale from version 2_0_3 to version 2.2.0
        /// </summary>
        /// <param name="originalObject"></param>
        /// <param name="settingsVersion"></param>
        /// <returns></returns>
        public override JObject Upscale(JObject originalObject, string settingsVersion)
        {
            // Despite the summary, no 2.0.3 step is called: the input is only rounded through the
            // 2.2.0 POCO, whatever settingsVersion says.
            var poco_2_2_0 = JsonConvert.DeserializeObject<RunTimeSettings_2_2_0>(originalObject.ToString());
            return JObject.FromObject(poco_2_2_0);
        }

        /// <summary>
        /// The runtimeVersion argument is not consulted and the base is never called, so every
        /// target gets the 2.2.0 shape, which keeps only keys known to this POCO.
        /// </summary>
        public override JObject Downscale(JObject originalObject, string runtimeVersion)
        {
            var poco_2_2_0 = JsonConvert.DeserializeObject<RunTimeSettings_2_2_0>(originalObject.ToString());
            return JObject.FromObject(poco_2_2_0);
        }

        /// <summary>
        /// Does not call base.SanitizeDependencies; it sanitizes Logo, Backgrounds and CustomHelp
        /// itself, skipping any that are null. Higher levels reach this method through their base
        /// calls.
        /// </summary>
        public override void SanitizeDependencies()
        {
            if (this.Logo != null)
                this.Logo.SanitizeDependencies();

            if (this.Backgrounds != null)
                this.Backgrounds.SanitizeDependencies();

            if (this.CustomHelp != null)
                this.CustomHelp.SanitizeDependencies();

            // A null or false flag clears the timeout. For example, EnableCallNotification false
            // with a timeout of 30 leaves the timeout null; only true keeps 30.
            if (!EnableCallNotification.HasValue || !EnableCallNotification.Value)
            {
                CallNotificationTimeoutSeconds = null;
            }
        }
    }

    public class RunTimeSettings_2_5_0 : RunTimeSettings_2_4_0
    {
        private string CurrentVersion = "2.5.0";
        public string PinPointUXFontSize { get; set; }

        /// <summary>
        /// The settingsVersion argument is not read; every document is rounded through the 2.5.0
        /// POCO.
        /// </summary>
        public override JObject Upscale(JObject originalObject, string settingsVersion)
        {
            var poco_2_5_0 = JsonConvert.DeserializeObject<RunTimeSettings_2_5_0>(originalObject.ToString());
            return JObject.FromObject(poco_2_5_0);
        }

        /// <summary>
        /// A runtime at 2.5.0 or later keeps this shape; lower, empty or null values go to the
        /// 2.4.0 Downscale.
        /// </summary>
        public override JObject Downscale(JObject originalObject, string runtimeVersion)
        {
            if (!String.IsNullOrEmpty(runtimeVersion) && (runtimeVersion.Compare(CurrentVersion) >= 0))
            {
                var poco_2_5_0 = JsonConvert.DeserializeObject<RunTimeSettings_2_5_0>(originalObject.ToString());
                return JObject.FromObject(poco_2_5_0);
            }

            return base.Downscale(originalObject, runtimeVersion);
        }

        /// <summary>
        /// The base call reaches RunTimeSettings_2_4_0, which already sanitizes
        /// TouchScreenBackgrounds, so that object is sanitized again here.
        /// </summary>
        public override void SanitizeDependencies()
        {
            base.SanitizeDependencies();

            if (this.TouchScreenBackgrounds != null)
                this.TouchScreenBackgrounds.SanitizeDependencies();
        }
    }
}
namespace Crestron.Component.Models
{
    /// <summary>
    /// Holds one WorkTime per weekday; any day may be null when the document omits it.
    /// </summary>
    public class PowerSchedules
    {
        /// <summary>
        /// Gets or sets the work time for Monday
        /// </summary>
        public WorkTime Monday { get; set; }

        /// <summary>
        /// Gets or sets the work time for Tuesday
        /// </summary>
        public WorkTime Tuesday { get; set; }

        /// <summary>
        /// Gets or sets the work time for Wednesday
        /// </summary>
        public WorkTime Wednesday { get; set; }

        /// <summary>
        /// Gets or sets the work time for Thursday
        /// </summary>
        public WorkTime Thursday { get; set; }

        /// <summary>
        /// Gets or sets the work time for Friday
        /// </summary>
        public WorkTime Friday { get; set; }

        /// <summary>
        /// Gets or sets the work time for Saturday
        /// </summary>
        public WorkTime Saturday { get; set; }

        /// <summary>
        /// Gets or sets the work time for Sunday
        /// </summary>
        public WorkTime Sunday { get; set; }
    }
}
namespace Crestron.Component.Models
{
    /// <summary>
    /// Schedules object
    /// </summary>
    public class Schedules : DevicePropertyDocument
    {
        /// <summary>
        /// CurrentVersion
        /// </summary>
        private string CurrentVersion = "2.0.0";

        /// <summary>
        /// Schedules are keyed by a string, and each value carries its own name, port mask and
        /// weekly times.
        /// </summary>
        public Dictionary<string, Schedule> WorkHours { get; set; }
    }

    public class Schedule
    {
        /// <summary>
        /// Gets or sets the Display name for this schedule instance.
        /// </summary>
        public string FriendlyName { get; set; }

        /// <summary>
        /// Gets or sets the mask indicating what ports are to transition to on/off state given the schedule.
        /// </summary>
        public uint? AppliedPortsMask { get; set; }

        /// <summary>
        /// Gets or sets the work times for each day.
        /// </summary>
        public PowerSchedules PowerSchedules { get; set; }
    }

    /// <summary>
    /// Working hours object
    /// </summary>
    public class WorkTime
    {
        /// <summary>
        /// On or Off?
        /// </summary>
        public bool? Enabled { get; set; }

        /// <summary>
        /// When to turn on
        /// </summary>
        public string OnTime { get; set; }

        /// <summary>
        /// When to turn off
        /// </summary>
        public string OffTime { get; set; }

        /// <summary>
        /// Clears both times when Enabled is null or false, so a disabled day stores no on or off
        /// time. For example, Enabled false with an on time and an off time ends with both null;
        /// only Enabled true keeps them.
        /// </summary>
        public void SanitizeDependencies()
        {
            if (!Enabled.HasValue || !Enabled.Value)
            {
                this.OnTime = null;
                this.OffTime = null;
            }
        }
    }
}
