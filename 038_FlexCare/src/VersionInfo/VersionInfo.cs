/*
 * Gathers hardware, software and room-account details about the host machine from WMI queries, USB
 * presence checks, a helper executable, log files, a JSON settings file and PowerShell. The
 * lookups are independent static helpers, and most return null or an empty string when nothing is
 * found. AccountInformation reads the AppInfo that GetAppVersion builds from the "ClientAppVer"
 * entry of GlobalVars.UceInfoCommands, so that entry must already hold its result. Versions are
 * pulled out of text with regular expressions that capture digits, dots and sometimes hyphens.
 * PropertyCopier is a separate reflection helper that copies same-named, same-typed properties
 * between objects.
 */
using FlexCare.Helpers;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Management;
using System.Text.RegularExpressions;
using System.Windows;
using Microsoft.Win32;
using System.IO;
using StringSearchOptions;

namespace FlexCare.VersionInfo
{
    public static class DriverVersions
    {
        /// <summary>
        /// Walks every Win32_Baseboard instance and keeps the Product of the last one, so with no
        /// instances the result is the empty string.
        /// </summary>
        public static string BaseBoardProduct()
        {
            string baseBoardProduct = string.Empty;
            ManagementClass mc = new ManagementClass("Win32_Baseboard");
            ManagementObjectCollection moc = mc.GetInstances();

            foreach (ManagementObject mo in moc)
            {
                baseBoardProduct = mo.GetPropertyValue("Product").ToString();
            }

            return baseBoardProduct;
        }
    }

