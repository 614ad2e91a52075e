/*
 * Describes a device being registered; HydrogenFirstContactClient serializes it as the POST body
 * sent to the first contact service. The HydrogenDetails constructor copies identity, model and
 * firmware fields, and the parameterless one lets Json.NET build an instance in FromJson. Opt-in
 * serialization means only JsonProperty members reach JSON, all of them optional and dropped when
 * null. Key and IoTHubUri have no attribute, so they stay local and, unlike the other properties,
 * raise no PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Net.IOTHUB.Hydrogen;
using Newtonsoft.Json;



namespace Net.IOTHUB.FCS
{

    [JsonObject(MemberSerialization.OptIn)]
    public class IncomingDevice : INotifyPropertyChanged
    {
        private string _buildDate;
        private string _cid;
        private string _mACAddress;
        private string _manufacturer;
        private string _model;
        private string _name;
        private string _serialNumber;
        private string _type;
        private string _version;

        private string _key;
        private string _IoTHubUri;

        private string _pufversion;



        /// <summary>
        /// Kept as a string, so no date parsing or format check happens here.
        /// </summary>
        [JsonProperty("BuildDate", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string BuildDate
        {
            get
            {
                return _buildDate;
            }
            set
            {
                // Setters fire PropertyChanged only when the value changes; assigning the same
                // string again is silent.
                if (_buildDate != value)
                {
                    _buildDate = value;
                    RaisePropertyChanged();
                }
            }
        }

       
        [JsonProperty("Cid", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Cid
        {
            get
            {
                return _cid;
            }
            set
            {
                if (_cid != value)
                {
                    _cid = value;
                    RaisePropertyChanged();
                }
            }
        }

        

        /// <summary>
        /// The JSON name is MACAddress, while HydrogenDetails holds the source as MacAddress; the
        /// HydrogenDetails constructor maps one to the other.
        /// </summary>
        [JsonProperty("MACAddress", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string MACAddress
        {
            get
            {
                return _mACAddress;
            }
            set
            {
                if (_mACAddress != value)
                {
                    _mACAddress = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("Manufacturer", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Manufacturer
        {
            get
            {
                return _manufacturer;
            }
            set
            {
                if (_manufacturer != value)
                {
                    _manufacturer = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("Model", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Model
        {
            get
            {
                return _model;
            }
            set
            {
                if (_model != value)
                {
                    _model = value;
                    RaisePropertyChanged();
                }
            }
        }

        
        [JsonProperty("Name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged();
                }
            }
        }

      
        [JsonProperty("SerialNumber", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                if (_serialNumber != value)
                {
                    _serialNumber = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("Type", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                if (_type != value)
                {
                    _type = value;
                    RaisePropertyChanged();
                }
            }
        }

       
        /// <summary>
        /// Filled from HydrogenDetails.FirmwareVersion by the constructor, so here it holds the
        /// firmware version.
        /// </summary>
        [JsonProperty("Version", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                if (_version != value)
                {
                    _version = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Copied from HydrogenDetails.PUFVersion; a null value is left out of the body.
        /// </summary>
        [JsonProperty("PUFVersion", Required =  Required.Default , NullValueHandling = NullValueHandling.Ignore)]
        public string PUFVersion
        {
            get
            {
                return _pufversion;
            }
                set
            {
                if (_pufversion != value)
                {
                    _pufversion = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Neither constructor sets Key or IoTHubUri, so a caller must assign them directly.
        /// </summary>
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public string IoTHubUri
        {
            get { return _IoTHubUri; }
            set { _IoTHubUri = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string ToJson()
        {
            // The output has the same shape as the body CreateAsync sends, because both use
            // default Json.NET settings on this type.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        public static IncomingDevice FromJson(string data)
        {
            // Json.NET picks the public parameterless constructor; Key and IoTHubUri in the input
            // are ignored because they carry no JsonProperty.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<IncomingDevice>(data);
        }

        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The local copy guards against the handler list changing between the null check and
            // the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }



        /// <summary>
        /// A null d throws NullReferenceException on the first read. The setters run here, but no
        /// handler can be attached yet, so no events fire.
        /// </summary>
        public IncomingDevice(HydrogenDetails d)
        {
            Cid = d.Cid;
            Name = d.Name;
            Model = d.Model;
            Manufacturer = d.Manufacturer;
            Type = d.Type;
            MACAddress = d.MacAddress;
            SerialNumber = d.SerialNumber;
            BuildDate = d.BuildDate;
            Version = d.FirmwareVersion;
            PUFVersion = d.PUFVersion;

        }

        /// <summary>
        /// Lets Json.NET create an instance without a HydrogenDetails.
        /// </summary>
        public IncomingDevice()
        {
            
        }
    }
}
