/*
 * Bridges IPC-server joins and a remote clipboard service over a named client pipe that carries
 * JSON CRData messages; the keys of each message's MsgDic select the action. Outgoing joins from
 * SendDigital, SendAnalog and SendSerial are wrapped as nested JSON and written by WriteData,
 * which recreates the pipe if it is missing. Incoming messages go through ReadCRData, which
 * forwards joins to the IPC server, answers clipboard requests, and turns remote file lists into a
 * DelayedDataObject placed on the clipboard. Each requested file has a TaskCompletionSource that a
 * ready notice completes, guarded by a one-shot 10-second watchdog. A closed pipe reconnects at
 * once; a failed connect retries after 30 seconds.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using Crestron.UtsSlaveMgr.Slaves;
using Crestron.Net.Utils;
using Newtonsoft.Json;
using System.Management;
using HidSharp;
using Microsoft.Win32;

using System.Security.Principal;
using Timer = System.Timers.Timer;


namespace Crestron.UtsSlaveMgr
{
    class SlaveCR : SlaveServerBase
    {

        /// <summary>
        /// Holds the most recent message parsed by ReadCRData; each incoming message overwrites it.
        /// </summary>
        private CRData CR_SM_Data;
        private string pipeCRName = string.Empty;
        private Slaves.ClientPipe m_clientPipe;
        /// <summary>
        /// Non-null only while a one-shot 30-second reconnect attempt is pending or has just fired.
        /// </summary>
        private Timer m_DelayReconnectTimer;
        /// <summary>
        /// Held by SendDigital, SendAnalog and SendSerial while they build and write a join
        /// message, so those three do not interleave their writes.
        /// </summary>
        private readonly object m_JoinContainerLock = new object();
        public DelayedDataObject m_DelayedDataObject;
        /// <summary>
        /// One waiter per accepted file entry, index-aligned with fileRequestFileList. A true
        /// result means the remote delivered that file; false means the transfer was abandoned.
        /// </summary>
        private TaskCompletionSource<bool>[] fileReadyTCSs;
        private DelayedDataObject.SelectedItem[] fileRequestFileList;
        private String cacheDir;
		/// <summary>
		/// Index of the most recently requested file. OnRemoteFileReady completes the waiter at
		/// this index, so a ready notice always applies to the latest request.
		/// </summary>
		private int numOfLoadingFile;
        /// <summary>
        /// One-shot watchdog for file transfers; each sign of progress restarts it, and expiry
        /// abandons all pending waiters.
        /// </summary>
        private Timer fileRenderTimeout;

        public SlaveCR(IpcServer ipcServer, MainWindow mainWindow, SlaveType type) :
              base(ipcServer, mainWindow, type)
        {

        }

        /// <summary>
        /// Connects the pipe first, then sets the cache directory and watchdog. cacheDir and
        /// fileRenderTimeout stay null until InitCBItems has run; exceptions are only logged.
        /// </summary>
        public override void Initialize()
        {
            try
            {
                DbgTrace.TraceAlways("[SlaveCR]-Starting SlaveCR");
                InitIPC();
                DbgTrace.TraceAlways("[SlaveCR] - finding clipboard cache directory");
                InitCBItems();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[SlaveCR][Initialize]-Exception in Slave CR Initialize err=" + ex.Message);
            }
        }

        public void InitIPC()
        {
            try
            {
                CreateClientPipe();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[SlaveCR][InitIPC]-Exception in Slave CR InitIPC err=" + ex.Message);
            }
        }

        public void InitCBItems()
        {
          // Relative paths from the remote are appended directly to this value, which is why it
          // ends with a backslash.
          cacheDir = Environment.GetEnvironmentVariable("CRESTRON_INTERNAL_SETTINGS") + "\\RemoteClipboardCache\\";
            fileRenderTimeout = new Timer();
            // With AutoReset false the timer fires once per Start, and Stop followed by Start
            // restarts the full 10,000 ms.
            fileRenderTimeout.AutoReset = false;
            fileRenderTimeout.Enabled = false;
            fileRenderTimeout.Interval = 10*1000;
            fileRenderTimeout.Elapsed += OnFileRenderTimeout;
        }

        /// <summary>
        /// Detaches the earlier retry timer's handler so it cannot call back again, then connects.
        /// On success the pipe is kept; on failure m_clientPipe is null and a new 30-second retry
        /// is scheduled.
        /// </summary>
        private void CreateClientPipe()
        {
            try
            {
                if (m_DelayReconnectTimer != null)
                {
                    DbgTrace.TraceAlways("[SlaveCR][CreateClientPipe]-Stopping  DelayReconnectTimer ");
                    m_DelayReconnectTimer.Elapsed -= OnDelayReconnectTimer_Elapsed;
                    m_DelayReconnectTimer = null;
                }

                pipeCRName = PipeName();
                DbgTrace.TraceAlways("[SlaveCR][CreateClientPipe]-Will try to create Client Name Pipe=[" + pipeCRName + "]");

                // The connect callback starts the pipe's asynchronous string reader, which raises
                // DataReceived for each message.
                m_clientPipe = new Slaves.ClientPipe(".", pipeCRName, p => { p.StartStringReaderAsync(); });
                m_clientPipe.DataReceived += OnClientPipe_DataReceived;
                m_clientPipe.PipeClosed += OnClientPipe_PipeClosed;


                if (m_clientPipe.Connect() == true)
                {
                    DbgTrace.TraceAlways("[SlaveCR][CreateClientPipe]-Created Client Name Pipe");
                    // After each successful connect or reconnect, if the firmware link is up, the
                    // IPC server is asked to replay join states to this slave so the remote starts
                    // with current values.
                    if (m_ipcServer.FirmwareConnected())
                    {
                        DbgTrace.TraceAlways("[SlaveCR][CreateClientPipe]-Request Join update request to forward all join status to CR");
                        m_ipcServer.OnSlaveUpdateRequest(m_slaveType);
                    }
                }
                else
                {
                    DbgTrace.TraceAlways("[SlaveCR][CreateClientPipe]-Failed to create Client Name Pipe. Setting delay timer to try again.");
                    // A null pipe also makes WriteData attempt its own reconnect on the next send.
                    m_clientPipe = null;
                    m_DelayReconnectTimer = new Timer(30000);
                    m_DelayReconnectTimer.AutoReset = false;
                    m_DelayReconnectTimer.Elapsed += OnDelayReconnectTimer_Elapsed;
                    m_DelayReconnectTimer.Start();

                }


            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[SlaveCR][CreateClientPipe]-Exception in CreateClientPipe err=" + ex.Message);
            }
        }

        private void OnDelayReconnectTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            DbgTrace.TraceAlways("[SlaveCR][OnDelayReconnectTimer_Elapsed] Delay Timer hit");
            CreateClientPipe();
        }

        /// <summary>
        /// Uses the default name unless the registry value is non-empty. If the key is absent,
        /// GetValue returns null, the Length access throws, and the catch keeps the default.
        /// </summary>
        private string PipeName()
        {
            string pipeNameCR = "CR2_IP_SM";

            try
            {
                string newPipeName = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Crestron Electronics Inc.\CrestronRemote\", "CRSlave_IP_SM", "");
                if (newPipeName.Length > 0)
                {
                    pipeNameCR = newPipeName;
                }

            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[SlaveCR][PipeName]-Exception in CR PipeName err=" + ex.Message);
            }

            return pipeNameCR;
        }

        /// <summary>
        /// Reconnects immediately; if that attempt fails, the 30-second retry takes over.
        /// </summary>
        private void OnClientPipe_PipeClosed(object sender, EventArgs e)
        {
            DbgTrace.TraceError("[SlaveCR][OnClientPipe_PipeClosed]-On Client Pipe Closed", null);
            m_clientPipe.Close();
            m_clientPipe = null;
            CreateClientPipe();
        }


        /// <summary>
        /// Each received string is one JSON CRData message.
        /// </summary>
        private void OnClientPipe_DataReceived(object sender, PipeEventArgs e)
        {
            DbgTrace.TraceError("[SlaveCR][OnClientPipe_DataReceived]-Going to Read CR Data", null);
            ReadCRData(e.String);
        }


        /// <summary>
        /// The file list is newline-separated pairs of a relative path and a decimal size. Example:
        /// "a.txt\n12\nsub\\b.doc\n340\n" splits into five parts; pairs (a.txt, 12) and (sub\b.doc,
        /// 340) are used, and the trailing empty part is skipped because the loop stops before the
        /// last element. Earlier waiters are failed first. Entries outside the cache are dropped,
        /// so indices count accepted entries only.
        /// </summary>
        private void SetupDelayedObject(string fileList)
        {
            
            try
            {
                string[] fileListArray = fileList.Split('\n');

                ClearFileTCSs();
                List<DelayedDataObject.SelectedItem> items = new List<DelayedDataObject.SelectedItem>();
                List<TaskCompletionSource<bool>> tcs = new List<TaskCompletionSource<bool>>();

                for (int i = 0; i < fileListArray.Length - 1; i += 2)
                {
                    if (!IsInsideCacheDir(fileListArray[i]))
                    {
                        DbgTrace.TraceError("[SetupDelayedObject] - skipping entry outside cache directory: {0}", fileListArray[i]);
                        continue;
                    }

                    DelayedDataObject.SelectedItem newSelectedItem = new DelayedDataObject.SelectedItem();
                    newSelectedItem.FileName = fileListArray[i];

                    long fileSize = 0;
                    string fileString = fileListArray[i + 1];
                    // Accumulates decimal digits, taking each character as its offset from '0':
                    // "340" gives 3, then 34, then 340.
                    for(int idx = 0; idx < fileString.Length; ++idx)
                    {
                       var c = fileString[idx];
                        fileSize *= 10;
                        fileSize += c-'0';
                    }

                    DbgTrace.TraceVerbose("[SetupDelayedObject] - setting selecteditem: " + fileListArray[i] + " " + fileSize);
                    newSelectedItem.FileSize = fileSize;
                    // The write time is when the list arrived, set from the local clock.
                    newSelectedItem.WriteTime = DateTime.Now;

                    items.Add(newSelectedItem);
                    tcs.Add(new TaskCompletionSource<bool>());

                }

                fileReadyTCSs = tcs.ToArray();

                fileRequestFileList = items.ToArray();
                // TaskCompletionSource is a class, so this second ToArray holds the same waiter
                // instances as fileReadyTCSs. Completing one in OnRemoteFileReady is seen by the
                // data object. SendFileRequest and CleanupAfterPaste are handed over as its two
                // callbacks.
                m_DelayedDataObject = new DelayedDataObject(items.ToArray(), tcs.ToArray(), this.SendFileRequest, cacheDir, CleanupAfterPaste);
            }
            catch (Exception except)
            {
                DbgTrace.TraceError("[SetupDelayedObject] - error: {0}", except.Message);

                // On any failure all three are nulled together, and SetCBForDelayedRender then
                // stops before touching the clipboard.
                fileReadyTCSs = null;
                fileRequestFileList = null;
                m_DelayedDataObject = null;
            }
        }
        

        /// <summary>
        /// Called by the data object with FileRequestArgs, whose fileNum indexes
        /// fileRequestFileList. It sends the relative path in a FileRequest message and starts the
        /// watchdog. An out-of-range index or a different args type lands in the catch, which
        /// resets the index to 0 and stops the watchdog.
        /// </summary>
        private void SendFileRequest(object sender, EventArgs args)
        {

            try
            {
                int num = ((DelayedDataObject.FileRequestArgs)args).fileNum;

                String fileName = this.fileRequestFileList[num].FileName;
				numOfLoadingFile = num;

                DbgTrace.TraceAlways("[SendFileRequest] - requesting file from remote: " + fileName);

                CRData UcRData = new CRData();
                UcRData.MsgDic.Add("FileRequest", fileName);
                WriteData(UcRData);
                fileRenderTimeout.Start();
            }
            catch (Exception except)
            {
                DbgTrace.TraceError("[SlaveCR][SendFileRequest] - error: {0}", except.Message);
				numOfLoadingFile = 0;
                fileRenderTimeout?.Stop();
            }
     
        }

        /// <summary>
        /// Completes the waiter for the last requested file with true, then restarts the watchdog.
        /// Example: after a request for index 2, this completes fileReadyTCSs[2]; a second notice
        /// for the same file changes nothing, since TrySetResult succeeds only once.
        /// </summary>
        private void OnRemoteFileReady()
        {
            fileReadyTCSs[numOfLoadingFile]?.TrySetResult(true);
            fileRenderTimeout?.Stop();
            fileRenderTimeout?.Start();
        }


        /// <summary>
        /// Entries whose path ends with a backslash are directories, and they are created under the
        /// cache before the data object is built. CreateDirectory also makes missing parents and
        /// leaves existing ones as they are. Pairs are read the same way as in SetupDelayedObject.
        /// </summary>
        private void PrepareCacheFolders(string fileList)
        {
			try{
              DbgTrace.TraceAlways("[PrepareCacheFolders] - creating folders in clipboard cache directory");
              string[] fileListArray = fileList.Split('\n');
              for (int i = 0; i < fileListArray.Length - 1; i += 2)
              {
                  string filePathWithName = fileListArray[i];
                  if (filePathWithName.EndsWith("\\") && IsInsideCacheDir(filePathWithName))
                  {
                      Directory.CreateDirectory(cacheDir + filePathWithName);
                  }

              }
            }
			catch(Exception ex)
		    {

				DbgTrace.TraceAlways("Error: {0}", ex.Message);
		    }


        }

        /// <summary>
        /// Both paths are normalized, so ".." segments are resolved before the prefix comparison.
        /// Example: "..\\x.txt" resolves to the cache's parent and returns false, while
        /// "sub\\x.txt" returns true. Because cacheDir ends with a backslash, a sibling folder
        /// whose name merely starts with the cache name does not match. A path GetFullPath rejects
        /// throws and gives false.
        /// </summary>
        private bool IsInsideCacheDir(string relativePath)
        {
            try
            {
                string basePath = Path.GetFullPath(cacheDir);
                string fullPath = Path.GetFullPath(cacheDir + relativePath);
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs in a fixed order: folders, data object, clipboard on the UI thread, then a
        /// RestartObserver message. Invoke blocks until the UI thread has set the clipboard, so the
        /// message goes out only after the clipboard holds the delayed object.
        /// </summary>
        private void SetCBForDelayedRender(string fileList)
        {
            try
            {
                PrepareCacheFolders(fileList);

                DbgTrace.TraceAlways("[SetCBForDelayedRender] - trying to invoke the clipboard change from the main window");
                SetupDelayedObject(fileList);

                if (m_DelayedDataObject == null)
                {
                    DbgTrace.TraceError("[SetCBForDelayedRender] - unable to create DelayedDataObject, therefore will not request remote clipboard", null);
                    return;
                }

                Action act =
                   () =>
                   {
                       Clipboard.SetDataObject(m_DelayedDataObject);
                   };
                m_mainWindow.Invoke(act);

                CRData UcRData = new CRData();
                UcRData.MsgDic.Add("RestartObserver", "");
                WriteData(UcRData);
            }
            catch (Exception except)
            {
                DbgTrace.TraceAlways("[SetCBForDelayedRender] - error: {0}", except.Message);
            }
        }



        /// <summary>
        /// Clipboard calls need an STA thread, so a dedicated STA thread reads the clipboard and
        /// Join blocks the caller until it finishes. Text takes priority over a file drop list.
        /// Files are joined with a trailing comma, e.g. "a.txt,b.txt,". If neither format is
        /// present or the read fails, nothing is sent.
        /// </summary>
        private void SendClipboardDescription()
        {
            CRData UCPRData = null;
            try
            {

                Thread thread = new Thread(() =>
                {
                    try
                    {
                        if (Clipboard.ContainsText() == true)
                        {
                            UCPRData = new CRData();
                            String clipboardStr = Clipboard.GetText();
                            UCPRData.MsgDic.Add("CBPlainText", clipboardStr);
                        }
                        else if (Clipboard.ContainsFileDropList() == true)
                        {
                            String fileString = "";
                            var cbItemList = Clipboard.GetFileDropList();
                            foreach (var curNode in cbItemList)
                            {
                                fileString += curNode + ",";
                            }
                            UCPRData = new CRData();
                            UCPRData.MsgDic.Add("CBFileDrop", fileString);
                        }
                        else
                        {
                            DbgTrace.TraceAlways("[SendClipboardDescription] - Clipboard did not contain a valid format, could not send");
                        }
                    }
                    catch (Exception threadEx)
                    {
                        DbgTrace.TraceError("[SendClipboardDescription] - error: {0}", threadEx.Message);
                        UCPRData = null;
                    }
                });

                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                thread.Join();


            }
            catch (Exception except)
            {
                DbgTrace.TraceError("[SendClipboardDescription] - error: {0}", except.Message);

                UCPRData = null;
            }

            if (UCPRData != null)
            {
                WriteData(UCPRData);
            }
        }

        /// <summary>
        /// Restarts the watchdog only if it is already running, so a keep-alive outside a transfer
        /// does not start it.
        /// </summary>
        private void OnTransferStillActive()
        {
            if (fileRenderTimeout.Enabled)
            {
                fileRenderTimeout?.Stop();
                fileRenderTimeout?.Start();
            }
        }


        /// <summary>
        /// Stops the watchdog and fails every waiter; TrySetResult leaves waiters already completed
        /// with true unchanged.
        /// </summary>
        private void ClearFileTCSs()
        {
            try
            {
                fileRenderTimeout?.Stop();
                foreach (var TCS in fileReadyTCSs)
                {
                    TCS?.TrySetResult(false);
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("[ClearFileTCSs] - error: {0}", e.Message);

            }
        }

        /// <summary>
        /// Runs on a timer thread after 10 seconds without progress; it abandons all waiters and
        /// tells the remote the transfer ended.
        /// </summary>
        private void OnFileRenderTimeout(object sender, EventArgs args)
        {
            try
            {
                DbgTrace.TraceAlways("[OnFileRenderTimeout] - Remote stopped sending files, transfer ended");

                ClearFileTCSs();
                CRData UcRData = new CRData();
                UcRData.MsgDic.Add("FileRenderTimeout", "");
                WriteData(UcRData);
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("[OnFileRenderTimeout] - error: {0}", e.Message);
            }
        }


        /// <summary>
        /// Stops the watchdog, then brackets the clipboard change with PauseObserver and
        /// RestartObserver messages. The clipboard becomes a plain file drop list of the top-level
        /// files and folders in the cache, without recursion; if listing fails, the clipboard is
        /// cleared instead.
        /// </summary>
        private void CleanupAfterPaste(object sender, EventArgs args)
        {
            try
            {
                fileRenderTimeout?.Stop();
                CRData UcRData = new CRData();
                UcRData.MsgDic.Add("PauseObserver", "");
                WriteData(UcRData);
                StringCollection files = new StringCollection();

                try
                {
                    var cachedfiles = Directory.GetFileSystemEntries(cacheDir).ToArray();
                    foreach (var nextfile in cachedfiles)
                    {
                        files.Add(nextfile);
                    }
                }
                catch (Exception ex)
                {
                    DbgTrace.TraceError("[CleanupAfterPaste] - error in finding files in cache directory: {0}", ex.Message);
                    files = null;

                }

                try
                {
                    // Same STA-thread pattern as SendClipboardDescription, since setting the
                    // clipboard also needs STA.
                    Thread thread = new Thread(() =>
                       {
                      try
                      {
                          if (files != null)
                          {
                              Clipboard.SetFileDropList(files);
                          }
                          else
                          {
                            Clipboard.Clear();
                          }
                      }
                      catch (Exception threadEx)
                      {
                          DbgTrace.TraceError("[CleanupAfterPaste] - error: {0}", threadEx.Message);
                      }
                    });
    
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    thread.Join();
                }
                catch (Exception ex)
                {
                    DbgTrace.TraceError("[CleanupAfterPaste] - error: {0}", ex.Message);
                }
            
            
                UcRData = new CRData();
                UcRData.MsgDic.Add("RestartObserver", "");
                WriteData(UcRData);
    
            }
            catch (Exception except)
            {
                DbgTrace.TraceError("[CleanupAfterPaste] - error: {0}", except.Message);
            }

        }


        /// <summary>
        /// Every key in one message is handled, in dictionary enumeration order; an exception in
        /// any case skips the remaining keys.
        /// </summary>
        private void ReadCRData(string jsonText)
        {
            try
            {
                DbgTrace.TraceAlwaysJson("[SlaveCR][ReadCRData]-Receive Msg from Crestron Remote Server = [" + jsonText + "]");
                CR_SM_Data = JsonConvert.DeserializeObject<CRData>(jsonText);
                foreach (KeyValuePair<string, string> kvp in CR_SM_Data.MsgDic)
                {
                    switch (kvp.Key)
                    {
                        case "ClipboardDataRequest":
                            DbgTrace.TraceAlways("[ReadCRData] - got a request for clipboard data. sending");
                            SendClipboardDescription();
                            break;
                        case "RemoteFilesAvailable":
                            DbgTrace.TraceAlways("[ReadCRData] - remote files available for request");
                            SetCBForDelayedRender(kvp.Value);
                            break;
                        case "RemoteFileReady":
                            OnRemoteFileReady();
                            break;
                        case "ClearFileTCSs":
                            ClearFileTCSs();
                            break;
                        case "TransferStillActive":
                            OnTransferStillActive();
                            break;

                        // The value is a nested JSON object with string "Join" and "Value"
                        // entries; other keys are ignored. A missing "Join" leaves an empty
                        // string, and int.Parse then throws.
                        case "PDigitalJoin":
                            {
                                Dictionary<string, string> gDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(kvp.Value);
                                string join = string.Empty;
                                string val = string.Empty;

                                foreach (KeyValuePair<string, string> kvpg in gDict)
                                {
                                    if (kvpg.Key == "Join")
                                    {
                                        join = kvpg.Value;
                                    }
                                    else if (kvpg.Key == "Value")
                                    {
                                        val = kvpg.Value;
                                    }
                                }

                                DbgTrace.TraceAlways("[SlaveCR][ReadCRData]-From CR Server Digital={0}, value=[{1}]", join, val);
                                
                                // Int16.Parse rejects values outside -32768..32767, throwing into
                                // the outer catch.
                                m_ipcServer.OnDigitalSlave((Digital)int.Parse(join), Int16.Parse(val), SlaveType.CRSlave, null);
                                

                                break;
                            }
                        case "PSerialJoin":
                            {
                                Dictionary<string, string> gDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(kvp.Value);
                                string join = string.Empty;
                                string val = string.Empty;

                                foreach (KeyValuePair<string, string> kvpg in gDict)
                                {
                                    if (kvpg.Key == "Join")
                                    {
                                        join = kvpg.Value;
                                    }
                                    else if (kvpg.Key == "Value")
                                    {
                                        val = kvpg.Value;
                                    }
                                }

                                DbgTrace.TraceAlways("[SlaveCR][ReadCRData]-From CR Server Serial={0}, value=[{1}]", join, val);

                                // The serial value is passed on as received, possibly empty.
                                m_ipcServer.OnSerialSlave((Serial)int.Parse(join), val, SlaveType.CRSlave, null);

                                

                                break;
                            }
                        case "PAnalogJoin":
                            {
                                Dictionary<string, string> gDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(kvp.Value);
                                string join = string.Empty;
                                string val = string.Empty;

                                foreach (KeyValuePair<string, string> kvpg in gDict)
                                {
                                    if (kvpg.Key == "Join")
                                    {
                                        join = kvpg.Value;
                                    }
                                    else if (kvpg.Key == "Value")
                                    {
                                        val = kvpg.Value;
                                    }
                                }

                                DbgTrace.TraceAlways("[SlaveCR][ReadCRData]-From CR Server Analog={0}, value=[{1}]", join, val);

                                // Same nested format and Int16 range as the digital case.
                                m_ipcServer.OnAnalogSlave((Analog)int.Parse(join), Int16.Parse(val), SlaveType.CRSlave, null);

                                break;
                            }
                        case "ForwardMercuryBYODState":
                            {
                                // Only the exact lowercase "true" pulses the ON join; any other
                                // value, including "True", pulses the OFF join. Each pulse sends 1
                                // then 0.
                                if (kvp.Value == "true")
                                {                            
                                    DbgTrace.TraceAlways("[SlaveCR][ReadCRData]-From CR Server Forward Mercury BYOD State Digital={0}, value=[{1}]", Digital.MERCURY_BYOD_ON, 1);
                                    m_ipcServer.OnDigitalSlave(Digital.MERCURY_BYOD_ON, 1, SlaveType.CRSlave, null);
                                    m_ipcServer.OnDigitalSlave(Digital.MERCURY_BYOD_ON, 0, SlaveType.CRSlave, null);
                                }
                                else
                                {
                                    DbgTrace.TraceAlways("[SlaveCR][ReadCRData]-From CR Server Forward Mercury BYOD State Digital={0}, value=[{1}]", Digital.MERCURY_BYOD_OFF, 1);
                                    m_ipcServer.OnDigitalSlave(Digital.MERCURY_BYOD_OFF, 1, SlaveType.CRSlave, null);
                                    m_ipcServer.OnDigitalSlave(Digital.MERCURY_BYOD_OFF, 0, SlaveType.CRSlave, null);
                                }
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("[SlaveCR][ReadCRData]-Exception in ReadCRData, err={0}", ex.Message);
            }


        }

        /// <summary>
        /// If no pipe exists it makes one synchronous connect attempt; if that fails the message is
        /// dropped, not queued. The whole CRData is serialized as a single string.
        /// </summary>
        private void WriteData(CRData _UCPRData)
        {
            DbgTrace.TraceError("[SlaveCR][WriteRData]-Going to Send Data to CrestronRemote Server", null);
            try
            {

                if (m_clientPipe == null)
                {
                    DbgTrace.TraceError("[SlaveCR]-Pipe doesn't exist ,Will try to created it", null);
                    CreateClientPipe();

                    if (m_clientPipe == null)
                    {
                        DbgTrace.TraceError("[SlaveCR]-Unable to create Name Pipe", null);
                        return;
                    }

                }

                string output = JsonConvert.SerializeObject(_UCPRData);
                if (m_clientPipe != null)
                {
                    m_clientPipe.WriteString(output);
                }
                DbgTrace.TraceAlwaysJson("[SlaveCR]-IPC MSG =" + output);

            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("[SlaveCR]-Exception in WriteData, err={0}", ex.Message);
            }
        }


        /// <summary>
        /// Example: join 5 with value 1 adds MsgDic entry "DigitalJoin" holding the string
        /// {"Join":"5","Value":"1"}. The outgoing key lacks the P prefix that incoming join keys
        /// carry.
        /// </summary>
        public override void SendDigital(int iJoinOut, int iValue)
        {
            try

            {
                DbgTrace.TraceAlways("[SlaveCR][SendDigital]-Rec Digital for CR j={0} v={1} ", iJoinOut, iValue);
                lock (m_JoinContainerLock)
                {

                    CRData UcRData = new CRData();

                    Dictionary<string, string> gDict = new Dictionary<string, string>();
                    try
                    {

                        {
                            gDict.Add("Join", iJoinOut.ToString());
                            gDict.Add("Value", iValue.ToString());
                            UcRData.MsgDic.Add("DigitalJoin", JsonConvert.SerializeObject(gDict));
                        }

                        WriteData(UcRData);


                    }
                    catch (Exception ex)
                    {
                        DbgTrace.TraceError("[SlaveCR]-Exception in Slave CR SendDigital , err={0}", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[SlaveCR][SendDigital]-Exception in Slave CR SendDigital err=" + ex.Message);
            }

        }

        /// <summary>
        /// Same nested shape under "AnalogJoin", with the value sent as decimal text.
        /// </summary>
        public override void SendAnalog(int iJoinOut, int iValue)
        {
            try
            {
                DbgTrace.TraceAlways("[SlaveCR][SendAnalog]-Rec Analog for CR j={0} v={1} c" , iJoinOut, iValue);
                lock (m_JoinContainerLock)
                {

                    CRData UcRData = new CRData();

                    Dictionary<string, string> gDict = new Dictionary<string, string>();
                    try
                    {

                        {
                            gDict.Add("Join", iJoinOut.ToString());
                            gDict.Add("Value", iValue.ToString());
                            UcRData.MsgDic.Add("AnalogJoin", JsonConvert.SerializeObject(gDict));
                        }

                        WriteData(UcRData);


                    }
                    catch (Exception ex)
                    {
                        DbgTrace.TraceError("[SlaveCR]-Exception in Slave CR SendAnalog , err={0}", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[SlaveCR][SendAnalog]-Exception in Slave CR SendAnalog err=" + ex.Message);
            }

        }

        /// <summary>
        /// Same nested shape under "SerialJoin", with the string placed unchanged in "Value".
        /// </summary>
        public override void SendSerial(int iJoinOut, String str)
        {
            try
            {
                DbgTrace.TraceAlways("[SlaveCR][SendSerial]-Rec Serial for CR j={0} v={1} ", iJoinOut, str);
                lock (m_JoinContainerLock)
                {

                    CRData UcRData = new CRData();

                    Dictionary<string, string> gDict = new Dictionary<string, string>();
                    try
                    {

                        {
                            gDict.Add("Join", iJoinOut.ToString());
                            gDict.Add("Value", str);
                            UcRData.MsgDic.Add("SerialJoin", JsonConvert.SerializeObject(gDict));
                        }

                        WriteData(UcRData);


                    }
                    catch (Exception ex)
                    {
                        DbgTrace.TraceError("[SlaveCR]-Exception in Slave CR SendSerial , err={0}", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[SlaveCR][SendSerial]-Exception in Slave CR SendSerial err=" + ex.Message);
            }

        }

    }
}
