using FlexCare.Helpers;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;

namespace FlexCare.VersionInfo
{
    /// <summary>
    /// Video ingest (HD-CONV-USB) details as reported by the capture version checker.
    /// </summary>
    public class HdConv
    {
        public string Model { get; set; }
        public string ModelNumber { get; set; }
        public string PidVid { get; set; }
        public string FW { get; set; }
        public string FPGA { get; set; }

        /// <summary>
        /// Runs USB3_Version_Checker.exe from the Crestron folder and parses its first line, e.g.
        /// "1 EXT-HD-CONV-USB-200 x x 5 x x 12" gives model HD-CONV-USB-200, FPGA 5 and FW 12.
        /// Returns null when the checker is missing, reports no device or prints fewer fields.
        /// </summary>
        public static HdConv HdConvVer()
        {
            string[] found = Directory.GetFiles(GlobalVars.CrestronLogs_CCS400, "USB3_Version_Checker.exe", SearchOption.AllDirectories);
            if (found.Length == 0)
                return null;

            string output = new CommandProcess().StartCommandProcess(found[0]);
            return Parse(output);
        }

        public static HdConv Parse(string CheckerOutput)
        {
            string line = (CheckerOutput ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();

            if (string.IsNullOrEmpty(line) || line.IndexOf("No Crestron capture devices detected", StringComparison.OrdinalIgnoreCase) >= 0)
                return null;

            string[] fields = line.Split(' ');
            if (fields.Length < 8)
                return null;

            return new HdConv
            {
                Model = fields[1].Replace("EXT-", ""),
                ModelNumber = string.Empty,
                FPGA = fields[4],
                FW = fields[7]
            };
        }
    }

    /// <summary>
    /// Video extender (UC-PR) details.
    /// </summary>
    public class UcPr
    {
        public string Model { get; set; }
        public string SerialNum { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// On the models that carry a UC-PR, runs VerchkUCPR.exe and reads "Version details =
        /// [x]" from its output. Returns null when no version is reported.
        /// </summary>
        public static UcPr UcPrInfo(UceBaseInfo UceModelInfo)
        {
            UcModel model = UceModelInfo?.DeviceInfo?.ModelType ?? UcModel.NONE;

            if (model != UcModel.BC && model != UcModel.SC && model != UcModel.AS && model != UcModel.LN && model != UcModel.DELL)
                return null;

            string[] found = Directory.GetFiles(Path.Combine(GlobalVars.SystemDrive, "Progra~1", "Crestron"), "VerchkUCPR.exe", SearchOption.AllDirectories);
            if (found.Length == 0)
                return null;

            string output = new CommandProcess().StartCommandProcess(found[0]);
            Match m = Regex.Match(output, @"(?:Version\sdetails[\s=]*\[)(?<ver>[\d.]*)");

            if (m.Success && m.Groups["ver"].Value != string.Empty)
            {
                return new UcPr { Model = "UC-PR", SerialNum = string.Empty, Version = m.Groups["ver"].Value };
            }

            return null;
        }
    }

