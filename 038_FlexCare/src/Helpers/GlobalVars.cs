using FlexCare.ErrorHandling;
using FlexCare.VersionInfo;
using MiveLor.Helpers.AutoDiscover;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace FlexCare.Helpers
{
    /// <summary>
    /// Process-wide singleton shared by the windows and helpers: engine command results,
    /// display discovery lists, locally saved device info, run flags and the error log.
    /// </summary>
    public class GlobalVars : INotifyPropertyChanged
    {
        private static readonly GlobalVars instance = new GlobalVars();

        static GlobalVars()
        {
        }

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

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void RaisePropertyChanged([CallerMemberName] string PropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }

        #region Folders
        /// <summary>
        /// Root of the system drive; the file system root where no system folder is reported.
        /// </summary>
        public static string SystemDrive = string.IsNullOrEmpty(Environment.SystemDirectory)
            ? Path.DirectorySeparatorChar.ToString()
            : Path.GetPathRoot(Environment.SystemDirectory);

        /// <summary>
        /// The engine's Crestron folder; CRESTRON_ROOT overrides it.
        /// </summary>
        public static string CrestronLogs_CCS400 = Environment.GetEnvironmentVariable("CRESTRON_ROOT")
            ?? Path.Combine(SystemDrive, "Progra~1", "Crestron", "CCS400");
        #endregion

        #region Settings
        private const string SettingsKey = @"SOFTWARE\Crestron\FlexCare";
        private const string DefaultBaseUrl = "https://flexcare.crestron.example";

        /// <summary>
        /// Address of the subscription service. The BaseUrl value under the FlexCare registry key
        /// overrides the built-in address.
        /// </summary>
        public string BaseUrl
        {
            get
            {
                if (_BaseUrl == null)
                {
                    try
                    {
                        using (var rk = Registry.LocalMachine.OpenSubKey(SettingsKey))
                        {
                            _BaseUrl = rk?.GetValue("BaseUrl")?.ToString();
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }

                    if (string.IsNullOrEmpty(_BaseUrl))
                        _BaseUrl = DefaultBaseUrl;
                }

                return _BaseUrl;
            }
            set
            {
                _BaseUrl = value;
                RaisePropertyChanged();
            }
        }
        private string _BaseUrl;
        #endregion

        #region Run state
        public SynchronizationContext uiContext;

        public ErrorLogger ErrorLog { get; } = new ErrorLogger();

        public List<string> GeneralLogger { get; set; } = new List<string>();

        public bool RunSilent { get; set; } = false;

        public bool LicenseAgree { get; set; } = false;

        public bool LicensePageShow { get; set; } = true;

        public bool NetworkConnectionValid { get; set; } = false;

        /// <summary>
        /// Set by every JsonConnectionData.Success assignment: true after a failed or rejected
        /// service call.
        /// </summary>
        public bool SqlConnectError { get; set; } = false;

        private string _ConnectionTestMsg = string.Empty;
        public string ConnectionTestMsg
        {
            get { return _ConnectionTestMsg; }
            set
            {
                _ConnectionTestMsg = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        #region Local device info
        /// <summary>
        /// Devices of this room as kept by LocalDeviceInfo: loaded from the registry and updated
        /// as rows are added, changed or removed.
        /// </summary>
        public FlexCareLocalInfo FlexCareDiscoveredInfo { get; set; } = new FlexCareLocalInfo();

        /// <summary>
        /// The devices saved by the previous run, as read at the start of discovery.
        /// </summary>
        public List<FlexCareLocalDevice> FlexCareSavedDevices { get; set; } = new List<FlexCareLocalDevice>();
        #endregion

        #region Display discovery
        /// <summary>
        /// Addresses to probe one by one.
        /// </summary>
        public ObservableCollection<string> ManualDisplays = new ObservableCollection<string>();

        /// <summary>
        /// Displays found by discovery; MainWindow listens to its changes.
        /// </summary>
        public ObservableCollection<DiscoveredDevice> DiscoveredDisplays = new ObservableCollection<DiscoveredDevice>();

        /// <summary>
        /// Display models that belong to a room.
        /// </summary>
        public List<string> RemDisplayFilter = new List<string>()
        {
            "TS-1070",
            "TS-1070-GV",
            "TSW-1060",
            "MERCURY",
            "MERCURY-X",
        };

        /// <summary>
        /// Upper-case prefixes of the service records that are shown in the device list.
        /// </summary>
        public List<string> ComponentDescriptionFilter = new List<string>()
        {
            "UC-",
            "TS-",
            "TSW-",
            "HD-CONV",
            "MERCURY",
        };

        public void AddRemDisplayFilter(string[] PanelModel)
        {
            foreach (string i in PanelModel)
            {
                RemDisplayFilter.Add(i);
            }
        }

        /// <summary>
        /// Adds a display found by discovery, once. Discovery calls this from worker threads, so
        /// the add goes through the UI context when one was captured.
        /// </summary>
        public void AddDiscoveredDisplays(DiscoveredDevice D)
        {
            if (D == null)
                return;

            SendOrPostCallback add = x =>
            {
                if (!DiscoveredDisplays.Any(a => a == D))
                {
                    DiscoveredDisplays.Add(D);
                }
            };

            if (uiContext != null && SynchronizationContext.Current != uiContext)
                uiContext.Send(add, null);
            else
                add(null);
        }

        /// <summary>
        /// Resolves ManualDisplays on a pool thread, keeping entry order. Literal addresses are
        /// kept; host names add their IPv4 addresses; anything else is dropped.
        /// </summary>
        public Task<List<IPAddress>> GetManualIpList()
        {
            return Task.Run(() =>
            {
                List<IPAddress> ret = new List<IPAddress>();
                foreach (var x in ManualDisplays.ToList())
                {
                    if (IPAddress.TryParse(x, out IPAddress ip))
                    {
                        ret.Add(ip);
                    }
                    else if (StaticUtils.ValidateHostname(x))
                    {
                        try
                        {
                            foreach (var y in Dns.GetHostAddresses(x))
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
        #endregion

        #region Engine information
        /// <summary>
        /// Name labels a step. Result holds what Command returned, or null when it has not run or
        /// failed.
        /// </summary>
        public class DeviceCommandBase
        {
            public string Name { get; set; } = string.Empty;
            public object Result { get; set; } = null;
            public Func<object> Command { get; set; }
        }

        /// <summary>
        /// The base-model entry of this engine, set by GetUcEngineInfo before the commands run.
        /// </summary>
        public UceBaseInfo UceModelInfo { get; set; }

        public ObservableCollection<DeviceCommandBase> UceInfoCommands = new ObservableCollection<DeviceCommandBase>()
        {
            new DeviceCommandBase() {Name = "BaseBoard", Command = () => DriverVersions.BaseBoardProduct()},
            new DeviceCommandBase() {Name = "SerialNumber", Command = () => RegistryInfo.SerialNumber()},
            new DeviceCommandBase() {Name = "MacAddress", Command = () => NetworkInfo.MacAddress()},
            new DeviceCommandBase() {Name = "ModelNumber", Command = () => Instance.UceModelInfo?.DeviceInfo?.ModelNumber},
            new DeviceCommandBase() {Name = "ClientAppVer", Command = () => ApplicationVersions.GetAppVersion(Instance.UceModelInfo)},
            new DeviceCommandBase() {Name = "CrestronAppVer", Command = () => CrestronAppVersions.CcsVersion()},
            new DeviceCommandBase() {Name = "HdConvVer", Command = () => HdConv.HdConvVer()},
            new DeviceCommandBase() {Name = "UcPrInfo", Command = () => UcPr.UcPrInfo(Instance.UceModelInfo)},
            new DeviceCommandBase() {Name = "CameraInfo", Command = () => CameraInformation.GetCameraInfo()},
            new DeviceCommandBase() {Name = "UcSbInfo", Command = () =>
            {
                UcSb sb = SoundbarVersion.UcSbPresent();
                if (sb != null)
                    sb.Version = SoundbarVersion.GetUcSb1Ver() ?? string.Empty;
                return sb;
            }},
        };

        /// <summary>
        /// Runs every command on the calling thread, in list order, and stores each return value in
        /// Result. A failing command is logged and leaves its Result null.
        /// </summary>
        public void GetUcEngineInfo(UceBaseInfo UceBaseInfo)
        {
            UceModelInfo = UceBaseInfo;

            foreach (DeviceCommandBase X in UceInfoCommands)
            {
                X.Result = null;
                if (X.Command == null)
                    continue;

                try
                {
                    X.Result = X.Command.Invoke();
                }
                catch (Exception e)
                {
                    ErrorLog.Add(e, $"Engine information {X.Name} error");
                    Console.WriteLine($"{X.Name}: {e.Message}");
                }
            }
        }
        #endregion
    }
}
