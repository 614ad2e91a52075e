using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using static FlexInfoTool.GlobalVars;

namespace FlexInfoTool
{
    /// <summary>
    /// Registry values written by the engine software under HKLM\SOFTWARE\Crestron Electronics Inc.
    /// </summary>
    public static class RegistryInfo
    {
        public const string CrestronKey = @"SOFTWARE\Crestron Electronics Inc.";

        public static string ReadRegistry_UceVersion()
        {
            return ReadValue(CrestronKey + @"\Packs\Firmware", "Version");
        }

        public static string ReadRegistry_CrestronInfo(string Name)
        {
            return ReadValue(CrestronKey + @"\ImageSettings", Name);
        }

        /// <summary>
        /// Version of every installed pack, keyed by pack name.
        /// </summary>
        public static Dictionary<string, string> ReadRegistry_CrestronPacks()
        {
            var Packs = new Dictionary<string, string>();
            using (var Key = Registry.LocalMachine.OpenSubKey(CrestronKey + @"\Packs"))
            {
                if (Key == null)
                    return Packs;
                foreach (var Name in Key.GetSubKeyNames())
                {
                    using (var Pack = Key.OpenSubKey(Name))
                    {
                        Packs[Name] = Pack?.GetValue("Version")?.ToString() ?? string.Empty;
                    }
                }
            }
            return Packs;
        }

        internal static string ReadValue(string Key, string Name)
        {
            using (var rk = Registry.LocalMachine.OpenSubKey(Key))
            {
                return rk?.GetValue(Name)?.ToString();
            }
        }
    }

    public static class DriverVersions
    {
        public static string BaseBoardProduct()
        {
            return WmiValue("SELECT Product FROM Win32_BaseBoard", "Product");
        }

        public static string BIOS()
        {
            return WmiValue("SELECT SMBIOSBIOSVersion FROM Win32_BIOS", "SMBIOSBIOSVersion");
        }

        public static string IntelVideo()
        {
            return WmiValue("SELECT DriverVersion FROM Win32_VideoController WHERE Name LIKE '%Intel%'", "DriverVersion");
        }

        public static string IntelLan(IntelLanType LanType)
        {
            string Match = LanType == IntelLanType.RealTek ? "%Realtek%" : "%I219%";
            return WmiValue("SELECT DriverVersion FROM Win32_PnPSignedDriver WHERE DeviceName LIKE '" + Match + "'", "DriverVersion");
        }

        /// <summary>
        /// First value of the property, or an empty string when WMI has none or is not there.
        /// </summary>
        internal static string WmiValue(string Query, string Property)
        {
            try
            {
                using (var Searcher = new ManagementObjectSearcher(Query))
                {
                    foreach (ManagementObject Mo in Searcher.Get())
                    {
                        var Value = Mo.GetPropertyValue(Property)?.ToString();
                        if (!string.IsNullOrEmpty(Value))
                            return Value.Trim();
                    }
                }
            }
            catch (Exception) { }
            return string.Empty;
        }
    }

    public static class HdConvInformation
    {
        /// <summary>
        /// Version the HD-CONV-USB-300 checker left in Packages\HD-CONV-USB-300\VerchkHD.json
        /// ({"PkgName":..., "Version":"FW" or "FPGA.FW"}); null when there is none.
        /// </summary>
        public static JsonHdConvVer HdConvVer(UceModelInformation UceModelInfo)
        {
            string Root = Environment.GetEnvironmentVariable("CRESTRON_ROOT") ?? CrestronLogs_CCS400;
            string File = Path.Combine(Root, "Packages", "HD-CONV-USB-300", "VerchkHD.json");
            if (!System.IO.File.Exists(File))
                return null;

            var Json = JObject.Parse(System.IO.File.ReadAllText(File));
            string Version = Json["Version"]?.ToString() ?? string.Empty;
            var Match = Regex.Match(Version, @"^(?<fpga>[^.]+)\.(?<fw>.+)$");
            var Ver = new JsonHdConvVer
            {
                Model = Json["PkgName"]?.ToString() ?? "HD-CONV-USB-300",
                FW = Match.Success ? Match.Groups["fw"].Value : Version,
                FPGA = Match.Success ? Match.Groups["fpga"].Value : string.Empty
            };
            Instance.HdConvVersion = Ver;
            return Ver;
        }
    }

