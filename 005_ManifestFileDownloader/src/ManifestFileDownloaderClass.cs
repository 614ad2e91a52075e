/*
 * Reads a JSON manifest (ccsupdate.txt) from the web root folder and deletes .puf, .bin and
 * _version.txt files there that the manifest does not name. It then downloads each named firmware
 * file that is missing locally, from a base URL taken from the registry or a default.
 * DoInitialCleanUp loads manifestData, so it must run before DoWork; without it DoWork walks the
 * constructor's empty list and downloads nothing. Each download goes through WebClient's async API
 * and is made synchronous by an AutoResetEvent and an error flag that the completion handler sets
 * and DoWork reads. Every step is appended to a log file that is rotated at 1 MB.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Cryptography;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Threading;

namespace ManifestFileDownloader
{
    class ManifestFileDownloaderClass
    {
        /// <summary>
        /// Starts as an empty list with capacity 5 and is replaced by DeserializeManifest; it
        /// becomes null when the manifest JSON is the literal null.
        /// </summary>
        List<Device> manifestData;
        bool manifestExists;
        string workingPath;
        string downloadPath;
        string logPath;
        /// <summary>
        /// Attempts per file, not extra retries: a file gets at most 3 tries before DoWork moves to
        /// the next device.
        /// </summary>
        const int maxFileDownloadRetryCount = 3;
        /// <summary>
        /// Constructed non-signaled. DoWork resets it before each download and blocks on it; the
        /// completion handler sets it.
        /// </summary>
        private AutoResetEvent downloadCompletedEvent;

        string workingTempPath;
        /// <summary>
        /// Written by the completion handler and by DoWork's catch block, and read by DoWork after
        /// WaitOne returns to choose between success and retry.
        /// </summary>
        bool bErrorDuringDownload;


        public ManifestFileDownloaderClass()
        {
            manifestData = new List<Device>(5);

            // A null result means the variable is not defined, and a fixed default folder is used
            // instead.
            logPath = Environment.GetEnvironmentVariable("CRESTRON_LOG");
            if (logPath == null)
            {
                logPath = @"C:\Program Files\Crestron\CCS400\User\Logs\" + "ManifestUpdater.log";
            }
            else
            {
                logPath = logPath + @"\" + "ManifestUpdater.log";
            }
            

            // Rotation keeps at most one backup: a log over 1,048,576 bytes replaces any older
            // .bak, and the append below then starts a new log.
            if (File.Exists(logPath))
            {
                FileInfo logFileInfo = new FileInfo(logPath);
                long logFileBytesSize = logFileInfo.Length;

                //if Log file size exceeds 1MB, then take backup and create a new one
                if (logFileBytesSize > 1048576)
                {
                    if (File.Exists(logPath + ".bak"))
                    {
                        File.Delete(logPath + ".bak");
                    }
                    File.Move(logPath, logPath + ".bak");
                }
            }



            // A separator line that marks the start of each run in the shared log.
            File.AppendAllText(logPath, Environment.NewLine + "***********************************************************************" + Environment.NewLine + Environment.NewLine);
            this.workingPath = @"c:\inetpub\wwwroot";

            this.workingTempPath = @"c:\inetpub\wwwroot\temp";

            string strKeySubKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Crestron Electronics Inc.\UTS";
            
            try
            {
               // GetValue gives null when the key is missing and the "" default when the value is
               // missing; both fall back to the default URL below, as does any exception.
               this.downloadPath =  (string)Registry.GetValue(strKeySubKey, "PackageUpdateURL", "");
               if (string.IsNullOrEmpty(this.downloadPath))
                    this.downloadPath = @"http://httpupdate.example/download/packageupdate/";
            }
            catch
            {
                this.downloadPath = @"http://httpupdate.example/download/packageupdate/";
            }

            WriteToLog(string.Format("File Download Path is {0}", this.downloadPath));


            this.downloadCompletedEvent = new AutoResetEvent(false);
        }

        private void WriteToLog(string text)
        {
            // Each line is the timestamp, two tabs, then the text. The file is reopened on every
            // call.
            File.AppendAllText(logPath, DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff tt") + "\t\t" + text + Environment.NewLine);
        }


        /// <summary>
        /// Expects a JSON array of Device objects. It only sets manifestExists and logs; read or
        /// parse failures are swallowed here.
        /// </summary>
        void DeserializeManifest()
        {

            try
            {
                string manifestFilePath = this.workingPath + @"\ccsupdate.txt";
                WriteToLog(string.Format("Manifest file Path is {0}", manifestFilePath));

                //read all the content in from json file
                string allContent = File.ReadAllText(manifestFilePath);

                //convert json description to array of device objects
                this.manifestData = JsonConvert.DeserializeObject<List<Device>>(allContent);

                //check to see if we have read manifest file contents
                if (manifestData != null)
                {
                    this.manifestExists = true;
                    WriteToLog("Manifest File exists.");
                }
                else
                {
                    this.manifestExists = false;
                    WriteToLog("Manifest data unreadable.");
                }
            }
            catch 
            {
                this.manifestExists = false;
                WriteToLog("Unable to read ccsupdate.txt or ccsupdate.txt does not exist.");
            }
        }


        /// <summary>
        /// Returns false only when the manifest could not be read. Any later exception is logged
        /// and still gives true, and it also stops the remaining cleanup at that point.
        /// </summary>
        public bool DoInitialCleanUp()
        {
            try
            {
                DeserializeManifest();

                //check to see if we have read manifest file contents
                if (this.manifestExists == false)
                {
                    //did not do anything to display as this is not expected...
                    WriteToLog("Manifest File does not exist.");
                    return false;
                }

                //make sure temp folder exists and is empty
                if (Directory.Exists(this.workingTempPath))
                {
                    // Only files are deleted; subfolders of the temp folder are left in place.
                    string[] allAvailableFilesIntempFolder = Directory.GetFiles(this.workingTempPath);
                    foreach (string eachFile in allAvailableFilesIntempFolder)
                        File.Delete(eachFile);

                        
                }
                else
                {
                    Directory.CreateDirectory(this.workingTempPath);
                }
                
                WriteToLog(string.Format("DoInitialCleanUp - looking for *.puf and *_version.txt under the {0} folder.", this.workingPath));
                //start looking for puf files and remove them...
                string[] allAvailablePufFiles = Directory.GetFiles(this.workingPath, "*.puf");
                string[] allAvailableVersionTextFiles = Directory.GetFiles(this.workingPath, "*_version.txt");
                string[] allAvailableBinFiles = Directory.GetFiles(this.workingPath, "*.bin");
                foreach (string eachPufFile in allAvailablePufFiles)
                {
                    WriteToLog(string.Format("DoInitialCleanUp - Puf file named {0} found in folder. Looking to see if it exists in manifest file.", eachPufFile));
                    // true compares against each FileUrl name. .bin files are matched the same
                    // way, and only _version.txt files use FileHashUrl.
                    DeleteSpecifiedFileInWorkingFolderIfExists(eachPufFile, true);
                }


                foreach (string eachBinFile in allAvailableBinFiles)
                {
                    WriteToLog(string.Format("DoInitialCleanUp - Bin file named {0} found in folder. Looking to see if it exists in manifest file.", eachBinFile));
                    DeleteSpecifiedFileInWorkingFolderIfExists(eachBinFile, true);
                }

                foreach (string eachVersionTextFile in allAvailableVersionTextFiles)
                {
                    WriteToLog(string.Format("DoInitialCleanUp - Version Text file named {0} found in folder. Looking to see if it exists in manifest file.", eachVersionTextFile));
                    DeleteSpecifiedFileInWorkingFolderIfExists(eachVersionTextFile, false);
                }
            }
            catch (Exception ex)
            {
                WriteToLog(string.Format("DoInitialCleanUp: Exception - {0}", ex.Message));
                WriteToLog(string.Format("DoInitialCleanUp: Exception - {0}", ex.StackTrace));
            }

            
            return true;
        }


        void DeleteSpecifiedFileInWorkingFolderIfExists(string fileNameToDelete, bool bPufFileOrVersionTextFile)
        {
            //fileNameWithNoPath = C:\inetpub\wwwroot\abc.puf

            foreach (Device eachDevice in manifestData)
            {
                string remoteFirmwareFileName = "";
                if (bPufFileOrVersionTextFile)
                    remoteFirmwareFileName = eachDevice.filesToUpdate[0].FileUrl;
                else
                    remoteFirmwareFileName = eachDevice.filesToUpdate[0].FileHashUrl;
                string[] remoteFirmwareFileSplit = remoteFirmwareFileName.Split('/');
                int nLength = remoteFirmwareFileSplit.Length;
                string fileNameNoPath = remoteFirmwareFileSplit[nLength - 1];
                fileNameNoPath = fileNameNoPath.TrimEnd();

                fileNameNoPath = workingPath + @"\" + fileNameNoPath; //For example, C:\inetpub\wwwroot\abc.puf
                
                //if file is listed in the manifest, keep it
                if (String.Compare(fileNameNoPath, fileNameToDelete, true) == 0)
                {
                    WriteToLog(string.Format("DeleteSpecifiedFileInWorkingFolderIfExists - File named {0} exists in manifest file. Ignoring.", fileNameToDelete));
                    // The first match ends the search, so duplicate entries in the manifest do no
                    // harm.
                    return;
                }
            }

            WriteToLog(string.Format("DeleteSpecifiedFileInWorkingFolderIfExists - File named {0} does not exist in manifest file. Deleting.", fileNameToDelete));

            try
            {
                // A failed delete is logged and the caller goes on with the next file.
                File.Delete(fileNameToDelete);
            }
            catch (Exception ex)
            {
                WriteToLog(string.Format("DeleteSpecifiedFileInWorkingFolderIfExists - Exception deleting file named {0}.", fileNameToDelete));
                WriteToLog(string.Format("DeleteSpecifiedFileInWorkingFolderIfExists - Exception:{0}.", ex.Message));
                WriteToLog(string.Format("DeleteSpecifiedFileInWorkingFolderIfExists - Exception:{0}.", ex.StackTrace));
            }
        }

        /// <summary>
        /// Walks the devices in manifest order and downloads each first FileUrl whose name is not
        /// yet in the working folder. It always returns true; failures show only in the log.
        /// </summary>
        public bool DoWork()
        {
            string remoteFirmwareNameToDownload;
            string localFirmwareFilePath;
            string localTempFirmwareFilePath;
            int nLength;
            int retryCount = 0;
            WebClient httpClient;
            Uri uriObj;
            bool isDeployInProgress = false;
            bool isFirstDownload = true;

            try
            {

                do
                {
                    isDeployInProgress = false;
                    /*********************************************************************************
                        Get pre-req details
                    *********************************************************************************/
                    foreach (Device eachDevice in manifestData)
                    {
                        // Uses the same last-segment rule as
                        // DeleteSpecifiedFileInWorkingFolderIfExists, so a file that cleanup kept
                        // is the same file skipped here.
                        string[] remoteFirmwareFileSplit = eachDevice.filesToUpdate[0].FileUrl.Split('/');
                        nLength = remoteFirmwareFileSplit.Length;
                        remoteFirmwareNameToDownload = remoteFirmwareFileSplit[nLength - 1];
                        remoteFirmwareNameToDownload = remoteFirmwareNameToDownload.TrimEnd();
                        this.WriteToLog(string.Format("DoWork - Checking to see if firmware file named {0} exists locally.", remoteFirmwareNameToDownload));


                        localFirmwareFilePath = workingPath + @"\" + remoteFirmwareNameToDownload; //For example, C:\inetpub\wwwroot\abc.puf
                        this.WriteToLog(string.Format("DoWork - Local File Path is {0}.", localFirmwareFilePath));
                        localTempFirmwareFilePath = workingTempPath + @"\" + remoteFirmwareNameToDownload; //For example, C:\inetpub\wwwroot\Temp\abc.puf


                        //check to see if this file already exists in the destination folder. If yes, then skip task
                        if (File.Exists(localFirmwareFilePath))
                        {
                            this.WriteToLog(string.Format("DoWork - File named {0} exists locally. Skipping", localFirmwareFilePath));
                            continue;
                        }


                        //now we will start looking at remote files...

                        //wait a little...otherwise we hit the DLNAD site too quickly....
                        if (isFirstDownload == false)
                        {
                            Thread.Sleep(30000);
                        }
                        else
                        {
                            isFirstDownload = false;
                        }
                        retryCount = 0;
                        uriObj = new Uri(this.downloadPath + remoteFirmwareNameToDownload);
                        this.WriteToLog(string.Format("DoWork - File named {0} does not exists. Attempting download from {1} ", localFirmwareFilePath, uriObj));
                        while (retryCount < maxFileDownloadRetryCount)
                        {
                            httpClient = new System.Net.WebClient();

                                
                            try
                            {
                                // Each attempt uses a new client, so the handler is attached once
                                // per client. The event is reset and the flag cleared before the
                                // download starts, so the wait and the check below see only this
                                // attempt's outcome.
                                httpClient.DownloadFileCompleted += new AsyncCompletedEventHandler(this.HttpDownloadClient_DownloadFileCompleted);

                                this.downloadCompletedEvent.Reset();
                                this.bErrorDuringDownload = false;
                                httpClient.DownloadFileAsync(uriObj, localTempFirmwareFilePath);
                                this.downloadCompletedEvent.WaitOne();
                                if (bErrorDuringDownload == false)
                                {
                                    // The download lands in the temp folder first, so an
                                    // incomplete file never sits in the working folder under its
                                    // final name, where the File.Exists check would treat it as
                                    // present. Move throws if the target already exists, which
                                    // leads to the catch below.
                                    File.Move(localTempFirmwareFilePath, localFirmwareFilePath);
                                    this.WriteToLog(string.Format("DoWork - Able to download to {0} successfully. ", localFirmwareFilePath));
                                    break;
                                }
                            }
                             catch (Exception ex)
                            {
                                // Download failures arrive through the handler's e.Error and take
                                // the retry path. This catch sees exceptions thrown here, and it
                                // gives up on the file at once only when the message text contains
                                // the 404 phrase.
                                if (ex.Message.Contains("(404) Not Found."))
                                {
                                    this.WriteToLog(string.Format("DoWork - File named {0} not found on {1}. Skipping ", remoteFirmwareNameToDownload, this.downloadPath));
                                    //dont try any more times...exit out of this while loop 
                                    break;
                                }
                                bErrorDuringDownload = true;
                            }

                            // Trace for a file that keeps failing: attempt 1 fails, count 1, sleep
                            // 30 s; attempt 2, count 2, sleep; attempt 3, count 3, log, loop ends
                            // with no final sleep.
                            if (bErrorDuringDownload == true)
                            {
                                this.WriteToLog(string.Format("DoWork - Unable to download {0}. Will retry ", uriObj));
                                retryCount++;
                                if (retryCount == maxFileDownloadRetryCount)
                                {
                                    this.WriteToLog(string.Format("DoWork - Max retry count reached for {0}. Will move to next file before coming back to this file.", uriObj));
                                }
                                else
                                {
                                    Thread.Sleep(30000);
                                    this.WriteToLog(string.Format("DoWork - Retrying downloading file {0} to local {1} ", uriObj, localFirmwareFilePath));
                                }
                            }
                            // Runs after every attempt except a success or the 404 exit, which
                            // both break before it.
                            httpClient.Dispose();
                            httpClient = null;
                        }

                        // The flag still holds the last attempt's result, so this logs only when
                        // all tries failed. The loop then continues with the next device.
                        if (bErrorDuringDownload)
                        {
                            //files not downloaded properly. dont continue.
                            this.WriteToLog(" DoWork - Download of some file failed. Allow application to end and try again tomorrow.");
                        }
                    }

                } while (isDeployInProgress);
            }
            catch (Exception ex)
            {
                // Reached by exceptions outside the retry block, such as a null FileUrl or a
                // failed Uri build; they end the whole pass.
                WriteToLog(string.Format("DoWork: Exception - {0}", ex.Message));
                WriteToLog(string.Format("DoWork: Exception - {0}", ex.StackTrace));
            }


            return true;
        }
        



        /// <summary>
        /// Records the outcome in bErrorDuringDownload and then releases DoWork. The flag is
        /// written before Set so that DoWork reads this download's result once WaitOne returns.
        /// </summary>
        private void HttpDownloadClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                this.WriteToLog(string.Format("DownloadFileCompleted - Error occurred. \r\n"));
                this.WriteToLog(string.Format(" DownloadFileCompleted - Error:{0}. \r\n", e.Error.Message));
                this.WriteToLog(string.Format(" DownloadFileCompleted - Error:{0}. \r\n", e.Error.InnerException));

                this.bErrorDuringDownload = true;
            }
            else if (e.Cancelled)
            {
                this.WriteToLog(string.Format("DownloadFileCompleted - Event was cancelled. \r\n"));
                this.bErrorDuringDownload = true;
            }
            else
            {
                this.WriteToLog(string.Format("DownloadFileCompleted - Successfully downloaded"));
                this.bErrorDuringDownload = false;
            }

            this.downloadCompletedEvent.Set();

        }


        /// <summary>
        /// Cleanup runs first because it loads the manifest that DoWork iterates. Both return
        /// values are ignored.
        /// </summary>
        static void Main(string[] args)
        {
            ManifestFileDownloaderClass mdc = new ManifestFileDownloaderClass();

            mdc.DoInitialCleanUp();

            mdc.DoWork();
        }
    }
}
