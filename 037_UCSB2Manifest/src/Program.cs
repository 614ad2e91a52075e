/*
 * Runs one maintenance pass. It points the URLs in a JSON update manifest at a local IPv4 address,
 * then launches an update executable with that address. Main first runs a checker process that
 * writes a JSON file with an IPAddress, and goes on only if the checker exits with code 0. The
 * IPv4 addresses of active wired adapters go into the shared static list. The first one whose
 * first two octets match the JSON address becomes the shared static value, which the manifest
 * rewrite and the update launch both read, so the four calls must keep their order. Most errors
 * are caught and written to an appended log file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace UCSB2Manifest
{
    internal class Program
    {
        /// <summary>
        /// Shape of the checker's JSON output, of which only IPAddress is read. System.Text.Json
        /// matches property names case-sensitively by default, so the JSON keys must match these
        /// names exactly.
        /// </summary>
        private class JsonData
        {
            public string PkgName { get; set; }
            public string Version { get; set; }
            public string IPAddress { get; set; }
        }

        /// <summary>
        /// One element of the ccsupdate.txt array. The default serializer uses property names as
        /// JSON keys both when reading and when writing the file back, so the key must be
        /// filesToUpdate exactly. JSON keys not modeled in these classes are dropped when the file
        /// is rewritten.
        /// </summary>
        private class UpdateDevice
        {
            public string DeviceModel { get; set; }
            public List<UpdateFile> filesToUpdate { get; set; }
        }

        /// <summary>
        /// FileUrl and FileHashUrl are the two fields whose host is rewritten. FileType is read and
        /// written back unchanged.
        /// </summary>
        private class UpdateFile
        {
            public string FileUrl { get; set; }
            public string FileHashUrl { get; set; }
            public string FileType { get; set; }
        }

        /// <summary>
        /// Filled by GetIPv4Addresses in adapter enumeration order and read by ProcessIpAddresses,
        /// so GetNetIPAddress must run before it.
        /// </summary>
        private static List<string> m_IpAddressList = new List<string>();
        /// <summary>
        /// Stays empty unless ProcessIpAddresses finds an octet match. Both later steps do nothing
        /// while it is empty or 0.0.0.0.
        /// </summary>
        private static string m_IpAddressValue = "";

        static void Main(string[] args)
        {
            // An exception that escapes a step skips the remaining steps; it is logged and the
            // process still exits normally.
            try
            {
                // A missing checker, a timeout, a non-zero exit code or an exception all give
                // false here, which skips every later step.
                if (ProcessVersionChecker())
                {
                    GetNetIPAddress();
                    ProcessIpAddresses();
                    ProcessCcsUpdateFile();
                    ProcessUpdateExe();
                }
            }
            catch (Exception ex)
            {
                WriteToLog("An UCSB2Manifest error occurred: " + ex.Message);
            }
        }

        private static bool ProcessVersionChecker()
        {
            string exePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Crestron", "CCS400", "bin", "VerchkUCSB2CAM.exe");
            // Same path that ProcessIpAddresses later reads, so the checker's output and the
            // reader stay linked.
            string jsonFile = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Crestron", "CCS400", "Packages", "UC-SB2-CAM", "VerchkUCSB2CAM.json");

            if (File.Exists(exePath))
            {
                try
                {
                    // delete json file before run exe
                    if (File.Exists(jsonFile))
                    {
                        // Deleting the old output means any JSON file found afterward was written
                        // by this run, not left over from an earlier one.
                        File.Delete(jsonFile);
                        WriteToLog("Previous " + jsonFile + " found and deleted.");
                    }
                    Process process = new Process();
                    process.StartInfo.FileName = exePath;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.StartInfo.CreateNoWindow = true;
                    // Starts the exe directly rather than through the shell, which is what lets
                    // CreateNoWindow take effect.
                    process.StartInfo.UseShellExecute = false;
                    process.Start();
                    // Waits up to 180000 ms, which is 3 minutes. On timeout the child is killed
                    // and the pass stops.
                    if (!process.WaitForExit(180000))
                    {
                        process.Kill();
                        WriteToLog("VerchkUCSB2CAM.exe did not exit in 3 minutes and was terminated.");
                        return false;
                    }
                    else if (process.ExitCode == 0)
                    {
                        WriteToLog("VerchkUCSB2CAM.exe ran successfully.");
                        return true;
                    }
                    WriteToLog("VerchkUCSB2CAM.exe failed with exit code: " + process.ExitCode);
                    return false;
                }
                catch(IOException ex)
                {
                    WriteToLog("VerchkUCSB2CAM.exe I/O error occurred: " + ex.Message);
                    return false;
                }
                catch (UnauthorizedAccessException ex)
                {
                    WriteToLog("VerchkUCSB2CAM.exe Access denied: " + ex.Message);
                    return false;
                }
                catch (Exception ex)
                {
                    WriteToLog("VerchkUCSB2CAM.exe An unexpected error occurred: " + ex.Message);
                    return false;
                }
            }
            else
            {
                WriteToLog("[Error]: " + exePath + " does not exist.");
                return false;
            }
        }

        /// <summary>
        /// Chooses the local address that shares a network prefix with the checker's reported IP,
        /// comparing only the first two octets.
        /// </summary>
        private static void ProcessIpAddresses()
        {
            // With no local IPv4 addresses there is nothing to match, so m_IpAddressValue stays
            // empty and the later steps skip their work.
            if (!m_IpAddressList.Any())
            {
                WriteToLog("No any active IPv4 addresses found");
                return;
            }
            string filePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Crestron", "CCS400", "Packages", "UC-SB2-CAM", "VerchkUCSB2CAM.json");

            if (!File.Exists(filePath))
            {
                WriteToLog("[Error]: " + filePath + " file not found.");
                return;
            }
            // Retries exclusive access (5 tries, 1 s apart by default) so the file is not read
            // while another process still has it open.
            if (IsFileAvailable(filePath))
            {
                try
                {
                    string jsonContent = File.ReadAllText(filePath);
                    WriteToLog("JSON Content: " + jsonContent);

                    // Returns null for the JSON literal null. Malformed text throws JsonException,
                    // which the catch below logs.
                    JsonData jsonData = JsonSerializer.Deserialize<JsonData>(jsonContent);
                    string ipAddress = jsonData?.IPAddress;

                    if (jsonData == null || String.IsNullOrEmpty(ipAddress))
                    {
                        WriteToLog("Invalid JSON data or IPAddress not found in VerchkUCSB2CAM.json.");
                        return;
                    }
                    // Validate the IP address format
                    if (IPAddress.TryParse(ipAddress, out IPAddress parsedIp))
                    {
                        WriteToLog("IPAddress is " + ipAddress + " in VerchkUCSB2CAM.json.");
                    }
                    else
                    {
                        WriteToLog("Invalid IP address format " + ipAddress + " in VerchkUCSB2CAM.json.");
                        return;
                    }
                    var jsonIpParts = ipAddress.Split('.');
                    if (jsonIpParts.Length < 2)
                    {
                        WriteToLog("Invalid IP address " + ipAddress + " format in VerchkUCSB2CAM.json.");
                        return;
                    }

                    string jsonOctet1 = jsonIpParts[0];
                    string jsonOctet2 = jsonIpParts[1];

                    // loop to find the matching device IP first 2 octets with json file IP first 2 octets to determine use device IPAddress
                    foreach (string DeviceIpValue in m_IpAddressList)
                    {
                        var deviceIpParts = DeviceIpValue.Split('.');
                        if (deviceIpParts.Length >= 2)
                        {
                            string deviceOctet1 = deviceIpParts[0];
                            string deviceOctet2 = deviceIpParts[1];

                            if (deviceOctet1 == jsonOctet1 && deviceOctet2 == jsonOctet2)
                            {
                                m_IpAddressValue = DeviceIpValue;
                                WriteToLog("Use matching device IP address: " + DeviceIpValue);
                                return;
                            }
                        }
                    }
                    // m_IpAddressValue stays empty here, so the manifest and update steps will
                    // skip.
                    WriteToLog("No matching IP address found.");
                }
                catch (Exception ex)
                {
                    WriteToLog("Error processing IP addresses: " + ex.Message);
                }
            }
            else
            {
                WriteToLog("File " + filePath + " is still locked after multiple attempts.");
            }
        }

        /// <summary>
        /// Sets the host of each URL in matching device entries of the web-root manifest to
        /// m_IpAddressValue. The edit is made on a copy, which is copied back only if the original
        /// did not change in the meantime.
        /// </summary>
        private static void ProcessCcsUpdateFile()
        {
            if (string.IsNullOrEmpty(m_IpAddressValue) || m_IpAddressValue == "0.0.0.0"
)
            {
                WriteToLog("Invalid IP address value, leaving ccsupdate.txt unchanged.");
                return;
            }
            try
            {
                string srcPath = @"C:\inetpub\wwwroot\ccsupdate.txt";

                if (!File.Exists(srcPath))
                {
                    WriteToLog("ccsupdate.txt file not found in the executable directory.");
                    return;
                }
                // Hash of the original before any edit. It is compared later to detect whether
                // another writer changed the file during this run.
                string originalHash = GetFileHash(srcPath);

                // Copy ccsupdate.txt to local file before modify it to fix the file locked issue [CCSUCMNINETRS-387]
                string jsonPath = srcPath;
                // Temp copy placed in the default log directory, written with the 8.3 short form
                // of the Program Files folder.
                string tempPath = @"C:\Progra~1\Crestron\CCS400\User\Logs\ccsupdate.txt";
                try
                {
                    //Delete leftover if exists
                    if (File.Exists(tempPath))
                    {
                        File.Delete(tempPath);
                        WriteToLog("Deleted previous leftover: " + tempPath);
                    }
                    // If the copy throws, jsonPath still points at srcPath. The edit then goes
                    // straight into the original and the copy-back block is skipped.
                    File.Copy(srcPath, tempPath, true);
                    WriteToLog("Copied " + srcPath + " to " + tempPath);
                    if (File.Exists(tempPath))
                    {
                        jsonPath = tempPath;
                    }
                }
                catch (Exception ex)
                {
                    WriteToLog("Error copy ccsupdate.txt to local: " + ex.Message);
                }
                string jsonContent;
                try
                {
                    jsonContent = File.ReadAllText(jsonPath);
                }
                catch (IOException ex)
                {
                    WriteToLog("Error reading ccsupdate.txt: " + ex.Message);
                    return;
                }
                // Malformed content throws JsonException, which the outer catch logs without
                // writing anything.
                List<UpdateDevice> devices = JsonSerializer.Deserialize<List<UpdateDevice>>(jsonContent);
                if (devices == null)
                {
                    WriteToLog("Invalid JSON data in ccsupdate.txt.");
                    return;
                }
                bool modified = false;

                // Each entry needs a non-null DeviceModel, and a matching entry needs a non-null
                // filesToUpdate. Otherwise the step throws and the outer catch ends it without
                // writing.
                foreach (var device in devices)
                {
                    // The upper-cased model is compared with this exact literal, asterisk
                    // included. No wildcard matching takes place.
                    if (device.DeviceModel.ToUpper() == "UC-SB2-CAM-A*")
                    {
                        foreach (var file in device.filesToUpdate)
                        {
                            // file.FileUrl
                            if (TryExtractHostFromUrl(file.FileUrl, out string fileUrlHost))
                            {
                                // Case-insensitive, so a host name that differs only in letter
                                // case counts as already equal and is left alone.
                                if (!string.Equals(fileUrlHost, m_IpAddressValue, StringComparison.OrdinalIgnoreCase))
                                {
                                    file.FileUrl = file.FileUrl.Replace(fileUrlHost, m_IpAddressValue);
                                    modified = true;
                                    WriteToLog("Replace " + fileUrlHost +" with new IP address " + m_IpAddressValue + " in FileUrl.");
                                }
                                else
                                {
                                    WriteToLog("IP " + m_IpAddressValue + " are the same in FileUrl. No action taken.");
                                }
                            }
                            // File.FileHashUrl
                            if (TryExtractHostFromUrl(file.FileHashUrl, out string FileHashUrlHost))
                            {
                                if (!string.Equals(FileHashUrlHost, m_IpAddressValue, StringComparison.OrdinalIgnoreCase))
                                {
                                    file.FileHashUrl = file.FileHashUrl.Replace(FileHashUrlHost, m_IpAddressValue);
                                    WriteToLog("Replace " + FileHashUrlHost + " with new IP address " + m_IpAddressValue + " in FileHashUrl.");
                                    modified = true;
                                }
                                else
                                {
                                    WriteToLog("IP " + m_IpAddressValue + " are the same in FileHashUrl. No action taken.");
                                }
                            }
                        }
                    }
                }
                // Set when at least one URL host changed. Without it, the file is neither
                // serialized nor written.
                if (modified)
                {
                    JsonSerializerOptions options = new JsonSerializerOptions { WriteIndented = true };
                    string updatedContent;
                    try
                    {
                        updatedContent = JsonSerializer.Serialize(devices, options);
                    }
                    catch (JsonException ex)
                    {
                        WriteToLog("Error serializing ccsupdate.txt update data: " + ex.Message);
                        return;
                    }
                    try
                    {
                        // Writes to the temp copy when the earlier copy succeeded, otherwise
                        // straight into the original.
                        File.WriteAllText(jsonPath, updatedContent);
                        WriteToLog("Successfully updated ccsupdate.txt with new IP address.");

                        // copy updated temp ccsupdate.txt to original file
                        if (!jsonPath.Equals(srcPath, StringComparison.OrdinalIgnoreCase))
                        {
                            // A hash that differs from originalHash means another writer changed
                            // the original since the step began, so the edit is not copied over
                            // it.
                            string currentHash = GetFileHash(srcPath);

                            // Only copy if hash has not changed (no one touched the file)
                            if (currentHash == originalHash)
                            {
                                File.Copy(jsonPath, srcPath, true);

                                // verify copy
                                if (File.Exists(srcPath))
                                {
                                    // Compares the SHA-256 hashes of the two files. On a mismatch
                                    // the temp file is kept rather than deleted.
                                    if (AreFilesIdentical(jsonPath, srcPath))
                                    {
                                        WriteToLog("File ccsupdate.txt copied successfully and integrity verified.");

                                        // Once the verified file is copied, delete the temp file
                                        if (File.Exists(tempPath))
                                        {
                                            File.Delete(tempPath);
                                            WriteToLog("Deleted temp file " + tempPath);
                                        }

                                    }
                                    else
                                    {
                                        WriteToLog("File ccsupdate.txt copied, but size mismatch detected!");
                                    }
                                }
                                else
                                {
                                    WriteToLog("File ccsupdate.txt copy failed: Destination file does not exist.");
                                }
                            }
                            else
                            {
                                WriteToLog("File ccsupdate.txt was modified by someone, will retry in next reboot");
                            }
                        }

                        // Every path through the modified branch ends here. The temp file is
                        // removed only after a verified copy back, so it remains after a failure.
                        return;
                    }
                    catch (IOException ex)
                    {
                        WriteToLog("Error writing to ccsupdate.txt: " + ex.Message);
                        return;
                    }
                }
                else
                {
                    WriteToLog("No changes were made to ccsupdate.txt.");
                    // With nothing changed, the temp copy serves no purpose and is removed.
                    if (File.Exists(tempPath))
                    {
                        File.Delete(tempPath);
                        WriteToLog("Deleted temp file " + tempPath);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteToLog("Error processing ccsupdate.txt: " + ex.Message);
            }
        }
        

        /// <summary>
        /// Runs the update executable with the chosen IP as its only argument and logs its exit
        /// code. The exit code does not affect anything else.
        /// </summary>
        private static void ProcessUpdateExe()
        {
            if (string.IsNullOrEmpty(m_IpAddressValue) || m_IpAddressValue == "0.0.0.0")
            {
                WriteToLog("Invalid IP address value, skip call UCSB2CAM Update.");
                return;
            }

            string exePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Crestron", "CCS400", "bin", "UCSB2CAMUpdate.exe");

            if (File.Exists(exePath))
            {
                try
                {
                    Process process = new Process
                    {
                        StartInfo =
                        {
                            FileName = exePath,
                            Arguments = m_IpAddressValue,
                            WindowStyle = ProcessWindowStyle.Hidden,
                            CreateNoWindow = true,
                            UseShellExecute = false
                        }
                    };
                    process.Start();
                    // Waits with no timeout, so this call blocks until the child exits.
                    process.WaitForExit();
                    WriteToLog(string.Format("Process {0} Arguments {1} exited with code: {2}", exePath, m_IpAddressValue, process.ExitCode));
                }
                catch (Exception ex)
                {
                    WriteToLog(" " + exePath + " Unexpected error: " + ex.Message + ". Please check the log for more details.");
                }
            }
            else
            {
                WriteToLog("The specified executable " + exePath + " does not exist.");
                return;
            }
        }

        /// <summary>
        /// Fills m_IpAddressList by calling GetIPv4Addresses once per adapter description. A
        /// failure on one adapter is logged and the others still run.
        /// </summary>
        private static void GetNetIPAddress()
        {
            try
            {
                List<string> activeAdapters = GetPhysicalAdapters();

                if (!activeAdapters.Any())
                {
                    WriteToLog("No physical active network adapters found.");
                    return;
                }
                foreach (var adapter in activeAdapters)
                {
                    try
                    {
                        GetIPv4Addresses(adapter);
                    }
                    catch (Exception ex)
                    {
                        WriteToLog("Error retrieving IPv4 addresses for Adapter: " + adapter + ". Error: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteToLog("An unexpected error occurred: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the descriptions of interfaces that are Ethernet type and up, leaving out any
        /// whose description contains the literal checked below. The description is upper-cased
        /// first, so the match ignores case.
        /// </summary>
        private static List<string> GetPhysicalAdapters()
        {
            var activeAdapters = new List<string>();

            try
            {
                foreach (var netInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Only NetworkInterfaceType.Ethernet passes. Wireless, loopback and tunnel
                    // types are left out.
                    if (netInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        bool isHuddlyCamera = netInterface.Description.ToUpper().Contains("HUDDLY");

                        if (netInterface.OperationalStatus == OperationalStatus.Up && !isHuddlyCamera)
                        {
                            activeAdapters.Add(netInterface.Description);
                            WriteToLog("Current active network adapter: " + netInterface.Description);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteToLog("Error getting network adapters: " + ex.Message);
            }

            return activeAdapters;
        }

        /// <summary>
        /// Adapters are passed by Description, so all interfaces are enumerated again and matched
        /// on that text. If two interfaces share a description, each call adds the addresses of
        /// both.
        /// </summary>
        private static void GetIPv4Addresses(string adapterName)
        {
            var ipv4Addresses = new List<string>();

            try {
                foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (netInterface.Description == adapterName)
                    {
                        foreach (UnicastIPAddressInformation ip in netInterface.GetIPProperties().UnicastAddresses)
                        {
                            // InterNetwork keeps only IPv4 addresses; IPv6 entries are skipped.
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                m_IpAddressList.Add(ip.Address.ToString());
                                WriteToLog("Find IP Address: " + ip.Address.ToString() + " for Adapter: " + adapterName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteToLog("Error getting IPv4 Addresses: " + ex.Message);
            }
        }

        /// <summary>
        /// Appends one line to Maintenance.log in the directory named by the environment variable
        /// below, or in the default path when that variable is unset.
        /// </summary>
        public static void WriteToLog(string text)
        {
            // Every exception is swallowed, so a logging failure never stops the caller.
            try
            {
                string logDirectory = Environment.GetEnvironmentVariable("CRESTRON_LOG") ?? @"C:\Progra~1\Crestron\CCS400\User\Logs";
                string logFilePath = Path.Combine(logDirectory, "Maintenance.log");
                if (!Directory.Exists(logDirectory))
                {
                    Directory.CreateDirectory(logDirectory);
                }
                // Each line holds the local time as month/day/year and 24-hour
                // hours:minutes:seconds, a fixed tag, the text, and then CRLF.
                string logEntry = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + " [UC-SB2-CAM] : " + text + "\r\n";
                // Encoding.Unicode is UTF-16, so the log must be read with that encoding.
                File.AppendAllText(logFilePath, logEntry, Encoding.Unicode);
            }
            catch (UnauthorizedAccessException)
            {

            }
            catch (IOException)
            {

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Opens the file for reading with FileShare.None, which fails with IOException while any
        /// other handle is open. The stream is closed at once. With the defaults the worst case is
        /// 5 attempts and 4 one-second sleeps. Exceptions other than IOException, such as access
        /// denied, propagate to the caller.
        /// </summary>
        public static bool IsFileAvailable(string filePath, int maxRetries = 5, int delayMilliseconds = 1000)
        {
            for (int attempt = 1; attempt <= maxRetries; attempt++)
            {
                try
                {
                    using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        WriteToLog("File " + filePath + " is available");
                        return true; // File is available
                    }
                }
                catch (IOException)
                {
                    // The last failed attempt returns without sleeping.
                    if (attempt == maxRetries)
                    {
                        WriteToLog(string.Format("File is still locked after {0} attempts.", attempt));
                        return false;
                    }
                    WriteToLog(string.Format("File {0} is locked or in use, retry {1} times", filePath, attempt));
                    Thread.Sleep(delayMilliseconds);
                }
            }
            // Reached only when maxRetries is 0 or less, since the loop body then never runs.
            return false;
        }

        /// <summary>
        /// Returns the SHA-256 of the file's bytes as 64 lowercase hex characters. BitConverter
        /// gives dash-separated pairs such as AB-CD, which become abcd. A missing file throws to
        /// the caller.
        /// </summary>
        private static string GetFileHash(string filePath)
        {
            using (SHA256 sha256 = SHA256.Create())
            using (FileStream stream = File.OpenRead(filePath))
            {
                byte[] hash = sha256.ComputeHash(stream);
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// Equal hashes are taken as equal content. Each call reads both files in full.
        /// </summary>
        private static bool AreFilesIdentical(string path1, string path2)
        {
            return GetFileHash(path1) == GetFileHash(path2);
        }

        private static bool TryExtractHostFromUrl(string url, out string host)
        {
            host = null;
            if (String.IsNullOrEmpty(url))
            {
                return false;
            }
            try
            {
                Uri uri = new Uri(url);
                // Cuts from the raw string rather than using uri.Host, which can normalize the
                // host. The later Replace needs the host exactly as written in the URL.
                string credentialPart = url.Substring(0, url.IndexOf(uri.PathAndQuery));
                host = credentialPart.Replace(uri.Scheme + "://", "").Split(':')[0];
                return true;
            }
            catch (Exception ex)
            {
                WriteToLog("[Error] Failed to extract host from URL '" + url + "': " + ex.Message);
                return false;
            }
        }
    }
}
