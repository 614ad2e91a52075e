/*
 * Holds the application's shared state as a single instance. Most of its settable properties raise
 * PropertyChanged, so UI bindings follow counts, flags, paths, progress and uploader settings.
 * Device discovery is kept apart from the UI: AddDiscoveredDevice only queues a device, and a
 * background thread started in the static constructor moves unseen devices into DiscoveredDevices
 * through uiContext. GetUceDeviceInfo runs the UceInfoCommands list in order, storing each result
 * and advancing Progress. The uploader password lives under the current user's registry key and is
 * checked against the uploader service with HTTP Basic authentication.
 */
using MiveLor.Helpers.AutoDiscover;
using MiveLor.Helpers.PortAvailable;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace FlexInfoTool
{
    public class GlobalVars : INotifyPropertyChanged
    {
        // Thread singleton pattern

        private static readonly GlobalVars instance = new GlobalVars();

        // Explicit static constructor to tell C# compiler
        // not to mark type as beforefieldinit
        static GlobalVars()
        {
            // The handlers are attached to the one instance before anything else can use it, so
            // the count properties follow their collections from the start.
            instance.SessionFiles.CollectionChanged += instance.SessionFiles_CollectionChanged;
            instance.FlexLogFiles.CollectionChanged += instance.FlexLogFiles_CollectionChanged;
            instance.DiscoveredDevices.CollectionChanged += instance.DiscoveredDevices_CollectionChanged;
            // The static constructor runs once, so exactly one worker exists. It is a background
            // thread, so its endless loop does not keep the process alive on exit.
            instance.NewDevicesWorker = new Thread(instance.ProcessNewDevices);
            instance.NewDevicesWorker.IsBackground = true;
            instance.NewDevicesWorker.Start();
        }

        #region Establish Instance Objects and Static Utilities

        /// <summary>
        /// Entries typed by the user, each either an IP address literal or a host name.
        /// GetManualIpList turns them into addresses.
        /// </summary>
        public ObservableCollection<string> ManualDevices = new ObservableCollection<string>();
        public ObservableCollection<DiscoveredDevice> DiscoveredDevices = new ObservableCollection<DiscoveredDevice>();
        /// <summary>
        /// A thread-safe hand-off between callers of AddDiscoveredDevice, on any thread, and the
        /// single worker that moves devices onto the UI-bound collection.
        /// </summary>
        private ConcurrentQueue<DiscoveredDevice> NewDevices = new ConcurrentQueue<DiscoveredDevice>();
        private Thread NewDevicesWorker;
        private int _DiscoveredDevicesCount = 0;

        public ObservableCollection<UploaderFile> SessionFiles = new ObservableCollection<UploaderFile>();
        public ObservableCollection<UploaderFile> FlexLogFiles = new ObservableCollection<UploaderFile>();
        public ObservableCollection<UploaderFile> FlexLogFileNames = new ObservableCollection<UploaderFile>();
        public ObservableCollection<InfoTask> PanelTaskList = new ObservableCollection<InfoTask>();

        public UploaderSettings UploaderWindow;
        /// <summary>
        /// This must hold the UI thread's context before the first device is queued, because the
        /// worker adds to DiscoveredDevices only through uiContext.Send.
        /// </summary>
        public SynchronizationContext uiContext;

        // Establish static security common folder locations
        // for logs and cache 
        public static string SystemDrive = Path.GetPathRoot(Environment.SystemDirectory);
        public static string AdminDesktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        /// <summary>
        /// Each path is the system drive root joined with the 8.3 short name Progra~1 and fixed
        /// folder names. The three log paths differ only in their last folder.
        /// </summary>
        public static string CrestronRoot = Path.Combine(SystemDrive, "Progra~1", "Crestron");
        public static string CrestronLogs_CCS400 = Path.Combine(SystemDrive, "Progra~1", "Crestron", "CCS400");
        public static string CrestronLogs_CCS250 = Path.Combine(SystemDrive, "Progra~1", "Crestron", "CCS250");
        public static string CrestronLogs_CCS300 = Path.Combine(SystemDrive, "Progra~1", "Crestron", "CCS300");
        #endregion

        #region Establish Instance Variables

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this with no
        /// argument and bindings see the right property.
        /// </summary>
        protected virtual void RaisePropertyChanged([CallerMemberName] string PropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }
        #endregion

        #region Instantiate Singlton

        // The static constructor is called automatically the first time the parent
        // type is referenced.

        private GlobalVars()
        {
        }

        public static GlobalVars Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Read-only to callers. Only the DiscoveredDevices change handler refreshes it, so it
        /// matches the collection after each add or remove.
        /// </summary>
        public int DiscoveredDevicesCount
        {
            get
            {
                return _DiscoveredDevicesCount;
            }
            private set
            {
                _DiscoveredDevicesCount = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        #region Collection Updated Events
        private void DiscoveredDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DiscoveredDevicesCount = DiscoveredDevices.Count;
        }

        /// <summary>
        /// Only enqueues and returns at once. The device appears in DiscoveredDevices later, when
        /// the worker picks it up on its next 500 ms poll.
        /// </summary>
        public void AddDiscoveredDevice(DiscoveredDevice D)
        {
            NewDevices.Enqueue(D);
        }

        /// <summary>
        /// Sleeps in 500 ms steps while the queue is empty, then takes one device at a time. This
        /// thread is the only one that dequeues, so TryDequeue after the non-empty check does get
        /// an item.
        /// </summary>
        private void ProcessNewDevices()
        {
            while (true)
            {
                while(NewDevices.IsEmpty)
                {
                    Thread.Sleep(500);
                }
                DiscoveredDevice D;
                NewDevices.TryDequeue(out D);
                
                // A device already present, compared with ==, is skipped, so a device reported
                // twice is listed once. The check reads DiscoveredDevices from the worker thread,
                // while the add itself is marshalled to the UI thread.
                if (DiscoveredDevices.Where(a => a == D).Count() == 0)
                {
                    // Send blocks the worker until the UI thread has added the device. The add and
                    // its CollectionChanged handler therefore run on the UI thread, and the next
                    // duplicate check already sees this device.
                    uiContext.Send(x => DiscoveredDevices.Add(D), null);
                }
            }
        }

        private bool _ProcessDeviceDiscovery = true;

        public bool ProcessDeviceDiscovery
        {
            get
            {
                return _ProcessDeviceDiscovery;
            }

            set
            {
                _ProcessDeviceDiscovery = value;
                RaisePropertyChanged();
            }
        }

        private bool _ErrorPresent;

        public bool ErrorPresent
        {
            get
            {
                return _ErrorPresent;
            }

            set
            {
                _ErrorPresent = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// The properties below are plain storage for collected device details and raise no
        /// PropertyChanged, so bound views do not refresh when they change.
        /// </summary>
        public UceTask UceDevice { get; set; }
        public string InfoToolVersion { get; set; }
        public string UceModelName { get; set; }
        public UcModel UceModelType { get; set; }
        public string UceSerialNo { get; set; }
        public Version UceFirmwareVerion { get; set; }
        public string UceSoftwareVersion { get; set; }
        public bool UceCrestronAppV19 { get; set; }
        public string UceCultureInfo { get; set; }
        public string UceClientAppVersion { get; set; }
        public UcAppMode UceClientAppMode { get; set; }
        public string UceImageLevel { get; set; }
        public JsonHdConvVer HdConvVersion { get; set; }
        public JsonNetworkInfo UceNetworkInfo { get; set; }
        public JsonUcPrVer UcPrVersion { get; set; }
        public List<string> UcePanelFirmware { get; set; }
        public bool UcPrPresent { get; set; }
        public bool UcPrEnable { get; set; }
        public string UceHostname { get; set; }
        public string UceIPAddress { get; set; }
        public List<JsonNetworkAdapterInfo> UceNetworkAdapterInfo { get; set; }
        public string UcSb1Ver { get; set; }
        public JsonCameraInfo UceConnectedCamera { get; set; }
        public JsonContentCameraInfo UceContentCamera { get; set; }
        public JsonAudioDevices UceAudioDevices { get; set; }
        public List<JsonDrivePartitionInfo> UceDriveInfo { get; set; }
        public string AverCamVer { get; set; }
        public string UceWindowsOS { get; set; }
        public string UceWindowsBuild { get; set; }
        public string UceBIOS { get; set; }
        public string UceBaseBoardProduct { get; set; }
        public string UceIntelVideo { get; set; }
        public string UceIntelLan { get; set; }
        public string UceRoomName { get; set; }
        public string UceTenantName { get; set; }
        public string UceMetaFolder { get; set; }
        public LogTime LogTime { get; set; }


        /// <summary>
        /// RealTek is 1 and I219 follows as 2. No member is 0, so default(IntelLanType) is not a
        /// named value.
        /// </summary>
        public enum IntelLanType
        {
            RealTek = 1,
            I219
        }
        /// <summary>
        /// Model description passed to several info commands. A new instance has an empty name and
        /// prefix, ModelType NONE and IntelLan I219.
        /// </summary>
        public class UceModelInformation
        {
            private string modelName = string.Empty;
            private string tsidPrefix = string.Empty;

            public string ModelName { get => modelName; set => modelName = value; }
            public string TsidPrefix { get => tsidPrefix; set => tsidPrefix = value; }
            public UcModel ModelType { get => modelType; set => modelType = value; }

            /// <summary>
            /// Serialized under the JSON name IntelLanType rather than the property name.
            /// </summary>
            [JsonProperty("IntelLanType", NullValueHandling = NullValueHandling.Ignore)]
            public IntelLanType IntelLan { get => intelLan; set => intelLan = value; }

            private UcModel modelType;
            private IntelLanType intelLan = IntelLanType.I219;
        }

        /// <summary>
        /// Pairs a baseboard name with the model information for it, serialized as DeviceInfo.
        /// BaseDeviceInfo starts as a fresh UceModelInformation, so it is not null unless set to
        /// null.
        /// </summary>
        public class UceBaseDeviceModelInfo
        {
            private string baseboard;
            private UceModelInformation baseDeviceInfo = new UceModelInformation();
            public string Baseboard { get => baseboard; set => baseboard = value; }
            [JsonProperty("DeviceInfo", NullValueHandling = NullValueHandling.Ignore)]
            public UceModelInformation BaseDeviceInfo { get => baseDeviceInfo; set => baseDeviceInfo = value; }
        }

        #region ReadCollections
        /// <summary>
        /// Panel model names. AddRemDisplayFilter appends more at run time.
        /// </summary>
        public List<string> RemDisplayFilter = new List<string>()
        {
            "TS-1070",
            "TS-1070-GV",
            "TSW-1060",
            "MERCURY",
            "MERCURY-X",
        };
        public List<string> UceDiscoverFilter = new List<string>()
        {
            "UC-ENGINE",
            "UC-ENGINE-SD",
            "TS-1070",
            "TSW-1060",
            "MERCURY",
            "MERCURY-X",
        };
        /// <summary>
        /// Each entry names one piece of device information and a delegate that collects it, and
        /// GetUceDeviceInfo runs them in this order. The IntelLan, SerialNumber, HdConvVer,
        /// ImageLevel, UcPrInfo and ClientAppVer entries read Instance.UceModelInfo only when they
        /// run, so UceModelInfo must be set before GetUceDeviceInfo.
        /// </summary>
        public ObservableCollection<DeviceCommandBase> UceInfoCommands = new ObservableCollection<DeviceCommandBase>()
        {
            new DeviceCommandBase() {Name = "BaseBoardProduct", Command = () => DriverVersions.BaseBoardProduct()},
            new DeviceCommandBase() {Name = "BIOS", Command = () => DriverVersions.BIOS()},
            new DeviceCommandBase() {Name = "IntelVideo", Command = () => DriverVersions.IntelVideo()},
            new DeviceCommandBase() {Name = "IntelLan", Command = () => DriverVersions.IntelLan(Instance.UceModelInfo.IntelLan)},
            new DeviceCommandBase() {Name = "SerialNumber", Command = () => HwSerialNumber.SerialNumber(Instance.UceModelInfo)},
            new DeviceCommandBase() {Name = "HdConvVer", Command = () => HdConvInformation.HdConvVer(Instance.UceModelInfo)},
            new DeviceCommandBase() {Name = "ImageLevel", Command = () => HwImageLevel.ImageLevel(Instance.UceModelInfo)},
            new DeviceCommandBase() {Name = "UcPrInfo", Command = () => UcPrTransmitter.UcPrInfo(Instance.UceModelInfo)},
            new DeviceCommandBase() {Name = "ClientAppVer", Command = () => ApplicationVersions.GetAppVersion(Instance.UceModelInfo)},
            new DeviceCommandBase() {Name = "CrestronAppVer", Command = () => CrestronAppVersions.AppVersion()},
            new DeviceCommandBase() {Name = "PowerSettings", Command = () => PowerSettings.GetPowerSetting()},
            new DeviceCommandBase() {Name = "NetworkAdapterInfo", Command = () => NetworkInformation.NetworkAdapterInfo()},
            new DeviceCommandBase() {Name = "Hostname", Command = () => Dns.GetHostName()},
            new DeviceCommandBase() {Name = "CultureInfo", Command = () => CultureInfoReport.GetCutureRegion()},
            new DeviceCommandBase() {Name = "RoomInformation", Command = () => ClientAccountInfomration.AccountInformation()},
            new DeviceCommandBase() {Name = "AudioDevices", Command = () => AudioDevices.GetAudioInfo()},
            new DeviceCommandBase() {Name = "CameraInfo", Command = () => CameraInformation.GetCameraInfo()},
            new DeviceCommandBase() {Name = "ContentCameraInfo", Command = () => CameraInformation.GetContentCameraInfo()},
            new DeviceCommandBase() {Name = "MetaDataFolder", Command = () => RepositoryMetaData.MetaDataFolder()},
            new DeviceCommandBase() {Name = "InetpubFiles", Command = () => InetpubFileList.Get()},
            new DeviceCommandBase() {Name = "WindowsOsInfo", Command = () => WindowsVersions.WindowsVersionInfo()},
            new DeviceCommandBase() {Name = "DrivePartitions", Command = () => DrivePartitions.GetDriveInfo()},
            new DeviceCommandBase() {Name = "CrestronPacks", Command = () => RegistryInfo.ReadRegistry_CrestronPacks()},
            new DeviceCommandBase() {Name = "ConnectedDisplays", Command = () => DisplayInfo.GetDisplayList()},
        };
        #endregion

        public enum UcAppMode
        {
            NONE = 0,
            Teams,
            Zoom
        }

        /// <summary>
        /// NONE (0) is what a new UceModelInformation holds. NotDetected is a separate member.
        /// </summary>
        public enum UcModel
        {
            NONE = 0,
            SC,
            BC,
            AS,
            RL2,
            SR,
            LN,
            DELL,
            UCEngine,
            Flex960,
            Flex960C,
            Flex70,
            Flex70C,
            X70,
            X80,
            NotDetected
        }
   

        /// <summary>
        /// Result starts as an empty string and is replaced with whatever Command returns. A null
        /// Command makes GetUceDeviceInfo skip the entry, so Result keeps its previous value.
        /// </summary>
        public class DeviceCommandBase
        {
            public string Name { get; set; } = string.Empty;
            public object Result { get; set; } = string.Empty;
            public Func<object> Command { get; set; }
        }


        /// <summary>
        /// Maps an IPv4 multicast address, whose first byte is 224 to 239, to its Ethernet
        /// multicast MAC: the prefix 01-00-5E followed by the low 23 bits of the address. Returns
        /// null for a null argument or for any address outside that range.
        /// </summary>
        public static PhysicalAddress GetMulticastMac(IPAddress MulticastIp)
        {
            if (MulticastIp == null)
            {
                return null;
            }

            var ipbytes = MulticastIp.GetAddressBytes();
            if ((ipbytes[0] >= 224) && (ipbytes[0] <= 239))
            {
                var macBytes = new byte[] { 0x01, 0x00, 0x5e, 0x7F, 0xFF, 0xFF };
                macBytes[3] = (byte)(macBytes[3] & ipbytes[1]);
                macBytes[4] = (byte)(macBytes[4] & ipbytes[2]);
                macBytes[5] = (byte)(macBytes[5] & ipbytes[3]);
                return new PhysicalAddress(macBytes);
            }
            return null;
        }

        /// <summary>
        /// Appends each model as given, without checking for duplicates, so the same name can
        /// appear more than once.
        /// </summary>
        public void AddRemDisplayFilter(params string[] PanelModel)
        {
            foreach (string i in PanelModel)
            {
                RemDisplayFilter.Add(i);
            }
        }

        private int _SessionFilesCount = 0;
        private int _FlexLogFilesCount = 0;
        private bool _HaveSessionFiles;
        private bool _UploaderButtonEnabled = false;
        private bool _ControlsEnabled = true;
        private bool _PanelNotListed = false;
        private List<JsonClientData> _RemoteClientList;
        private List<string> _GeneralLogger;
        private bool _GeneralLoggerEnabled;
        private UceModelInformation _UceModelInfo;

        /// <summary>
        /// Runs each non-null command in UceInfoCommands in list order on the calling thread and
        /// stores each return value in that entry's Result. Progress is replaced by the given
        /// object and reset, and Max is three times the list length. With the 24 entries shown, Max
        /// is 72 and Value steps 3, 6, and so on up to 72. An exception from a command propagates
        /// and leaves the later entries untouched.
        /// </summary>
        public void GetUceDeviceInfo(ProgressInfo Progress)
        {
            this.Progress = Progress;
            this.Progress.Increment = 0d;
            this.Progress.Value = 0d;
            this.Progress.Max = UceInfoCommands.Count * 3;

            foreach (DeviceCommandBase X in UceInfoCommands)
            {
                if (X.Command != null)
                {
                    // Value is advanced before the command runs, so it reaches Max as the last
                    // command starts, not after it finishes. Entries with a null Command add no
                    // step, which leaves Value short of Max.
                    this.Progress.Increment++;
                    this.Progress.Value = this.Progress.Increment * 3d;
                    X.Result = X.Command.Invoke();
                    Console.WriteLine(X.Name);
                }
            }
        }
        public int SessionFilesCount
        {
            get
            {
                return _SessionFilesCount;
            }

            private set
            {
                _SessionFilesCount = value;
                RaisePropertyChanged();
            }
        }
        public bool HaveSessionFiles
        {
            get
            {
                return _HaveSessionFiles;
            }

            private set
            {
                _HaveSessionFiles = value;
                RaisePropertyChanged();
            }
        }
        public int FlexLogFilesCount
        {
            get
            {
                return _FlexLogFilesCount;
            }

            set
            {
                _FlexLogFilesCount = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Keeps SessionFilesCount and HaveSessionFiles in step with SessionFiles after every
        /// change; an empty collection gives 0 and false.
        /// </summary>
        private void SessionFiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SessionFilesCount = SessionFiles.Count;
            HaveSessionFiles = SessionFilesCount > 0;
        }

        private void FlexLogFiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            FlexLogFilesCount = FlexLogFiles.Count;
            HaveSessionFiles = FlexLogFilesCount > 0;
        }

        /// <summary>
        /// Resolves ManualDevices on a thread-pool task. Address literals, IPv4 or IPv6, are kept
        /// as typed. Names accepted by StaticUtils.ValidateHostname are looked up in DNS and only
        /// their IPv4 results are kept, and anything else is dropped. A failed lookup is ignored,
        /// so an unresolvable name adds nothing instead of raising an error, and the list can come
        /// back empty or contain duplicates.
        /// </summary>
        public Task<List<IPAddress>> GetManualIpList()
        {
            return Task.Run(() =>
            {
                List<IPAddress> ret = new List<IPAddress>();
                foreach (var x in ManualDevices)
                {
                    if (IPAddress.TryParse(x, out IPAddress ip))
                    {
                        ret.Add(ip);
                    }
                    else if (StaticUtils.ValidateHostname(x))
                    {
                        try
                        {
                            var addys = Dns.GetHostAddresses(x).ToList();
                            foreach (var y in addys)
                            {
                                if (y.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                {
                                    ret.Add(y);
                                }
                            }
                        }
                        catch (Exception) { }
                    }
                }
                return ret;
            });
        }

        private string _ResultsLocation = string.Empty;
        private string _FinalResultLocation = string.Empty;
        private string _FinalZipFile = string.Empty;

        public string ResultsLocation
        {
            get
            {
                return _ResultsLocation;
            }
            set
            {
                _ResultsLocation = value;
                RaisePropertyChanged();
            }
        }

        public string FinalResultLocation
        {
            get
            {
                return _FinalResultLocation;
            }
            set
            {
                _FinalResultLocation = value;
                RaisePropertyChanged();
            }
        }
        public string FinalZipFile
        {
            get
            {
                return _FinalZipFile;
            }
            set
            {
                _FinalZipFile = value;
                RaisePropertyChanged();
            }
        }
        public string UploaderProgress
        {
            get
            {
                return _UploaderProgress;
            }
            set
            {
                _UploaderProgress = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Setting this also sets UploaderButtonEnabled to the same value, so both notify.
        /// UploaderButtonEnabled can still be changed on its own afterward.
        /// </summary>
        public bool UploaderControlsEnabled
        {
            get
            {
                return _UploaderControlsEnabled;
            }
            set
            {
                _UploaderControlsEnabled = value;
                UploaderButtonEnabled = value;
                RaisePropertyChanged();
            }
        }
        public bool UploaderButtonEnabled
        {
            get
            {
                return _UploaderButtonEnabled;
            }
            set
            {
                _UploaderButtonEnabled = value;
                RaisePropertyChanged();
            }
        }

        private string _UploaderProgress = "Send to Uploader";
        private bool _UploaderControlsEnabled = true;
        private string _UploaderPassword = @"UPLOADER_PASSWORD_PLACEHOLDER";
        private List<string> _TempDirectory = new List<string>();
        private ProgressInfo _Progress = new ProgressInfo();

        /// <summary>
        /// Every assignment also writes the value to the registry, including the assignments made
        /// inside ReadRegistrySettings.
        /// </summary>
        public string UploaderPassword
        {
            get
            {
                return _UploaderPassword;
            }
            set
            {
                _UploaderPassword = value;
                RaisePropertyChanged();
                WriteRegistrySettings();
            }
        }
        /// <summary>
        /// Returns true when the terms page answers with a success status, false on 401
        /// Unauthorized and null for any other status. The password is sent as HTTP Basic
        /// credentials for the user name uploader. Network failures are not caught and surface as a
        /// faulted task.
        /// </summary>
        public async Task<bool?> UploaderCheckPassword()
        {
            var check = GlobalVars.Instance;
            var client = new HttpClient()
            {
                DefaultRequestHeaders =
                {
                    Authorization = new AuthenticationHeaderValue(
                        "Basic",  Convert.ToBase64String(ASCIIEncoding.Default.GetBytes(
                            $"uploader:{check.UploaderPassword}")))
                }
            };
            // The base address comes from UploaderUrl, so a registry override redirects this check
            // too.
            using (var res = await client.GetAsync(UploaderUrl("https://uploader.vendor.example") + "/index.php?page=tos"))
            {
                if (res.IsSuccessStatusCode)
                {
                    return true;
                }
                else if (res.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return false;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Base address of the uploader service: the UploaderUrl value under the tool's registry
        /// key when one is set (e.g. a local server), else the given default.
        /// </summary>
        public string UploaderUrl(string Default)
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Crestron\FlexInformationTool"))
            {
                // Only a registry value is trimmed of trailing slashes, so appending a path that
                // starts with a slash cannot produce a double slash. The default is returned as
                // given.
                return k?.GetValue("UploaderUrl")?.ToString().TrimEnd('/') ?? Default;
            }
        }

        /// <summary>
        /// Returns true only when the tool's registry key already exists. Either way the password
        /// is assigned through its setter, which writes it back. When the key is missing, this
        /// creates the key and stores the default value, so a later call returns true.
        /// </summary>
        public bool ReadRegistrySettings()
        {
            RegistryKey k;
            k = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Crestron\FlexInformationTool");
            if (k != null)
            {
                UploaderPassword = k.GetValue("UploaderPassword")?.ToString() ?? "UPLOADER_PASSWORD_PLACEHOLDER";
                k.Close();
                return true;
            }
            else
            {
                UploaderPassword = "UPLOADER_PASSWORD_PLACEHOLDER";
                return false;
            }
        }

        public bool WriteRegistrySettings()
        {
            RegistryKey k;
            // CreateSubKey opens the key or creates it if absent, so this returns true unless the
            // registry write throws.
            k = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Crestron\FlexInformationTool");
            k.SetValue("UploaderPassword", UploaderPassword);
            k.Close();
            return true;
        }

        public bool ControlsEnabled
        {
            get
            {
                return _ControlsEnabled;
            }
            set
            {
                _ControlsEnabled = value;
                RaisePropertyChanged();
            }
        }
        public bool PanelNotListed
        {
            get
            {
                return _PanelNotListed;
            }
            set
            {
                _PanelNotListed = value;
                RaisePropertyChanged();
            }
        }
        public List<JsonClientData> RemoteClientList
        {
            get
            {
                return _RemoteClientList;
            }
            set
            {
                _RemoteClientList = value;
                RaisePropertyChanged();
            }
        }
        public bool ResultsLocationExists()
        {
            // Directory.Exists is false for a null or empty path, so this stays false until
            // ResultsLocation is set to a real folder.
            return Directory.Exists(ResultsLocation);
        }
        public bool FinalResultLocationExists()
        {
            return Directory.Exists(FinalResultLocation);
        }
        /// <summary>
        /// Ensures a FlexInfoTool-Results folder exists under the user's Documents folder and
        /// returns its path. It does not assign FinalResultLocation.
        /// </summary>
        public string SetFinalResultLocation()
        {
            string finalLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "FlexInfoTool-Results");
            if (!Directory.Exists(finalLocation))
            {
                Directory.CreateDirectory(finalLocation);
            }
            return finalLocation;
        }

        public List<string> GeneralLogger
        {
            get
            {
                return _GeneralLogger;
            }

            set
            {
                _GeneralLogger = value;
                RaisePropertyChanged();
            }
        }
        public bool GeneralLoggerEnabled
        {
            get
            {
                return _GeneralLoggerEnabled;
            }

            set
            {
                _GeneralLoggerEnabled = value;
                RaisePropertyChanged();
            }
        }
        public string GetTempDirectory()
        {
            // Each call creates and returns a new randomly named folder under FlexInfoTool-Temp in
            // the temp path. The path is not added to TempDirectory.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "FlexInfoTool-Temp", Path.GetRandomFileName())).FullName;
        }
        public UceModelInformation UceModelInfo
        {
            get
            {
                return _UceModelInfo;
            }

            set
            {
                _UceModelInfo = value;
                RaisePropertyChanged();
            }
        }
        public List<string> TempDirectory
        {
            get
            {
                return _TempDirectory;
            }
            set
            {
                _TempDirectory = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// GetUceDeviceInfo replaces this with the object it is given, so bindings to Progress are
        /// notified of the new object.
        /// </summary>
        public ProgressInfo Progress
        {
            get
            {
                return _Progress;
            }

            set
            {
                _Progress = value;
                RaisePropertyChanged();
            }
        }

        public enum TaskGridMode
        {
            DeviceDiscovered,
            DeviceSelect,
            Hidden
        }
    }
}
