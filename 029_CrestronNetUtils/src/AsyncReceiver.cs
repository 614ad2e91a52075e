/*
 * Rebuilds clipboard data sent from a remote side as text, a file list, or files in a cache
 * directory, and answers control messages from that side. Each packet is a decimal sequence
 * number, a newline, a tag, a newline, then the payload. ReceivePacket checks the sequence number.
 * DispatchPacket then looks the tag up in parseActionDict and calls the handler with the payload.
 * A start handler sets receiptMode, which decides where later Data payloads go and what EndFile
 * delivers. EndFile resets numbering to 1. A one-shot 3-second timer is restarted on packet 1 and
 * every hundredth packet; if it expires, reception is aborted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace Crestron.Net.Utils
{
    public class AsyncReceiver : IDisposable
    {
        /// <summary>
        /// The next sequence number accepted. It starts at 1, is incremented by DispatchPacket for
        /// every known tag, and is set back to 1 by Clear and EndFile.
        /// </summary>
        int expectedNextPacketNum;
        string cacheDir;
        ClipBoardInterface CBInterface;
        StringBuilder textBuffer;
        FileStream fileOut;
        enum CBReceiptMode {PlainText, FileDrop, FileList, RequestedFile}
        /// <summary>
        /// Defaults to PlainText until a start handler assigns it, so Data packets arriving without
        /// a start packet go to the text buffer.
        /// </summary>
        CBReceiptMode receiptMode;

        Dictionary<string, Action<string>> parseActionDict;
        System.Timers.Timer packetTimeoutTimer;

        public AsyncReceiver(string dataCacheDir, ClipBoardInterface cBInterface)
        {
            textBuffer = new StringBuilder();
            expectedNextPacketNum = 1;
            cacheDir = dataCacheDir;
            CBInterface = cBInterface;

            packetTimeoutTimer = new System.Timers.Timer();
            packetTimeoutTimer.Interval = 3000;
            packetTimeoutTimer.Elapsed += OnPacketTimeout;
            packetTimeoutTimer.Enabled = false;
            // AutoReset false makes the timer fire once per Start. The Stop then Start pair in
            // ReceivePacket restarts the full 3000 ms countdown.
            packetTimeoutTimer.AutoReset = false;

            InitParseDict();
        }

        public void Dispose()
        {
            fileOut?.Close();
        }

        private void InitParseDict()
        {
            parseActionDict = new Dictionary<string, Action<string>>();
            // Tags must match these keys exactly with the default string comparer. Add throws on a
            // duplicate key, so each tag can appear only once here.
            parseActionDict.Add("PlainText",        StartText);
            parseActionDict.Add("RequestedFile",    StartFile);
            parseActionDict.Add("FileList",         StartFileList);
            parseActionDict.Add("FileDropFile",     StartFileDrop);
            parseActionDict.Add("Data",             WriteData);
            parseActionDict.Add("FileEnd",          EndFile);
            parseActionDict.Add("ChunkReceived",    OnChunkReceived);
            parseActionDict.Add("Dummy", OnDummy);
            parseActionDict.Add("AbortReception", AbortReception);
            parseActionDict.Add("AbortSend", AbortSend);
            parseActionDict.Add("FileRequest", OnFileRequest);
            parseActionDict.Add("CopyFiles", OnMoveFiles);
            parseActionDict.Add("FiledropReceived", RemoteReceivedFileDrop);
            parseActionDict.Add("MsgBox", ShowMsgBox);
        }

        public void ReceivePacket(string packet)
        {
            try
            {
                DbgTrace.TraceVerbose("[ReceivePacket] - received clipboard packet: {0}", packet);
                int index = 0;
                int packetNum = 0;
                // Accumulates leading digits into an integer, for example "12\nData\n…" gives 1,
                // then 12. A packet with no newline runs off the end and throws, which the catch
                // below turns into AbortReception.
                while (packet[index] != '\n')
                {
                    packetNum *= 10;
                    packetNum += packet[index++] - '0';
                }
                index++;
                // Only in-order packets numbered 1, 100, 200 and so on are acknowledged. They
                // restart the timeout, signal FileTransferStillActive (except during a file drop)
                // and send a chunk confirmation back.
                if (packetNum == expectedNextPacketNum && (packetNum == 1 || packetNum % 100 == 0) && packetNum != 0)
                {
                    packetTimeoutTimer.Stop();
                    packetTimeoutTimer.Start();
                    if(receiptMode != CBReceiptMode.FileDrop)
                    {
                        if(CBInterface.FileTransferStillActive != null)
                        {
                            CBInterface.FileTransferStillActive.Invoke();
                        }
                    }
                    CBInterface.SendChunkReceivedConfirmation();
                }

                // A packet numbered 1 arriving while a later number is expected means a new
                // transfer started over an unfinished one, so reception is aborted.
                if (packetNum == 1 && packetNum != expectedNextPacketNum)
                {
                    DbgTrace.TraceError("[ReceivePacket] - got unexpected new first packet: " + packetNum);
                    CBInterface.AbortReception();
                }

                // Packet 0 skips the order check and is dispatched whatever number is expected.
                if (packetNum == expectedNextPacketNum || packetNum == 0)
                {
                    DispatchPacket(ref packet, index);
                }
                else
                {
                    DbgTrace.TraceError("[ReceivePacket] - Got packet out of order: " + packetNum);
                    CBInterface.AbortReception();
                }
            }
            catch(Exception ex)
            {
                DbgTrace.TraceAlways("[ReceivePacket] - aborting reception due to error: {0}", ex.Message);
                DbgTrace.TraceAlways("[ReceivePacket] - packet was: {0}", packet);
                CBInterface.AbortReception();
            }
        }

        private void DispatchPacket(ref string packet, int index)
        {
            try
            {
                string tag = "";
                while (packet[index] != '\n')
                {
                    tag += packet[index++];
                }
                index++;
                Action<string> parseOut;
                if (parseActionDict.TryGetValue(tag, out parseOut))
                {
                    // The counter is incremented before the handler runs. This lets EndFile's
                    // reset to 1 stand; incrementing afterwards would leave it at 2 for the next
                    // transfer.
                    expectedNextPacketNum++;
                    parseOut(packet.Substring(index));
                }
                else
                {
                    DbgTrace.TraceError("[ReceivePacket] - couldn't find tag: {0} in parse dictionary", tag);
                    // An unknown tag resets local state through Clear but does not send an abort
                    // to the remote side.
                    this.Clear();
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[DispatchPacket] - aborting reception due to error: {0}", ex.Message);
                DbgTrace.TraceAlways("[DispatchPacket] - packet was: {0}", packet);
                CBInterface.AbortReception();
            }
            
        }

        /// <summary>
        /// Deletes every subdirectory (recursively) and file inside cacheDir but keeps cacheDir
        /// itself. Any error is only logged, so callers continue after a partial clear.
        /// </summary>
        public void ClearCacheDir()
        {
            try
            {
                if (System.IO.Directory.Exists(cacheDir))
                {
                    foreach (string dir in System.IO.Directory.GetDirectories(cacheDir))
                    {
                        Directory.Delete(dir,true);
                    }
                    foreach (string file in System.IO.Directory.GetFiles(cacheDir))
                    {
                        System.IO.File.Delete(file);
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[ClearCacheDir] - error: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Elapsed runs on a timer thread, and MessageBox.Show blocks that thread until the box is
        /// dismissed.
        /// </summary>
        void OnPacketTimeout(object sender, EventArgs args)
        {
            packetTimeoutTimer?.Stop();
            DbgTrace.TraceAlways("[onPacketTimeout] - packet reception timed out, clearing clipboard");
            CBInterface.AbortReception();
            MessageBox.Show("remote transfer timed out, files incomplete");
        }

        /// <summary>
        /// Returns the receiver to its idle state: timer stopped, numbering back at 1, text
        /// discarded, open file closed and cache emptied.
        /// </summary>
        public void Clear()
        {
            try
            {
                packetTimeoutTimer.Stop();
                expectedNextPacketNum = 1;
                textBuffer?.Clear();
                fileOut?.Close();
                ClearCacheDir();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[Clear] - error: {0}", ex.Message);
            }
        }

        void StartText(string data)
        {

            packetTimeoutTimer.Start();
            textBuffer.Clear();
            receiptMode = CBReceiptMode.PlainText;
        }

        void StartFile(string data)
        {
            packetTimeoutTimer.Start();
            // Substring with length -1 throws on an empty payload, and DispatchPacket turns that
            // into AbortReception.
            string filepath = data.Substring(0, data.Length - 1); //remove the newline at end of packet
            // A trailing backslash marks a directory, which is only created. Any other path opens
            // a file under the cache that later Data packets write into.
            if (filepath.EndsWith("\\"))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(GetCachePath(filepath));
                }
                catch(Exception ex)
                {
                    DbgTrace.TraceError("[StartFile] - error creating directory in cache: {0}", ex.Message);
                }
            }
            else
            {
                fileOut = System.IO.File.OpenWrite(GetCachePath(filepath));
            }
            receiptMode = CBReceiptMode.RequestedFile;
        }

        /// <summary>
        /// Resolves both the cache base and the joined path to full paths and throws if the result
        /// escapes the base. For example, base "C:\cache\" plus "..\x" resolves to "C:\x" and is
        /// rejected. cacheDir is joined without adding a separator, so it has to end in one. The
        /// unresolved joined string is what gets returned.
        /// </summary>
        private string GetCachePath(string relativePath)
        {
            string separator = Path.DirectorySeparatorChar.ToString();
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(cacheDir) ? "." : cacheDir);
            if (!baseDir.EndsWith(separator))
            {
                baseDir += separator;
            }
            string combined = cacheDir + relativePath;
            string fullPath = Path.GetFullPath(string.IsNullOrEmpty(combined) ? "." : combined);
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(fullPath + separator, baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("path is outside of the cache directory: " + relativePath);
            }
            return combined;
        }
        /// <summary>
        /// Works like StartFile, but receiptMode becomes FileDrop only if the directory or file was
        /// created. A failed directory creation leaves the previous mode in place.
        /// </summary>
        void StartFileDrop(string data)
        {
            packetTimeoutTimer.Start();
            string filepath = data.Substring(0, data.Length - 1); //remove the newline at end of packet
            if (filepath.EndsWith("\\"))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(GetCachePath(filepath));
                    receiptMode = CBReceiptMode.FileDrop;

                }
                catch (Exception ex)
                {
                    DbgTrace.TraceError("[StartFile] - error creating directory in cache: {0}", ex.Message);
                }
            }
            else
            {
                fileOut = System.IO.File.OpenWrite(GetCachePath(filepath));
                receiptMode = CBReceiptMode.FileDrop;
            }
        }

        void StartFileList(string data)
        {
            packetTimeoutTimer.Start();
            textBuffer.Clear();
            receiptMode = CBReceiptMode.FileList;
            try
            {
                // Starting a file list empties the cache directory of all earlier files before the
                // list text is collected.
                ClearCacheDir();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[StartFileList] - error: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Text modes append the payload. File modes write the low byte of each char, so the
        /// payload carries one byte per char: char 0x00E9 becomes byte 0xE9, and the high byte of
        /// any char above 0xFF is dropped.
        /// </summary>
        void WriteData(string data)
        {
            switch (receiptMode)
            {
                case CBReceiptMode.PlainText:
                case CBReceiptMode.FileList:
                {
                    textBuffer.Append(data);
                    break;
                }
                case CBReceiptMode.FileDrop:
                case CBReceiptMode.RequestedFile:
                {
                    for (int i = 0; i < data.Length; i++)
                    {
                        fileOut.WriteByte((byte)data[i]);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Hands the finished data to CBInterface according to the mode, then resets sequence,
        /// buffer and file. A file drop only closes the file here; the cached files are moved later
        /// by a CopyFiles packet.
        /// </summary>
        void EndFile(string data)
        {
            packetTimeoutTimer?.Stop();
            switch (receiptMode)
            {
                case CBReceiptMode.PlainText:
                {
                    CBInterface.SetCBText(textBuffer.ToString());
                    textBuffer.Clear();
                    CBInterface.TextReady();
                    break;
                }
                case CBReceiptMode.FileDrop:
                {
                    fileOut?.Close();
                    break;
                }
                case CBReceiptMode.RequestedFile:
                {
                    fileOut?.Close();
                    if (CBInterface.FileReady != null)
                    {
                        CBInterface.FileReady.Invoke();
                    }
                    break;
                }
                case CBReceiptMode.FileList:
                {
                    CBInterface?.HandleRemoteFileList(textBuffer.ToString());
                    textBuffer.Clear();
                    break;
                }
            }
            expectedNextPacketNum = 1;
            textBuffer?.Clear();
            fileOut?.Close();
        }

        void OnDummy(string data)
        {
                //does nothing, just sets the whole send loop going again after empty files
            return;
        }

        void AbortReception(string data)
        {
            DbgTrace.TraceAlways("[AbortReception] - aborting packet reception process");
            CBInterface.AbortReception();
        }

        void AbortSend(string data)
        {
            DbgTrace.TraceAlways("[ReceivePacket] - aborting transfer to remote");
            CBInterface.AbortSend();
        }

        /// <summary>
        /// Sent by the remote side when it acknowledges a chunk this side sent; it keeps the local
        /// send thread alive.
        /// </summary>
        void OnChunkReceived(string data)
        {
            CBInterface.KeepSendThreadAlive(null, null);
        }

        void OnFileRequest(string data)
        {
            CBInterface.BeginRequestedFileSend(data);
        }

        /// <summary>
        /// The payload is the destination folder, and a backslash is added if missing. Every
        /// top-level cache entry is moved into it, first deleting any same-named file or folder
        /// there. "S" is reported on success, or a failure text if the folder is missing or a step
        /// throws.
        /// </summary>
        void OnMoveFiles(string data)
        {
            try
            {
                string targetFolder = data;
                if(!targetFolder.EndsWith("\\"))
                {
                    targetFolder += "\\";
                }
                if(!Directory.Exists(targetFolder))
                {
                    DbgTrace.TraceAlways("[OnMoveFiles] - error: target directory {0}. does not exist", targetFolder);
                    CBInterface.SendFileDropReceived("transfer failed: target directory does not exist");
                }
                else
                {
                    DbgTrace.TraceAlways("[OnCopyFiles] - moving files from cache to {0}", targetFolder);
                    string[] cachedEntries = Directory.GetFileSystemEntries(cacheDir);
                    foreach (string entry in cachedEntries)
                    {
                        FileInfo finfo = new FileInfo(entry);
                        string newFilePath = targetFolder + finfo.Name;
                        if(File.Exists(newFilePath))
                        {
                            File.Delete(newFilePath);
                        }
                        if(Directory.Exists(newFilePath))
                        {
                            Directory.Delete(newFilePath, true);
                        }
                        System.IO.Directory.Move(entry, newFilePath);
                    }
                    CBInterface.SendFileDropReceived("S");
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[OnCopyFiles] - error copying files from cache to target: {0}", ex.Message);
                CBInterface.SendFileDropReceived("transfer failed at remote");
            }
        }

        void RemoteReceivedFileDrop(string data)
        {
            CBInterface.FileDropDone(data);
        }

        void ShowMsgBox(string data)
        {
            // The modal box runs on its own thread so the packet-handling thread is not held while
            // the box is open.
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                MessageBox.Show(data);
                return;
            });
            thread.Start();
        }
    }
}
