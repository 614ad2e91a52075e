using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Crestron.CynolorMessage
{
    /// <summary>
    /// A CynoLor Telemetry messae, derived from the base Message class
    /// </summary>    
    public class Telemetry : Message
    {
        /// <summary>
        /// Gets or sets a schemaVersion which was introduced only recently to adapt to a Telemetry schema change in the server.
        /// </summary>
        public int TelemetrySchemaVersion { get; set; }

        /// <summary>
        /// Gets or sets the subtype of this message.  This is a type field specific to this payload.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Telemetry.PayloadSubTypeEnum Stype { get; set; }

        /// <summary>
        /// The base constructor runs first, so Ver and Pri already hold their defaults.
        /// TelemetrySchemaVersion stays 0 and Stype stays Device unless they are set.
        /// </summary>
        public Telemetry()
        {
            Type = PayloadTypeEnum.Put;
        }

        /// <summary>
        /// Separate from the Command and RequestResponse subtypes. The same number means different
        /// things in each class, and the name is what gets serialized.
        /// </summary>
        public enum PayloadSubTypeEnum
        {
            Device = 0,
            HeartBeat = 1,
            HeartBeatResponse = 2,
            Notification = 3,
            Command = 4,
            Route = 5,
            LogFileUpload = 6,
            AncillaryDevices = 7,
            DeviceDelta = 8,
            CloudOwnedDevices = 9,
            SpecificCloudOwnedDevice = 10,
            ExtendedHeartBeat = 11,
            Log = 12,
            NA = 13,
            Full = 14,
            LogFile = 15,
        }
    }
}
