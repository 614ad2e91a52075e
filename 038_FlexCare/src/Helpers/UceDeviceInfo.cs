/*
 * Defines the JSON shapes for the embedded baseboard list. Each UceBaseInfo pairs a Baseboard
 * string with a DeviceInfo that holds model name, number, kit family and TSID prefix, and both
 * raise PropertyChanged on every set. ModelType arrives in JSON as text through the write-only
 * UcModelType property and is parsed into UcModel. UcEngineModelInfo is a plain holder of serial,
 * MAC and material numbers.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FlexCare.Helpers
{
    public class DeviceInfo : INotifyPropertyChanged
    {
        private string _ModelName;
        private string _ModelNumber;
        private string _TsidPrefix;
        /// <summary>
        /// Has no JsonProperty attribute, so Json.NET maps it by its own name, and a JSON null here
        /// is assigned as null.
        /// </summary>
        public string ModelName
        {
            get
            {
                return _ModelName;
            }
            set
            {
                _ModelName = value;
                RaisePropertyChanged(nameof(ModelName));
            }
        }

        [JsonProperty("ModelNumber", NullValueHandling = NullValueHandling.Ignore)]
        public string ModelNumber
        {
            get
            {
                return _ModelNumber;
            }
            set
            {
                _ModelNumber = value;
                RaisePropertyChanged(nameof(ModelNumber));
            }
        }

        /// <summary>
        /// With NullValueHandling.Ignore, an explicit JSON null is skipped on reading, just like a
        /// missing key, so KitFamily keeps the empty list from _KitFamily instead of becoming null.
        /// </summary>
        [JsonProperty("KitFamily", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> KitFamily
        {
            get
            {
                return _KitFamily;
            }
            set
            {
                _KitFamily = value;
                RaisePropertyChanged(nameof(KitFamily));
            }
        }

        [JsonProperty("TsidPrefix", NullValueHandling = NullValueHandling.Ignore)]
        public string TsidPrefix
        {
            get
            {
                return _TsidPrefix;
            }
            set
            {
                _TsidPrefix = value;
                RaisePropertyChanged(nameof(TsidPrefix));
            }
        }

        /// <summary>
        /// Write-only, so it only receives the "ModelType" text while reading. Having no getter, it
        /// is also left out when serializing.
        /// </summary>
        [JsonProperty("ModelType", NullValueHandling = NullValueHandling.Ignore)]
        public string UcModelType
        {
            set
            {
                // TryParse is case-sensitive and its result is not checked. Unrecognized or null
                // text sets ModelType to default(UcModel), and a numeric string parses to that
                // number.
                Enum.TryParse(value, out UcModel rtn);
                ModelType = rtn;
            }
        }

        /// <summary>
        /// JsonIgnore keeps the enum property out of JSON, so only UcModelType maps the "ModelType"
        /// key.
        /// </summary>
        [JsonIgnore]
        public UcModel ModelType {
            get
            {
                return _ModelType;
            }
            set
            {
                _ModelType = value;
                RaisePropertyChanged(nameof(ModelType));
            }
        }

        #region RaisePropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged([CallerMemberName] string PropertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));

        #endregion

        List<string> _KitFamily = new List<string>();
        UcModel _ModelType = UcModel.NONE;
    }

    public class UceBaseInfo : INotifyPropertyChanged
    {
        private string _Baseboard;
        public string Baseboard
        { 
            get
            {
                return _Baseboard;
            }
            set
            {
                _Baseboard = value;
                RaisePropertyChanged(nameof(Baseboard));
            }
        }

        public DeviceInfo DeviceInfo
        {
            get
            {
                return _DeviceInfo;
            }
            set
            {
                _DeviceInfo= value;
                RaisePropertyChanged(nameof(DeviceInfo));
            }
        }

        #region RaisePropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged([CallerMemberName] string PropertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));

        #endregion

        /// <summary>
        /// Starts as a new empty DeviceInfo, so an entry without a DeviceInfo key still has one. An
        /// explicit JSON null replaces it with null.
        /// </summary>
        DeviceInfo _DeviceInfo = new DeviceInfo();
    }

    /// <summary>
    /// Plain auto-properties with no change notification, unlike the other types here.
    /// </summary>
    public class UcEngineModelInfo
    {
        public string SerialNo { get; set; }
        public string MacAddress { get; set; }
        public string MaterialNo { get; set; }
    }
}
