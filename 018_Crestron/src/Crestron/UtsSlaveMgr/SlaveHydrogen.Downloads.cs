/*
 * Handles download work and settings changes for the device. It fetches an update manifest and
 * then the project files, firmware files and hash files the manifest lists, and it queues log-file
 * upload requests. A successful manifest download writes Manifest.json into the folder named by
 * the USB update environment variable. A one-shot timer fires one second later, parses the file,
 * starts a hash download for each "project" or "firmware" entry and renames the manifest to
 * ManifestBK.json. Project and firmware downloads run asynchronously, and their completion
 * handlers retry on error or raise serial and digital join events for subscribers. Settings
 * handlers turn device model values into the same join events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Management.Automation;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Xml.Linq;
using Crestron.Device.Models;
using Crestron.Net.Utils;
using Crestron.UtsSlaveMgr.Slaves.Generic;
using Crestron.UtsSlaveMgr.Slaves.Hydrogen;
using Crestron.Utilities.Exceptions;
using Net.IOTHUB.Hydrogen;
using Newtonsoft.Json;

namespace Crestron.UtsSlaveMgr
{
    partial class SlaveHydrogen : SlaveServerBase
    {
        #region private members

        /// <summary>
        /// Appends a snapshot of the settings XML to a log file. The snapshot is stamped with the
        /// current Windows user and the time, and its account password is masked. The log rotates
        /// to a single backup once it grows past 5 KB. Every failure, including a missing or
        /// unparsable file, is caught and written to the console, so callers never see an
        /// exception.
        /// </summary>
        protected void SaveSkypeSettingsLog()
        {
            try
            {
                // Blocks the calling thread for one second on every call before the settings file
                // is looked at.
                Thread.Sleep(1000);
                String logfile = "C:/Users/Skype/AppData/Local/Packages/Microsoft.SkypeRoomSystem_8wekyb3d8bbwe/LocalState/SkypeSettings.xml";
                System.IO.FileInfo fi1 = new System.IO.FileInfo(logfile);

                // A missing source file ends the method after one trace line, and nothing is
                // appended to the log.
                if (fi1.Exists == false)
                {
                    DbgTrace.TraceAlways("[MtrCurrentStateChange] SkypeSettings.xml not found .");
                    return;
                }

                DbgTrace.TraceAlways("[MtrCurrentStateChange] SkypeSettings.xml is found .");
                // A file that is not well-formed XML makes Load throw, which goes to the outer
                // catch, so no snapshot is written.
                XElement xml = XElement.Load(logfile);

                String user = "******* ";
                user += System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                user += "*** ";
                // AddFirst puts each new element at the front, so after both calls the root begins
                // with NewCommand (the timestamp banner) and then User.
                xml.AddFirst(new XElement("User", user));

                string timestamp = String.Format("******************************** {0} ********************************", DateTime.Now.ToString());
                xml.AddFirst(new XElement("NewCommand", timestamp));

                try
                {
                    // Element returns null when UserAccount or Password is absent, so the chained
                    // call then throws NullReferenceException. The inner catch turns that into a
                    // console line, and the snapshot is still logged because there is no password
                    // to mask.
                    xml.Element("UserAccount")
                       .Element("Password")
                       .SetValue("******");
                    DbgTrace.TraceAlways("[MtrCurrentStateChange] Password is removed from SkypeSettings.xml .");
                }
                catch (System.Exception ex)
                {
                    // Unlike the other messages, this goes to the console and not to the trace
                    // log.
                    Console.WriteLine("[MtrCurrentStateChange] Password is not set in SkypeSettings.xml, {0}", ex.Message);
                }

                string generalLogFileSkype = @"C:\Program Files\Crestron\CCS400\User\Logs\SkypeSettings.log";
                System.IO.FileInfo fi2 = new System.IO.FileInfo(generalLogFileSkype);
                // Once the log exceeds 5 * 1024 = 5120 bytes (e.g. 6000), the old backup is
                // deleted, the log is copied over it and then the log is deleted. The append below
                // then starts a fresh file. At 5120 bytes or less, or when the log is absent, only
                // the size is traced, with 0 for a missing file. File.Delete does not throw when
                // the backup does not exist.
                if (fi2.Exists && fi2.Length > 5 * 1024)
                {
                    String bk_generalLogFileSkype = @"C:\Program Files\Crestron\CCS400\User\Logs\SkypeSettingsBk.log";
                    File.Delete(bk_generalLogFileSkype);
                    File.Copy(generalLogFileSkype, bk_generalLogFileSkype);
                    File.Delete(generalLogFileSkype);
                    DbgTrace.TraceAlways("[MtrCurrentStateChange] Made SkypeSettingsBk.log .");
                }
                else
                {
                    DbgTrace.TraceAlways("[MtrCurrentStateChange] SkypeSettingsBk.log size is {0}.", fi2.Exists ? fi2.Length : 0);
                }
                string sNewLine = "\n";

                // Save log
                DbgTrace.TraceAlways("[MtrCurrentStateChange] SkypeSettings.log will be save.");
                // AppendAllText creates the file when rotation removed it or it never existed. The
                // two newlines separate one snapshot from the next.
                File.AppendAllText(generalLogFileSkype, xml.ToString() + sNewLine + sNewLine);
                DbgTrace.TraceAlways("[MtrCurrentStateChange] SkypeSettings.log is saved.");
            }
            catch (Exception e)
            {
                // Any failure in the steps above, including a failed copy or delete during
                // rotation, ends here with message and stack trace on the console.
                Console.WriteLine("[MtrCurrentStateChange] Exception in SaveSkypeSettingsLog, msg:{0}, stak:{1}", e.Message, e.StackTrace);
            }

        }

        /// <summary>
        /// Only writes a trace line; nothing from changeDevice is read or applied.
        /// </summary>
        protected void MTRStatusChange(Crestron.Device.Models.Device changeDevice)
        {
            DbgTrace.TraceAlways("Finish processing Hydrogen MTRStatus Settings changes.");
        }

        /// <summary>
        /// Downloads the manifest named by AutoUpdateMaster.ManifestPath synchronously. On success
        /// it records the update settings and schedules manifest processing for one second later on
        /// a timer thread. The result is reported through _HydrogenMgr.ProcessRequestFailed: false
        /// on success, true when the download fails, and unchanged when an exception is thrown
        /// before either assignment.
        /// </summary>
        private void DownloadManifestFile(Crestron.Device.Models.Device changeDevice)
        {
            try
            {
                DbgTrace.TraceAlways("[Project-Firmware]-Start Project-Firmware Manifest file Download");
                DbgTrace.TraceAlways("changeDevice.AutoUpdateMaster.ManifestPath = " + changeDevice.AutoUpdateMaster.ManifestPath);
                // When the variable is unset, GetEnvironmentVariable returns null, and string
                // concatenation treats null as empty, so the target becomes the rooted name
                // "\Manifest.json".
                string webDownloadPath = System.Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE");
                webDownloadPath += "\\Manifest.json";

                // HttpSyncDownload blocks until the transfer ends and returns whether it
                // succeeded. The "Downloaded" trace that follows is written in both cases.
                bool bResult = _DownloaderAutoMasterProjectClient.HttpSyncDownload(changeDevice.AutoUpdateMaster.ManifestPath, webDownloadPath);

                DbgTrace.TraceAlways("[Project-Firmware]-Manifest file Downloaded");

                if (bResult)
                {

                    // The new settings are kept on m_HDevice and also written as JSON to
                    // AutoUpdateMaster.txt beside the manifest.
                    m_HDevice.AutoUpdateMaster = changeDevice.AutoUpdateMaster;
                    var aAutoUpdateMasterJson = JsonConvert.SerializeObject(changeDevice.AutoUpdateMaster);
                    DbgTrace.TraceAlways("[Project-Firmware]-Saving AutoUpdateMaster Details to File.");
                    File.WriteAllText(System.Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE") + "\\AutoUpdateMaster.txt", aAutoUpdateMasterJson);
                    _HydrogenMgr.ProcessRequestFailed = false;
                    // A new one-shot timer is created for each successful download. With AutoReset
                    // false, Elapsed fires once, after 1000 ms, on a thread-pool thread, so
                    // manifest processing runs away from the thread that called this method.
                    m_DelayRequestProcess = new System.Timers.Timer(1000);
                    m_DelayRequestProcess.AutoReset = false;// do not repeat
                    m_DelayRequestProcess.Elapsed += OnDelayRequestProcess_Elapsed;
                    m_DelayRequestProcess.Start();
                }
                else
                {
                    _HydrogenMgr.ProcessRequestFailed = true;
                    DbgTrace.TraceAlways("[Project-Firmware]-Project Manifest file Download failed");
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[Project-Firmware]-Exception on DownloadManifestFile, err=" + e.Message);
            }
        }
        //******************************************************************
        // Used to delay processing the downloaded manifest for a second.
        private void OnDelayRequestProcess_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs the whole manifest processing chain on the timer thread. That method catches
            // its own exceptions, so none escape into the timer.
            DownloadAutoMasterManifestFileCompleted();

        }
        //******************************************************************
        protected void LogitechSyncChange(Crestron.Device.Models.Device changeDevice)
        {
            try
            {
                // Nothing is sent when the device carries no sync settings or nobody subscribes to
                // HydrogenDeviceDigital. The closing trace after the try block runs in every case,
                // even after an exception.
                if (changeDevice.LogitechSync != null && this.HydrogenDeviceDigital != null)
                {
                    if (changeDevice.LogitechSync.IsRightSightEnabled == true)
                    {
                        DbgTrace.TraceAlways("Hydrogen LogitechSync Settings set IsRightSightEnabled to On.");
                        if (this.HydrogenDeviceDigital != null)
                        {
                            // Only the value 1 is sent here with no following 0, unlike the
                            // 1-then-0 pulse in the upgrade method further down.
                            this.HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(27741, 1));
                        }
                    }
                    else if (changeDevice.LogitechSync.IsRightSightEnabled == false)
                    {
                        DbgTrace.TraceAlways("Hydrogen LogitechSync Settings set IsRightSightEnabled to off.");
                        if (this.HydrogenDeviceDigital != null)
                        {
                            this.HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(27742, 1));
                        }
                    }

                    if (changeDevice.LogitechSync.UpdateLogitechFirmware == true)
                    {
                        DbgTrace.TraceAlways("Hydrogen LogitechSync Settings set UpdateLogitechFirmware to On.");
                        if (this.HydrogenDeviceDigital != null)
                        {
                            this.HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(27744, 1));

                        }
                    }
                    else if (changeDevice.LogitechSync.UpdateLogitechFirmware == false)
                    {
                        // A false value raises no join; only true asks for the update.
                        DbgTrace.TraceAlways("Hydrogen LogitechSync Settings set UpdateLogitechFirmware to off.");
                    }

                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Exception on call LogitechSyncChange ex=" + e.Message);
            }
            DbgTrace.TraceAlways("Finish processing Hydrogen LogitechSyncChange Settings changes.");
        }
        //******************************************************************
        protected void LogFileUpload(DeviceCustom changeDevice)
        {
            DbgTrace.TraceAlways("[LogFile][LogFileUpload]-Processing Hydrogen LogFileUpload request. Queue Size =" + _LogFileRequestQueue.Count.ToString());
            try
            {
                bool bKilledTimer_and_remove_from_queue = false;
                // Nothing is queued or started when nobody subscribes to HydrogenDeviceSerial or
                // the request is null.
                if (this.HydrogenDeviceSerial != null && changeDevice != null)
                {
                    if (this.m_HCustomDevice.LogFile == null)
                    {
                        this.m_HCustomDevice.LogFile = new LogFile();
                    }
                    // Kill the retry timer of the running upload
                    if (m_FileUploadRetryTimer != null)
                    {
                        // The handler is detached first, so the cancelled timer no longer reaches
                        // OnFileUploadRetryTimer_Elapsed. The entry it was retrying, at index 0,
                        // is then dropped.
                        m_FileUploadRetryTimer.Elapsed -= OnFileUploadRetryTimer_Elapsed;
                        m_FileUploadRetryTimer.Stop();
                        m_FileUploadRetryTimer = null;
                        _LogFileRequestQueue.RemoveAt(0);
                        DbgTrace.TraceAlways("[LogFile][LogFileUpload]-Found Timer running so kill timer and remove it from queue");
                        bKilledTimer_and_remove_from_queue = true;
                    }

                    // If requests are still waiting, the new one goes to the back of the queue.
                    // When no upload was cancelled just now, it only waits there; this method does
                    // not start it.
                    if (_LogFileRequestQueue.Count > 0)
                    {
                        _LogFileRequestQueue.Add(changeDevice.LogFile);
                        DbgTrace.TraceAlways("[LogFile][LogFileUpload]-Have something in LogFile queue. So added request to queue ");
                        if (bKilledTimer_and_remove_from_queue == true)
                        {
                            // The request now at the head becomes current. That may be an older
                            // waiting request rather than the one just added.
                            m_HCustomDevice.LogFile = _LogFileRequestQueue[0];

                            string aNewLogFileName = "UC_EngineLog_";
                            // The format gives month, day, year, hours, minutes, seconds and
                            // ten-thousandths of a second. The Replace calls turn spaces, slashes
                            // and colons into underscores, giving
                            // UC_EngineLog_M_d_yyyy_HH_mm_ss_ffff.zip. For example, a time of
                            // 14:05:09.1234 ends the name with _14_05_09_1234.zip.
                            aNewLogFileName += string.Format("{0:M/d/yyyy HH:mm:ss:ffff}", DateTime.Now);
                            aNewLogFileName = aNewLogFileName.Replace(" ", "_");
                            aNewLogFileName = aNewLogFileName.Replace("/", "_");
                            aNewLogFileName = aNewLogFileName.Replace(":", "_");
                            aNewLogFileName += ".zip";
                            m_HCustomDevice.LogFile.LogFileName = aNewLogFileName;
                            // A non-empty presentation box firmware version selects
                            // RequestLogsFiles. Otherwise the file name is sent on serial join
                            // 33048. A failed cast ends in the outer catch, after the request
                            // has already been queued.
                            if (!string.IsNullOrEmpty(m_HDevice.UcPresentationBox.FirmwareVersion))
                            {
                                RequestLogsFiles(m_HCustomDevice.LogFile.LogFileName);
                            }
                            else
                            {
                                this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33048, m_HCustomDevice.LogFile.LogFileName));
                                DbgTrace.TraceAlways("[LogFile][LogFileUpload]Sending To Firmware to create Log Zip file=[" + m_HCustomDevice.LogFile.LogFileName + "]");
                            }
                            DbgTrace.TraceAlways("[LogFile][LogFileUpload]-Since we kill the last session and we have items in the queue . Start the next upload");
                        }
                    }
                    else
                    {
                        // Empty queue: the new request becomes current and gets its name.
                        // m_HCustomDevice.LogFile and the queued entry are the same object, so the
                        // queued request carries that name.
                        m_HCustomDevice.LogFile = changeDevice.LogFile;

                        string aNewLogFileName = "UC_EngineLog_";
                        aNewLogFileName += string.Format("{0:M/d/yyyy HH:mm:ss:ffff}", DateTime.Now);
                        aNewLogFileName = aNewLogFileName.Replace(" ", "_");
                        aNewLogFileName = aNewLogFileName.Replace("/", "_");
                        aNewLogFileName = aNewLogFileName.Replace(":", "_");
                        m_HCustomDevice.LogFile.LogFileName = aNewLogFileName + ".zip";

                        // The request is queued at index 0 before it is started, so a later call
                        // can find and cancel it there.
                        _LogFileRequestQueue.Add(changeDevice.LogFile);
                        if (!string.IsNullOrEmpty(m_HDevice.UcPresentationBox.FirmwareVersion))
                        {
                            RequestLogsFiles(m_HCustomDevice.LogFile.LogFileName);
                        }
                        else
                        {
                            this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33048, m_HCustomDevice.LogFile.LogFileName));
                            DbgTrace.TraceAlways("[LogFile][LogFileUpload]Sending To Firmware to create Log Zip file=[" + m_HCustomDevice.LogFile.LogFileName + "]");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[LogFile][LogFileUpload]-Exception on call LogFileUpload ex=" + e.Message);
            }
            DbgTrace.TraceAlways("[LogFile][LogFileUpload]-Finish processing Hydrogen LogFileUpload request.");
        }
        //******************************************************************
        protected void LogitechSyncUpgrade()
        {
            try
            {
                this.HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(27744, 1));
                this.HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(27744, 0));

            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Exception on call LogitechSyncUpgrade ex=" + e.Message);
            }
            DbgTrace.TraceAlways("Finish processing Hydrogen LogitechSyncUpgrade command.");
        }
        #endregion
        //******************************************************************
        // Download Project Hash progress event
        private void DownloadProjectHashProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Like the three progress handlers after it, this only traces ProgressPercentage at
            // verbose level. No download state is changed.
            double totalPackages = e.TotalBytesToReceive;
            double receiPackages = e.BytesReceived;
            int progress = e.ProgressPercentage;

            DbgTrace.TraceVerbose("Download Project Hash progress: bytes  [" + e.ProgressPercentage + "%]");
        }
        // Download Firmware progress event
        private void DownloadFirmwareProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            double totalPackages = e.TotalBytesToReceive;
            double receiPackages = e.BytesReceived;
            int progress = e.ProgressPercentage;

            DbgTrace.TraceVerbose("Download Firmware progress: bytes  [" + e.ProgressPercentage + "%]");
        }
        // Download Firmware Hash progress event
        private void DownloadFirmwareHashProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            double totalPackages = e.TotalBytesToReceive;
            double receiPackages = e.BytesReceived;
            int progress = e.ProgressPercentage;

            DbgTrace.TraceVerbose("Download Firmware Hash progress: bytes  [" + e.ProgressPercentage + "%]");
        }

        // Download Project progress event
        private void DownloadProjectProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            double totalPackages = e.TotalBytesToReceive;
            double receiPackages = e.BytesReceived;
            int progress = e.ProgressPercentage;

            DbgTrace.TraceVerbose("Download Project progress: bytes  [" + e.ProgressPercentage + "%]");
        }
        //******************************************************************
        // Download AutoMaster Manifest Progress Changed
        private void DownloadAutoMasterManifestProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // This is the only progress handler that takes m_objSync, so its trace is serialized
            // with any other code that locks that object.
            lock (m_objSync)
            {
                double totalPackages = e.TotalBytesToReceive;
                double receiPackages = e.BytesReceived;
                int progress = e.ProgressPercentage;
                DbgTrace.TraceVerbose("Download AutoMaster Manifest progress: bytes  [" + e.ProgressPercentage + "%]");

            }
        }
        //******************************************************************
        // Download AutoMaster Manifest Done event
        private void DownloadAutoMasterManifestFileCompleted()
        {
            // Parses Manifest.json. For the first entry whose FileType is "project", it starts the
            // project hash download. For the first "firmware" entry, it copies the manifest to
            // ManifestFirmware.json for the firmware path and starts the firmware hash download.
            // It then renames Manifest.json to ManifestBK.json. Both downloads are asynchronous,
            // so this returns before either finishes.
            try
            {
                DbgTrace.TraceAlways("[Project-Firmware]-DownLoad Manifest file Finish");
                DbgTrace.TraceAlways("[Project-Firmware]-Processing Manifest file...");
                // LoadJson sets _ManifestRootObject only when parsing succeeds. The branch below
                // tests that field, not the returned bool.
                LoadJson();
                DbgTrace.TraceAlways("[Project-Firmware]-Processing Manifest - Loaded  Manifest");
                
                if (_ManifestRootObject != null)
                {
                    // List.Find returns the first match or null. The string comparison is ordinal
                    // and case-sensitive, so "Project" would not match. A null FilesToUpdate list
                    // throws, and the outer catch logs it.
                    FilesToUpdate fu = _ManifestRootObject.FilesToUpdate.Find(x => x.FileType == "project");
                    DbgTrace.TraceAlways("[Project install]-Checking for project setting in Manifest");
                    if (fu != null)
                    {
                        DbgTrace.TraceAlways("[Project install]-Hash File for project  URL = " + fu.FileHashUrl);
                        DownloadProjectHashFile(fu.FileHashUrl, "hashFile.txt");
                    }

                    DbgTrace.TraceAlways("[Firmware Upgrade]-Checking for firmware setting in Manifest");
                    fu = _ManifestRootObject.FilesToUpdate.Find(x => x.FileType == "firmware");
                    if (fu != null)
                    {
                        DbgTrace.TraceAlways("[Firmware Upgrade]-Founded firmware setting in Manifest");
                        // Copy Manifest file so the firmware upgrade can use it
                        string oldMainfestFile = System.Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE") + "\\Manifest.json";
                        string newMainifestFile = System.Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE");
                        newMainifestFile += "\\ManifestFirmware.json";

                        DbgTrace.TraceAlways("[Firmware Upgrade]-Checking for old copy of ManifestFirmware.json");
                        // File.Copy without an overwrite flag throws when the target exists, hence
                        // the delete first.
                        if (System.IO.File.Exists(newMainifestFile))
                        {
                            DbgTrace.TraceAlways("[Firmware Upgrade]-Deleting old copy of ManifestFirmware.json");
                            System.IO.File.Delete(newMainifestFile);
                        }
                        DbgTrace.TraceAlways("[Firmware Upgrade]-Creating new ManifestFirmware.json file");
                        // Copying rather than moving leaves Manifest.json in place for the rename
                        // at the end of this method.
                        System.IO.File.Copy(oldMainfestFile, newMainifestFile);
                        DbgTrace.TraceAlways("[Firmware Upgrade]-Hash File for firmware URL = " + fu.FileHashUrl);
                        DownloadFirmwareHashFile(fu.FileHashUrl, "firmwarehashFile.txt");
                    }
                }
                else
                {
                    // With no parsed manifest, the raw file is moved to ManifestBK.json, replacing
                    // any older backup.
                    DbgTrace.TraceAlways("[Project-Firmware]-Unable to load Manifest so will Save a copy");
                    string oldMainfestFile = System.Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE") + "\\Manifest.json";
                    string newMainifestFile = System.Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE");
                    newMainifestFile += "\\ManifestBK.json";
                    if (System.IO.File.Exists(newMainifestFile))
                    {
                        DbgTrace.TraceAlways("[Project-Firmware]-Deleting old copy of ManifestBK.json");
                        System.IO.File.Delete(newMainifestFile);
                    }
                    System.IO.File.Move(oldMainfestFile, newMainifestFile);
                }
                // Move Manifest file so we can change it for project install
                DbgTrace.TraceAlways("[Project-Firmware]-Done loading mainfest so make a copy of it");
                string manifestFile = System.Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE") + "\\Manifest.json";
                string bkManifestFile = System.Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE");
                bkManifestFile += "\\ManifestBK.json";
                // File.Move throws when the target exists, hence the delete. After the move,
                // LoadJson finds no Manifest.json until the next manifest download.
                if (System.IO.File.Exists(bkManifestFile))
                {
                    DbgTrace.TraceAlways("[Project-Firmware]-Deleting old copy of ManifestBK.json");
                    System.IO.File.Delete(bkManifestFile);
                }
                System.IO.File.Move(manifestFile, bkManifestFile);
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[Project-Firmware]-Exception on DownloadManifestFileCompleted, err=" + e.Message);
            }
        }
        //******************************************************************
        public bool LoadJson()
        {
            // Reads Manifest.json and strips one pair of enclosing square brackets, so a
            // one-element JSON array parses as a single ManifestRootObject: "[{...}]" becomes
            // "{...}". A bracket is removed only when it is the very first or very last character,
            // so a trailing newline keeps the closing one. Any exception returns false and leaves
            // _ManifestRootObject as it was. That includes a missing file and an empty file, where
            // json[0] throws IndexOutOfRangeException.
            bool bResult = false;
            try
            {
                using (StreamReader r = new StreamReader(System.Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE") + "\\Manifest.json"))
                {
                    string json = r.ReadToEnd();
                    if (json[0] == '[')
                    {
                        json = json.Remove(0, 1);
                    }
                    if (json[json.Length - 1] == ']')
                    {
                        json = json.Remove(json.Length - 1);
                    }
                    _ManifestRootObject = JsonConvert.DeserializeObject<ManifestRootObject>(json);
                    bResult = true;
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Exception on LoadJson, err=" + e.Message);
            }
            return bResult;
        }

        public bool LoadFirmwareJson()
        {
            // Same steps as LoadJson, but it reads ManifestFirmware.json, the copy made when the
            // manifest has a firmware entry. It writes the same _ManifestRootObject field, so
            // whichever loader ran last decides what other code reads.
            bool bResult = false;
            try
            {
                using (StreamReader r = new StreamReader(System.Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE") + "\\ManifestFirmware.json"))
                {
                    string json = r.ReadToEnd();
                    if (json[0] == '[')
                    {
                        json = json.Remove(0, 1);
                    }
                    if (json[json.Length - 1] == ']')
                    {
                        json = json.Remove(json.Length - 1);
                    }
                    _ManifestRootObject = JsonConvert.DeserializeObject<ManifestRootObject>(json);
                    bResult = true;
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[LoadFirmwareJson]Exception on LoadFirmwareJson, err=" + e.Message);
            }
            return bResult;
        }

        //******************************************************************
        // Download Project file
        private void DownloadProjectFile(string _ProjectURL, string fileName)
        {
            // Starts an asynchronous project download into the USB update folder. The file name is
            // stored in UiUserProject.ProjectName and the URL in _updateProjectUrl.
            // DownloadProjectCompleted rebuilds the same target from them when it retries, and
            // sends the name on join 27718 after success.
            try
            {
                DbgTrace.TraceAlways("[Project install]-Start Download of Project file");
                string webDownloadPath = System.Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE");
                m_HDevice.UiUserProject.ProjectName = fileName;
                webDownloadPath = webDownloadPath + "\\" + fileName;
                _updateProjectUrl = _ProjectURL;
                _DownloaderProjectClient.HttpDownload(_ProjectURL, webDownloadPath, new AsyncCompletedEventHandler(DownloadProjectCompleted), new DownloadProgressChangedEventHandler(DownloadProjectProgressChanged));
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Exception on DownloadProjectFile, err=" + e.Message);
            }
        }

        /// <summary>
        /// Starts an asynchronous firmware download into the folder named by the firmware update
        /// environment variable. The URL and the full target path go into fields that
        /// DownloadFirmwareCompleted reuses for retries. _bStartedXiOUpgradeProcess becomes true
        /// once HttpDownload returns, and false if starting the download throws.
        /// </summary>
        private void DownloadFirmwareFile(string _FirmwareURL, string fileName)
        {
            try
            {

                DbgTrace.TraceAlways("[Firmware Upgrade]-Start Download of Firmware file");
                _updateFirmwareUrl = _FirmwareURL;
                updateFirmwareTmpWebDir = System.Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE_UPDATE");
                updateFirmwareTmpWebDir = updateFirmwareTmpWebDir + "\\" + fileName;
                _DownloaderFirmwareClient.HttpDownload(_updateFirmwareUrl, updateFirmwareTmpWebDir, new AsyncCompletedEventHandler(DownloadFirmwareCompleted), new DownloadProgressChangedEventHandler(DownloadFirmwareProgressChanged));
                _bStartedXiOUpgradeProcess = true;
            }
            catch (Exception e)
            {
                _bStartedXiOUpgradeProcess = false;
                DbgTrace.TraceAlways("[Firmware Upgrade]-Exception on DownloadProjectFile, err=" + e.Message);
            }
        }

        //******************************************************************
        // Download Project Hash file
        private void DownloadProjectHashFile(string HashFileURL, string fileName)
        {
            // Starts the project hash download into the USB update folder and records the path in
            // _ProjectHastFile and the URL in _updateProjectHashUrl. It shares
            // _DownloaderProjectClient with the project file download, and
            // DownloadHashFileCompleted receives the result.
            try
            {
                DbgTrace.TraceAlways("[Project install]-Start Download of Project Hash file");
                string webDownloadPath = System.Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE");
                webDownloadPath = webDownloadPath + "\\" + fileName;
                _ProjectHastFile = webDownloadPath;
                _updateProjectHashUrl = HashFileURL;
                _DownloaderProjectClient.HttpDownload(HashFileURL, webDownloadPath, new AsyncCompletedEventHandler(DownloadHashFileCompleted), new DownloadProgressChangedEventHandler(DownloadProjectHashProgressChanged));
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Exception on DownloadProjectHashFile, err=" + e.Message);
            }
        }
        //******************************************************************
        // Download Firmware Hash file
        private void DownloadFirmwareHashFile(string _HashFileURL, string fileName)
        {
            // Firmware counterpart of the project hash download. It records _FirmwareHashFile and
            // _updateFirmwareHashUrl, uses _DownloaderFirmwareClient and reports to
            // DownloadFirmwareHashFileCompleted.
            try
            {
                DbgTrace.TraceAlways("[Firmware Upgrade]-Start Download of Firmware Hash file(version detail)");
                string webDownloadPath = System.Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE");
                webDownloadPath = webDownloadPath + "\\" + fileName;
                _FirmwareHashFile = webDownloadPath;
                _updateFirmwareHashUrl = _HashFileURL;
                _DownloaderFirmwareClient.HttpDownload(_updateFirmwareHashUrl, webDownloadPath, new AsyncCompletedEventHandler(DownloadFirmwareHashFileCompleted), new DownloadProgressChangedEventHandler(DownloadFirmwareHashProgressChanged));
            
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[Firmware Upgrade]-Exception on DownloadProjectFile, err=" + e.Message);
            }

        }

        // Download Project Done event
        private void DownloadProjectCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                DbgTrace.TraceAlways("[Project install]-In DownloadProjectCompleted");
                // Retries while _DownloadProjectRetryCounter is at most MaxFirmwareDownloadTrys,
                // raising the counter before each retry. For example, from 0 with a limit of 3,
                // errors lead to four retries (counter 1 to 4), and the fifth error resets the
                // counter to 0 and stops. The limit is shared with firmware downloads.
                if (e.Error != null)
                {
                    DbgTrace.TraceAlways("[Project install]-Error downloading Project err = " + e.Error.ToString());
                    if (_DownloadProjectRetryCounter <= MaxFirmwareDownloadTrys)
                    {
                        _DownloadProjectRetryCounter++;
                        DbgTrace.TraceAlways("[Project install]-Retry downloading project Retry Coun=[" + (_DownloadProjectRetryCounter).ToString() + "]");
                        string webDownloadPath = System.Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE");
                        webDownloadPath = webDownloadPath + "\\" + m_HDevice.UiUserProject.ProjectName;
                        // The retry reuses the saved URL and the path rebuilt from ProjectName. It
                        // registers this method again as the completion handler, so each further
                        // error comes back here.
                        _DownloaderProjectClient.DelayHttpDownload(_updateProjectUrl, webDownloadPath, new AsyncCompletedEventHandler(DownloadProjectCompleted), new DownloadProgressChangedEventHandler(DownloadProjectProgressChanged));
                    }
                    else
                    {
                        DbgTrace.TraceAlways("[Project install]-Finish trying to downloading project Retry Coun=[" + (_DownloadProjectRetryCounter).ToString() + "]");
                        _DownloadProjectRetryCounter = 0;
                    }
                }
                else
                {
                    DbgTrace.TraceAlways("[Project install]-Downloading Project file Finish");
                    if (this.HydrogenDeviceSerial != null)
                    {
                        // On success, the project name goes out on serial join 27718 and
                        // UiUserProject.ProjectFileHash on 27717, then digital join 27730 is
                        // pulsed 1 then 0. Each group is sent only when its event has subscribers.
                        this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(27718, m_HDevice.UiUserProject.ProjectName));
                        this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(27717, m_HDevice.UiUserProject.ProjectFileHash));
                    }

                    if (this.HydrogenDeviceDigital != null)
                    {
                        this.HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(27730, 1));
                        this.HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(27730, 0));
                        DbgTrace.TraceAlways("[Project install]-Sending Process join new Project to System");
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[Project install]-Exception on DownloadManifestFileCompleted, err=" + ex.ToString());
            }
        }
        //******************************************************************
        // Back up the manifest when it holds no firmware entry
        private void CheckProjectManifestFile()
        {
            // Renames Manifest.json to ManifestBK.json, replacing an older backup, only when the
            // parsed manifest has no "firmware" entry; otherwise the file stays where it is. It
            // reads _ManifestRootObject, so a manifest must already be loaded; if not, the
            // resulting NullReferenceException is caught and logged.
            try
            {
                DbgTrace.TraceAlways("[Project install]-Checking for firmware entry in Manifest");
                FilesToUpdate fu = _ManifestRootObject.FilesToUpdate.Find(x => x.FileType == "firmware");

                if (fu == null)
                {
                    DbgTrace.TraceAlways("[Project install]-Didn't find firmware entry in Manifest so backing up manifest");
                    // Move Manifest file so we can change it for project install
                    string manifestFile = System.Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE") + "\\Manifest.json";
                    string bkManifestFile = System.Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE");
                    bkManifestFile += "\\ManifestBK.json";
                    if (System.IO.File.Exists(bkManifestFile))
                    {
                        DbgTrace.TraceAlways("[AutoMaster]-Deleting old copy of ManifestBK.json");
                        System.IO.File.Delete(bkManifestFile);
                    }
                    System.IO.File.Move(manifestFile, bkManifestFile);
                }
                else
                {
                    DbgTrace.TraceAlways("[Project install]-Found firmware entry in Manifest so do nothing");
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[Project install]-Exception on DownloadManifestFileCompleted, err=" + ex.ToString());
            }
        }
        //******************************************************************
        // Download Firmware Done event
        private void DownloadFirmwareCompleted(object sender, AsyncCompletedEventArgs e)
        {

            try
            {
                // Uses the same retry counting as the project handler, with its own counter.
                // Retries reuse _updateFirmwareUrl and updateFirmwareTmpWebDir from
                // DownloadFirmwareFile. Giving up also clears _bStartedXiOUpgradeProcess.
                if (e.Error != null)
                {
                    DbgTrace.TraceAlways("[Firmware Upgrade]-Error downloading Firmware err = " + e.Error.ToString());

                    if (_DownloadFirmwareRetryCounter <= MaxFirmwareDownloadTrys)
                    {
                        _DownloadFirmwareRetryCounter++;
                        DbgTrace.TraceAlways("[Firmware Upgrade]-Retry downloading firmware Retry Count=[" + (_DownloadFirmwareRetryCounter).ToString() + "]");
                        string webDownloadPath = System.Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE_UPDATE");

                        _DownloaderFirmwareClient.DelayHttpDownload(_updateFirmwareUrl, updateFirmwareTmpWebDir, new AsyncCompletedEventHandler(DownloadFirmwareCompleted), new DownloadProgressChangedEventHandler(DownloadFirmwareProgressChanged));
                    }
                    else
                    {
                        DbgTrace.TraceAlways("[Firmware Upgrade]-Finish trying to downloading firmware Retry Count=[" + _DownloadFirmwareRetryCounter.ToString() + "]");
                        _DownloadFirmwareRetryCounter = 0;
                        _bStartedXiOUpgradeProcess = false;
                    }
                }
                else
                {
                    DbgTrace.TraceAlways("[Firmware Upgrade]-Downloading firmware file Finish");
                    // A completed download hands over to SendXioFirmwareUpdateRequest. This
                    // handler changes neither the retry counter nor the started flag here.
                    SendXioFirmwareUpdateRequest();

                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[Firmware Upgrade]-Exception on DownloadFirmwareManifestFileCompleted, err=" + ex.Message);
            }

        }

    }
}
