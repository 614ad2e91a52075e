/*
 * Holds one device's descriptive and subscription state as a bindable model. Every property setter
 * stores its value and raises PropertyChanged, and some setters also derive other properties:
 * SerialNumber and PidVid feed DeviceGuid, and SubscriptionId and SubscriptionActive feed the two
 * Has flags. Instances also act as factories. UcModelInfo looks up a baseboard string in a JSON
 * list embedded in the assembly, GetUceDeviceInfo builds the engine's own record from
 * GV.UceInfoCommands plus that lookup, and GetUceChildDeviceInfo builds a record for one
 * attached-device result by testing its runtime type. ProgressInfo is a separate bindable holder
 * for a progress display.
 */
using System;
using System.Collections.Generic;
using MiveLor.Helpers.AutoDiscover;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FlexCare.Helpers
{
    public class BaseModelInfo : INotifyPropertyChanged, ICloneable
    {
       #region Variables
        #region PrivateVariables
        private string _ModelName;
        private string _ModelNumber;
        private string _SerialNumber;
        private string _PidVid;
        private string _FirmwareVersion;
        private string _AppVersion;
        private string _TsidPrefix;
        private string _IpAddress;
        private string _MacAddress;
        private string _Baseboard;
        private string _DeviceGuid;

        /// <summary>
        /// GV holds GlobalVars.Instance. The AppMode setter and the factory methods read it.
        /// </summary>
        GlobalVars GV = GlobalVars.Instance;
        private bool _Enable = false;
        /// <summary>
        /// Backs CanChangeSerial, not a property of the same name. It is true for new instances,
        /// and the factory paths for the engine, extenders, cameras and touch panels set it to
        /// false.
        /// </summary>
        private bool _CanHaveSerial = true;
        private UcModel _ModelType = UcModel.NONE;
        private DeviceType _DeviceType = DeviceType.Brkt;
        private UcAppMode _AppMode = UcAppMode.NONE;
        private bool _HasSubscriptionId = false;
        private string _SubscriptionId = string.Empty;
        private bool _HasActiveSubscription = false;
        /// <summary>
        /// Starts as "Inactive", the same text the setter stores for null or empty input, so
        /// HasActiveSubscription (false) and this text agree from construction.
        /// </summary>
        private string _SubscriptionActive = "Inactive";
        private bool _AddRemoveDevice = true;
        private bool _PreviouslyRegistered = false;
        private bool _FlexCareConflict = false;
        private bool _MatchedDevice = false;
        #endregion
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When PropertyName is omitted, the compiler fills in the caller's member name. The
        /// setters here pass nameof explicitly, so each one raises its own name even when it runs
        /// from inside another setter.
        /// </summary>
        protected virtual void RaisePropertyChanged([CallerMemberName] string PropertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));

        /// <summary>
        /// MemberwiseClone is shallow. The copy shares the GV reference and the string references,
        /// and it also copies the event's delegate field, so the clone starts with the same
        /// PropertyChanged subscribers as the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #region Model Properties
        public bool Enable
        {
            get
            {
                return _Enable;
            }
            set
            {
                _Enable = value;
                RaisePropertyChanged(nameof(Enable));
            }
        }

        public string ModelName
        {
            set
            {
                _ModelName = value;
                RaisePropertyChanged(nameof(ModelName));
            }
            get
            {
                return _ModelName;
            }
        }

        public string ModelNumber
        {
            set
            {
                _ModelNumber = value;
                RaisePropertyChanged(nameof(ModelNumber));
            }
            get
            {
                return _ModelNumber;
            }
        }

        public string SerialNumber
        {
            set
            {
                _SerialNumber = value;
                RaisePropertyChanged(nameof(SerialNumber));
                // Every serial change overwrites DeviceGuid with the serial, even an empty one.
                // Order matters when PidVid is also set: in the camera path, SerialNumber is set
                // to "" first, then PidVid "X" makes DeviceGuid "X"; setting SerialNumber to ""
                // afterwards would make it "" again.
                DeviceGuid = SerialNumber;
            }
            get
            {
                return _SerialNumber;
            }
        }

        public bool CanChangeSerial
        {
            set
            {
                _CanHaveSerial = value;
                RaisePropertyChanged(nameof(CanChangeSerial));
            }
            get
            {
                return _CanHaveSerial;
            }
        }

        public string PidVid
        {
            set
            {
                _PidVid = value;
                RaisePropertyChanged(nameof(PidVid));
                // DeviceGuid prefers the serial. With SerialNumber null or "", it becomes PidVid;
                // otherwise it stays the serial. For example, serial "S1" and PidVid "P1" give
                // "S1".
                DeviceGuid = string.IsNullOrEmpty(SerialNumber) ? PidVid : SerialNumber;
            }
            get
            {
                return _PidVid;
            }
        }

        public string FirmwareVersion
        {
            set
            {
                _FirmwareVersion = value;
                RaisePropertyChanged(nameof(FirmwareVersion));
            }
            get
            {
                return _FirmwareVersion;
            }
        }

        public string AppVersion
        {
            set
            {
                _AppVersion = value;
                RaisePropertyChanged(nameof(AppVersion));
            }
            get
            {
                return _AppVersion;
            }
        }

        public string TsidPrefix
        {
            set
            {
                _TsidPrefix = value;
                RaisePropertyChanged(nameof(TsidPrefix));
            }
            get
            {
                return _TsidPrefix ;
            }
        }

        public UcModel ModelType
        {
            set
            {
                _ModelType = value;
                RaisePropertyChanged(nameof(ModelType));
            }
            get
            {
                return _ModelType;
            }
        }

        public DeviceType DeviceType
        {
            set
            {
                _DeviceType = value;
                RaisePropertyChanged(nameof(DeviceType));
            }
            get
            {
                return _DeviceType;
            }
        }

        public UcAppMode AppMode
        {
            set
            {
                _AppMode = value;
                // For this one app mode, the setter passes three model names to
                // GV.AddRemDisplayFilter before raising the change. It does so on every such set,
                // including repeated sets of the same value, and also on the copies built by
                // GetUceDeviceInfo.
                if (value == UcAppMode.Zoom)
                {
                    var tmp = new[] { "TSW-760", "TS-770", "TS-770-GV" };
                    GV.AddRemDisplayFilter(tmp);
                }
                RaisePropertyChanged(nameof(AppMode));
            }
            get
            {
                return _AppMode;
            }
        }

        public string IpAddress
        {
            get
            {
                return _IpAddress;
            }
            set
            {
                _IpAddress = value;
                RaisePropertyChanged(nameof(IpAddress));
            }
        }

        public string MacAddress
        {
            get
            {
                return _MacAddress;
            }
            set
            {
                _MacAddress = value;
                RaisePropertyChanged(nameof(MacAddress));
            }
        }

        public string Baseboard
        {
            set
            {
                _Baseboard = value;
                RaisePropertyChanged(nameof(Baseboard));
            }
            get
            {
                return _Baseboard;
            }
        }

        public string DeviceGuid
        {
            set
            {
                _DeviceGuid = value;
                RaisePropertyChanged(nameof(DeviceGuid));
            }
            get
            {
                return _DeviceGuid;
            }
        }

        public bool HasSubscriptionId
        {
            set
            {
                _HasSubscriptionId = value;
                RaisePropertyChanged(nameof(HasSubscriptionId));
            }
            get
            {
                return _HasSubscriptionId;
            }
        }

        public string SubscriptionId
        {
            set
            {
                _SubscriptionId = value;
                // HasSubscriptionId is recomputed from the pattern check on every set and is
                // raised before SubscriptionId itself. Null or empty gives false.
                HasSubscriptionId = SubscriptionIdCheck.CheckIdPattern(value);
                RaisePropertyChanged(nameof(SubscriptionId));
            }
            get
            {
                return _SubscriptionId;
            }
        }

        public bool HasActiveSubscription
        {
            // The private setter means HasActiveSubscription is only ever derived, through the
            // SubscriptionActive setter.
            private set
            {
                _HasActiveSubscription = value;
                RaisePropertyChanged(nameof(HasActiveSubscription));
            }
            get
            {
                return _HasActiveSubscription;
            }
        }

        public string SubscriptionActive
        {
            set
            {
                // Null or empty is stored as "Inactive", so after any set the getter never returns
                // null or empty.
                if (string.IsNullOrEmpty(value))
                    _SubscriptionActive = "Inactive";
                else
                    _SubscriptionActive = value;

                // Only the text "active" in any letter case makes the flag true. For example,
                // "ACTIVE" gives true, while "Inactive" or "active " with a trailing space gives
                // false.
                HasActiveSubscription = _SubscriptionActive.Equals("active", StringComparison.InvariantCultureIgnoreCase) ? true : false;
                RaisePropertyChanged(nameof(SubscriptionActive));
            }
            get
            {
                return _SubscriptionActive;
            }
        }

        public bool AddRemoveDevice
        {
            set
            {
                _AddRemoveDevice = value;
                RaisePropertyChanged(nameof(AddRemoveDevice));
            }
            get
            {
                return _AddRemoveDevice;
            }
        }

        public bool PreviouslyRegistered
        {
            set
            {
                _PreviouslyRegistered = value;
                RaisePropertyChanged(nameof(PreviouslyRegistered));
            }
            get
            {
                return _PreviouslyRegistered;
            }
        }

        public bool FlexCareConflict
        {
            set
            {
                _FlexCareConflict = value;
                RaisePropertyChanged(nameof(FlexCareConflict));
            }
            get
            {
                return _FlexCareConflict;
            }
        }

        public bool MatchedDevice
        {
            set
            {
                _MatchedDevice = value;
                RaisePropertyChanged(nameof(MatchedDevice));
            }
            get
            {
                return _MatchedDevice;
            }
        }

        #endregion

        public BaseModelInfo()
        {
            
        }
        /// <summary>
        /// Assigns through the properties, so SerialNumber also fills DeviceGuid and each step
        /// raises PropertyChanged. No handler can be attached yet, so nothing observes those
        /// raises.
        /// </summary>
        public BaseModelInfo(string SerialNumber, string ModelNumber, string ModelName)
        {
            this.SerialNumber = SerialNumber;
            this.ModelNumber = ModelNumber;
            this.ModelName = ModelName;
        }

        public UceBaseInfo UcModelInfo()
        {
            // Side effect: this instance's Baseboard is overwritten with the driver-reported value
            // before the lookup.
            Baseboard = VersionInfo.DriverVersions.BaseBoardProduct();
            List<UceBaseInfo> UceBaseInfos = GetBaseInfo();

            // Takes the first entry whose Baseboard equals that string exactly (ordinal,
            // case-sensitive), or null when none matches.
            var rtn = UceBaseInfos.Where(a => a.Baseboard == Baseboard).FirstOrDefault();

            return rtn == null ? null : rtn;
        }

        public List<UceBaseInfo> GetBaseInfo()
        {
            List<UceBaseInfo> Rtn = null;
            // GetManifestResourceStream needs the exact embedded resource name, so renaming or
            // moving the JSON file changes this string.
            const string filename = "FlexCare.BaseModelInfo.BaseModels.json";

            try
            {
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(filename))
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        // The whole resource is read into memory and decoded as ASCII, so any
                        // non-ASCII byte in the JSON becomes '?'.
                        stream.CopyTo(memoryStream);
                        var fb = memoryStream.ToArray();
                        string json = Encoding.ASCII.GetString(fb);

                        // An empty resource leaves Rtn null without trying to parse it.
                        if (!string.IsNullOrEmpty(json))
                        Rtn = JsonConvert.DeserializeObject<List<UceBaseInfo>>(json);
                    }
                }
                return Rtn;
            }
            catch (Exception e)
            {
                // Any failure, including a missing resource (stream null), is written to the
                // console and returned as null instead of being thrown.
                Console.WriteLine(e.Message);
                return null;
            }
        }

        public BaseModelInfo GetUceDeviceInfo(UceBaseInfo UceBaseInfo)
        {
            BaseModelInfo Rtn = new BaseModelInfo();
            try
            {
                // Each value is the Result of the first GV.UceInfoCommands entry with that Name,
                // cast to the expected type. A missing entry or a different type ends in the
                // catch, and the whole record is returned as null.
                var curAppInfo = (VersionInfo.AppInfo)GV.UceInfoCommands.FirstOrDefault(c => c.Name == "ClientAppVer").Result;

                // Setting AppMode on Rtn runs the same setter side effect on GV as any other set.
                Rtn.AppMode = curAppInfo.AppMode;
                Rtn.AppVersion = curAppInfo.AppVersion;

                Rtn.Baseboard = (string)GV.UceInfoCommands.FirstOrDefault(c => c.Name == "BaseBoard").Result;
                Rtn.SerialNumber = (string)GV.UceInfoCommands.FirstOrDefault(c => c.Name == "SerialNumber").Result;
                Rtn.MacAddress = (string)GV.UceInfoCommands.FirstOrDefault(c => c.Name == "MacAddress").Result;
                Rtn.FirmwareVersion = (string)GV.UceInfoCommands.FirstOrDefault(c => c.Name == "CrestronAppVer").Result;
                Rtn.ModelNumber = (string)GV.UceInfoCommands.FirstOrDefault(c => c.Name == "ModelNumber").Result;
                // The engine record is fixed as a UcEngine whose serial is marked as not editable.
                Rtn.CanChangeSerial = false;
                Rtn.DeviceType = DeviceType.UcEngine;

                // Without a baseboard match, ModelName and TsidPrefix stay null and ModelType
                // stays UcModel.NONE.
                if (UceBaseInfo != null)
                {
                    Rtn.ModelName = UceBaseInfo.DeviceInfo.ModelName;
                    Rtn.TsidPrefix = UceBaseInfo.DeviceInfo.TsidPrefix;
                    Rtn.ModelType = UceBaseInfo.DeviceInfo.ModelType;
                }

                return Rtn;
            }
            catch (Exception e)
            {
                // Same policy as GetBaseInfo: log the message to the console and return null.
                Console.WriteLine(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Tries each known result type in turn with an as-cast and fills a new record from the
        /// first one that fits. Null, or an object of any other type, returns null. Only the video
        /// ingest and soundbar paths consult GV.FlexCareSavedDevices, to supply values the device
        /// result does not carry.
        /// </summary>
        public BaseModelInfo GetUceChildDeviceInfo(object o)
        {
            BaseModelInfo modelInfo = null;

            //Video Ingest
            var d = o as VersionInfo.HdConv;
            if (d != null)
            {
                modelInfo = new BaseModelInfo();
                modelInfo.ModelNumber = string.Empty;
                // Setting SerialNumber to "" first makes the PidVid set below put PidVid into
                // DeviceGuid.
                modelInfo.SerialNumber = string.Empty;
                modelInfo.PidVid = d.PidVid;
                modelInfo.DeviceType = DeviceType.VideoIngest;
                // The two parts are joined with a dot. For example, FPGA 2 and FW 15 give "2.15".
                modelInfo.FirmwareVersion = d.FPGA + "." + d.FW;
                modelInfo.ModelName = d.Model;
                // The model must match exactly and case-sensitively, and a null saved list counts
                // as no match. The first matching saved device wins, and its serial also replaces
                // DeviceGuid through the SerialNumber setter.
                if (GV.FlexCareSavedDevices?.Any(a => a.Model == modelInfo.ModelName) ?? false)
                {
                    var dev = GV.FlexCareSavedDevices.First(a => a.Model == modelInfo.ModelName);
                    modelInfo.SerialNumber = dev.SerialNumber;
                    modelInfo.ModelNumber = dev.ModelNumber;
                }
            }
            else
            {
                //Video Extender
                var ext = o as VersionInfo.UcPr;
                if (ext != null)
                {
                    modelInfo = new BaseModelInfo();
                    modelInfo.ModelNumber = string.Empty;
                    // Extenders keep the serial they report, so no saved-device lookup is done.
                    modelInfo.SerialNumber = ext.SerialNum;
                    modelInfo.DeviceType = DeviceType.VideoExtender;
                    modelInfo.FirmwareVersion = ext.Version;
                    modelInfo.ModelName = ext.Model;
                    modelInfo.CanChangeSerial = false;
                }
                else
                {
                    //Camera info
                    var cam = o as VersionInfo.CameraInfo;
                    if (cam != null)
                    {
                        modelInfo = new BaseModelInfo();
                        modelInfo.ModelNumber = string.Empty;
                        modelInfo.SerialNumber = cam.SerialNo;
                        modelInfo.PidVid = cam.PidVid;
                        modelInfo.DeviceType = DeviceType.Camera;
                        modelInfo.FirmwareVersion = cam.Version;
                        modelInfo.CanChangeSerial = false;
                        modelInfo.ModelName = cam.Name;
                    }
                    else
                    {
                        //Soundbar Info
                        var sb = o as VersionInfo.UcSb;
                        if (sb != null)
                        {
                            modelInfo = new BaseModelInfo();
                            modelInfo.ModelNumber = sb.ModelNum;
                            modelInfo.SerialNumber = string.Empty;
                            modelInfo.PidVid = sb.PidVid;
                            modelInfo.DeviceType = DeviceType.Audio;
                            modelInfo.FirmwareVersion = sb.Version;
                            modelInfo.ModelName = sb.Model;
                            // This is a looser match than the ingest path: a case-insensitive
                            // substring test where the saved model contains the reported one. For
                            // example, saved "Bar-X Pro" matches reported "bar-x". Saved entries
                            // with a null Model are skipped, and only the serial is copied, so
                            // ModelNumber stays the reported one.
                            if (GV.FlexCareSavedDevices?.Any(a => a.Model?.ToLowerInvariant().Contains(modelInfo.ModelName.ToLowerInvariant()) ?? false) ?? false)
                            {
                                var dev = GV.FlexCareSavedDevices.First(a => a.Model?.ToLowerInvariant().Contains(modelInfo.ModelName.ToLowerInvariant()) ?? false);
                                modelInfo.SerialNumber = dev.SerialNumber;
                            }
                        }
                        else
                        {
                            // Touch panels arrive as DiscoveredDevice, and their IP address is
                            // stored as its ToString text.
                            var td = o as DiscoveredDevice;
                            if (td != null)
                            {
                                modelInfo = new BaseModelInfo();
                                modelInfo.ModelNumber = string.Empty;
                                modelInfo.SerialNumber = td.SerialNumber;
                                modelInfo.IpAddress = td.IpAddress.ToString();
                                modelInfo.DeviceType = DeviceType.TouchPanel;
                                modelInfo.FirmwareVersion = td.Firmware;
                                modelInfo.ModelName = td.ModelName;
                                modelInfo.CanChangeSerial = false;
                            }
                        }
                    }
                }
            }

            return modelInfo;
        }
    }

    /// <summary>
    /// Bindable state for a progress indicator. Each setter stores its value and raises
    /// PropertyChanged with no checks, so Value is never clamped to Max and Increment is never
    /// added to Value here.
    /// </summary>
    public class ProgressInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged([CallerMemberName] string PropertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));

        private bool _IsVisible = false;
        public bool IsVisible
        {
            get
            {
                return _IsVisible;
            }
            set
            {
                _IsVisible = value;
                RaisePropertyChanged(nameof(IsVisible));
            }
        }
        private double _Value = 00;
        public double Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
                RaisePropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// With the defaults, Value 0 and Max 1, a bound bar starts empty over a range of one.
        /// </summary>
        private double _Max = 01;
        public double Max
        {
            get
            {
                return _Max;
            }
            set
            {
                _Max = value;
                RaisePropertyChanged(nameof(Max));
            }
        }
        private double _Increment = 00;
        public double Increment
        {
            get
            {
                return _Increment;
            }
            set
            {
                _Increment = value;
                RaisePropertyChanged(nameof(Increment));
            }
        }
        private string _LabelText = string.Empty;
        public string LabelText
        {
            get
            {
                return _LabelText;
            }
            set
            {
                _LabelText = value;
                RaisePropertyChanged(nameof(LabelText));
            }
        }
        private bool _IsIndeterminate = false;
        public bool IsIndeterminate
        {
            get
            {
                return _IsIndeterminate;
            }
            set
            {
                _IsIndeterminate = value;
                RaisePropertyChanged(nameof(IsIndeterminate));
            }
        }
    }
}
