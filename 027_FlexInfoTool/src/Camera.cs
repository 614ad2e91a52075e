/*
 * Identifies the room's main camera and content camera for the report. GetCameraInfo tests a fixed
 * sequence of USB product/vendor ID pairs and uses the first one that is present. For two pairs it
 * runs a version-check executable and parses that program's output. For another pair it reads a
 * version from a log line, and two more pairs yield only a fixed name. In Teams mode, when none of
 * the pairs is attached, it falls back to the device list entry tagged roomCamera, and
 * GetContentCameraInfo reads the contentCamera entry the same way; errors are caught and give null
 * instead of an exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using static FlexInfoTool.GlobalVars;

namespace FlexInfoTool
{
    /// <summary>
    /// Deserialization target for the JSON object cut from a device list entry; only name is read
    /// afterwards.
    /// </summary>
    public class CameraInfo
    {
        public string instanceId { get; set; }
        public string deviceId { get; set; }
        public string name { get; set; }
    }

    public class CameraInformation
    {
        private readonly string SourcePath = Path.Combine(new string[] { SystemDrive, "Users", "Skype", "AppData", "Local", "Packages", "Microsoft.SkypeRoomSystem_8wekyb3d8bbwe" });
        public CameraInformation() { }

        /// <summary>
        /// Returns the name from the first device list entry containing roomCamera. It returns null
        /// when the list is missing, when no object can be parsed, or when any exception occurs;
        /// the exception message is written to the console.
        /// </summary>
        private static string GetRoomCameraInfo()
        {
            string String = @"(?:{[\D\w]*})";
            string cameraName = null;
            try
            {
                if (ConnectedDevices.DeviceList != null)
                {
                    // The same greedy pattern as the audio lookup takes the text from the first
                    // '{' to the last '}' of the entry.
                    Match match = Regex.Match(ConnectedDevices.DeviceList.Where(c => c.Contains("roomCamera")).FirstOrDefault(), String);
                    if (match.Success)
                    {
                        CameraInfo Info = new CameraInfo { };
                        Info = JsonConvert.DeserializeObject<CameraInfo>(match.Value);
                        cameraName = Info.name;
                        return cameraName;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return cameraName;
        }

        /// <summary>
        /// Returns null outside Teams mode, when the list is missing, or when no contentCamera
        /// object can be parsed; otherwise only Name is filled.
        /// </summary>
        public static JsonContentCameraInfo GetContentCameraInfo()
        {
            var GV = Instance;
            JsonContentCameraInfo JContentCameraInfo = null;

            if (GV.UceClientAppMode == UcAppMode.Teams)
            {
                string String = @"(?:{[\D\w]*})";
                try
                {
                    if (ConnectedDevices.DeviceList != null)
                    {
                        Match match = Regex.Match(ConnectedDevices.DeviceList.Where(c => c.Contains("contentCamera")).FirstOrDefault(), String);
                        if (match.Success)
                        {
                            CameraInfo Info = new CameraInfo { };
                            Info = JsonConvert.DeserializeObject<CameraInfo>(match.Value);
                            JContentCameraInfo = new JsonContentCameraInfo() { Name = Info.name };
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }

            return JContentCameraInfo;
        }

        public static JsonCameraInfo GetCameraInfo()
        {
            var GV = Instance;
            CommandProcess CmdProc = new CommandProcess();
            JsonCameraInfo JCCamera = null;
            try
            {
                // The branch order sets the priority: if several listed cameras are attached, only
                // the first matching pair is reported. Arguments are passed in the order product
                // ID, vendor ID, as the parameters of IsUsbDeviceConnected name them.
                if (CheckForUsb.IsUsbDeviceConnected("0021", "2BD9"))
                {
                    // Searches the fixed bin folder and all its subfolders. If no path is found,
                    // strPattern stays empty, File.Exists is false and JCCamera stays null. A
                    // missing folder throws, and the outer catch swallows it.
                    string[] arrFiles = Directory.GetFiles("C:\\Progra~1\\Crestron\\CCS400\\bin", "VerchkHuddly.exe", SearchOption.AllDirectories);
                    string strPattern = string.Empty;
                    foreach (string file in arrFiles)
                    {
                        if (file.Contains("VerchkHuddly.exe"))
                        {
                            strPattern = file;
                            break;
                        }
                    }
                    if (File.Exists(strPattern))
                    {
                        // Captures digits, dots and hyphens after 'Ini Version' followed by spaces
                        // or '='; e.g. output 'Ini Version = 1.2.3' gives '1.2.3'. Without a
                        // match, Version becomes an empty string, not null.
                        string pattern = "(?:Ini\\s[Vv]ersion[\\s=]+)(?<version>[\\d.-]*)";
                        string Str = CmdProc.StartCommandProcess(strPattern);
                        Match match = Regex.Match(Str, pattern);
                        JCCamera = new JsonCameraInfo() { Name = "HuddlyIQ", Version = match.Groups["version"].Value };
                    }
                }
                else if (CheckForUsb.IsUsbDeviceConnected("BA5E", "2BD9") && GV.UceFirmwareVerion >= new Version("1.00.20.246"))
                {
                    string[] arrFiles = Directory.GetFiles("C:\\Progra~1\\Crestron\\CCS400\\bin", "VerchkHuddly.exe", SearchOption.AllDirectories);
                    string strPattern = string.Empty;
                    foreach (string file in arrFiles)
                    {
                        if (file.Contains("VerchkHuddly.exe"))
                        {
                            strPattern = file;
                            break;
                        }
                    }
                    if (File.Exists(strPattern))
                    {
                        string pattern = "(?:Ini\\s[Vv]ersion[\\s=]+)(?<version>[\\d.-]*)";
                        string Str = CmdProc.StartCommandProcess(strPattern);
                        Match match = Regex.Match(Str, pattern);
                        JCCamera = new JsonCameraInfo() { Name = "Huddly L1", Version = match.Groups["version"].Value };
                    }
                }
                else if (CheckForUsb.IsUsbDeviceConnected("09B0", "2574"))
                {
                    // Takes the first log line containing j=27724 and the version after ' v=';
                    // e.g. 'j=27724 v=1.0.5' gives '1.0.5'. If no line matches, desirdLine stays
                    // empty, the match fails and no camera is reported.
                    string filePath = Path.Combine(CrestronLogs_CCS400, "Logs", "UtsSlaveMgr.log");
                    if (File.Exists(filePath))
                    {
                        string[] lines = File.ReadAllLines(filePath);
                        string desirdLine = string.Empty;
                        foreach (string line in lines)
                        {
                            if (line.Contains("j=27724"))
                            {
                                desirdLine = line;
                                break;
                            }
                        }

                        string pattern = "(?:j=27724\\sv=)(?<ver>[\\d.-]*)";
                        Match match = Regex.Match(desirdLine, pattern);

                        if (match.Success)
                        {
                            JCCamera = new JsonCameraInfo() { Name = "AverCAM250", Version = match.Groups["ver"].Value };
                        }
                    }
                }
                else if (CheckForUsb.IsUsbDeviceConnected("0866", "046D"))
                {
                    // For these two pairs only a name is reported; Version stays null.
                    JCCamera = new JsonCameraInfo() { Name = "Logitech Meetup" };
                }
                else if (CheckForUsb.IsUsbDeviceConnected("0881", "046D"))
                {
                    JCCamera = new JsonCameraInfo() { Name = "Logitech Rally" };
                }
                else if (GV.UceClientAppMode == UcAppMode.Teams)
                {
                    // Reached only when none of the USB pairs above is present.
                    string camName = GetRoomCameraInfo();
                    if (camName != null)
                    {
                        JCCamera = new JsonCameraInfo() { Name = camName };
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are discarded; the caller receives whatever JCCamera held at that
                // point, normally null.
                _ = e.Message;
            }
            return JCCamera;
        }

        /// <summary>
        /// Instance method, unlike the rest of the class. It returns the value after the first
        /// 'Version' or 'version' in the first matching .dat file under Program Files and its
        /// subfolders. It returns null if the file or line is absent. Because the capture is
        /// [\d.-]*, a line with the word but no digits after it still matches and yields an empty
        /// string.
        /// </summary>
        public string GetHuddlyVer()
        {
            string[] arrFiles = Directory.GetFiles("C:\\Progra~1\\Crestron\\", "HuddlyIQV2.dat", SearchOption.AllDirectories);
            string strPattern = string.Empty;
            string version = null;
            foreach (string file in arrFiles)
            {
                if (file.Contains("Huddly"))
                {
                    strPattern = file;
                    break;
                }
            }
            if (File.Exists(strPattern))
            {
                string[] lines = File.ReadAllLines(strPattern);
                string pattern = "(?:[Vv]ersion[\\s=]*)(?<huddly>[\\d.-]*)";
                foreach (string line in lines)
                {
                    Match match = Regex.Match(line, pattern);
                    if (match.Success)
                    {
                        version = match.Groups["huddly"].Value;
                        return version;
                    }
                }
            }
            return version;
        }
    }
}
