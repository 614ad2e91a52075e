using System;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Permissions;
using System.Text;
using System.Web;
using System.IO.Compression;
using System.Timers;

namespace Crestron.Net.Utils
{
    /// <summary>
    /// Sends and receives clipboard content as numbered packets through dispatchMessage. Each
    /// packet starts with its number and a newline. Number 0 is used only by SendMessage for
    /// standalone messages, and numbered transfers restart at 1.
    /// </summary>
    public class ClipBoardInterface : IDisposable
    {
        /// <summary>
        /// Compared against GetFileCollectionSize as MAXSIZE*1000000 bytes, so 4096 allows
        /// 4,096,000,000 bytes.
        /// </summary>
        private const long MAXSIZE = 4096; //max size of file collection in MB

        /// <summary>
        /// Counted in characters of the whole packet, including the number line and any Data tag.
        /// QueueChar flushes as soon as the length reaches this value.
        /// </summary>
        private const int MAX_PACKET_SIZE = 7500;

        /// <summary>
        /// FlushQueue suspends the sending thread after each packet whose number is a multiple of
        /// this (100, 200, ...), unless a file drop is running. KeepSendThreadAlive resumes it.
        /// </summary>
        public const int CHUNK_SIZE = 100; // should be percentable (i.e. chunks being sent are factors of CHUNK_SIZE, so  CHUNK_SIZE % chunk == 0)

        private readonly string cacheDir; // directory in temp that saved files will go to.  Users of class are responsible for clearing this folder
        // after clipboard is pasted on the remote side.  The pasting program should never need to access this directory

        public const string DUMMY_TAG = "Dummy";

        /// <summary>
        /// BeginRequestedFileSend writes this tag as a literal, so changing it here alone leaves
        /// that message unchanged.
        /// </summary>
        public const string MSG_BOX_TAG = "MsgBox";

        public const string START_TEXT_TAG = "PlainText";

        public const string START_FILE_TAG = "RequestedFile";

        public const string START_FILE_LIST_TAG = "FileList";

        public const string START_FILE_DROP = "FileDropFile";

        public const string WRITE_DATA_TAG = "Data";

        public const string END_FILE_TAG = "FileEnd";

        public const string CHUNK_RECEIVED_TAG = "ChunkReceived";

        public const string ABORT_RECEPTION_TAG = "AbortReception";

        public const string ABORT_SEND_TAG = "AbortSend";

        public const string FILE_REQUEST_TAG = "FileRequest";

        public const string MOVE_FILES_TAG = "CopyFiles";

        public const string FILEDROP_DONE_TAG = "FiledropDone";
        public const string FILEDROP_RECEIVED_TAG = "FiledropReceived";

        private string topLevelCBDir; // directory of files with full name of smallest directory (ie c:\Users\someone\ instead of c:\)

        private readonly HashSet<string> copiedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase); // relative names of files sent in the last file list

        /// <summary>
        /// While true, FlushQueue never suspends at chunk boundaries; the drop is guarded by
        /// fileSendTimeout instead.
        /// </summary>
        private bool InFileDrop; // boolean telling us whether this piece of the program is responsible for the file-drop process

        private StringBuilder queue;  // queue of messages to be passed to the dispatch method in streamutils
        /// <summary>
        /// Number of the packet being built in queue. It is reset to 1 for every full send and for
        /// every file of a file drop.
        /// </summary>
        private int packetCount;      // packet count 
        private ClipboardObserver observer; // default clipboard observer
        private readonly Action pauseObserver; // function for pausing observer
        private readonly Action startObserver; // function  for resuming observer  

        public Action<string> HandleRemoteFileList; // action that will send remote file list to client for file requests
        public Action FileReady; // tells file request object that a new file has arrived
        public Action FileTransferStillActive;//tells file request object that file transfer is still ongoing (so don't clear the object)
        public Action ClearServerTCSs; // clears server's responses, saves clipboard
        public Action<bool> KillProgram;  // ends program.

        AnimatedCMDLoadingBuddy progressPrinter; // class that writes to console while other parts of program execute

        AsyncReceiver asyncReceiver; // asynchronous receiver -- must be accessed asynchronously from main thread
        Thread asyncCBSender;        // asynchronous sender thread

        EventHandler dispatchMessage; // inherited dispatcher function from streamutils
        DelayedDataObject delayedDataObject; // object containing the delayed render procedure for the os to use
        /// <summary>
        /// Indexed by the same fileNum as remoteFileList; currentLoadingFile picks the entry that
        /// CompleteRequestedFileLoad completes.
        /// </summary>
        TaskCompletionSource<bool>[] fileReadyTCSs = null; // array of TCSs that tell whether a file has been downloaded and copied --- should have the same length as fileList
        DelayedDataObject.SelectedItem[] remoteFileList; // null on the server, but on a client program this contains a listing of all files on the remote clipboard

        /// <summary>
        /// Set by SendFileRequest before the request goes out, so the next completed load is
        /// credited to that file.
        /// </summary>
        int currentLoadingFile;
        /// <summary>
        /// file newly read --- files received and written to files after this will be considered updates
        /// </summary>
        DateTime lastCopy;

        /// <summary>
        /// One-shot, 5 s. Every completed file restarts it, and expiry aborts the reception and
        /// clears the clipboard.
        /// </summary>
        System.Timers.Timer fileRenderTimeout; // timer that determines if the paste process has been stopped
        System.Timers.Timer fileSendTimeout; // timer that determines whether a file send request has been abandoned by the target







        /// <summary>
        /// Close resources associated with programs.
        /// </summary>
        public void Dispose()
        {
            // The send thread is stopped before the receiver is disposed.
            KillSendThreadIfActive();




            asyncReceiver?.Dispose();
        }

        //kills send thread if it is active