    public static class CameraInformation
    {
        /// <summary>
        /// Probes the USB identifier pairs in a fixed order and reports only the first one that is
        /// attached, so if two cameras are connected the earlier branch wins. Returns null when no
        /// pair matches, when the helper executable is not found, or when the log holds no version
        /// line. Any exception is caught, and since camera is only assigned as the last step of a
        /// branch, the result is then null.
        /// </summary>
        public static CameraInfo GetCameraInfo()
        {

            GlobalVars globalVars = GlobalVars.Instance;

            CommandProcess cmdProc = new CommandProcess();
            CameraInfo camera = null;
            try
            {
                if (CheckForUsb.IsUsbDeviceConnected("0021", "2BD9"))
                {

                    // Searches the folder and all of its subfolders. A missing folder makes
                    // GetFiles throw, and the catch below turns that into a null result.
                    string[] dirs = Directory.GetFiles(@"C:\Progra~1\Crestron\CCS400\bin", "VerchkHuddly.exe", SearchOption.AllDirectories);
                    string huddlyEXE = string.Empty;

                    foreach (var item in dirs)
                    {
                        if (item.Contains("VerchkHuddly.exe"))
                        {
                            huddlyEXE = item;
                            break;
                        }
                    }

                    // If no file was found, huddlyEXE is still empty and File.Exists("") is false,
                    // so camera stays null.
                    if (File.Exists(huddlyEXE))
                    {

                        string huddlyResult = cmdProc.StartCommandProcess(huddlyEXE);

                        // Skips "Ini version" plus any run of spaces or equals signs, then
                        // captures digits, dots and hyphens. For example, "Ini Version = 1.2.3-4"
                        // yields "1.2.3-4". With no match, the group value is the empty string, so
                        // Version becomes "" rather than null.
                        string IniRegExPattern = @"(?:Ini\s[Vv]ersion[\s=]+)(?<version>[\d.-]*)";

                        Match huddlyMatch = Regex.Match(huddlyResult, IniRegExPattern);

                        // PidVid is the second USB argument followed by the first, e.g. "2BD9" +
                        // "0021".
                        camera = new CameraInfo
                        {
                            Name = "HuddlyIQ",
                            Version = huddlyMatch.Groups["version"].Value,
                            PidVid = "2BD90021"
                        };
                    }

                }
                else if (CheckForUsb.IsUsbDeviceConnected("BA5E", "2BD9"))
                {
                    string[] dirs = Directory.GetFiles(@"C:\Progra~1\Crestron\CCS400\bin", "VerchkHuddly.exe", SearchOption.AllDirectories);
                    string huddlyLogFile = Path.Combine(GlobalVars.CrestronLogs_CCS400, "User", "Logs", "HuddlySerial.log");
                    string huddlyEXE = string.Empty;

                    foreach (var item in dirs)
                    {
                        if (item.Contains("VerchkHuddly.exe"))
                        {
                            huddlyEXE = item;
                            break;
                        }
                    }

                    // This is the same executable lookup and version pattern as the first branch;
                    // only the Name and PidVid literals differ.
                    if (File.Exists(huddlyEXE))
                    {
                        string huddlyResult = cmdProc.StartCommandProcess(huddlyEXE);

                        string version = string.Empty;

                        string IniRegExPattern = @"(?:Ini\s[Vv]ersion[\s=]+)(?<version>[\d.-]*)";

                        Match huddlyMatch = Regex.Match(huddlyResult, IniRegExPattern);

                        camera = new CameraInfo
                        {
                            Name = "Huddly L1",
                            Version = huddlyMatch.Groups["version"].Value,
                            PidVid = "2BD9BA5E"
                        };

                    }
                    
                }
                else if (CheckForUsb.IsUsbDeviceConnected("09B0", "2574"))
                {
                    string averCamLogFile = Path.Combine(GlobalVars.CrestronLogs_CCS400, "Logs", "UtsSlaveMgr.log");
                    string[] averLines = null;
                    if (File.Exists(averCamLogFile))
                    {
                        averLines = File.ReadAllLines(averCamLogFile);
                        string averCamVersionLine = string.Empty;

                        // Keeps the first line containing the marker. If there is none,
                        // averCamVersionLine stays empty, the match below fails and camera stays
                        // null.
                        foreach (var line in averLines)
                        {
                            if (line.Contains("j=27724"))
                            {
                                averCamVersionLine = line;
                                break;
                            }
                        }

                        // Captures the digits, dots and hyphens after the marker and " v=". For
                        // example, "j=27724 v=2.0.1" yields "2.0.1".
                        string averCamRegExPattern = @"(?:j=27724\sv=)(?<ver>[\d.-]*)";

                        Match avCamMatch = Regex.Match(averCamVersionLine, averCamRegExPattern);

                        if (avCamMatch.Success)
                        {
                            camera = new CameraInfo
                            {
                                Name = "AverCAM250",
                                Version = avCamMatch.Groups["ver"].Value,
                                PidVid = "257409B0"
                            };
                        }


                    }
                }
                else if (CheckForUsb.IsUsbDeviceConnected("0866", "046D"))
                {
                    // No version lookup is done for this camera or the next one, so Version stays
                    // null.
                    camera = new CameraInfo
                    {
                        Name = "Logitech Meetup",
                        PidVid = "046D0866"
                    };

                }
                else if (CheckForUsb.IsUsbDeviceConnected("0881", "046D"))
                {
                    camera = new CameraInfo
                    {
                        Name = "Logitech Rally",
                        PidVid = "046D0881"
                    };
                }
                else
                {
                    camera = null;
                }
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
            }

            return camera;
        }
    }

    /// <summary>
    /// SerialNo and GeniusFraming are not set by GetCameraInfo. Properties without initializers
    /// default to null.
    /// </summary>
    public class CameraInfo
    {
        public string Name { get; set; }
        public string SerialNo { get; set; }
        public string Version { get; set; }

        public string GeniusFraming { get; set; }

        public string PidVid { get; set; }
    }

    public class CrestronAppVersions
    {
        public static string CcsVersion()
        {
            return RegistryInfo.UceVersion();
        }

        public static Version AppVersion()
        {
            return new Version(CcsVersion());
        }
    }


