/*
 * Runs a network package upgrade and talks over an IPC link to a message window and an upgrade
 * engine. It builds a download URL, fetches and parses a packs.xml manifest, and compares the
 * manifest items with the installed versions. It then downloads the files that differ one at a
 * time and asks the engine to install them. Control is event driven: the first OnIpcConnect builds
 * the URL and sends a version query, and the engine's reply arrives through OnSerial and starts
 * ProcessUpdate. Each finished async download re-enters DownloadFileCompleted, which removes the
 * front of _UpgradeableFilesList and starts the next file until SubmitUpgradeCommand is sent. The
 * process ends through Environment.Exit with 0 for success or 1000 for failure, triggered by a
 * later connect, the engine's start response, a failure path or a lost network.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UtsWebUpgrader.Utils;
using System.Net;
using UtsWebUpgrader.IPC;
using UtsWebUpgrader.Comm;
using UtsWebUpgrader.Trace;
using Microsoft.Win32;
using System.IO;
#region CONFIGSERVER
using System.Net.NetworkInformation;
using System.Threading;
#endregion CONFIGSERVER

namespace UtsWebUpgrader.Manager
{
    /// <summary>
    /// The IpcClient setter must be called before OnIpcConnect or any download step, because those
    /// methods send through m_IpcClient with no null check. The public mode fields and
    /// VerifyUpgrade are read at connect time, so they must hold their values by then.
    /// </summary>
    class UtsUpgradeManager
    {
        /// <summary>
        /// Subscribes to address changes before anything else, so a network loss during setup
        /// already aborts the run. It then deletes leftover files from a previous run and makes
        /// sure both temp directories exist.
        /// </summary>
        public UtsUpgradeManager()
        {
            //===========================================================
            // TRACK NETWORK STATUS CHANGE. WE USE THIS TO DETERMINE IF THE
            //                              NETWORK HAS AN ISSUE
            //===========================================================
            UpdateTrace.TraceAlways("Setup Network status change event handler to track if network has an issue");
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);


            String sUpxUpdateDir = String.Empty;
            // One counter is shared by both wait loops, so the 60 one-second polls are a total
            // budget across the two directories, not 60 each.
            int iSleepTimes = 0;

            //===========================================================
            // Define Directories we're going to use to download to
            // disk from using environment variables or hardcode paths
            // This way we can handle diferrences between 2x and 3x
            //===========================================================
            sUpxUpdateDir = System.Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE");
            // GetEnvironmentVariable returns null only when the variable is unset; an empty value
            // is used as is.
            if (sUpxUpdateDir == null)
            {
                sUpxUpdateDir = @"d:\UPDATEUSBTEMP\";
            }
            String sPacksDir = String.Empty;
            sPacksDir = System.Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE_UPDATE");
            if (sPacksDir == null)
            {
                sPacksDir = @"D:\UPDATETEMP\";
            }

            //==================================================
            // Create directories, if needed
            //==================================================
            try
            {
                //========================================================
                // CLEAN UP ANY FILES FROM A PREVIOUS DOWNLOAD BEFORE WE
                // START FOR THIS DOWNLOAD.
                //========================================================
                FileCleanUp();

                // Existence is polled once a second after CreateDirectory. When the shared budget
                // runs out, the loop stops silently and the constructor continues even if the
                // directory is still missing.
                if (!Directory.Exists(sUpxUpdateDir))
                {
                    Directory.CreateDirectory(sUpxUpdateDir);
                    while (!Directory.Exists(sUpxUpdateDir))
                    {
                        System.Threading.Thread.Sleep(1000);
                        iSleepTimes++;

                        // Example: if the first directory needed 60 polls, iSleepTimes is already
                        // 60, so the second loop breaks after a single one-second sleep.
                        if (iSleepTimes >= 60)
                        {
                            break;
                        }
                    }
                }
                if (!Directory.Exists(sPacksDir))
                {
                    Directory.CreateDirectory(sPacksDir);
                    while (!Directory.Exists(sPacksDir))
                    {
                        System.Threading.Thread.Sleep(1000);
                        iSleepTimes++;

                        if (iSleepTimes >= 60)
                        {
                            break;
                        }
                    }
                }
            }
            catch (IOException ioe)
            {
                // Setup exceptions are only traced; construction still completes and the object is
                // usable, with whatever directories exist.
                UpdateTrace.TraceCritical("IOException err={0}", ioe.Message);
            }
            catch (UnauthorizedAccessException uae)
            {
                UpdateTrace.TraceCritical("UnauthorizedAccessException err={0}", uae.Message);
            }
            catch (ArgumentException ae)
            {
                UpdateTrace.TraceCritical("ArgumentException err={0}", ae.Message);
            }
        }

        /// <summary>
        /// If a network issue is detected DISMISS the UpdateMsgWindow and EXIT with a FAILUE code
        /// </summary>
        void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            // Runs on a system thread whenever any address changes. Only a failed
            // IsNetworkAvailable check acts; otherwise the event is just traced.
            UpdateTrace.TraceAlways("Detected network event.");

            // Check to see if networks are available. If not, then bail
            if (!IsNetworkAvailable())
            {
                // The window is cleared, the lost-network string is shown for 4 seconds, and the
                // window is cleared again before the process ends.
                DismissMsgWindow();

                m_IpcClient.SendSerial(Serial.Update_Msg_Middle, "STRINGID_UPGRADE_LOST_NETWORK");
                Thread.Sleep(4000); // 4 seconds to let user see message

                DismissMsgWindow();
                Thread.Sleep(1000);

                //===========================================================
                // DETERMINE IF THIS APPLICATION WAS CALLED FOR
                // A ONLINE DEVICE UPGRADE <DEVICE NAME>
                // we need to check if its 0 or empty strin. Either way we
                // will fail. If there is an empty string it means something
                // went wrong in transfering the value. I have found that sometimes
                // the value will come at a later time.
                //===========================================================
                if (CrestronOnlineDevice.Length < 1)
                {
                    UpdateTrace.TraceAlways("Detected network Down event. Will exit with Failure status.");
                    // Both branches end the process with 1000, the failure code used throughout
                    // the class, so nothing queued after this point runs.
                    Environment.Exit(1000);
                }
                else
                {
                    UpdateTrace.TraceAlways("Detected network Down event. Will exit with Failure status.");
                    UpdateTrace.TraceAlways("Exit app with error code");
                    Environment.Exit(1000);
                }
            }
        }

        /// <summary>
        /// WILL RETURN TRUE IF A NETWORK IS CONSIDERED UP
        /// WILL RETURN FALSE IF A NETWORK IS CONSIDERED DOWN
        /// </summary>
        private static Boolean IsNetworkAvailable()
        {
            // Starts true and can only turn false. A single Ethernet interface in the Down state
            // makes the result false even when another Ethernet interface is up. Non-Ethernet
            // interfaces are only skipped and never traced.
            Boolean bRetStatus = true; // will return true if a network is consider up

            if (NetworkInterface.GetIsNetworkAvailable())
            {
                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface ni in interfaces)
                {
                    if (ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        if (ni.OperationalStatus == OperationalStatus.Down)
                        {
                            bRetStatus = false; // no auto IP or PROXY connection is bad.
                        }

                        UpdateTrace.TraceAlways("Interfaces Status - name {0} is {1}", ni.Name, ni.OperationalStatus);
                    }
                }
            }
            return bRetStatus;
        }

        /// <summary>
        /// Runs only when the object is finalized. In online-device mode the downloaded files are
        /// kept; otherwise both temp directories are emptied.
        /// </summary>
        ~UtsUpgradeManager()
        {
            if (CrestronOnlineDevice.Length <= 0)
            {
                FileCleanUp();
            }
        }

        /// <summary>
        /// Deletes only the files directly inside each temp directory; subdirectories and their
        /// contents stay. The first exception stops the whole cleanup, so files after a locked or
        /// protected one are left in place, and the error is only traced.
        /// </summary>
        private void FileCleanUp()
        {
            //==================================================
            // Get the location for the upgrade files and clean 
            // up in case there are previous downloaded files
            //==================================================
            string sUpxUpdateDir = String.Empty;
            sUpxUpdateDir = System.Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE");
            if (sUpxUpdateDir == null)
            {
                sUpxUpdateDir = @"d:\UPDATEUSBTEMP\";
            }

            //==================================================
            // Get the location for the package files and clean 
            // up in case there are previous downloaded files
            //==================================================
            string sPacksDir = String.Empty;
            sPacksDir = System.Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE_UPDATE");
            if (sPacksDir == null)
            {
                sPacksDir = @"D:\UPDATETEMP\";
            }

            try
            {
                //==================================================
                // CLEAN UP UPDATE USB TEMP
                //==================================================
                if (Directory.Exists(sUpxUpdateDir))
                {
                    string[] files = Directory.GetFiles(sUpxUpdateDir);
                    foreach (string file in files)
                    {
                        File.Delete(file);
                    }
                }
                //==================================================
                // CLEAN UP FIRMWARE UPDATE TEMP
                //==================================================
                if (Directory.Exists(sPacksDir))
                {
                    string[] files = Directory.GetFiles(sPacksDir);
                    foreach (string file in files)
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (IOException ioe)
            {
                UpdateTrace.TraceCritical("IOException err={0}", ioe.Message);
            }
            catch (UnauthorizedAccessException uae)
            {
                UpdateTrace.TraceCritical("UnauthorizedAccessException err={0}", uae.Message);
            }
            catch (ArgumentException ae)
            {
                UpdateTrace.TraceCritical("ArgumentException err={0}", ae.Message);
            }
        }

        //=================================================
        // READ INTERNALUPGRADESERVERURL INI VALUE
        //=================================================
        public string GetInternalUpgradeServerURL()
        {
            try
            {
                UpdateTrace.TraceAlways("Call GetInternalServerURL");
                string INIFilePath = String.Empty;
                INIFilePath = System.Environment.GetEnvironmentVariable("CRESTRON_SETTINGS");
                if (INIFilePath == null)
                {
                    INIFilePath = @"D:\SETTINGS\";
                }
                INIFilePath += @"\console.ini";
                IniReader iniReader = new IniReader(INIFilePath);
                CrestronInternalServerOnlineDevice = iniReader.IniReadValue("Security", "InternalUpgradeServerURL");
            }
            catch (System.FormatException ffe)
            {
                UpdateTrace.TraceCritical("GetDownLoadType - FormatException, err={0}", ffe.Message);
            }
            catch (System.OverflowException oe)
            {
                UpdateTrace.TraceCritical("GetDownLoadType - OverflowException, err={0}", oe.Message);
            }
            catch (Exception e)
            {
                UpdateTrace.TraceCritical("GetDownLoadType - Exception, err={0}", e.Message);
            }
            return "Release";
        }

        //=================================================
        public string DeviceVersion
        {
            // Holds the third field of the engine's version reply after its first field is
            // dropped, as set in OnVerMsi; it is empty until that reply arrives.
            get
            {
                return _HDCSVersion;
            }
        }

        //=================================================
        public DownloaderClient GetDownLoaderClient
        {
            get
            {
                return _DownloaderClient;
            }
        }

        /// <summary>
        /// Fills _UpgradeURL, the base of every later download, so it must run before GetPacksFile.
        /// Priority order: a non-empty internal server URL, then the online-device path, then the
        /// registry override, then the production path built from the device type.
        /// </summary>
        public void GetUrl()
        {
            try
            {

                //===========================================================
                // DETERMINE IF THIS APPLICATION WAS CALLED FOR
                // A ONLINE DEVICE UPGRADE <DEVICE NAME>
                // we need to check if its 0 or empty strin. Either way we
                // will fail. If there is an empty string it means something
                // went wrong in transfering the value. I have found that sometimes
                // the value will come at a later time.
                //===========================================================
                if (CrestronOnlineDevice.Length > 1)
                {
                    GetInternalUpgradeServerURL();
                }
                // A non-empty internal URL wins over everything else. It is read from the INI only
                // when the online device name is longer than one character, but the field is
                // public and may already be set.
                if (CrestronInternalServerOnlineDevice.Length > 0)
                {
                    // internal server
                    _UpgradeURL = CrestronInternalServerOnlineDevice;
                }
                else if (CrestronOnlineDevice.Length > 0)
                {
                     //UPGRADE ONLINE DEVICE
                    _UpgradeURL = @"http://httpupdate.example/devices/";
                    // Example: online device name X with DownLoadType 3 gives the base, then
                    // "/X/web/ALPHA".
                    _UpgradeURL += CrestronOnlineDevice;
                    _UpgradeURL += "/web";
                    _UpgradeURL += "/";
                    _UpgradeURL += GetDownLoadType();
                }
                else
                {
                    // production cloud server
                    _UpgradeURL = @"http://httpupdate.example/devices";

                    // UTS development server : try to read an experimental registry setting
                    string stringLocation = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\LyncRoom\\Update\\";
                    // GetValue yields null when the key is missing and the default 0 when the
                    // value is missing. The as-cast also turns a non-integer value into null, so
                    // every one of these cases means 0 and the production path is used.
                    int pvalue = (Registry.GetValue(stringLocation, @"UpdateFromInternalHttp", 0) as int?) ?? 0;

                    if (pvalue > 0)
                    {
                        // internal server
                        _UpgradeURL = (string)Registry.GetValue(stringLocation, @"InternalHttpUrl", String.Empty);
                    }
                    else
                    {
                        // production cloud server
                        _UpgradeURL += "/";
                        // Example: device type T from UpxTaskMgr.ini with DownLoadType 0 gives the
                        // base, then "/T/msi/RELEASE".
                        _UpgradeURL += GetDeviceType();
                        _UpgradeURL += "/msi";
                        _UpgradeURL += "/";
                        _UpgradeURL += GetDownLoadType();
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are only traced, and _UpgradeURL stays as far as it had been built.
                UpdateTrace.TraceCritical(e.Message);
            }
        }

       /// <summary>
       /// get the packs.xml file
       /// </summary>
        public Boolean GetPacksFile(ref string error)
        {
             // Tries a synchronous download up to MaxDownLoadRetry times and sleeps RetryDelay
             // after each failure, including the last one. With 20 tries and 5000 ms, a total
             // failure blocks the calling thread for about 100 seconds plus the download time.
             Boolean download_result = false;
             int retry = 0;

            do
            {
                UpdateTrace.TraceAlways("Call GetPacksFile  try count = " + (retry + 1));
                String downloadPath = String.Empty;

                //======================================================
                // Get the location for the packs.xml file
                //======================================================
                downloadPath = System.Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE");
                if (downloadPath == null)
                {
                    downloadPath = @"d:\UPDATEUSBTEMP\";
                }
                downloadPath += @"\packs.xml";

                // error is rewritten before each attempt with the URL and target path, so it is
                // also set on success. ProcessUpdate logs it only on failure.
                error = _UpgradeURL + "-" + downloadPath;

                // get the packs.xml file
                download_result = _DownloaderClient.HttpSyncDownload(_UpgradeURL, packsFile, downloadPath);

                retry += 1;
                if (!download_result)
                {
                    System.Threading.Thread.Sleep(RetryDelay);
                }
            } while ((!download_result) && (retry < MaxDownLoadRetry));

            return download_result;
        }
        /// <summary>
        /// Load the packs.xml
        /// </summary>
        public Boolean LoadPacksFile()
        {
            // Reads the same local path GetPacksFile wrote to. GetListOfFileTodownload then walks
            // _XMLReader._updateItemsList, so this must succeed first.
            UpdateTrace.TraceAlways("Call LoadPacksFile");

            String filePath = String.Empty;

            //======================================================
            // Get the location for the packs.xml packages
            //======================================================
            filePath = System.Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE");
            if (filePath == null)
            {
                filePath = @"d:\UPDATEUSBTEMP\";
            }
            filePath += @"\packs.xml";

            return _XMLReader.LoadFile(filePath);
        }

        public string GetDownLoadType()
        {
            // Maps Security/DownLoadType in console.ini to a channel name: 0 RELEASE, 1 DEVELOPER,
            // 2 TRADESHOW, 3 ALPHA, 4 BETA. A missing key, a value such as 7, text such as "abc"
            // (FormatException) or a number too large for int (OverflowException) all fall through
            // to "Release".
            try
            {
                UpdateTrace.TraceAlways("Call GetDownLoadType");
                String INIFilePath = String.Empty;
                int ServerDownLoadTypeIni = 0;
                INIFilePath = System.Environment.GetEnvironmentVariable("CRESTRON_SETTINGS");
                if (INIFilePath == null)
                {
                    INIFilePath = @"D:\SETTINGS\";
                }
                INIFilePath += @"\console.ini";
                IniReader iniReader = new IniReader(INIFilePath);
                string key = iniReader.IniReadValue("Security", "DownLoadType");
                if (key.Length > 0)
                {
                    ServerDownLoadTypeIni = Convert.ToInt32(key);
                    switch (ServerDownLoadTypeIni)
                    {
                        case 0:
                            return "RELEASE";
                        case 1:
                            return "DEVELOPER";
                        case 2:
                            return "TRADESHOW";
                        case 3:
                            return "ALPHA";
                        case 4:
                            return "BETA";
                    }
                }
            }
            catch (System.FormatException ffe)
            {
                UpdateTrace.TraceCritical("GetDownLoadType - FormatException, err={0}", ffe.Message);
            }
            catch (System.OverflowException oe)
            {
                UpdateTrace.TraceCritical("GetDownLoadType - OverflowException, err={0}", oe.Message);
            }
            catch (Exception e)
            {
                UpdateTrace.TraceCritical("GetDownLoadType - Exception, err={0}", e.Message);
            }
            return "Release";
        }

        public void GetPackVersion(string item, ref String version)
        {
            // Reads Version under the packs registry key for item. A missing key gives null, which
            // is turned into empty; callers treat empty as not installed. On ArgumentException,
            // version keeps whatever value the caller passed in.
            try
            {
                UpdateTrace.TraceAlways("Call GetPackVersion");
                String packlocation = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\Crestron Electronics Inc.\\Packs\\";
                packlocation += item;
                version = (String)Registry.GetValue(packlocation, @"Version", String.Empty);
                if (version == null)
                {
                    version = String.Empty;
                }

            }
            catch (ArgumentException ae)
            {
                UpdateTrace.TraceCritical("GetPackVersion - ArgumentException, err={0}", ae.Message);
            }
        }
        public Boolean DownloadUpgradeItems()
        {
            try
            {
                UpdateTrace.TraceDebug("Call DownloadUpgradeItems");
                foreach (XMLUpdateItem item in _XMLReader._updateItemsList)
                {
                    Boolean found = false;
                    foreach (UpgradeableItem items in _UpgradeableItemList)
                    {
                        if (items.name == item.IDName)
                        {
                            found = true;
                        }
                    }
                    if (!found)
                    {
                        String ver = String.Empty;
                        GetPackVersion(item.IDName, ref ver);
                    }
                }
            }
            catch (Exception e)
            {
                UpdateTrace.TraceCritical(e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// DownLoad the next update file in the list
        /// </summary>
        public Boolean DownloadUpdateFile(string name, AsyncCompletedEventHandler e)
        {
            // downloadRetry counts attempts for the current file and is checked in
            // DownloadFileCompleted. It is incremented before every attempt, so the first attempt
            // leaves it at 1.
            downloadRetry++;
            String downloadPath = String.Empty;

            //======================================================
            // Get the location for the packs.xml packages
            //======================================================
            downloadPath = System.Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE");
            if (downloadPath == null)
            {
                downloadPath = @"d:\UPDATEUSBTEMP\";
            }
            downloadPath += @"\";
            downloadPath += name;

            UpdateTrace.TraceAlways("Call DownloadUpdateFile, path={0}",downloadPath);

            // Starts an asynchronous download; e is raised on completion and progress goes to
            // DownloadProgressChanged. The file keeps its own name in the USB update directory, so
            // name "a.msi" is saved as that directory plus "\a.msi".
            return _DownloaderClient.HttpDownload(_UpgradeURL, name, downloadPath, e, new DownloadProgressChangedEventHandler(DownloadProgressChanged));
        }

        /// <summary>
        /// Tell the convergance engine to do the upgrade
        /// </summary>
        public void SubmitUpgradeCommand()
        {
            try
            {
                // Sends the start command, whose answer arrives as Update_Start_Response through
                // OnSerial: WEBMSI in web mode, ONLINE when an online device name is set.
                // Unsubscribing afterwards with a new delegate instance works because delegate
                // equality compares target and method. From then on a network loss no longer
                // aborts the run.
                UpdateTrace.TraceAlways("SubmitUpgradeCommand");

                //===========================================================
                // DETERMINE IF THIS APPLICATION WAS CALLED FOR
                // A MSI WEB DOWNLOAD OR ONLINE DEVICE UPGRADE
                // we need to check if its 0 or empty strin. Either way we
                // will fail. If there is an empty string it means something
                // went wrong in transfering the value. I have found that sometimes
                // the value will come at a later time.
                //===========================================================
                if (CrestronOnlineDevice.Length < 1)
                {
                    m_IpcClient.SendSerial(Serial.Update_Start, "WEBMSI");
                }
                else
                {
                    m_IpcClient.SendSerial(Serial.Update_Start, "ONLINE");
                }

                // ====================================================
                // TO PREVENT A MEMORY LEAK WE HAVE TO DEREGISTER FROM
                // THE EVENT BECAUSE WE KNOW THAT THIS IS THE LAST THING
                // THE PROGRAM IS GOING TO DO
                // ====================================================
                NetworkChange.NetworkAddressChanged -= new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);
            }
            catch (Exception e)
            {
                UpdateTrace.TraceCritical("Exception on SubmitUpgradeCommand, err={0}", e.Message);
            }
        }

        /// <summary>
        /// Create a list of files that needs to be upgraded
        /// </summary>
        /// <returns>true if any files need upgrading</returns>
        public Boolean GetListOfFileTodownload()
        {
            try
            {
                // Queues an item's file when the engine reported the same name with a different
                // version. If the engine did not report the item, it is queued when the registry
                // has no version or a different one. Example: manifest item P 2.0 not reported,
                // registry 1.9 means P is queued; registry 2.0 means it is skipped. Versions are
                // compared as exact strings.
                UpdateTrace.TraceAlways("Call GetListOfFileTodownload");
                foreach (XMLUpdateItem item in _XMLReader._updateItemsList)
                {
                    Boolean found = false;
                    foreach (UpgradeableItem items in _UpgradeableItemList)
                    {
                        if (items.name == item.IDName)
                        {
                            found = true;
                            if (item.Version != items.version)
                            {
                                // An item that matches several reported entries with differing
                                // versions is added once per such entry.
                                _UpgradeableFilesList.Add(item._fileName);
                            }
                        }
                    }
                    if (!found)
                    {
                        String ver = String.Empty;
                        GetPackVersion(item.IDName, ref ver);
                        if (ver == String.Empty)
                        {
                            _UpgradeableFilesList.Add(item._fileName);
                        }
                        else
                        {
                            if (item.Version != ver)
                            {
                                _UpgradeableFilesList.Add(item._fileName);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On an exception false is returned, and the list may already hold some of the
                // files.
                UpdateTrace.TraceCritical(e.Message);
                return false;
            }
            
            // false leads ProcessUpdate to the no-update path, which ends the process with 0.
            if (_UpgradeableFilesList.Count < 1)
            {
                return false;
            }

            // CHECK TO SEE IF THE ONLY FILE LEFT IS THE CONFIG SERVICE THAT
            // WE KICK OFF AT THE END FOR ONLINEDEVICE INSTALL
            if (_UpgradeableFilesList.Count == 1 && CrestronOnlineDevice.Length > 0)
            {
                // In online-device mode a single remaining file counts as nothing to download;
                // which file it is is not checked.
                return false;
            }

            return true;
        }

        /// <summary>
        /// DownLoad the next File/Pack in the list
        /// </summary>
        /// <returns>true is there is no more file left to download</returns>
        public Boolean DownLoadNext(AsyncCompletedEventHandler e)
        {
            // An exception also yields true, which DownloadFileCompleted treats as all done, and
            // it then submits the upgrade.
            Boolean bRetStatus = true;
            try
            {
                UpdateTrace.TraceDebug("Call DownLoadNext......");

                // A half-second pause comes before every file, including each retry of the same
                // file.
                System.Threading.Thread.Sleep(500);
                bool sleepForLogoTest = true;

                // sleepForLogoTest is always true here, so only the count decides which branch
                // runs.
                if (_UpgradeableFilesList.Count > 0 && sleepForLogoTest != false)
                {
                    // Always takes the front entry. It is removed only after a successful
                    // completion, so a retry downloads the same file again.
                    string name = _UpgradeableFilesList[0];
                    // Progress is reset to 0 and the file name is shown before the transfer
                    // starts, so the bar does not carry over from the previous file.
                    m_IpcClient.SendAnalog(Analog.Update_Current_Num, 0);
                    m_IpcClient.SendSerial(Serial.Update_Msg_Middle, "STRINGID_DOWNLOADING_FILE");
                    m_IpcClient.SendSerial(Serial.Update_Msg_Top, "STRINGID_DOWNLOADING_PERCENT");
                    m_IpcClient.SendSerial(Serial.Update_Msg_Alt1, name);

                    DownloadUpdateFile(name, e);
                    bRetStatus = false;
                }
                else
                {
                    // ============================================================================
                    // LOGO TEST PUSH 100% TO THE SCREEN
                    // ============================================================================
                    m_IpcClient.SendAnalog(Analog.Update_Current_Num, 100);
                    UpdateTrace.TraceAlways("Done downloading");
                    bRetStatus = true;
                }
            }
            catch (Exception Err)
            {
                UpdateTrace.TraceAlways("Exception on DownLoadNext, err={0}", Err.Message);
                bRetStatus = true;
            }
            UpdateTrace.TraceDetail("DownLoadNext [False=Have more to download-True=All done] return={0}", bRetStatus);
            return bRetStatus;
        }

        /// <summary>
        /// Download progress event report
        /// </summary>
        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Progress events can arrive while other code sends. The lock keeps these progress
            // sends from overlapping each other. A percentage from 0 to 100 fits Int16 without
            // loss.
            lock (m_objSync)
            {
                UpdateTrace.TraceDebug("Download progress: bytes  [" +
                    e.ProgressPercentage + "%]");
                m_IpcClient.SendAnalog(Analog.Update_Current_Num, (Int16)e.ProgressPercentage);

            }
        } // DownloadProgressChanged()

        /// <summary>
        /// Get the device type from UpxTaskMgr.ini
        /// </summary>
        /// <returns> device type in UpxTaskMgr.ini</returns>
        public string GetDeviceType()
        {
            // Reads upxpanel/devicetype from UpxTaskMgr.ini in the firmware directory, or its
            // fixed default. GetUrl uses the value as the device segment of the production URL. On
            // any exception "Release" is returned and becomes that segment.
            try
            {
                UpdateTrace.TraceAlways("Call GetDeviceType");
                String UpxINIFilePath = String.Empty;
                UpxINIFilePath = System.Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE");
                if (UpxINIFilePath == null)
                {
                    UpxINIFilePath = @"c:\crestron\bin";
                }
                UpxINIFilePath += @"\UpxTaskMgr.ini";

                IniReader iniReader = new IniReader(UpxINIFilePath);
                string type = iniReader.IniReadValue("upxpanel", "devicetype");
                return type; 
            }
            catch (System.FormatException ffe)
            {
                UpdateTrace.TraceCritical("FormatException - GetDeviceType, err={0}", ffe.Message);
            }
            catch (System.OverflowException oe)
            {
                UpdateTrace.TraceCritical("OverflowException - GetDeviceType, err={0}", oe.Message);
            }
            catch (Exception e)
            {
                UpdateTrace.TraceCritical("Exception - GetDeviceType, err={0}", e.Message);
            }
            return "Release";
        }

        private void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // With MaxDownLoadRetry 20, a file is tried up to 21 times: attempt n leaves
            // downloadRetry at n, and a failure retries while n < 21. After the 21st failure the
            // window is cleared and the process exits with 1000. Each retry starts from inside
            // this completion callback, after a RetryDelay sleep on its thread.
            try
            {
                if (e.Error != null)
                {
                    // if the download failed we will retry n times
                    if (downloadRetry < MaxDownLoadRetry+1)
                    {
                        UpdateTrace.TraceCritical("Download failed will retry the download again(retry count = {0}, but had a issue err={1}", downloadRetry, e.Error.ToString());
                        System.Threading.Thread.Sleep(RetryDelay);
                        DownLoadNext(new AsyncCompletedEventHandler(DownloadFileCompleted));
                    }
                    else
                    {
                        UpdateTrace.TraceCritical("Exit DownloadFileCompleted Unable to download file even with retrys  err={0}", e.Error.ToString());

                        // When the file download fails the progress bar control needs to display the failed state
                        DismissMsgWindow();
                        Environment.Exit(1000);
                    }
                }
                else
                {
                    downloadRetry = 0; // reset retry. This is to ensure we will try to retry download of every file n tmes
                    // Removes the finished file. This must come before DownLoadNext, which always
                    // downloads index 0; otherwise the same file would be fetched again.
                    _UpgradeableFilesList.RemoveAt(0);

                    // true here means no files remain, or DownLoadNext hit an exception, so the
                    // install is submitted from this completion callback.
                    Boolean bStatus = DownLoadNext(new AsyncCompletedEventHandler(DownloadFileCompleted));
                    if (bStatus)
                    {
                        // Warn the user not to power down
                        m_IpcClient.SendSerial(Serial.Update_Msg_Bottom, "STRINGID_DONOT_POWER_DOWN");

                        try
                        {
                            SubmitUpgradeCommand();
                        }
                        catch (IOException ioe)
                        {
                            UpdateTrace.TraceCritical(ioe.Message);
                            Environment.Exit(1000);
                        }                        
                    }
                }
            }
            catch (Exception Err)
            {
                // Any other exception is only traced and no further download is started by this
                // call.
                UpdateTrace.TraceCritical("Exception on DownloadFileCompleted, err={0}", Err.Message);
            }
        }

        /// <summary>
        /// Write-only and must be set before OnIpcConnect, since every window and engine message
        /// goes through it.
        /// </summary>
        internal UtsWebUpgrader.IPC.IpcClient IpcClient
        {
            set { m_IpcClient = value; }
        }

        /// <summary>
        /// Remote manifest name passed to HttpSyncDownload in GetPacksFile. The local copy is
        /// always saved as packs.xml whatever this holds.
        /// </summary>
        public string PacksFileName
        {
            set { packsFile = value; }
            get { return packsFile; }
        }

        public bool UseRelease
        {
            set { m_bUseReleaseDir = value; }
            get { return m_bUseReleaseDir; }
        }


        /// <summary>
        /// Each proxy setter also forwards the value to _DownloaderClient, so credentials set at
        /// any time before a download apply to it.
        /// </summary>
        public String ProxyUser
        {
            set
            {
                m_ProxyUser = value;
                if (_DownloaderClient != null)
                {
                    _DownloaderClient.ProxyUser = value;
                }
            }
            get
            {
                return m_ProxyUser;
            }
        }

        public String ProxyPassword
        {
            set
            {
                m_ProxyPassword = value;
                if (_DownloaderClient != null)
                {
                    _DownloaderClient.ProxyPassword = value;
                }
            }
            get
            {
                return m_ProxyPassword;
            }
        }

        public String ProxyDomain
        {
            set
            {
                m_ProxyDomain = value;
                if (_DownloaderClient != null)
                {
                    _DownloaderClient.ProxyDomain = value;
                }
            }
            get
            {
                return m_ProxyDomain;
            }
        }

        /// <summary>
        /// Read on the second OnIpcConnect: when true, finish.dat must exist or the run ends with
        /// 1000.
        /// </summary>
        public Boolean VerifyUpgrade
        {
            set { m_bVerifyUpgrade = value; }
            get { return m_bVerifyUpgrade; }
        }

        internal void OnIpcConnect()
        {
            // m_bFirstConnect starts false, so the first call skips this block, sets the flag and
            // starts the upgrade. Any later call is treated as the verification pass and always
            // ends the process.
            if (m_bFirstConnect)
            {
                //===========================================================
                // Check to see if we have a failed file from the upgrade app
                //===========================================================
                String sFailFilePath = String.Empty;
                // fail.dat sits in the firmware update directory, the same place as finish.dat.
                sFailFilePath = System.Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE_UPDATE");
                if (sFailFilePath == null)
                {
                    sFailFilePath = @"D:\UPDATETEMP\";
                }
                sFailFilePath += @"\";
                sFailFilePath += @"fail.dat";

                //===========================================================
                // We're going to be verifying the upgrade after we reboot
                // even if CrestronOnlineDevice.Length > 0. The service should
                // leave a file if the upgrade fails
                //===========================================================
                if (VerifyUpgrade)
                {
                    UpdateTrace.TraceAlways("Verify upgrade flag is set, So will check for finish file.");

                    //===========================================================
                    // Check to see if we have the finish file before we kill
                    // the update progress window
                    // This is so that in a 3x box which is using the convergance
                    // engine it doesn't check for the existance of the file
                    // before it has been downloaded.
                    //===========================================================
                    String sFinishFilePath = String.Empty;
                    sFinishFilePath = System.Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE_UPDATE");
                    if (sFinishFilePath == null)
                    {
                        sFinishFilePath = @"D:\UPDATETEMP\";
                    }
                    sFinishFilePath += @"\";
                    sFinishFilePath += @"finish.dat";

                    if (!File.Exists(sFinishFilePath))
                    {
                        UpdateTrace.TraceAlways("Didn't find the Finish File");
                        UpdateTrace.TraceAlways("Exit return code=1000(update Failed)");
                        DismissMsgWindow();
                        Environment.Exit(1000);
                    }
                    else
                    {
                        // finish.dat is deleted once seen, so a later verification pass does not
                        // find this run's file.
                        File.Delete(sFinishFilePath);
                        UpdateTrace.TraceAlways("Found the Finish File....");
                    }
                }

                // fail.dat is checked even when VerifyUpgrade is false, and it overrides a finish
                // file found above: the file is deleted and the process exits with 1000.
                if (File.Exists(sFailFilePath))
                {
                    File.Delete(sFailFilePath);

                    DismissMsgWindow();
                    UpdateTrace.TraceAlways("Exit return code=1000(update Failed)");
                    Environment.Exit(1000);
                    return;
                }

                // PROCESS IS COMPLETE, CLOSE THE UPDATE MSG WINDOW OR SERVICE THE
                // EVENT
                if (CrestronOnlineDevice.Length < 1)
                {
                    // In online-device mode the window is left as it is on success.
                    DismissMsgWindow();
                }

                UpdateTrace.TraceAlways("Exit return code=0(UpdateOK)");
                Environment.Exit(0);
                return;
            }
            m_bFirstConnect = true;

            // Web mode resets the message window before starting; online-device mode does not
            // touch it.
            if (CrestronOnlineDevice.Length < 1)
            {
                ResetMsgWindow();
            }

            // GetUrl must run before the version query, because its reply leads straight into
            // downloads that use _UpgradeURL.
            GetUrl();
            // The reply arrives as Update_Ver_Response_Msi and continues in OnVerMsi, which drives
            // the rest of the upgrade.
            m_IpcClient.SendSerial(Serial.Update_Ver_Query, "MSI");
        }

        private void ResetMsgWindow()
        {
            try
            {
                // Sends window-off before window-on and zeroes both progress counters.
                m_IpcClient.SendDigital(Digital.Update_Msg_Window_Off, 1);
                m_IpcClient.SendDigital(Digital.Update_Msg_Window_On, 1);

                m_IpcClient.SendAnalog(Analog.Update_Current_Num, 0);
                m_IpcClient.SendAnalog(Analog.Update_Total_Num, 0);

                UpdateTrace.TraceAlways("ResetMsgWindow");

            }
            catch (Exception Err)
            {
                UpdateTrace.TraceAlways("Exception on ResetMsgWindow, err={0}", Err.Message);
            }
        }

        internal void OnSerial(int iJoin, String strValue, int iLen)
        {
            // Only the two reply joins are handled; any other serial join is ignored.
            switch ((Serial)iJoin)
            {
                case Serial.Update_Ver_Response_Msi:
                    OnVerMsi(strValue, iLen);
                    break;
                case Serial.Update_Start_Response:
                    OnUpdateStartResponse(strValue, iLen);
                    break;
            }
        }//  OnSerial()

        private void OnUpdateStartResponse(String resp, int iLen)
        {
            // Ends the process in every case. The exact string "1000" gives exit code 1000;
            // anything else, including "0" or empty, gives 0.
            UpdateTrace.TraceAlways("OnUpdateStartResponse, resp={0}", resp);

            // A CODE HAS BEEN DETECTED FROM CONV ENGINE
            if (resp == "1000")
            {
                DismissMsgWindow();
                Environment.Exit(1000);
                return;
            }

            // SHOULD NEVER GET HERE UNLESS IT'S A ONLINE DEVICE AND WE NEED TO RETURN A 0
            DismissMsgWindow();
            Environment.Exit(0);
        }

        private void OnVerMsi(string strVer, int iLen)
        {
            // Expects comma-separated fields. The first and last are dropped, the third remaining
            // field becomes _HDCSVersion, and all remaining fields are read as triples into
            // UpgradeableItem. Example: "h,A,1.0,x,B,2.0,y,t" leaves A,1.0,x,B,2.0,y; the version
            // is x and the items are (A,1.0,x) and (B,2.0,y).
            bool ok = false;
            Char[] delimiterChars = { ',' };
            string[] words = strVer.Split(delimiterChars);

            foreach (string item in words)
            {
                UpdateTrace.TraceAlways(item);
            }

            // With fewer than three fields nothing is parsed. The update still proceeds with an
            // empty installed list, so every manifest item falls back to the registry check.
            if (words.Count() > 2)
            {
                try
                {
                    List<string> WordsList = new List<string>(words);
                    WordsList.RemoveAt(0);
                    WordsList.RemoveAt(WordsList.Count - 1);
                    _HDCSVersion = WordsList[2];

                    int i = 0;
                    while (i < WordsList.Count)
                    {
                        // A field count not divisible by three throws ArgumentOutOfRangeException
                        // on the last partial triple, and the complete triples before it stay in
                        // the list. With three or four fields, reading index 2 already throws and
                        // no item is added.
                        _UpgradeableItemList.Add(new UpgradeableItem(WordsList[i], WordsList[i+1], WordsList[i+2], "", 0));
                        i += 3;
                        ok = true;
                    }
                }
                catch (ArgumentOutOfRangeException aore)
                {
                    UpdateTrace.TraceAlways(aore.Message);
                }
            }

            if (ok)
            {
                UpdateTrace.TraceAlways("OnVerMsi check, status={0}, words={1}", ok, words);
            }
            // Runs whether or not parsing succeeded; ok only controls the trace line.
            ProcessUpdate();

        } // OnVerMsi()

        private void ProcessUpdate()
        {
            // Runs synchronously on the thread that delivered the version reply. It blocks through
            // the packs.xml retries and a 4-second pause. It then either starts the async download
            // chain, exits with 0 when nothing needs updating, or exits with 1000 when the
            // manifest cannot be fetched or loaded.
            try
            {
                string error = "";
                if (GetPacksFile(ref error))
                {
                    // Warn the user not to power down
                    m_IpcClient.SendSerial(Serial.Update_Msg_Bottom, "STRINGID_DONOT_POWER_DOWN");

                    // Let the user see this danger msg for a few seconds
                    System.Threading.Thread.Sleep(4000);

                    if (LoadPacksFile())
                    {
                        if (GetListOfFileTodownload())
                        {
                            DownLoadNext(new AsyncCompletedEventHandler(DownloadFileCompleted));
                        }
                        else
                        {
                            // NO UPDATE NEEDED
                            UpdateTrace.TraceAlways("Sending No Update Needed message");
                            m_IpcClient.SendSerial(Serial.Update_Msg_Middle, "STRINGID_NO_UPDATE_NEEDED");

                            // Let the user see this danger msg for a few seconds
                            System.Threading.Thread.Sleep(4000);
                            m_IpcClient.SendDigital(Digital.Update_Msg_Update_Not_Needed, 1);
                            // END NO NEED FOR UPDATE TASKS

                            UpdateTrace.TraceAlways("Returning 0");
                            UpdateTrace.TraceAlways("No updates needed");
                            DismissMsgWindow();
                            Environment.Exit(0);
                        }
                    }
                    else
                    {
                        DismissMsgWindow();
                        UpdateTrace.TraceAlways("Unable to process data packs.xml");
                        UpdateTrace.TraceAlways("Exit app with error code");
                        Environment.Exit(1000);
                    }
                }
                else
                {
                    DismissMsgWindow();
                    UpdateTrace.TraceAlways("Downloaded packs.xml [Failed] " + error);
                    UpdateTrace.TraceAlways("Exit app with error code");
                    Environment.Exit(1000);
                }
            }
            catch (Exception Err)
            {
                // Exceptions are only traced, which leaves the process running with no download
                // started.
                UpdateTrace.TraceAlways("Exception on ProcessUpdate, err={0}", Err.Message);
            }
        }

        private void DismissMsgWindow()
        {
            try
            {
                // Clears the window by sending an empty Update_Clear_Msg. Failures are caught so
                // that the exit paths calling this still reach Environment.Exit.
                m_IpcClient.SendSerial(Serial.Update_Clear_Msg, "");

                UpdateTrace.TraceAlways("ResetMsgWindow");
            }
            catch (Exception Err)
            {
                UpdateTrace.TraceAlways("Exception on DismissMsgWindow, err={0}", Err.Message);
            }
        }
        private String UTSConfigServerHostName = "localhost";
        private XMLReader _XMLReader = new XMLReader();
        private DownloaderClient _DownloaderClient = new DownloaderClient();
        private UtsWebUpgrader.IPC.IpcClient m_IpcClient;
        /// <summary>
        /// false until the first OnIpcConnect has run; after that, every connect is handled as the
        /// verification pass.
        /// </summary>
        private Boolean m_bFirstConnect;
        private Boolean m_bUseReleaseDir;
        private Boolean m_bVerifyUpgrade;

        /// <summary>
        /// Empty until GetUrl runs; it is the base of the manifest download and every file
        /// download.
        /// </summary>
        private string _UpgradeURL = "";
        private string _UserType = "Release";
        private String _HDCSVersion = "";
        /// <summary>
        /// Installed versions reported by the engine, filled in OnVerMsi and compared in
        /// GetListOfFileTodownload.
        /// </summary>
        private List<UpgradeableItem> _UpgradeableItemList = new List<UpgradeableItem>();
        /// <summary>
        /// Files still to download, front first; DownloadFileCompleted removes index 0 after each
        /// success.
        /// </summary>
        private List<string> _UpgradeableFilesList = new List<string>();

        /// <summary>
        /// Attempts for the current file: raised by DownloadUpdateFile and reset to 0 after each
        /// successful file.
        /// </summary>
        private int downloadRetry;
        private object m_objSync = new Object();
        private String packsFile = "packs.xml";

        private String m_ProxyUser = string.Empty;
        private String m_ProxyPassword = string.Empty;
        private String m_ProxyDomain = string.Empty;


        /// <summary>
        /// Used as the attempt limit for packs.xml and, plus one, as the per-file attempt limit.
        /// </summary>
        int MaxDownLoadRetry = 20;
        int RetryDelay = 5000; // 5 seconds

#region TEXTS
        public String TopText = "2";
        public String MiddleText = "1";
        public String BottomText = "3";
#endregion TEXTS

#region CONFIGSERVER
        /// <summary>
        /// Empty selects web MSI mode and non-empty selects online-device mode. It is read by the
        /// URL builder, the file listing, the submit, connect and network handlers, and the
        /// finalizer.
        /// </summary>
        public String CrestronOnlineDevice = "";
        /// <summary>
        /// Internal upgrade server URL; when non-empty, GetUrl uses it unchanged as _UpgradeURL.
        /// </summary>
        public String CrestronInternalServerOnlineDevice = "";
#endregion CONFIGSERVER
    };
}