        public void KillSendThreadIfActive()
        {
            try
            {
                if (this.asyncCBSender != null)
                {
                    // Resumed first because Abort on a suspended thread throws
                    // ThreadStateException. Only a thread that then reports exactly Running is
                    // aborted; any error is only traced.
                    if (asyncCBSender.ThreadState == ThreadState.Suspended)
                    {
                        asyncCBSender.Resume();
                    }
                    if (asyncCBSender.ThreadState == ThreadState.Running)
                    {
                        asyncCBSender.Abort();
                    }
                }
            }
            catch(Exception ex)
            {
                DbgTrace.TraceAlways("[KillSendThreadIfActive] - error: {0}", ex.Message);
            }



        }


        public ClipBoardInterface(string cacheDir,  EventHandler
            dispatchMessage, ClipboardObserver observer)
        {
            
            this.cacheDir = cacheDir; // directory of cached files

            this.asyncReceiver = new AsyncReceiver(cacheDir, this);

            this.dispatchMessage = dispatchMessage;

            this.queue = new StringBuilder();  // queue of messages to be passed to the dispatch method in streamutils
            // packet count and file named contained in class AsyncReceiver

            this.observer = observer;

            // Wrapped as delegates so they can be run through observer.Invoke on the observer's
            // own thread.
            this.pauseObserver = () =>
            {
                observer.PauseObserver();
            };
            this.startObserver = () =>
            {
                observer.ResumeObserver();
            };


            // One-shot: it fires once, 5000 ms after the last Start, and is re-armed only by file
            // requests and completed loads.
            this.fileRenderTimeout = new System.Timers.Timer();
            fileRenderTimeout.AutoReset = false;
            fileRenderTimeout.Enabled = false;
            fileRenderTimeout.Interval = 5000;
            fileRenderTimeout.Elapsed += OnFileRenderTimeout;

            this.fileSendTimeout = null; // should not initialize this until send is completed
        }

        /// <summary>
        /// gets total byte size of all elements of a a string collection, including the contents of directories
        /// </summary>
        /// <param name="files">string collection containing set of files</param>
        /// <param name="fromRecursive">true when called recursively --- do not provide initial value</param>
        /// <returns>total size in bytes of the files and subfiles</returns>
        public static long GetFileCollectionSize(string[] files, bool fromRecursive = false)
        {
            // Files add their length and directories recurse through all their entries. Each level
            // has its own catch, so an unreadable subdirectory counts as 0 while the rest is still
            // summed. An error at the top returns 0 for the whole collection.
            try
            {
                if (!fromRecursive)
                {
                    DbgTrace.TraceAlways("[GetFileCollectionSize] - determining the size occupied by copied files");
                }
                long size = 0;
                foreach(string file in files)
                {
                    if(File.Exists(file))
                    {
                        FileInfo f = new FileInfo(file);
                        size += f.Length;
                    }
                    if(Directory.Exists(file))
                    {
                        size += GetFileCollectionSize(Directory.GetFileSystemEntries(file), true);
                    }
                }

                return size;

            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[GetFileCollectionSize] - error:  {0}  returning zero", ex.Message);
                return 0;
            }
        }


        /// <summary>
        /// makes a collection of folders in the clipboard cache directory that will replicate the file setup being passed to the client
        /// </summary>
        /// <param name="fileList">file list being copied</param>