    public static class PowerSettings
    {
        /// <summary>
        /// Settings of the active power plan as "name" = "AC / DC" index, read from powercfg.
        /// </summary>
        public static Dictionary<string, string> GetPowerSetting()
        {
            var Settings = new Dictionary<string, string>();
            try
            {
                var Output = new PowerShellExecutor().ExecuteSynchronously("powercfg /query SCHEME_CURRENT", true) ?? string.Empty;
                string Name = null;
                foreach (var Line in Output.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var NameMatch = Regex.Match(Line, @"Power Setting GUID:\s*\S+\s+\((?<name>.*)\)");
                    if (NameMatch.Success) { Name = NameMatch.Groups["name"].Value; continue; }
                    var AcMatch = Regex.Match(Line, @"Current AC Power Setting Index:\s*(?<v>\S+)");
                    if (AcMatch.Success && Name != null) { Settings[Name] = AcMatch.Groups["v"].Value; continue; }
                    var DcMatch = Regex.Match(Line, @"Current DC Power Setting Index:\s*(?<v>\S+)");
                    if (DcMatch.Success && Name != null && Settings.ContainsKey(Name)) Settings[Name] += " / " + DcMatch.Groups["v"].Value;
                }
            }
            catch (Exception) { }
            return Settings;
        }
    }

    public class WindowsVersion
    {
        public string OS { get; set; } = string.Empty;
        public string Build { get; set; } = string.Empty;
    }

    public static class WindowsVersions
    {
        public static WindowsVersion WindowsVersionInfo()
        {
            const string Key = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            var Ver = new WindowsVersion
            {
                OS = RegistryInfo.ReadValue(Key, "ProductName") ?? Environment.OSVersion.VersionString,
                Build = RegistryInfo.ReadValue(Key, "CurrentBuild") ?? Environment.OSVersion.Version.Build.ToString()
            };
            string Ubr = RegistryInfo.ReadValue(Key, "UBR");
            if (!string.IsNullOrEmpty(Ubr))
                Ver.Build += "." + Ubr;
            Instance.UceWindowsOS = Ver.OS;
            Instance.UceWindowsBuild = Ver.Build;
            return Ver;
        }
    }

    public static class DisplayInfo
    {
        /// <summary>
        /// One line per attached monitor: name and resolution.
        /// </summary>
        public static List<string> GetDisplayList()
        {
            var Displays = new List<string>();
            try
            {
                foreach (var Screen in System.Windows.Forms.Screen.AllScreens)
                    Displays.Add(string.Format("{0} {1}x{2}{3}", Screen.DeviceName, Screen.Bounds.Width, Screen.Bounds.Height, Screen.Primary ? " (Primary)" : string.Empty));
            }
            catch (Exception) { }
            return Displays;
        }
    }

    public class AppInfo
    {
        public string AppVersion { get; set; } = string.Empty;
        public UcAppMode AppMode { get; set; } = UcAppMode.NONE;
    }

    public static class ApplicationVersions
    {
        /// <summary>
        /// Teams when the local Skype account holds the room app, otherwise Zoom.
        /// </summary>
        public static AppInfo GetAppVersion(UceModelInformation UceModelInfo)
        {
            var Ps = new PowerShellExecutor();
            string Teams = null;
            try
            {
                Teams = Ps.ExecuteSynchronously("(Get-AppxPackage -User 'Skype' -Name 'Microsoft.SkypeRoomSystem' -ErrorAction SilentlyContinue).Version", true);
            }
            catch (Exception) { }

            if (!string.IsNullOrWhiteSpace(Teams))
                return new AppInfo { AppVersion = Teams.Trim(), AppMode = UcAppMode.Teams };

            string Zoom = null;
            foreach (var Key in new[] { @"SOFTWARE\ZoomUMX", @"SOFTWARE\WOW6432Node\ZoomUMX" })
                Zoom = Zoom ?? RegistryInfo.ReadValue(Key, "Version");
            return new AppInfo { AppVersion = Zoom ?? string.Empty, AppMode = UcAppMode.Zoom };
        }
    }