    public static class CheckForUsb
    {
        /// <summary>
        /// True when both IDs appear in one Win32_USBControllerDevice entry.
        /// </summary>
        public static bool IsUsbDeviceConnected(string pid, string vid)
        {
            using (var searcher = new ManagementObjectSearcher("Select * From Win32_USBControllerDevice"))
            {
                using (ManagementObjectCollection collection = searcher.Get())
                {
                    foreach (ManagementObject usb in collection)
                    {
                        string usbString = Convert.ToString(usb);
                        if (usbString.Contains(pid) && usbString.Contains(vid))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }

    public static class RegistryInfo
    {
        private const string PacksFirmwareKey = @"SOFTWARE\Crestron Electronics Inc.\Packs\Firmware";
        private const string ImageSettingsKey = @"SOFTWARE\Crestron Electronics Inc.\ImageSettings";

        /// <summary>
        /// Installed engine firmware version, or null when it is not recorded.
        /// </summary>
        public static string UceVersion()
        {
            return ReadValue(PacksFirmwareKey, "Version");
        }

        /// <summary>
        /// Engine serial number from the image settings, or null when it is not recorded.
        /// </summary>
        public static string SerialNumber()
        {
            return ReadValue(ImageSettingsKey, "SerialNumber");
        }

        private static string ReadValue(string Key, string Name)
        {
            using (var rk = Registry.LocalMachine.OpenSubKey(Key))
            {
                return rk?.GetValue(Name)?.ToString();
            }
        }
    }

    public static class ZoomAppInfo
    {
        /// <summary>
        /// Version from the newest Zoom Rooms logsvc log ("Current version is: 5.10.3"), or empty
        /// when the log or the line is missing.
        /// </summary>
        public static string GetZoomVersion(UcModel UcModel)
        {
            string zoomUser = UcModel == UcModel.LN ? "ZoomRooms" : "CrestUC";
            string logFolder = Path.Combine(GlobalVars.SystemDrive, "Users", zoomUser, "AppData", "Roaming", "ZoomRooms", "Logs");
            string idFile = Path.Combine(logFolder, "logsvc_last_log_file_id.txt");
            string zoomVersion = string.Empty;

            try
            {
                string logId = File.Exists(idFile) ? File.ReadAllText(idFile).Trim() : "0";
                string logFile = Path.Combine(logFolder, "logsvc_" + logId + ".log");

                if (File.Exists(logFile))
                {
                    string line = File.ReadAllLines(logFile).Reverse()
                        .FirstOrDefault(l => l.Contains("[CSBInitializer::DoInitialize] Current version is:")) ?? string.Empty;

                    Match match = Regex.Match(line, @"(?:Current\sversion\sis:\s)(?<version>[\d\.]*)");
                    if (match.Success)
                    {
                        zoomVersion = match.Groups["version"].Value;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error getting Zoom version: " + e.Message);
            }

            return zoomVersion;
        }
    }

    /// <summary>
    /// UC-2 system setup reply; the settings sit under data.update.
    /// </summary>
    public class SystemSetup
    {
        [JsonProperty("result", NullValueHandling = NullValueHandling.Ignore)]
        public int Result { get; set; }

        [JsonProperty("msg", NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }

        [JsonProperty("data", NullValueHandling = NullValueHandling.Ignore)]
        public SystemSetupData Data { get; set; }
    }

    public class SystemSetupData
    {
        [JsonProperty("update", NullValueHandling = NullValueHandling.Ignore)]
        public SystemSetupUpdate AutoUpdate { get; set; }
    }

    public class SystemSetupUpdate
    {
        [JsonProperty("autoupdate", NullValueHandling = NullValueHandling.Ignore)]
        public bool Enable { get; set; }

        [JsonProperty("autoupdate_firmware", NullValueHandling = NullValueHandling.Ignore)]
        public bool Enable_Firmware { get; set; }

        [JsonProperty("autoupdate_apk", NullValueHandling = NullValueHandling.Ignore)]
        public bool Enable_APK { get; set; }

        [JsonProperty("autoupdate_url", NullValueHandling = NullValueHandling.Ignore)]
        public string Firmware_Url { get; set; }

        [JsonProperty("autoupdate_apk_url", NullValueHandling = NullValueHandling.Ignore)]
        public string Apk_Url { get; set; }

        /// <summary>
        /// Code "0" means every day; "1" to "7" map to Sunday through Saturday.
        /// </summary>
        private Dictionary<string, string> _DayOfWeek = new Dictionary<string, string>() { { "0", "Daily" }, { "1", "Sunday" }, { "2", "Monday" }, { "3", "Tuesday" }, { "4", "Wednesday" }, { "5", "Thursday" }, { "6", "Friday" }, { "7", "Saturday" } };

        private string _DoW = string.Empty;
        [JsonProperty("autoupdate_day_of_week", NullValueHandling = NullValueHandling.Ignore)]
        public string DayOfWeek
        {
            get => _DoW;
            set => _DayOfWeek.TryGetValue(value, out _DoW);
        }

        [JsonProperty("autoenable_time_of_day", NullValueHandling = NullValueHandling.Ignore)]
        public string TimeOfDay { get; set; }

        [JsonProperty("autoenable_interval", NullValueHandling = NullValueHandling.Ignore)]
        public string Interval { get; set; }
    }

    public class TimeDateDataTZ
    {
        [JsonProperty("cur_timezone", NullValueHandling = NullValueHandling.Ignore)]
        public string CurrentTimeZone { get; set; }
    }
}