        public void PrepareCacheFolders(string fileList)
        {
            try
            {
                DbgTrace.TraceAlways("[PrepareCacheFolders] - creating folders in clipboard cache directory");
                // fileList holds name/size line pairs; folder names end in '\' and have an empty
                // size line. Stopping at Length - 1 skips the empty piece after the final newline.
                // For example, "a\\n\na\b.txt\n12\n" splits into 5 pieces, and only indices 0 and
                // 2 are visited.
                string[] split = fileList.Split('\n');

                for (int i = 0; i < split.Length - 1; i += 2)
                {
                    string fileName = split[i];
                    if (fileName.EndsWith("\\"))
                    {
                        // The full path is normalised first, so names that climb out with ".." are
                        // skipped instead of creating folders elsewhere.
                        if (!IsInsideDirectory(cacheDir, cacheDir + fileName))
                        {
                            DbgTrace.TraceError("[PrepareCacheFolders] - folder lies outside the cache directory, skipping: {0}", fileName);
                            continue;
                        }
                        Directory.CreateDirectory(cacheDir + fileName);
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[PrepareCacheFolders] - Error: {0}", ex.Message);
                // Clear the cache dir
                asyncReceiver?.ClearCacheDir();
                // Rethrown after clearing the cache, so SetCBDelayedRender stops before any
                // delayed object is built.
                throw ex;
            }
        }

        /// <summary>
        /// sets a delayed render object on the client side (call after key press)
        /// </summary>
        /// <param name="fileList"> list from server containing all files on CB and file sizes.  Used to set up progress bars for copying</param>
        public void SetCBDelayedRender(string fileList)
        {
            try
            {


                PrepareCacheFolders(fileList);
                DbgTrace.TraceAlways("[SetCBDelayedRender] - Creating and Placing delayed render object on the clipboard");
                // Paused before the clipboard is set and resumed after, so placing our own object
                // does not raise CBChanged and get sent back to the remote. observer.Invoke runs
                // each step on the observer's thread.
                observer.Invoke(this.pauseObserver);
                SetupDelayedObject(fileList);
                if (this.delayedDataObject == null)
                {
                    DbgTrace.TraceError("[SetCBDelayedRender] - could not make delayed object, therefore cannot send remote clipboard request");
                    return;
                }

                Action SafeSet = () => {
                    // Has its own try so that a failing clipboard call is traced without skipping
                    // the resume that follows.
                    try
                    {
                        Clipboard.SetDataObject(delayedDataObject);
                    }
                    catch(Exception ex)
                    {
                        DbgTrace.TraceAlways("[SetCBDelayedRender] - error in safeset delegate: {0}", ex.Message);
                    }
                };
                observer.Invoke(SafeSet);
                observer.Invoke(this.startObserver);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[SetCBDelayedRender] - error: {0}", ex.Message);
            }
            
        }



        /// <summary>
        /// sets up the TCSs and object implementing the IDataObject interface for
        /// placement on the clipboard
        /// </summary>
        /// <param name="fileList">string holding the output of the receive file list</param>
        private void SetupDelayedObject(string fileList)
        {
            try
            {
                DbgTrace.TraceAlways("[SetupDelayedObject] - creating delayed object for placement on clipboard");
                string[] split = fileList.Split('\n'); // each file is followed by a new line in fileList, and the server removes the first partition (the tag) on the client side

                // Outstanding waits from an earlier paste are completed, or handed to the server,
                // before the arrays are replaced.
                ClearFileReadyTCSs();
                // initialize lists of objects we are generating
                List<DelayedDataObject.SelectedItem> items = new List<DelayedDataObject.SelectedItem>();
                List<TaskCompletionSource<bool>> fileReadyTCSList = new List<TaskCompletionSource<bool>>();

                // Same pair layout as PrepareCacheFolders. One item and one TCS are added per
                // pair, so both arrays share indices.
                for (int i = 0; i < split.Length - 1; i += 2)
                {
                    DelayedDataObject.SelectedItem newItem = new DelayedDataObject.SelectedItem();
                    newItem.FileName = split[i];
                    long totalSize = 0;
                    string sizeString = split[i + 1];
                    foreach (var character in sizeString)
                    {
                        // note strings from a  unicode source will break this, but internal structure of a send from the server
                        // is only supposed to have 1-byte characters --- converting to  unicode would break this as well, as
                        // the smallest we can receive is a 1 byte char 
                        totalSize *= 10;
                        // Decimal digits are accumulated by hand, e.g. "1234" gives 1234. An empty
                        // size line (a folder) gives 0, and non-digit characters yield a wrong
                        // size without any exception.
                        totalSize += (character - '0');
                    }
                    newItem.FileSize = totalSize;
                    // This is the listing time, not the remote file's write time.
                    newItem.WriteTime = DateTime.Now;

                    items.Add(newItem);

                    fileReadyTCSList.Add(new TaskCompletionSource<bool>());
                }

                this.fileReadyTCSs = fileReadyTCSList.ToArray();
                this.remoteFileList = items.ToArray();

                // The object calls SendFileRequest when a file must be rendered and
                // CleanupAfterPaste when pasting finishes.
                this.delayedDataObject = new DelayedDataObject(items.ToArray(), fileReadyTCSList.ToArray(), new EventHandler(this.SendFileRequest), this.cacheDir, new EventHandler(this.CleanupAfterPaste));

            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[SetupDelayedObject] - error: {0}", ex.Message);
                this.fileReadyTCSs = null;
            }
        }

        /// <summary>
        /// sends a flag to the TCS of the file currently being loaded that tells it the data that it corresponds to is ready
        /// </summary>
        public void CompleteRequestedFileLoad()
        {

            try
            {
                DbgTrace.TraceVerbose("[NotifyTCSOfFile] - informing delayed clipboard object that file {0} is ready", currentLoadingFile);


                // Restarted so that the 5 s window counts from this file's arrival and covers the
                // gap until the next request.
                fileRenderTimeout.Stop();
                fileRenderTimeout.Start();



                // SetResult throws if this entry was already completed, e.g. by
                // ClearFileReadyTCSs; the catch only traces it.
                fileReadyTCSs[currentLoadingFile].SetResult(true);

               

            }
            catch(Exception ex)
            {
                DbgTrace.TraceError("[NotifyTCSOfFile] - error: {0}", ex.Message);
            }
        }

        /// <summary>
        /// adds data to CB
        /// </summary>
        /// <param name="data"> data to be added to the CB</param>
        public void HandleCBPacket(string data)
        {
            if (this.asyncReceiver == null)
            {
                DbgTrace.TraceError("[HandleCBPacket] - receiver is null");
                return; 
            }
            asyncReceiver.ReceivePacket(data);
        }

        /// <summary>
        /// puts plaintext on the clipboard
        /// </summary>
        /// <param name="text">text to be put on the clipboard</param>
        public void SetCBText(string text)
        {
            try
            {
                DbgTrace.TraceAlways("[SetCBText] - setting clipboard text");
                DbgTrace.TraceVerbose("[SetCBText] - text: {0}", text);
                // Clipboard calls need an STA thread, so a dedicated one is started and joined,
                // which makes the call synchronous for the caller.
                Thread task = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        Clipboard.SetText(text);
                    }
                    catch (Exception threadEx)
                    {
                        DbgTrace.TraceError("[setCBText] - error: {0}", threadEx.Message);
                    }
                }));

