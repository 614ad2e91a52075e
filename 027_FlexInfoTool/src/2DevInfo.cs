/*
 * Plain data classes that hold a device's HTTP replies. Newtonsoft.Json fills most of them, and
 * one is filled from regex matches. UC2DeviceInfo's parse methods create these objects from reply
 * text and return them, with null or an empty object standing for an empty or unparseable reply.
 */
using Newtonsoft.Json;

namespace FlexInfoTool
{
    /// <summary>
    /// Built by GetRealmRand from regex matches, not from JSON. Realm and Rand are set together or
    /// the object is not created at all, and Error is set only on that method's exception path.
    /// </summary>
    public class LoginRealmRand
    {
        public string Realm { get; set; }
        public string Rand { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// No JsonProperty attributes are given, so the lower-case property names are matched to JSON
    /// keys by name. LoginAuthorization strips parentheses from the reply before it deserializes
    /// into this class.
    /// </summary>
    public class LoginAuthResponse
    {
        public string res { get; set; }
        public string msg { get; set; }
  
    }

    /// <summary>
    /// Filled by GetLogFilename. Because result is an int, the JSON must hold a number there, or
    /// deserialization throws and the caller gets an empty pre-built object.
    /// </summary>
    public class DownloadResponse
    {
        public int result { get; set; }
        public string msg { get; set; }
        public DownloadData data { get; set; }
    }

    public class DownloadData
    {
        public string errcode { get; set; }
        public string filename { get; set; }
    }
    /// <summary>
    /// The attributes map short JSON keys to readable property names, e.g. "mes" to Message.
    /// NullValueHandling.Ignore skips a JSON null, so an int such as Results keeps 0 instead of
    /// failing to take a null.
    /// </summary>
    public class DeviceStatus
    {
        [JsonProperty("result", NullValueHandling = NullValueHandling.Ignore)]
        public int Results { get; set; }
 
        [JsonProperty("mes", NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }

        [JsonProperty("data", NullValueHandling = NullValueHandling.Ignore)]
        public DeviceStatusData Data { get; set; }
    }

    /// <summary>
    /// Holds the version strings that GetVersionSummary prints. SleepStatus is an int, so a JSON
    /// null leaves it at 0 through the Ignore setting.
    /// </summary>
    public class DeviceStatusData
    {
        [JsonProperty("model", NullValueHandling = NullValueHandling.Ignore)]
        public string ModelName { get; set; }

        [JsonProperty("occupancy_status", NullValueHandling = NullValueHandling.Ignore)]
        public string OccupancyStatus { get; set; }

        [JsonProperty("serial_number", NullValueHandling = NullValueHandling.Ignore)]
        public string SerialNumber { get; set; }

        [JsonProperty("firmware_version", NullValueHandling = NullValueHandling.Ignore)]
        public string FirmwareVersion { get; set; }

        [JsonProperty("user_mode", NullValueHandling = NullValueHandling.Ignore)]
        public string UserMode { get; set; }

        [JsonProperty("language", NullValueHandling = NullValueHandling.Ignore)]
        public string Language { get; set; }

        [JsonProperty("sleep_status", NullValueHandling = NullValueHandling.Ignore)]
        public int SleepStatus { get; set; }

        [JsonProperty("android_ver", NullValueHandling = NullValueHandling.Ignore)]
        public string AndroidVersion { get; set; }

        [JsonProperty("system_ver", NullValueHandling = NullValueHandling.Ignore)]
        public string SystemVersion { get; set; }

        [JsonProperty("recovery_ver", NullValueHandling = NullValueHandling.Ignore)]
        public string RecoveryVersion { get; set; }

        [JsonProperty("uboot_ver", NullValueHandling = NullValueHandling.Ignore)]
        public string UBootVersion { get; set; }

        [JsonProperty("tp_ver", NullValueHandling = NullValueHandling.Ignore)]
        public string PanelVersion { get; set; }

        [JsonProperty("kernel_ver", NullValueHandling = NullValueHandling.Ignore)]
        public string KernelVersion { get; set; }

        [JsonProperty("hardware_ver", NullValueHandling = NullValueHandling.Ignore)]
        public string HardwareVersion { get; set; }

        [JsonProperty("avs_ver", NullValueHandling = NullValueHandling.Ignore)]
        public string AVSVersion { get; set; }

        [JsonProperty("zoom_apk_ver", NullValueHandling = NullValueHandling.Ignore)]
        public string ZoomAPKVersion { get; set; }
    }

    /// <summary>
    /// Uses the same result/mes/data envelope as DeviceStatus, with the data part typed as
    /// NetworkStatusData, whose fields GetNetworkSummary prints.
    /// </summary>
    public class NetworkStatus
    {
        [JsonProperty("result", NullValueHandling = NullValueHandling.Ignore)]
        public int Results { get; set; }

        [JsonProperty("mes", NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }

        [JsonProperty("data", NullValueHandling = NullValueHandling.Ignore)]
        public NetworkStatusData Data { get; set; }
    }
}
