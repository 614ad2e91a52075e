/*
 * Reads a JSON list of device firmware entries from ccsupdate.txt in a directory named on the
 * command line, adds or changes the entry for one device model, and writes the list back only when
 * the serialized text differs from what was read. Main holds a named mutex around the whole run so
 * that concurrent runs do not interleave their read-modify-write of the manifest. After
 * ProcessArgs fills the fields, the run either rewrites the host part of every URL (hostname mode)
 * or calls DeserializeManifest, Process and SerializeManifest in that order. Process chooses
 * between creating the list, appending an entry or replacing an existing entry's URLs, and in
 * local mode it also writes a version file and removes the previously listed .puf. Several checks
 * end the process with exit code 1 before anything is written, and every step is appended to a
 * timestamped log.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Net;
using System.Threading;
using System.Text;
using System.Runtime.InteropServices;

namespace CCSEngineManifestUpdater
{
    /// <summary>
    /// One manifest entry, serialized with its property names as the JSON keys; every method reads
    /// or writes only slot 0 of its file array.
    /// </summary>
    public class Device
    {
        public string DeviceModel { get; set; }
        public FilesToUpdate[] filesToUpdate { get; set; }

        public Device()
        {
            // One slot so AddDeviceToManifest can assign index 0 directly; after deserialization
            // the array has whatever length the JSON gives.
            filesToUpdate = new FilesToUpdate[1];
        }
    }

    /// <summary>
    /// URLs for a device's firmware file and its hash/version text file; AddDeviceToManifest sets
    /// FileType to "firmware" and nothing else changes it.
    /// </summary>
    public class FilesToUpdate
    {
        public string FileUrl { get; set; }
        public string FileHashUrl { get; set; }
        public string FileType { get; set; }
    }

    class CCSEngineManifestUpdater
    {
        /// <summary>
        /// Starts as the machine name; ProcessArgs can replace it with the value after -h, but only
        /// after SetPathToFileServer has already used the machine name, so only
        /// ChangeHostnameInManifest sees the new name.
        /// </summary>
        private string PCHostname = Dns.GetHostName();

        private bool remoteMode;
        private bool newHostnameSpecified;

        private string manifestPath;
        private string pathToFileServer;

        private string logPath;

        private string targetDeviceModelName;
        private Device targetDevice;

        /// <summary>
        /// Replaced by DeserializeManifest on success; when reading fails it keeps this empty list,
        /// which GenerateManifest then appends to.
        /// </summary>
        private List<Device> manifestData = new List<Device>(3);

        private string pufFilename;

        /// <summary>
        /// Holds the text last read from ccsupdate.txt so SerializeManifest can skip an unchanged
        /// write; while it stays "None", any non-empty serialization counts as changed.
        /// </summary>
        private string manifestFileText = "None";

        private string version;

        /// <summary>
        /// True only when the file was read and parsed into a non-null list.
        /// </summary>
        private bool manifestExists;

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// The separator written here marks the start of each run in the shared log before any
        /// other line is written.
        /// </summary>
        public CCSEngineManifestUpdater()
        {
            logPath = Environment.GetEnvironmentVariable("CRESTRON_LOG");
            if (logPath == null)
            {
                logPath = "C:\\Program Files\\Crestron\\CCS400\\User\\Logs\\DeviceInstall.log";
            }
            else logPath += "\\DeviceInstall.log";

            File.AppendAllText(logPath, Environment.NewLine + "***********************************************************************" + Environment.NewLine + Environment.NewLine);
        }

        private void ChangeHostnameInManifest()
        {
            DeserializeManifest();

            if (manifestExists)
            {
                WriteToLog("Updating hostname in ccsupdate.txt.");
                foreach (Device device in manifestData)
                {
                    string[] fileUrlSplit = device.filesToUpdate[0].FileUrl.Split('/');
                    fileUrlSplit[2] = PCHostname;
                    device.filesToUpdate[0].FileUrl = string.Join("/", fileUrlSplit);

                    string[] fileHashUrlSplit = device.filesToUpdate[0].FileHashUrl.Split('/');
                    fileHashUrlSplit[2] = PCHostname;
                    device.filesToUpdate[0].FileHashUrl = string.Join("/", fileHashUrlSplit);
                }
                SerializeManifest();
            }
            else
            {
                WriteToLog("Quitting.");
                Environment.Exit(1);
            }
        }

        private void DeserializeManifest()
        {
            try
            {
                // The manifest always has this fixed name inside manifestPath.
                string manifestText = File.ReadAllText(manifestPath + "\\ccsupdate.txt");
                // An empty file leaves manifestFileText at its initial value, so the next
                // serialization is always written.
                if (manifestText != "")
                {
                    manifestFileText = manifestText;
                }
                WriteToLog("Read manifest file:");
                // Newlines are stripped so the whole manifest fits on one log line.
                WriteToLog(manifestText.Replace("\n", "").Replace("\r", ""));
                manifestData = JsonConvert.DeserializeObject<List<Device>>(manifestText);
                // A null result, for example from JSON "null", is treated as unreadable and
                // replaced by an empty list so later code can still append.
                if (manifestData != null)
                {
                    manifestExists = true;
                    foreach (Device device in manifestData)
                    {
                        // '~' in models becomes '*', the same mapping ProcessArgs applies to -d,
                        // so CheckManifest compares names in one form; the file is written back
                        // with '*'.
                        if (device.DeviceModel.Contains("~"))
                        {
                            device.DeviceModel = device.DeviceModel.Replace('~', '*');
                        }
                    }
                }
                else
                {
                    manifestExists = false;
                    manifestData = new List<Device>(3);
                    WriteToLog("Manifest data unreadable.");
                }
            }
            catch (Exception)
            {
                manifestExists = false;
                WriteToLog("Unable to read ccsupdate.txt or ccsupdate.txt does not exist.");
            }
        }

        /// <summary>
        /// With an entry whose FileUrl already equals base plus the new .puf name, the run exits at
        /// once, so no version file is written and SerializeManifest in Main is never reached.
        /// </summary>
        private void Process()
        {
            if (manifestExists)
            {
                WriteToLog("A ccsupdate.txt file exists in directory.");
                if (CheckManifest())
                {
                    if (CompareManifestData())
                    {
                        Environment.Exit(1);
                    }

                    if (!remoteMode)
                    {
                        // Must run before UpdateManifestData, because it takes the old .puf name
                        // from the FileUrl that UpdateManifestData overwrites.
                        DeleteExistingPUF();
                    }

                    if (!remoteMode)
                    {
                        GenerateVersionFile();
                    }

                    UpdateManifestData();
                }
                else
                {
                    // No entry for this model: a new one is appended and existing entries are left
                    // as they were.
                    AddDeviceToManifest();
                    if (!remoteMode)
                    {
                        GenerateVersionFile();
                    }
                }
            }
            else
            {
                // No readable manifest: the new file will contain only this device plus whatever
                // manifestData already held.
                GenerateManifest();
                if (!remoteMode)
                {
                    GenerateVersionFile();
                }
            }
        }

        private void SerializeManifest()
        {
            try
            {
                // Re-serializing unchanged data matches the original text only if the file was
                // itself written in this indented format; otherwise an identical list is still
                // rewritten.
                string json_text = JsonConvert.SerializeObject(manifestData, Formatting.Indented);
                if (json_text != "" && json_text != manifestFileText)
                {
                    WriteToLog("Serializing data to ccsupdate.txt:");
                    WriteToLog(json_text.Replace("\n", "").Replace("\r", ""));
                    File.WriteAllText(manifestPath + "\\ccsupdate.txt", json_text);
                }
                else if (json_text == "")
                {
                    WriteToLog("Skipping ccsupdate.txt write - No data to write.");
                }
                else
                {
                    WriteToLog("Skipping ccsupdate.txt write - Data not modified.");
                }
            }
            catch (Exception ex)
            {
                WriteToLog("Caught exception while trying to write manifest file.");
                WriteToLog(ex.ToString());
            }
        }

        /// <summary>
        /// First exact, case-sensitive match wins and is kept in targetDevice for
        /// CompareManifestData, DeleteExistingPUF and UpdateManifestData; later duplicates of the
        /// same model are ignored.
        /// </summary>
        private bool CheckManifest()
        {
            foreach (Device device in manifestData)
            {
                if (device.DeviceModel == targetDeviceModelName)
                {
                    targetDevice = device;
                    WriteToLog("The target device (device to be updated) has an entry in the existing ccsupdate.txt file.");
                    return true;
                }
            }
            return false;
        }

        private bool CompareManifestData()
        {
            // The whole URL is compared, so the same .puf name under a different base (other mode
            // or host) still counts as an update.
            if (targetDevice.filesToUpdate[0].FileUrl.Equals(pathToFileServer + pufFilename))
            {
                WriteToLog("No update needed. The .puf file specified in existing manifest matches the .puf file specified in args. ");
                return true;
            }
            return false;
        }

        /// <summary>
        /// '*' becomes 'x' in file names: model "TSW-*60" with version "2.0" gives base +
        /// "TSW-x60_2.0.txt" in remote mode and base + "TSW-x60_version.txt" locally, the latter
        /// being the file GenerateVersionFile writes. The URL rules here and in AddDeviceToManifest
        /// must stay the same.
        /// </summary>
        private void UpdateManifestData()
        {
            targetDevice.filesToUpdate[0].FileUrl = pathToFileServer + pufFilename;
            if (remoteMode)
            {
                targetDevice.filesToUpdate[0].FileHashUrl = pathToFileServer + targetDeviceModelName.Replace('*', 'x') + "_" + version + ".txt";
            }
            else
            {
                targetDevice.filesToUpdate[0].FileHashUrl = pathToFileServer + targetDeviceModelName.Replace('*', 'x') + "_version.txt";
            }
        }

        private void GenerateManifest()
        {
            WriteToLog("Creating new ccsupdate.txt.");
            AddDeviceToManifest();
        }

        private void AddDeviceToManifest()
        {
            WriteToLog("Adding new entry for target device: " + targetDeviceModelName);
            Device device = new Device();
            FilesToUpdate file = new FilesToUpdate
            {
                FileUrl = pathToFileServer + pufFilename,
                FileType = "firmware"
            };

            if (remoteMode)
            {
                file.FileHashUrl = pathToFileServer + targetDeviceModelName.Replace('*', 'x') + "_" + version + ".txt";
            }
            else
            {
                file.FileHashUrl = pathToFileServer + targetDeviceModelName.Replace('*', 'x') + "_version.txt";
            }
            device.DeviceModel = targetDeviceModelName;
            device.filesToUpdate[0] = file;
            manifestData.Add(device);
        }

        private void DeleteExistingPUF()
        {
            string pufToDelete = targetDevice.filesToUpdate[0].FileUrl.Substring(targetDevice.filesToUpdate[0].FileUrl.LastIndexOf("/") + 1);
            // When the old and new names match ignoring case, the file is the one being installed,
            // so nothing is deleted.
            if (string.Equals(pufToDelete, pufFilename, StringComparison.OrdinalIgnoreCase)) return;
            // The name is used as a search pattern in manifestPath only, not its subdirectories.
            foreach (string file in Directory.GetFiles(manifestPath, pufToDelete))
            {
                WriteToLog("Deleting existing .puf file: " + pufToDelete);
                try
                {
                    // A failed delete is logged and the loop goes on.
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    WriteToLog("Caught exception while trying to delete existing .puf file.");
                    WriteToLog(ex.ToString());
                }
            }
        }

        private void GenerateVersionFile()
        {
            // The file's whole content is the version string, overwriting any earlier file for
            // this model.
            File.WriteAllText(manifestPath + "\\" + targetDeviceModelName.Replace('*', 'x') + "_version.txt", version);
            WriteToLog("Generating new version file: " + targetDeviceModelName.Replace('*', 'x') + "_version.txt");
        }

        /// <summary>
        /// Each flag is found by exact match anywhere in args and its value is the element right
        /// after it.
        /// </summary>
        private void ProcessArgs(string[] args)
        {
            string argsString = "";
            foreach (String arg in args)
            {
                argsString += "'" + arg + "' ";
            }
            WriteToLog("Starting ManifestUpdater with args: " + argsString);

            // Help is printed but processing continues, so a run with only -? still exits for lack
            // of -f.
            if (Array.IndexOf(args, "-?") != -1)
            {
                Console.WriteLine("     CCSManifestUpdater.exe");
                Console.WriteLine("          -f    required    Specifies the path to manifest directory.");
                Console.WriteLine("          -d    required    Specifies the name of the device to be updated. (MERCURY or TSW-xx60)");
                Console.WriteLine("          -p    required    Specifies the name of the .puf file.");
                Console.WriteLine("          -v    required    Specifies the version number (from the .puf file).");
                Console.WriteLine("          -r    optional    Declares that the .puf is on a remote server.");
                Console.WriteLine("          -h    optional    Called when hostname is changed. Should only be called when no remote server entries are in ccsupdate.txt. Calling program with -h only requires -f.");
            }

            if (Array.IndexOf(args, "-r") != -1)
            {
                remoteMode = true;
                WriteToLog("Running in remote mode (.puf file is on a remote server).");
            }

            // Must come after -r is read, because the base URL depends on remoteMode.
            SetPathToFileServer();

            int hostnameStringIndex = Array.IndexOf(args, "-h");
            if (hostnameStringIndex != -1)
            {
                newHostnameSpecified = true;
                // When -h is last, "-" stands in so the StartsWith test keeps the current name;
                // "-h -f C:\m" keeps the machine name, while "-h newpc -f C:\m" sets newpc.
                string hostnameString = hostnameStringIndex + 1 < args.Length ? args[hostnameStringIndex + 1] : "-";
                if (!hostnameString.StartsWith("-")) PCHostname = hostnameString;
                hostnameString = "Hostname mode has been specified. " + PCHostname;
                WriteToLog(hostnameString);
                if (Array.IndexOf(args, "-f") == -1)
                {
                    WriteToLog("No path to manifest directory found in args. Quitting.");
                    string tempArgsString = "Args: ";
                    foreach (String arg in args)
                    {
                        tempArgsString += "'" + arg + "' ";
                    }
                    WriteToLog(tempArgsString);
                    Environment.Exit(1);
                }
                // Hostname mode needs only -f; -d, -p and -v are not read.
                manifestPath = args[Array.IndexOf(args, "-f") + 1];
            }
            else
            {
                if (Array.IndexOf(args, "-f") == -1)
                {
                    WriteToLog("No path to manifest directory found in args. Quitting.");
                    string tempArgsString = "Args: ";
                    foreach (String arg in args)
                    {
                        tempArgsString += "'" + arg + "' ";
                    }
                    WriteToLog(tempArgsString);
                    Environment.Exit(1);
                }
                manifestPath = args[Array.IndexOf(args, "-f") + 1];

                int deviceTypeIndex = Array.IndexOf(args, "-d");
                if (deviceTypeIndex != -1)
                {
                    targetDeviceModelName = args[deviceTypeIndex + 1];
                    if (targetDeviceModelName.Contains("~"))
                    {
                        targetDeviceModelName = targetDeviceModelName.Replace('~', '*');
                    }
                }
                else
                {
                    WriteToLog("No device type found in args. Quitting.");
                    Environment.Exit(1);
                }

                int pufFileIndex = Array.IndexOf(args, "-p");
                if (pufFileIndex != -1)
                {
                    pufFilename = args[pufFileIndex + 1];
                }
                else
                {
                    WriteToLog("No puf filename found in args. Quitting.");
                    Environment.Exit(1);
                }

                int versionIndex = Array.IndexOf(args, "-v");
                if (versionIndex != -1)
                {
                    version = args[versionIndex + 1];
                }
                else
                {
                    WriteToLog("No firmware version found in args. Quitting.");
                    Environment.Exit(1);
                }
            }
        }

        /// <summary>
        /// The INI path comes from an environment variable or a fixed default; a missing key yields
        /// the empty default, and the buffer limits the value to 254 characters.
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            string iniEnvVar = Environment.GetEnvironmentVariable("CRESTRON_INTERNAL_SETTINGS");
            string iniPath;
            if (iniEnvVar == null)
            {
                iniPath = "C:\\Program Files\\Crestron\\CCS400\\Internal\\Settings\\Console.ini";
            }
            else iniPath = iniEnvVar + "\\Console.ini";

            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", temp, 255, iniPath);
            return temp.ToString();
        }

        /// <summary>
        /// Remote mode uses BaseURL from the INI file or a fixed default; local mode serves files
        /// from https on this machine's name.
        /// </summary>
        private void SetPathToFileServer()
        {
            if (remoteMode)
            {
                string iniFileUrl = IniReadValue("ManifestUpdate", "BaseURL");
                if (iniFileUrl != null && iniFileUrl.Length > 0)
                {
                    // A trailing '/' is added so appending a file name gives "base/file".
                    if (!iniFileUrl.EndsWith("/")) iniFileUrl += "/";
                    pathToFileServer = iniFileUrl;
                }
                else
                {
                    pathToFileServer = "http://httpupdate.vendor.example/download/UC-ENGINE-Devices/";
                }
            }
            else
            {
                pathToFileServer = "https://" + PCHostname + "/";
            }

            WriteToLog("File server location: " + pathToFileServer);
        }

        private void WriteToLog(string text)
        {
            // Each call opens, appends to and closes the file; the stamp includes both a 24-hour
            // hour and an AM/PM designator.
            File.AppendAllText(logPath, DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff tt") + "\t\t" + text + Environment.NewLine);
        }

        static void Main(string[] args)
        {
            // A named mutex is shared by every process that opens this name, so runs wait up to 15
            // seconds for each other.
            Mutex configMutex = new Mutex(false, "CCSEngineManifestUpdaterMutex");
            bool gotMutex = false;

            try
            {
                gotMutex = configMutex.WaitOne(15000);
            }
            catch (AbandonedMutexException)
            {
                // In rare cases, a previous instance of this application 
                // may have exited without releasing the mutex.
                // In this case, you can enter the protected code.
                gotMutex = true;
            }
            // On timeout the run ends without touching any file and without releasing a mutex it
            // does not own.
            if (!gotMutex)
            {
                Console.WriteLine("I have timed out acquiring the mutex and can handle that somehow");
                return;
            }

            try
            {
                CCSEngineManifestUpdater manifestUpdater = new CCSEngineManifestUpdater();
                manifestUpdater.ProcessArgs(args);
                if (manifestUpdater.newHostnameSpecified)
                {
                    manifestUpdater.ChangeHostnameInManifest();
                }
                else
                {
                    // The order matters: Process relies on manifestExists and manifestData set by
                    // DeserializeManifest, and SerializeManifest writes what Process changed.
                    manifestUpdater.DeserializeManifest();
                    manifestUpdater.Process();
                    manifestUpdater.SerializeManifest();
                }
            }
            catch (Exception ex)
            {
                // The log path is found again here because the updater instance is scoped to the
                // try block and may not exist if its constructor threw.
                string logTemp = string.Empty;
                logTemp = Environment.GetEnvironmentVariable("CRESTRON_LOG");
                if (logTemp == null)
                {
                    logTemp = "C:\\Program Files\\Crestron\\CCS400\\User\\Logs\\DeviceInstall.log";
                }
                else logTemp += "\\DeviceInstall.log";

                File.AppendAllText(logTemp, "\n\r" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff tt") + "\t\t" + ex + Environment.NewLine);
            }
            finally
            {
                // whether the operation was successful or not, once you're done using
                // the protected code you must release the mutex.
                configMutex.ReleaseMutex();
            }
        }
    }
}