    public class ClientAccountInfomration
    {
        /// <summary>
        /// Requires a "ClientAppVer" command whose Result is an AppInfo. A missing entry makes
        /// .Result throw NullReferenceException, and another result type makes the cast throw. The
        /// method writes AppVersion and AppMode onto the caller's UceDevice before scanning that
        /// mode's log for the newest account line. It returns null when the mode is neither Teams
        /// nor Zoom, the log is absent, or no line matches.
        /// </summary>
        public static RoomAcctInfo AccountInformation(BaseModelInfo UceDevice)
        {
            GlobalVars globalVars = GlobalVars.Instance;

            RoomAcctInfo acctInfo = null;

            AppInfo appInfo = (AppInfo)globalVars.UceInfoCommands.FirstOrDefault(c => c.Name == "ClientAppVer").Result;

            UceDevice.AppVersion = appInfo.AppVersion;
            UceDevice.AppMode = appInfo.AppMode;


            if (UceDevice.AppMode == UcAppMode.Teams)
            {
                string LoggedInUser = Path.Combine(GlobalVars.SystemDrive, "Users", "Skype", "AppData", "Local", "Packages", "Microsoft.SkypeRoomSystem_8wekyb3d8bbwe");
                string SkypeLogFile = Path.Combine(LoggedInUser, @"LocalState", @"Tracing", @"SkypeRoom-Init-" + UceDevice.AppVersion + ".log");
                
                // Captures the text between "SIP Address: '" and "@" as acct, then the text after
                // "@" as domain. These become RoomName and TenantName.
                string SkypeAcctPattern = @"(?:SIP\sAddress:\s')(?<acct>[\w-_.]*)(?:@)(?<domain>[\w-_.]*)";

                
                if (File.Exists(SkypeLogFile))
                {
                    // Reading the whole file and reversing it makes the loop below find the most
                    // recent matching line rather than the oldest.
                    IEnumerable<string> SkypeLogLines = File.ReadAllLines(SkypeLogFile).Reverse();

                    string SkypeAddressLine = string.Empty;
                    foreach (string line in SkypeLogLines)
                    {
                        if (line.Contains("SIP Address:"))
                        {
                            SkypeAddressLine = line;
                            break;
                        }
                    }

                    Match SkypeAddressMatch = Regex.Match(SkypeAddressLine, SkypeAcctPattern);

                    if (SkypeAddressMatch.Success)
                    {
                        acctInfo = new RoomAcctInfo
                        {
                            RoomName = SkypeAddressMatch.Groups["acct"].Value,
                            TenantName = SkypeAddressMatch.Groups["domain"].Value
                        };
                    }

                }

            }
            else if (UceDevice.AppMode == UcAppMode.Zoom)
            {
                // The user profile holding the log depends on the model: UcModel.LN uses one
                // account folder and every other model the other.
                string zoomAcctUser = UceDevice.ModelType == UcModel.LN ? "ZoomRooms" : "CrestUC";
                string ZoomLogFile = Path.Combine(GlobalVars.SystemDrive, "Users", zoomAcctUser, "AppData", "Roaming", "ZoomRooms", "Logs", "share", "airhost-problem.log");
                // The class [\d\s\w:]* cannot cross "@", so it stops at the first "@" after
                // "register at service:". The room is captured from the text after it.
                string ZoomAcctPattern = @"(?:register\sat\sservice:[\d\s\w:]*\@)(?<room>[\w-_.]*)";

                if (File.Exists(ZoomLogFile))
                {
                    IEnumerable<string> ZoomLogLines = File.ReadAllLines(ZoomLogFile).Reverse();

                    string ziAddressLine = string.Empty;

                    foreach (string line in ZoomLogLines)
                    {
                        if (line.Contains("register at service:"))
                        {
                            ziAddressLine = line;
                            break;
                        }
                    }

                    Match ZoomAddressMatch = Regex.Match(ziAddressLine, ZoomAcctPattern);

                    if (ZoomAddressMatch.Success)
                    {
                        // TenantName is explicitly null here, unlike the RoomAcctInfo default of
                        // the empty string, so callers must handle both.
                        acctInfo = new RoomAcctInfo
                        {
                            RoomName = ZoomAddressMatch.Groups["room"].Value,
                            TenantName = null
                        };
                    }

                }
            }
            return acctInfo;
        }
    }