    public static class SoundbarVersion
    {
        /// <summary>
        /// Version from the "[SB] Version=" line of the HW*.dat file under the Crestron folder, or null.
        /// </summary>
        public static string GetUcSb1Ver()
        {
            if (!Directory.Exists(CrestronRoot))
                return null;
            foreach (var File in Directory.GetFiles(CrestronRoot, "HW*.dat", SearchOption.AllDirectories))
            {
                foreach (var Line in System.IO.File.ReadAllLines(File))
                {
                    var Match = Regex.Match(Line, @"Version=(?<ver>[\d.]+)");
                    if (Match.Success)
                        return Match.Groups["ver"].Value;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Remote displays the engine knows, from CCS400\Internal\Settings\CRClientList.json: an
    /// object whose properties each hold Name, MAC, IP and Fw.
    /// </summary>
    public class RemoteDisplayInfo
    {
        public List<JsonClientData> GetClientList()
        {
            var List = new List<JsonClientData>();
            string File = Path.Combine(CrestronLogs_CCS400, "Internal", "Settings", "CRClientList.json");
            if (!System.IO.File.Exists(File))
                return List;

            var Json = JObject.Parse(System.IO.File.ReadAllText(File));
            foreach (var Prop in Json.Properties())
            {
                var Item = Prop.Value.ToObject<JsonClientData>();
                if (Item != null)
                    List.Add(Item);
            }
            return List;
        }
    }

    /// <summary>
    /// Finds the engine model (ImageSettings registry values) and firmware version (Packs\Firmware),
    /// and fills the UC-Engine task with what GetUceDeviceInfo gathered.
    /// </summary>
    public class UceDeviceInfo
    {
        private GlobalVars GV = GlobalVars.Instance;

        public UceModelInformation UcModel()
        {
            var Info = new UceModelInformation
            {
                ModelName = RegistryInfo.ReadRegistry_CrestronInfo("ModelName") ?? string.Empty,
                TsidPrefix = RegistryInfo.ReadRegistry_CrestronInfo("TsidPrefix") ?? string.Empty,
                ModelType = Enum.TryParse(RegistryInfo.ReadRegistry_CrestronInfo("ModelType"), true, out UcModel Type) ? Type : GlobalVars.UcModel.NotDetected
            };
            if (Enum.TryParse(RegistryInfo.ReadRegistry_CrestronInfo("IntelLanType"), true, out IntelLanType Lan))
                Info.IntelLan = Lan;
            GV.UceModelName = Info.ModelName;
            GV.UceModelType = Info.ModelType;
            GV.UceFirmwareVerion = Version.TryParse(CrestronAppVersions.CcsVersion(), out Version Fw) ? Fw : null;
            return Info;
        }

        public UceTask GetDeviceInfo()
        {
            var Task = GV.UceDevice ?? new UceTask();
            Task.UceModelName = GV.UceModelInfo?.ModelName;
            Task.UceSerialNo = Result<string>("SerialNumber");
            Task.UceSoftwareVersion = Result<Version>("CrestronAppVer")?.ToString();
            Task.UceClientAppVersion = Result<AppInfo>("ClientAppVer")?.AppVersion;
            Task.UceHostname = Result<string>("Hostname");
            Task.UceIPAddress = Result<List<JsonNetworkAdapterInfo>>("NetworkAdapterInfo")?.FirstOrDefault(a => !string.IsNullOrEmpty(a.IPAddress))?.IPAddress;
            var Win = Result<WindowsVersion>("WindowsOsInfo");
            Task.WindowsOS = Win?.OS;
            Task.WindowsBuild = Win?.Build;
            GV.UceDevice = Task;
            return Task;
        }

        internal static T Result<T>(string Name) where T : class
        {
            return GlobalVars.Instance.UceInfoCommands.FirstOrDefault(c => c.Name == Name)?.Result as T;
        }
    }

    public static class Interop
    {
        [Flags]
        public enum SHGFI : uint
        {
            Icon = 0x000000100,
            SmallIcon = 0x000000001,
            UseFileAttributes = 0x000000010
        }

        public enum FileAttribute : uint
        {
            Directory = 0x10,
            Normal = 0x80
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;

            public SHFILEINFO(bool Clear)
            {
                hIcon = IntPtr.Zero;
                iIcon = 0;
                dwAttributes = 0;
                szDisplayName = string.Empty;
                szTypeName = string.Empty;
            }
        }

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, out SHFILEINFO psfi, uint cbFileInfo, SHGFI uFlags);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool DestroyIcon(IntPtr hIcon);
    }
}
