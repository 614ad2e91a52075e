/*
 * Copies a camera's internal log into a timestamped file in Program.LogDirectory, then clears the
 * log on the device once the copy succeeds. It then prunes older files and reports the outcome to
 * DeviceLogEvent subscribers as a serialized SrvSlvMsg. The file name is built from the camera
 * name and serial number.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Huddly.Sdk;
using Huddly.Sdk.Models;


namespace HuddlyDotNetSrv
{
    public class DeviceLog
    {
        public delegate void DeviceLogHandler(string message);
        public static event DeviceLogHandler DeviceLogEvent;
        /// <summary>
        /// Each dispatch is bracketed by two log lines, so a subscriber that never returns shows up
        /// as an IN line with no matching OUT.
        /// </summary>
        private static void SendMsg(string str)
        {
            CSaveMessages.Log("SendMsg DeviceLogEvent?.Invoke IN");
            DeviceLogEvent?.Invoke(str);
            CSaveMessages.Log("SendMsg DeviceLogEvent?.Invoke OUT");
        }
        public async static Task RetrieveDeviceLogs(IDevice? device, CancellationToken ct)
        {
            try
            {
                // A null device, or a camera name that is not recognised, returns without raising
                // any event.
                if (device is null)
                {
                    CSaveMessages.Log("ERROR: device is null.");
                    return;
                }
                CSaveMessages.Log("---------- BEGIN DEVICE LOG FOR " + device.Id + " ---------- ");

                // Retrieve camera info required to create a unique filename on client. 
                // Useful when collecting logs from multiple devices
                var nameResult = await device.GetName();
                var str = nameResult.IsSuccess ? nameResult.Value : "Unknown";
                    
                if (str.IndexOf("IQ") != -1)
                {
                    // For IQ names, each run of whitespace between word characters becomes one
                    // underscore, so "Huddly IQ" becomes "Huddly_IQ"; L1 and S1 names get a
                    // "Huddly_" prefix instead. IQ is tested first, so a name containing both IQ
                    // and L1 is treated as IQ.
                    str = System.Text.RegularExpressions.Regex.Replace(str, @"\b\s+\b", "_");
                }
                else if (str.IndexOf("L1") != -1)
                {
                    str = "Huddly_" + str;
                }
                else if (str.IndexOf("S1") != -1)
                {
                    str = "Huddly_" + str;
                }
                else 
                {
                    CSaveMessages.Log("ERROR: The device:" + str +" is not IQ, L1, or S1.");
                    return;  // if this is an "UsbAdapterHub, etc ...", it has no firmware-version
                }
                string strSerial = device.Serial.ToString();

                // Add the current date and time to the device name
                str += $"_{strSerial}_{DateTime.Now:yyyy.MM.dd.HHmmss}.log";
                // The final name is <name>_<serial>_<yyyy.MM.dd.HHmmss>.log, and FileMode.Create
                // overwrites any file of the same name.
                string outputPath = Path.Combine(Program.LogDirectory, str);

                using (var outputStream = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
                {    
                    var logResult = await device.GetLog(outputStream, ct); 
                    String strRetValue = "";
                    if (logResult.IsSuccess)
                    {  
                        // The device log is erased only after a successful copy. A failed erase is
                        // logged, but the run still counts as collected.
                        var eraseResult = await device.EraseLog(ct);

                        if (eraseResult.IsSuccess)
                        {
                            CSaveMessages.Log("Clear device logs successfully---------.");
                        }
                        else
                        {
                            CSaveMessages.Log("Fail to clear device logs ---------.");
                        }
                    
                        CSaveMessages.Log("Retrieved device logs successfully.");
                        
                        strRetValue = "Yes";
                    }
                    else
                    {
                        CSaveMessages.Log("Failed retrieving logs from device: " + logResult.Message + ".");
                        // On failure, subscribers get this plain error text first and then the
                        // serialized message with LogCollected set to "No".
                        DeviceLogEvent?.Invoke("ERROR collecting device log");
                        strRetValue = "No";
                    }
                    // Pruning runs whether or not the copy succeeded, while the new output file is
                    // still open.
                    DeleteOldFiles();

                    CSaveMessages.Log("---------- END DEVICE LOG FOR " + device.Id + " ---------- ");
                    
                    SrvSlvMsg msg = new SrvSlvMsg();
                    msg.AddItem("DeviceLog",     "1");
                    msg.AddItem("LogCollected",  strRetValue == "Yes" ? "Yes" : "No");
                    
                    SendMsg(msg.SerializeToString());
                }

            }
            catch (Exception e)
            {
                CSaveMessages.Log("[RetrieveDeviceLogs] Exception caught, error msg:" + e.Message);
            }
        }

        /// <summary>
        /// Keeps the four newest files matching Huddly_*.log by creation time and deletes the rest,
        /// so with six such files the two oldest go. The service's own HuddlyDotNetSrv.log and its
        /// backup don't match the pattern. A file that can't be deleted is logged and skipped, and
        /// only successful deletions are counted.
        /// </summary>
        public static void DeleteOldFiles()
        {
            CSaveMessages.Log("DeleteOldFiles old device log files, keeps a few.");
            string directoryPath = Program.LogDirectory;
            string filePattern    = @"Huddly_*.log";
            var files = Directory.GetFiles(directoryPath, filePattern)
                                   .OrderByDescending(f => new FileInfo(f).CreationTime);

            // Keep the newest MaxFilesToKeep files and delete the rest
            int MaxFilesToKeep = 4;
            var filesToDelete = files.Skip(MaxFilesToKeep);

            int doneCount = 0;
            foreach (var file in filesToDelete)
            {
                try
                {
                    System.IO.File.Delete(file);
                    doneCount++;
                }
                catch (System.Exception ex)
                {
                    CSaveMessages.Log($"Error deleting logFile '{file}': {ex.Message}");
                }
            }
            CSaveMessages.Log("Deleted " + doneCount  + " old log files.");
        }

    }
}