    public class RoomAcctInfo
    {
        public string RoomName { get; set; } = string.Empty;
        public string TenantName { get; set; } = string.Empty;

    }

    public static class ApplicationVersions
    {
        /// <summary>
        /// Chooses the mode by whether a local account named exactly "Skype" exists. If it does,
        /// the package version comes from PowerShell and the mode is Teams. If the account is not
        /// found, or the WMI query throws (swallowed by the empty catch), the Zoom branch runs.
        /// Zoom is therefore the fallback mode.
        /// </summary>
        public static AppInfo GetAppVersion(UceBaseInfo UceModelInfo)
        {

            PowerShellExecutor ps = new PowerShellExecutor();

            AppInfo appVersionCmd = new AppInfo();


            string skypeUserName = string.Empty;
            try
            {
                ManagementObjectSearcher moS = new ManagementObjectSearcher("SELECT * FROM Win32_UserAccount WHERE LocalAccount='TRUE' " +
                    "AND Name='Skype'");
                foreach (ManagementObject mo in moS.Get())
                {
                    skypeUserName = mo.GetPropertyValue("Name").ToString();
                    break;
                }
            }
            catch { }



            if (skypeUserName == "Skype")
            {
                appVersionCmd.AppVersion = ps.ExecuteSynchronously("(Get-AppxPackage -User 'Skype' -Name 'Microsoft.SkypeRoomSystem' -ErrorAction SilentlyContinue).Version", true);
                appVersionCmd.AppMode = UcAppMode.Teams;
            }
            else
            {
                // Dereferences UceModelInfo.DeviceInfo, so it must be non-null whenever the
                // account is not found.
                appVersionCmd.AppVersion = ZoomAppInfo.GetZoomVersion(UceModelInfo.DeviceInfo.ModelType);
                appVersionCmd.AppMode = UcAppMode.Zoom;
            }

            return appVersionCmd;
        }
    }

    /// <summary>
    /// Both branches of GetAppVersion assign both properties, so these defaults only survive on
    /// instances created elsewhere.
    /// </summary>
    public class AppInfo
    {
        public string AppVersion { get; set; } = string.Empty;
        public UcAppMode AppMode { get; set; } = UcAppMode.NONE;
    }

    public static class NetworkInfo
    {
        /// <summary>
        /// Matches adapters whose Description contains the given substring and keeps the last
        /// non-null MACAddress. A null address leaves the previous value in place. Colons are
        /// removed: "00:1A:2B:3C:4D:5E" becomes "001A2B3C4D5E". With no adapter, the result is "".
        /// </summary>
        public static string MacAddress()
        {
            ManagementObjectSearcher objMOS = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE Description like '%I219%'");
            string oString = string.Empty;

            foreach (ManagementObject objMO in objMOS.Get())
                oString = objMO.GetPropertyValue("MACAddress")?.ToString() ?? oString;


            return oString.Replace(":", string.Empty);
        }
    }

