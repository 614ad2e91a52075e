/*
 * Holds the registration reply from the first contact service, which HydrogenFirstContactClient
 * and FromJson deserialize and which data binding can observe through INotifyPropertyChanged.
 * Opt-in serialization means only JsonProperty members take part in JSON. Owned and Status are
 * required, so Json.NET throws when either is missing from the input. Every other property is
 * optional and is left out of the output when null. Each setter stores the value and raises
 * PropertyChanged only when the new value differs from the stored one.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Newtonsoft.Json;


namespace Net.IOTHUB.FCS
{


    [JsonObject(MemberSerialization.OptIn)]
    public class DeviceRegistrationResponse : INotifyPropertyChanged
    {
        private string _cid;
        private string _key;
        private string _uri;
        private bool _owned;
        private bool? _enabled;
        private string _reason;
        private int? _httpsRegistrationRetryInterval;
        private int? _ioTHeartbeatInterval;
        private DeviceRegistrationStatus _status;



        /// <summary>
        /// A null Cid is omitted when serializing, and a reply without one leaves the field null
        /// after deserializing.
        /// </summary>
        [JsonProperty("Cid", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Cid
        {
            get
            {
                return _cid;
            }
            set
            {
                // The equality guard stops repeated assignments of the same value from firing
                // PropertyChanged; string != compares contents, not references.
                if (_cid != value)
                {
                    _cid = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("Key", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Key
        {
            get
            {
                return _key;
            }
            set
            {
                if (_key != value)
                {
                    _key = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("Uri", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Uri
        {
            get
            {
                return _uri;
            }
            set
            {
                if (_uri != value)
                {
                    _uri = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Required.Always makes deserialization throw a JsonSerializationException when Owned is
        /// absent, so such a reply never produces an object.
        /// </summary>
        [JsonProperty("Owned", Required = Required.Always)]
        public bool Owned
        {
            get
            {
                return _owned;
            }
            set
            {
                if (_owned != value)
                {
                    _owned = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Nullable so a reply can leave it out; null then means the JSON had no value, which is
        /// distinct from false.
        /// </summary>
        [JsonProperty("Enabled", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                // Comparing bool? values treats null and false as different, so a change from null
                // to false still raises the event.
                if (_enabled != value)
                {
                    _enabled = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("Reason", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Reason
        {
            get
            {
                return _reason;
            }
            set
            {
                if (_reason != value)
                {
                    _reason = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// A reply that omits either interval leaves it null, so readers must handle the no-value
        /// case.
        /// </summary>
        [JsonProperty("HttpsRegistrationRetryInterval", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? HttpsRegistrationRetryInterval
        {
            get
            {
                return _httpsRegistrationRetryInterval;
            }
            set
            {
                if (_httpsRegistrationRetryInterval != value)
                {
                    _httpsRegistrationRetryInterval = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("IoTHeartbeatInterval", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? IoTHeartbeatInterval
        {
            get
            {
                return _ioTHeartbeatInterval;
            }
            set
            {
                if (_ioTHeartbeatInterval != value)
                {
                    _ioTHeartbeatInterval = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Status has no StringEnumConverter, so Json.NET writes it as the member's integer
        /// position and reads either that integer or the member name; like Owned, it is required.
        /// </summary>
        [JsonProperty("Status", Required = Required.Always)]
        public DeviceRegistrationStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    RaisePropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string ToJson()
        {
            // Uses default settings, so the opt-in attributes alone decide which members appear
            // and which nulls are dropped.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        public static DeviceRegistrationResponse FromJson(string data)
        {
            // Throws when the text lacks Owned or Status, because both are marked Required.Always.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceRegistrationResponse>(data);
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property, so the Status setter, for
        /// example, reports "Status".
        /// </summary>
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the delegate to a local means a handler removed on another thread between
            // the check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Device Registration Reponse values from the first contact service
    /// </summary>
    public enum DeviceRegistrationStatus
    {
        /// <summary>
        /// Success  
        /// </summary>
        RegistrationSuccessful,
        /// <summary>
        /// Throttling active
        /// </summary>
        ThrottlingTimout,
        /// <summary>
        /// blocked at Cloud Services
        /// </summary>
        BlockedInIoTHub,
        /// <summary>
        /// No MAC Address in request
        /// </summary>
        BadMacID,

        /// <summary>
        /// Status is serialized as a position, so moving or inserting members changes the integers
        /// that ToJson writes and how integer replies are read.
        /// </summary>
        RegistrationFailed,
        /// <summary>
        /// Firmware is unsupported 
        /// </summary>
        UnsupportedFW, 
        /// <summary>
        /// No device type supplied in request 
        /// </summary>
        UnsupportedDevice, 
        /// <summary>
        /// The server responsible for making the json list of approved firmware versions is not available.
        /// </summary>
        FWListNotAvailable, 
        /// <summary>
        /// The Cid in the message is missing or for some reason is to long bad.
        /// </summary>
        BadCid,
        /// <summary>
        /// Device_Invalid and Duplicate_Mac are the last members, so appending after them leaves
        /// every existing integer unchanged.
        /// </summary>
        Device_Invalid,
        Duplicate_Mac

    }

}