                // Paused around the write so that setting our own text does not raise CBChanged.
                observer.Invoke(this.pauseObserver);
                task.SetApartmentState(ApartmentState.STA);
                task.Start();
                task.Join();
                observer.Invoke(this.startObserver);
            }catch(Exception ex)
            {
                DbgTrace.TraceError("[setCBText] - error: {0}", ex.Message);
            }
        }

        /// <summary>
        /// clears CB -- useful to tie into a message that could be passed to 
        /// operator to clear CB, in case non-text data has been on the CB before
        /// </summary>
        public void ClearCB()
        {
            try
            {
                Thread task = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        Clipboard.Clear();
                    }
                    catch (Exception threadEx)
                    {
                        DbgTrace.TraceAlways("[ClearCB] - error: {0}", threadEx.Message);
                    }
                }));

                observer.Invoke(this.pauseObserver);
                task.SetApartmentState(ApartmentState.STA);
                task.Start();
                task.Join();
                observer.Invoke(this.startObserver);
            }catch(Exception ex)
            {
                DbgTrace.TraceAlways("[ClearCB] - error: {0}", ex.Message);
            }
        }

        /// <summary>
        /// resets the file render tiemout
        /// </summary>
        public void ResetFileRenderTimeout()
        {
            try
            {
                fileRenderTimeout.Stop();
                fileRenderTimeout.Start();
            }
            catch(Exception ex)
            {
                DbgTrace.TraceAlways("[ResetFileRenderTimeout] - error: {0}", ex.Message);
            }
        }


        /// <summary>
        /// notifies us that plain text is finished, so the file request timeout can be turned off if necessary
        /// </summary>
        public void TextReady()
        {
            // Plain text needs no file rendering, so a pending render timeout must not abort it.
            this.fileRenderTimeout?.Stop();
        }

        /// <summary>
        /// callback cleaning up after all files have been pasted, clearing
        /// CB and putting cache files on CB to ensure that the os cannot keep
        /// calling the file handling delegate, sending useless file requests
        /// </summary>
        /// <param name="sender"> extraneous</param>
        /// <param name="args">extraneous</param>
        void CleanupAfterPaste(object sender, EventArgs args)
        {
            try
            {
                fileRenderTimeout.Stop();
                // Replacing the delayed object with a real drop list of the top-level cache
                // entries stops the OS from asking for files again.
                StringCollection files = new StringCollection();
                foreach (string stringEntry in Directory.GetFileSystemEntries(cacheDir).ToArray())
                {
                    files.Add(stringEntry);
                }

                observer.Invoke(this.pauseObserver);
                Exception threadEx = null;
                Thread task = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        Clipboard.SetFileDropList(files);
                    }
                    catch (Exception ex)
                    {
                        threadEx = ex;
                    }
                }));
                task.SetApartmentState(ApartmentState.STA);
                task.Start();
                task.Join();
                observer.Invoke(this.startObserver);
                if (threadEx != null)
                {
                    throw threadEx;
                }
            }
            catch(Exception ex)
            {
                DbgTrace.TraceAlways("[CleanupAfterPaste] - error: {0}", ex.Message);
                // If the drop list cannot be set, the clipboard is cleared so the delayed object
                // cannot keep asking.
                ClearCB();
            }
            
        }



        /// <summary>
        /// called if the remote stops sending, or paste otherwise becomes inadvertently stopped
        /// </summary>
        /// <param name="sender"> extraneous</param>
        /// <param name="args"> extraneous</param>
        public void OnFileRenderTimeout(object sender, EventArgs args)
        {
            try
            {
                DbgTrace.TraceAlways("[OnFileRenderTimeout] - Remote stopped sending files, transfer ended");
                // Runs on a timer pool thread, not on the observer's thread.
                this.AbortReception(); // aborts reception, clears CB
            }
            catch(Exception ex)
            {
                DbgTrace.TraceAlways("[OnFileRenderTimeout] - error: {0}", ex.Message);
            }
        }

        /// <summary>
        /// clears  TCS array -- should happen on paste
        /// </summary>
        private void ClearFileReadyTCSs()
        {
            try
            {
                fileRenderTimeout?.Stop(); // clear the timeout if it exists
                // When the server has set ClearServerTCSs, it handles the clearing and the local
                // TCSs are left untouched.
                if (this.ClearServerTCSs != null)
                {
                    this.ClearServerTCSs(); // server swaps out TCSCache
                    return;
                }
                DbgTrace.TraceAlways("[ClearFileReadyTCSs] - clearing delayed render TCSs so loading bar can go away");
                // this condition holds when the client does an initiated paste
                if (fileReadyTCSs != null)
                {
                    foreach (var task in fileReadyTCSs)
                    {
                        // TrySetResult(false) releases anything waiting on a render with a failure
                        // result and ignores entries that are already completed.
                        task?.TrySetResult(false);
                    }

                }
            }
            catch(Exception ex)
            {
                DbgTrace.TraceAlways("[ClearFileReadyTCSs] - error: {0}", ex.Message);
            }
        }

        /// <summary>
        /// aborts the local reception: clears pending file requests, the clipboard and the receiver
        /// </summary>
        public void AbortReception()
        {
            // Waits are released before the clipboard is cleared and the receiver reset.
            ClearFileReadyTCSs();
            ClearCB();
            this.asyncReceiver.Clear();
        }

        /// <summary>
        /// ends clipsend process
        /// </summary>
        public void AbortSend()
        {
            try
            {
                if (this.asyncCBSender != null)
                {
                    if (this.asyncCBSender.ThreadState == ThreadState.Running || this.asyncCBSender.ThreadState == ThreadState.Suspended)
                    {
                        DbgTrace.TraceAlways("[AbortSend] - attempting to abort sending process");
                        // Resumes a suspended thread first, since Abort would throw on it, and
                        // restarts fileSendTimeout if it is running.
                        KeepSendThreadAlive(); // restarts thread if it's sleeping
                        this.asyncCBSender.Abort();  // aborts sending process
                        this.queue?.Clear();
                        // The queue is left empty; PrepareForFullSend writes the "1\n" header
                        // again before the next send.
                        this.packetCount = 1; // reset packet count

                    }

                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[AbortSend] - error: {0}", ex.Message);
            }

        }

        public void SendChunkReceivedConfirmation()
        {
            // Goes out as a packet-0 message, outside the numbered sequence.
            SendMessage(ClipBoardInterface.CHUNK_RECEIVED_TAG + "\n");
        }

        /// <summary>
        /// prepares queue and packet for sending --- clears if necessary
        /// </summary>
        private void PrepareForFullSend()
        {
            if (observer == null)
            {
                DbgTrace.TraceAlways("[PrepareForFullSend] - observer is null");
            }
           
            // A send that is still running or suspended is aborted so two threads never share
            // queue and packetCount.
            if(this.asyncCBSender != null)
            {
                if(this.asyncCBSender.ThreadState == ThreadState.Running || this.asyncCBSender.ThreadState == ThreadState.Suspended)
                {
                    this.AbortSend();
                }
            }

            if(this.queue == null)
            {
                DbgTrace.TraceAlways("[PrepareForFullSend] - queue is null, making a new one");
                this.queue = new StringBuilder();
            }
            this.queue.Clear();
            this.packetCount = 1;
            // Every numbered send starts with "1\n" in the queue.
            this.queue.Append(this.packetCount.ToString());
            this.queue.Append('\n');
        }






        /// <summary>
        /// sends a standalone string through the port to the remote device, then clears its packet associations
        /// </summary>
        /// <param name="text">text to be copied on the pasting device</param>
        public void BeginPlaintextSend(string text)
        {
            try
            {
                this.PrepareForFullSend(); // creates/clears cbsender and its queue 
            }
            catch(Exception ex)
            {
                DbgTrace.TraceAlways("[BeginPlaintextSend] - send preparation procedure failed, not sending: {0}", ex.Message);
                return;
            }

            try
            {
                // For "hi" the packets are "1\nPlainText\n", then "2\nData\nhi", then
                // "3\nFileEnd\n". Text longer than one packet continues in further Data packets.
                asyncCBSender = new Thread(new ThreadStart(() => {
                    SendFileStart(START_TEXT_TAG);
                    QueueString(text);
                    SendEndFile();

                }));

                asyncCBSender.Start();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("[BeginPlaintextSend] - error: {0}", ex.Message);
            }
              
        }


        public void BeginFileListSend(string[] files)
        {
            try
            {
                if (files == null)
                {
                    DbgTrace.TraceAlways("[BeginFileListSend] - error: passed null array of files");
                    return;
                }

                // A collection whose size cannot be read counts as 0 and passes this check.
                if(GetFileCollectionSize(files) > MAXSIZE*1000000)
                {
                    DbgTrace.TraceError("[SendFilesAvailable] - File Collection is larger than maximum size of {0}MB", MAXSIZE);
                    return;
                }


                // An empty array throws here and is traced by the outer catch. The prefix keeps
                // its trailing backslash, e.g. "C:\Users\x\a.txt" gives "C:\Users\x\". Names
                // requested later are appended to it.
                string first = files[0];// determines the directory of the first file --- all others will be relative to this so 
                // that the path is not sent forward as well
                topLevelCBDir = first.Substring(0, first.LastIndexOf('\\') + 1);

                try
                {
                    this.PrepareForFullSend();
                    // Files written after this moment are refused by BeginRequestedFileSend.
                    this.lastCopy = DateTime.Now;
                    lock (copiedNames) { copiedNames.Clear(); }
                }
                catch(Exception ex)
                {
                    DbgTrace.TraceAlways("[BeginFileListSend] - send preparation procedure failed, not sending: {0}", ex.Message);
                    return;
                }
                


                DbgTrace.TraceAlways("[BeginFileListSend] - sending a list of files");
                asyncCBSender = new Thread(new ThreadStart(() => {
                    try
                    {
                        this.SendFileStart(START_FILE_LIST_TAG);
                        // Each file becomes "name\nsize\n" and each folder "name\" followed by an
                        // empty line. This is the pair layout that PrepareCacheFolders and
                        // SetupDelayedObject parse.
                        foreach (string file in files)
                        {
                            if (Directory.Exists(file))
                            {
                                DbgTrace.TraceVerbose("[BeginFileListSend] - including directory in list: {0}", file);
                                // Top-level entries carry no path prefix; nested entries are
                                // relative to the parent of the copied entry.
                                SendDirectoryInList(file, "");
                            }
                            else if (File.Exists(file))
                            {
                                DbgTrace.TraceVerbose("[BeginFileListSend] - including file in list: {0}", file);
                                SendFileNameInList(file, "");
                            }
                            else
                            {
                                DbgTrace.TraceError("[BeginFileListSend] - could not identify file: {0}", file);
                            }

                        }
                        SendEndFile();
                    }
                    catch(Exception ex)
                    {
                        DbgTrace.TraceAlways("[BeginFileListSend] - error: {0}", ex.Message);
                    }
                    
                }));

                asyncCBSender.Start();
            }catch(Exception ex)
            {
                DbgTrace.TraceAlways("[BeginFileListSend] - error: {0}", ex.Message);
            }
            
        }



        /// <summary>
        /// recursively navigates down a given directory and sends all files and directories it contains,
        /// removing the portions of the path above and including the top level directory
        /// </summary>
        /// <param name="dir">current directory of the recursive cycle</param>
        /// <param name="relativePath">concatenated string of relative directories to this path</param>
        private void SendDirectoryInList(string dir, string relativePath)
        {
            if (Directory.Exists(dir))
            {
                // The last path segment names the folder. Its entry is queued before its files and
                // subfolders, so the receiver can create folders before writing into them.
                string[] dSplit = dir.Split('\\');
                string dName = dSplit.Last() + "\\";
                SendFolderNameInList(relativePath + dName);

                foreach(string fileName in Directory.GetFiles(dir))
                {
                    SendFileNameInList(fileName, relativePath + dName);
                }

                foreach(string subDir in Directory.GetDirectories(dir))
                {
                    SendDirectoryInList(subDir, relativePath + dName);
                }
            }
        }


        private void SendFileNameInList(string filePath, string relativePath)
        {
            string fullName = relativePath;
            string[] fSplit = filePath.Split('\\');
            fullName += fSplit.Last();
            FileInfo f = new FileInfo(filePath);

            lock (copiedNames) { copiedNames.Add(fullName); }
            QueueString(fullName + "\n" + f.Length + "\n");
        }

        private void SendFolderNameInList(string name)
        {
            QueueString(name + "\n\n");
        }




        public void BeginRequestedFileSend(string fileName)
        {
            try
            {
                this.PrepareForFullSend();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[BeginRequestedFileSend] - send preparation procedure failed, not sending: {0}", ex.Message);
                return;
            }

            try
            {
                bool listed;
                lock (copiedNames) { listed = copiedNames.Contains(fileName); }
                if (!listed)
                {
                    DbgTrace.TraceError("[BeginRequestedFileSend] - requested file was not in the copied list, not sending: {0}", fileName);
                    return;
                }
                if (!IsInsideDirectory(topLevelCBDir, topLevelCBDir + fileName))
                {
                    DbgTrace.TraceError("[BeginRequestedFileSend] - requested file lies outside the copied directory, not sending: {0}", fileName);
                    return;
                }
                FileInfo f = new FileInfo(topLevelCBDir + fileName);
                // Compare returns 1 only when the write time is later than lastCopy. The remote is
                // told to abort before the message box text is sent.
                if (DateTime.Compare(f.LastWriteTime, this.lastCopy) == 1)
                {
                    DbgTrace.TraceAlways("[BeginRequestedFileSend] - the file \"{0}\" was modified since the time it was copied. Cancelling send to avoid file corruption", fileName);
                    this.SendMessage(ABORT_RECEPTION_TAG);
                    this.SendMessage("MsgBox\nCanceling transfer: a file was modified after it was copied");
                    return;

                }
            }catch(Exception ex)
            {
                DbgTrace.TraceAlways("[BeginRequestedFileSend] - error while verifying file write time: {0}", ex.Message);
                return;
            }
            


            try
            {
                asyncCBSender = new Thread(new ThreadStart(() => { SendRequestedFile(fileName); }));
                asyncCBSender.Start();
            }
            catch(Exception ex)
            {
                DbgTrace.TraceAlways("[BeginRequestedFIleSend] - error: {0}", ex.Message);
            }
           
        }

        /// <summary>
        /// determines whether a path resolves to a location inside the given base directory
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            // Both paths are made absolute, which resolves ".." segments. The separator appended
            // to the base keeps "C:\cache" from matching "C:\cacheOther\x". Empty input stands for
            // the current directory, and the comparison ignores case.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private void SendRequestedFile(string relativePath) 
        {
            try
            {
                // Every 500 ms, KeepSendThreadAlive resumes this thread if FlushQueue suspended it
                // at a chunk boundary. A requested file therefore waits at most about that long
                // per chunk.
                System.Timers.Timer alwaysOn = new System.Timers.Timer();
                alwaysOn.AutoReset = true;
                alwaysOn.Interval = 500;
                alwaysOn.Elapsed += KeepSendThreadAlive;
                alwaysOn.Start();

                FileStream f = File.OpenRead(topLevelCBDir + relativePath);
                SendFileStart(START_FILE_TAG + "\n" + relativePath);

                int b = f.ReadByte();
                while (b != -1)
                {
                    // Each byte becomes one char with the same value (0-255), so the receiver must
                    // read the characters back as bytes, not as text.
                    char c = (char)b;
                    QueueChar(c);
                    b = f.ReadByte();
                }
                SendEndFile();
                f.Close();

                alwaysOn.Stop();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("[SendRequestedFile] - Error: {0}", ex.Message);
                DbgTrace.TraceError("[SendRequestedFile] - Aborting transfer");
                AbortSend();
            }
            

        }

        /// <summary>
        /// wakes the client sending thread up if it's been separated by a callback that was initialized
        /// </summary>
        public void KeepSendThreadAlive(object sender = null, EventArgs args = null)
        {
            try
            {

                if (this.asyncCBSender != null && this.asyncCBSender.ThreadState == ThreadState.Suspended)
                {
                    this.asyncCBSender.Resume();
                }


                // Only an enabled timer is restarted, so each wake during a file drop pushes its 2
                // s deadline back.
                if (this.fileSendTimeout != null && this.fileSendTimeout.Enabled)
                {
                    this.fileSendTimeout.Stop();
                    this.fileSendTimeout.Start();
                }
            }
            catch (System.Threading.ThreadStateException)
            {
                // send process is finished, discarding timer signal
            }
            catch(Exception ex)
            {
                DbgTrace.TraceAlways("[WakeSendThread] - error: {0}", ex.Message);
            }
            
        }


        /// <summary>
        /// same process as SendToClip
        /// </summary>
        /// <param name="source">file or folder to be sent</param>
        /// <param name="targetDir">target directory on the CR machine where fileDrop will send files</param>
        public void BeginFileDropSend(string source, string targetDir)
        {
            try
            {
                DbgTrace.TraceAlways("[BeginFileDropSend] - Preparing to send");
                Console.WriteLine();
                Console.WriteLine("[CRFileDrop] - Preparing to send...");
                this.PrepareForFullSend();
            }
            catch (Exception ex)
            {
                Console.WriteLine("[CRFileDrop] - Send preparation procedure failed, not sending");
                DbgTrace.TraceAlways("[BeginRequestedFileSend] - send preparation procedure failed, not sending: {0}", ex.Message);
                return;
            }

            try
            {
                DbgTrace.TraceAlways("[BeginFileDropSend] - preparations complete, beginning send");
                // determining files
                InFileDrop = true;

                // allows us to timeout a send if it is abandoned by the target -- no other responses will occur after a successful send
                this.fileSendTimeout = new System.Timers.Timer(); // only make one for inFileDrops to ensure that the counter isn't reset by a plaintext send
                // One-shot, 2000 ms, started before the send thread. Unless it is restarted
                // through KeepSendThreadAlive, it ends the program as failed.
                this.fileSendTimeout.Interval = 2000;
                this.fileSendTimeout.AutoReset = false;
                this.fileSendTimeout.Elapsed += OnFileDropTimeout;
                this.fileSendTimeout.Enabled = false;

                StringCollection allFiles = new StringCollection();
                string topLevelDir = ""; // directory containing all files sent
                // FindAllFiles either adds at least the source itself or throws, so tot below is
                // never zero.
                FindAllFiles(source, ref allFiles, ref topLevelDir);

                fileSendTimeout.Start();

                asyncCBSender = new Thread(new ThreadStart(() => {
                    try
                    {
                        int cur = 0;
                        int tot = allFiles.Count;
                        this.progressPrinter = new AnimatedCMDLoadingBuddy(10, "[CRFileDrop] - Sending");
                        progressPrinter.StartLoadingBar();

                        foreach (string file in allFiles)
                        {
                            DbgTrace.TraceVerbose("[BeginFileDropSend] - beginning send for: " + file);
                            cur++;
                            SendFileDropFile(file, topLevelDir);
                            // Scales progress to 0..10, e.g. 3 of 7 files gives 30 / 7 = 4.
                            progressPrinter.WriteLoadingBar(cur * 10 / tot);
                        }
                        Console.Write("\n[CRFileDrop] - remote processing... ");
                        progressPrinter.StartWheel();

                        // Sent as a packet-0 message carrying targetDir, and only after every file
                        // has been sent.
                        SendMessage(MOVE_FILES_TAG + '\n' + targetDir);
                        this.InFileDrop = false;
                    }
                    catch(Exception ex)
                    {
                        try
                        {
                            this.progressPrinter?.StopWheel();
                        }
                        catch { }
                        DbgTrace.TraceAlways("[BeginFileDropSend] - error: {0}", ex.Message);
                        Console.WriteLine("[CRFileDrop] - error: {0}", ex.Message);
                        this.TryKillProgram(false);
                    }
                   

                }));

                asyncCBSender.Start();
            }catch(Exception ex)
            {
                try
                {
                    this.progressPrinter?.StopWheel();
                }
                catch { }
                DbgTrace.TraceAlways("[BeginFileDropSend] - error: {0}", ex.Message);
                Console.WriteLine("[CRFileDrop] - error: {0}", ex.Message);
                this.TryKillProgram(false);
            }


        }

        /// <summary>
        /// sends a single file or folder as part of a filedrop process --- relativepath is included, to
        /// construct the part of the directory snipped in the string topLevelDir
        /// </summary>
        /// <param name="relativePath"></param>
        /// <param name="topLevelDir"></param>
        private void SendFileDropFile(string relativePath, string topLevelDir)
        {

            try
            {
                // Each file restarts numbering at 1, so every file of the drop forms its own
                // sequence.
                queue.Clear();
                packetCount = 1;
                queue.Append(packetCount.ToString());
                queue.Append('\n');



                SendFileStart(START_FILE_DROP + "\n" + relativePath);
                // Folder entries end in '\' and are sent as start and end packets with no data.
                if (relativePath.EndsWith("\\"))
                {
                    DbgTrace.TraceVerbose("[SendFileDropFile] - ending this folder");
                    SendEndFile();
                    return;


                }
                // topLevelDir + relativePath rebuilds the local path, e.g. "C:\data\" +
                // "photos\a.jpg".
                FileStream f = File.OpenRead(topLevelDir + relativePath);
                int b = f.ReadByte();

                while (b != -1)
                {
                    char c = (char)b;
                    QueueChar(c);
                    b = f.ReadByte();
                }
                DbgTrace.TraceVerbose("[SendFileDropFile] - ending this file");
                SendEndFile();
                f.Close();
            }
            catch(Exception ex)
            {
                DbgTrace.TraceError("[SendFileDropFile] - Error: {0}", ex.Message);
                DbgTrace.TraceError("[SendFileDropFile] - Aborting transfer");
                AbortSend();
            }
            

        }



        /// <summary>
        /// The internal process of determining all files to be sent during a filedrop send.
        /// does a recursive search for all files and folders in the directory or file being transferred
        /// </summary>
        /// <param name="source">file or folder to be sent</param>
        /// <param name="allFiles">collection of all paths to contained files</param>
        /// <param name="topLevelDir">directory of file --- strip from the path in the string</param>
        /// <param name="relativePath">relative path to current dir, extends as recursion continues</param>
        void FindAllFiles(string source, ref StringCollection allFiles, ref string topLevelDir, string relativePath = "")
        {
            // topLevelDir is set only on the first call, while it is still empty. A directory
            // source loses any trailing backslash first so that its parent becomes the prefix:
            // "C:\data\photos\" gives "C:\data\".
            if(source != null && topLevelDir == "")
            {
                if (File.Exists(source))
                {
                    topLevelDir = source.Substring(0, source.LastIndexOf('\\') + 1);
                    FileInfo f = new FileInfo(source);
                }
                else if (Directory.Exists(source))
                {
                    if (source.EndsWith("\\"))
                    {
                        source = source.Substring(0, source.Length - 1);
                    }

                    topLevelDir = source.Substring(0, source.LastIndexOf('\\') + 1);
                }
                
               
            }

            if (Directory.Exists(source))
            {
                string fileName = new DirectoryInfo(source).Name + '\\'; // we need to also add the directory as being a file --- all files 
                // send up to the first slash ARE DIRECTORIES ON THE RECEIVING END, that is required for this process to work
                // for now there is no provisioning against an empty directory, as note that it will contain data on the receiving end
                // despite the fact that we know nothing can be in that directory locally
                allFiles.Add(relativePath + fileName);
                // The folder entry is added before its contents, e.g. "photos\" then
                // "photos\a.jpg".
                foreach (string path in Directory.GetFileSystemEntries(source))
                {
                    FindAllFiles(path, ref allFiles, ref topLevelDir,  relativePath + fileName);
                }
                return;
            }
            else if (File.Exists(source))
            {
                string[] tok = source.Split('\\');
                string fileName = tok.Last();
                allFiles.Add(relativePath + fileName);
                return;
            }
            DbgTrace.TraceAlways("[FindAllFiles] - file: {0} cannot be found", source);
            // Caught by BeginFileDropSend, which ends the program as failed.
            throw new FileNotFoundException("Could not locate file: " + source, source);

        }

        /// <summary>
        /// timeout process that closes the client, letting the user know that the server has stopped responding
        /// </summary>
        /// <param name="sender">extraneous</param>
        /// <param name="args">extraneous</param>
        private void OnFileDropTimeout(object sender, EventArgs args)
        {
            try
            {
                this.progressPrinter?.StopWheel();
            }
            catch { }
            // Runs on a timer pool thread when no activity has restarted fileSendTimeout within 2
            // s.
            DbgTrace.TraceAlways("[OnFileDropTimeout] - Connection to remote timed out. Aborting send");
            Console.WriteLine();
            Console.WriteLine("[CRFileDrop] - Remote Connection Timed out, Aborting");
            this.TryKillProgram(false);
        }

        private void TryKillProgram(bool success)
        {
            if (this.asyncCBSender != null)
            {
                try
                {
                    // Abort errors are ignored so that KillProgram is still reached.
                    this.asyncCBSender.Abort();
                }
                catch (Exception) { }
            }
            if (this.KillProgram != null)
            {
                this.KillProgram(success);
            }
            else
            {
                DbgTrace.TraceAlways("[OnFileDropTimeout] - KillProgram action has failed, client must be closed manually");
            }
        }

        /// <summary>
        /// stops client program once CR has acknowledged
        /// </summary>
        /// <param name="result">"S" on success, otherwise the message to show</param>
        public void FileDropDone(string result)
        {
            try
            {
                this.progressPrinter?.StopWheel();
            }
            catch { }
            // Any other value is shown to the user as the failure message.
            if(result == "S")
            {
                Console.WriteLine("[CRFileDrop] - file transfer succeeded.");
                this.TryKillProgram(true);
            }
            else
            {
                Console.Write("[CRFileDrop] - {0}", result);
                this.TryKillProgram(false);
            }
        }



        /// <summary>
        /// appends the tag describing the kind of data being sent and flushes it as its own packet,
        /// so that the following packets carry the data tag
        /// </summary>
        /// <param name="type">tag (and optional name) starting the transfer</param>
        void SendFileStart(string type)
        {
            // The start tag travels alone in its packet, e.g. "1\nRequestedFile\na.txt\n".
            // Flushing with inFile true makes the next packet begin with the Data tag.
            queue.Append(type);
            queue.Append('\n');
            FlushQueue(true);
            
        }

        /// <summary>
        /// the file data comes first, then the process ends, with an ending tag
        /// </summary>
        void SendEndFile()
        {
            // Pending data is flushed first without inFile, so the following packet has no Data
            // tag and holds only the end tag.
            FlushQueue();
            QueueString(END_FILE_TAG + "\n");
            FlushQueue();
        }
       
       



        /// <summary>
        /// gets a message for sending files over the CB
        /// </summary>
        /// <param name="c"></param>
        void QueueChar(char c)
        {
            queue.Append(c);
            // Flushing mid-file with inFile true keeps continuation packets marked as data.
            if (queue.Length >= MAX_PACKET_SIZE)
            {
                FlushQueue(true);
            }
            
        }

        void QueueString(string str)
        {
            foreach (char c in str)
            {
                QueueChar(c);
            }
        }

        /// <summary>
        /// add a tag marking the particular file process that the packets in queue should be included as part of next and move
        /// to a new message --- only call this when the operation has concluded --- do not call before send has been executed
        /// </summary>
        public void FlushQueue( bool inFile = false)
        {
            // Dispatched before any suspension, so the last packet of a chunk is out before the
            // thread waits. Suspend acts on the calling thread, so this must only run on the send
            // thread.
            this.dispatchMessage(this, new ClipboardPacketArgs(queue.ToString())); // socket holds this message until there are no more  sends
            if (this.InFileDrop == false)
            {
                // With CHUNK_SIZE 100, the thread stops after packets 100, 200, and so on.
                if (packetCount % ClipBoardInterface.CHUNK_SIZE == 0)
                {
                    Thread.CurrentThread.Suspend();
                }
            }
            queue.Clear();
            packetCount += 1;
            queue.Append(packetCount.ToString());
            queue.Append('\n');
            if (inFile)
            {
                queue.Append(WRITE_DATA_TAG + '\n'); // add data tag automatically if we are mid-file
            }
        }
        
        /// <summary>
        /// sends a message to the pipeline
        /// </summary>
        /// <param name="message"> message to be sent --- don't include "\n" at the end</param>
        void SendMessage(string message)
        {
            // Does not touch queue or packetCount, so it can go out while a numbered transfer is
            // in progress.
            try
            {
                // zero corresponds to pipeline message sent directly to the client
                this.dispatchMessage(this, new ClipboardPacketArgs("0" + '\n' + message));
            }
            catch(Exception ex)
            {
                DbgTrace.TraceAlways("[SendMessage] - error: {0}", ex.Message);
            }
        }

        public void SendFileRequest(object sender, EventArgs args)
        {
            try
            {
                // fileNum indexes remoteFileList and fileReadyTCSs alike. currentLoadingFile is
                // set before the request leaves so the arriving file completes the right entry,
                // and the render timeout starts only after the request.
                int fileNum = ((DelayedDataObject.FileRequestArgs)args).fileNum;
                string fileName = remoteFileList[fileNum].FileName;
                this.currentLoadingFile = fileNum;


                DbgTrace.TraceVerbose("[SendFileRequest] - requesting file from remote: " + fileName);
                this.SendMessage(ClipBoardInterface.FILE_REQUEST_TAG + '\n' + fileName);
                fileRenderTimeout.Start();
            }catch(Exception ex)
            {
                DbgTrace.TraceAlways("[SendFileRequest] - error: {0}", ex.Message);
            }
            
        }
        /// <summary>
        /// Unlike the overload above, this one sets no currentLoadingFile and starts no timeout.
        /// </summary>
        public void SendFileRequest(string fileName)
        {
            try
            {
                DbgTrace.TraceAlways("[SendFileRequest] - requesting file from remote: " + fileName);
                SendMessage(ClipBoardInterface.FILE_REQUEST_TAG + '\n' + fileName);
            }catch(Exception ex)
            {
                DbgTrace.TraceAlways("[SendFileRequest] - error: {0}", ex.Message);
            }
            
        }

        public void SendFileDropReceived(string result)
        {
            try
            {
                this.SendMessage(ClipBoardInterface.FILEDROP_RECEIVED_TAG + "\n" + result);
            }catch(Exception ex)
            {
                DbgTrace.TraceAlways("[SendFileDropReceived] - error: {0}", ex.Message);
            }
        }
        
    }
}