    public static class SoundbarVersion
    {
        /// <summary>
        /// Takes the first "HW*.dat" file found anywhere under the folder. The file search runs
        /// before the USB check, so a missing folder throws even when the device is absent. Returns
        /// null unless the device is attached, the file exists, and some line contains "Version=".
        /// </summary>
        public static string GetUcSb1Ver()
        {

            string[] dirs = Directory.GetFiles(@"C:\Progra~1\Crestron\", "HW*.dat", SearchOption.AllDirectories);
            string sbHwFile = string.Empty;
            string version = null;
            foreach (var item in dirs)
            {
                if (item.Contains("HW", StringComparison.OrdinalIgnoreCase))
                {
                    sbHwFile = item;
                    break;
                }
            }


            if (CheckForUsb.IsUsbDeviceConnected("0032", "14BE"))
            {
                if (File.Exists(sbHwFile))
                {

                    string abc = File.ReadAllText(sbHwFile, System.Text.Encoding.ASCII);

                    Regex regex = new Regex(@"(\[SB\]\sVersion=)(?<ver>[\d.]*)(\sModel=)(?<model>[\w-]*)");

                    if(regex.Match(abc).Success)
                    {

                    }


                    string[] sbersion = File.ReadAllLines(sbHwFile);


                    // The capture may be empty, so the first line containing "Version=" ends the
                    // loop even when no digits follow it. For example, "[SB] Version=1.0.5
                    // Model=X" yields "1.0.5".
                    string sbVersionReg = @"(?:Version=)(?<ver>[\d.]*)";
                    foreach (var line in sbersion)
                    {
                        Match verMatch = Regex.Match(line, sbVersionReg);

                        if (verMatch.Success)
                        {
                            version = verMatch.Groups["ver"].Value;
                            break;
                        }


                    }
                }
            }

            return version;

        }

        /// <summary>
        /// Reports presence only. Version and ModelNum are left empty, so the version must come
        /// from GetUcSb1Ver.
        /// </summary>
        public static UcSb UcSbPresent()
        {
            UcSb ucSbInfo = null;

            if (CheckForUsb.IsUsbDeviceConnected("0032", "14BE"))
            {
                ucSbInfo = new UcSb
                {
                    Version = string.Empty,
                    Model = "UC-SB1",
                    ModelNum = string.Empty,
                    PidVid = "14BE0032"

                };
            }

            return ucSbInfo;
        }
    }
    public class UcSb
    {
        public string Model { get; set; }
        public string ModelNum { get; set; }
        public string Version { get; set; }

        public string PidVid { get; set; }
    }




    public class RemoteDisplayInfo
    {

        /// <summary>
        /// Returns an empty list when the file is absent. Enumerating a JObject yields its
        /// properties, and enumerating a property yields its value. Each top-level property
        /// therefore supplies one client, built from its value's Name, MAC, IP and Fw fields. SN is
        /// never filled here.
        /// </summary>
        public List<DisplayClientData> GetClientList()
        {
            List<DisplayClientData> dispData = new List<DisplayClientData>();
            string jsonFile = Path.Combine(GlobalVars.SystemDrive, "Progra~1", "Crestron", "CCS400", "Internal", "Settings", "CRClientList.json");
            if (File.Exists(jsonFile))
            {
             
                using (StreamReader r = File.OpenText(jsonFile))
                {
                    string json = r.ReadToEnd();
                    dynamic array = Newtonsoft.Json.Linq.JObject.Parse(json);
                    foreach (var group in array)
                    {
                        foreach (var item in group)
                        {
                            dispData.Add(new DisplayClientData
                            {
                                Name = item.Name,
                                MAC = item.MAC,
                                IP = item.IP,
                                Fw = item.Fw

                            });
                        }
                    }

                    r.Close();
                    r.Dispose();
                }
            }

            return dispData;
        }

    }

    /// <summary>
    /// The class constraints allow only reference types, so both arguments can be null. In that
    /// case GetType throws NullReferenceException.
    /// </summary>
    public class PropertyCopier<TParent, TChild> where TParent : class
                                             where TChild : class
    {
        /// <summary>
        /// Copies the shared properties from a parent class to a child.
        /// </summary>
        public static void Copy(TParent parent, TChild child)
        {
            // Uses the runtime types rather than TParent and TChild, so properties declared on
            // derived types are included too.
            var parentProperties = parent.GetType().GetProperties();
            var childProperties = child.GetType().GetProperties();

            foreach (var parentProperty in parentProperties)
            {
                foreach (var childProperty in childProperties)
                {
                    // Matches on name and exact type, so an int source is not copied to an int?
                    // target. SetValue throws if the matching child property has no setter. The
                    // break stops at the first match for each parent property.
                    if (parentProperty.Name == childProperty.Name && parentProperty.PropertyType == childProperty.PropertyType)
                    {
                        childProperty.SetValue(child, parentProperty.GetValue(parent));
                        break;
                    }
                }
            }
        }
    }

    public class DisplayClientData
    {
        public string Name { get; set; }

        public string MAC { get; set; }

        public string IP { get; set; }

        public string Fw { get; set; }

        public string SN { get; set; }


    }
}
