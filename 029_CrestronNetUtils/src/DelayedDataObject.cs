/*
 * A clipboard data object that advertises a group of remote files by descriptor and fetches each
 * file's contents only when a paste target asks for it. The COM GetData records which file index
 * is wanted and prepares the medium, then passes filling to the GetDataHere inherited from
 * DataObject. The managed GetData override supplies the data per format: it builds the
 * FileGroupDescriptorW stream, or raises the render request and waits on that file's
 * TaskCompletionSource before reading the file from cacheDir. fileReadyTCSs is indexed in step
 * with selectedItems. A query for "Performed DropEffect" fires afterPaste.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Permissions;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Crestron.Net.Utils
{
    public class DelayedDataObject : DataObject, System.Runtime.InteropServices.ComTypes.IDataObject
    {
        public class FileRequestArgs : EventArgs
        {
            /// <summary>
            /// Index into the selected items that the render handler should fetch.
            /// </summary>
            public int fileNum;
            public FileRequestArgs(int fileNum)
            {
                this.fileNum = fileNum;
            }
        }

            //The FILEDESCRIPTOR structure describes a single file within a file group that has
            //just been placed in the clipboard. Descriptors for all the files in a file group being transferred by a transfer medium are stored in a buffer and are sent
            //by the drag-source application before it sends actual file contents or resource
            //data.
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct FILEDESCRIPTOR
        {
            /// <summary>
            /// Fields follow the Win32 FILEDESCRIPTOR layout in order, because the struct is
            /// marshalled byte for byte into the descriptor stream. CharSet.Auto marshals cFileName
            /// as Unicode on Windows, matching the W format, in a fixed 260-character slot.
            /// </summary>
            public uint dwFlags;
            public Guid clsid;
            public Size sizel;
            public Point pointl;
            public uint dwFileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
        }

        public struct SelectedItem
        {
            /// <summary>
            /// A path relative to cacheDir; a trailing backslash marks a folder.
            /// </summary>
            public string FileName;
            public DateTime WriteTime;
            public Int64 FileSize;
        }


        /// <summary>
        /// A requested tymed is accepted if it shares at least one bit with any entry here.
        /// </summary>
        private static readonly TYMED[] ALLOWED_TYMEDS = new TYMED[] {
 TYMED.TYMED_ENHMF,
 TYMED.TYMED_GDI,
 TYMED.TYMED_HGLOBAL,
 TYMED.TYMED_ISTREAM,
 TYMED.TYMED_MFPICT };

        EventHandler m_OnRenderRequest;
        EventHandler afterPaste;
        SelectedItem[] m_SelectedItems;
        /// <summary>
        /// Written by the COM GetData for FileContents requests and read by the managed GetData
        /// that follows. The two calls share this field.
        /// </summary>
        int m_lindex;
        TaskCompletionSource<bool>[] fileReadyTCSs;
        string cacheDir;

        public DelayedDataObject(SelectedItem[] selectedItems, TaskCompletionSource<bool>[] fileReadyTCSs, EventHandler onRenderRequest, string cacheDir, EventHandler afterPaste)
        {

            m_SelectedItems = selectedItems;
            m_OnRenderRequest = onRenderRequest;
            this.cacheDir = cacheDir;
            this.fileReadyTCSs = fileReadyTCSs;
            this.afterPaste = afterPaste;
            SetUpNull();
        }

        /// <summary>
        /// Registers the three formats with null data so they are listed as available; their real
        /// contents are filled in lazily by GetData.
        /// </summary>
        public void SetUpNull()
        {
            this.SetData("FileGroupDescriptorW", null);
            this.SetData("FileContents", null);
            this.SetData("Performed DropEffect", null);
        }

        public override object GetData(string format, bool autoConvert)
        {
            if (string.Compare(format, "FileGroupDescriptorW", StringComparison.OrdinalIgnoreCase) == 0 && m_SelectedItems != null)
            {
                // The descriptor is rebuilt and stored with base.SetData on each request, then
                // returned by the base.GetData call below.
                base.SetData("FileGroupDescriptorW", GetFileDescriptor(m_SelectedItems));
            }
            else if (string.Compare(format, "FileContents", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // .Result blocks the caller until the remote file arrives or fails.
                // GetFileContents uses ConfigureAwait(false) so its continuation does not need
                // this blocked thread.
                base.SetData("FileContents", GetFileContents(m_SelectedItems, m_lindex).Result);
            }
            else if(string.Compare(format, "Performed DropEffect", StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.afterPaste(this, EventArgs.Empty);
            }
            return base.GetData(format, autoConvert);
        }

        private MemoryStream GetFileDescriptor(SelectedItem[] SelectedItems)
        {
            MemoryStream stream = new MemoryStream();

            // number of files
            stream.Write(BitConverter.GetBytes(SelectedItems.Length), 0, 4);

            FILEDESCRIPTOR fileDescriptor = new FILEDESCRIPTOR();

            foreach (var selectedItem in SelectedItems)
            {
                fileDescriptor.cFileName = selectedItem.FileName;
                long fileTime = selectedItem.WriteTime.ToFileTimeUtc();

                fileDescriptor.ftLastWriteTime.dwHighDateTime = (int)(fileTime >> 32);
                fileDescriptor.ftLastWriteTime.dwLowDateTime = (int)fileTime;

                // The 64-bit size is split into two 32-bit halves, for example 5,000,000,000 gives
                // high 1 and low 705,032,704.
                fileDescriptor.nFileSizeHigh = (UInt32)(selectedItem.FileSize >> 32);
                fileDescriptor.nFileSizeLow = (UInt32)(selectedItem.FileSize);

                if(selectedItem.FileName.EndsWith("\\"))
                {
                    // 0x10 is the directory file attribute.
                    fileDescriptor.dwFileAttributes = 0x00000010;
                        //in this case we want both the attributes flag (so the directory attribute is honored)
                        //and the progress UI flag, so it writes a progress bar as the folder contents are being extracted
                    fileDescriptor.dwFlags = 0x4004;
                }
                else
                {
                    fileDescriptor.dwFlags = 0x4060;
                        //in this case we want the progress UI, write time and file size flags
                }
                 
                // Marshalling to unmanaged memory and copying back produces the exact native byte
                // image of the struct, including the fixed-size name field.
                int size = Marshal.SizeOf(fileDescriptor);
                IntPtr buffer = Marshal.AllocHGlobal(size);

                Marshal.StructureToPtr(fileDescriptor, buffer, true);
                byte[] structureBytes = new byte[size];
                Marshal.Copy(buffer, structureBytes, 0, size);
                Marshal.FreeHGlobal(buffer);
                stream.Write(structureBytes, 0, structureBytes.Length);
            }

            return stream;
        }

        /// <summary>
        /// Asks for one file through the render handler, then waits on its TaskCompletionSource. A
        /// true result reads cacheDir plus the file name into memory; false or any exception
        /// returns null.
        /// </summary>
        async Task<MemoryStream> GetFileContents(SelectedItem[] SelectedItems, int FileNumber)
        {
            try
            {
                    string fileName = SelectedItems[FileNumber].FileName;
                    DbgTrace.TraceVerbose("[GetFileContents] - file contents requested, requesting file " + fileName);

                    m_OnRenderRequest(this, new FileRequestArgs(FileNumber));
                    await  fileReadyTCSs[FileNumber].Task.ConfigureAwait(false);

                    if (fileReadyTCSs[FileNumber].Task.Result)
                    {
                        FileStream file = System.IO.File.OpenRead(cacheDir + fileName);
                        MemoryStream stream = new MemoryStream();
                        file.CopyTo(stream);
                        file.Close();
                        // A zero-length file is returned as a single zero byte, so the stream is
                        // never empty.
                        if (stream.Length == 0)
                        {
                            stream.WriteByte(0);
                        }
                        return stream;
                    }
                    else
                    {
                        DbgTrace.TraceAlways("[GetFileContents] - Could not retrieve remote file");
                        return null;
                    }
            }
            catch(Exception ex)
            {
                DbgTrace.TraceError("[GetFileContents] - error: {0}", ex.Message);
                return null;
            }
        }


        #region IDataObject members

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        void System.Runtime.InteropServices.ComTypes.IDataObject.GetData(ref FORMATETC formatetc, out STGMEDIUM medium)
        {
            // Only FileContents requests update m_lindex, which tells GetFileContents which item
            // to fetch.
            if(formatetc.cfFormat == (short)DataFormats.GetFormat("FileContents").Id)
            {
                m_lindex = formatetc.lindex;
            }
 
            medium = new STGMEDIUM();

            if (GetTymedUseable(formatetc.tymed))
            {
                if ((formatetc.tymed & TYMED.TYMED_HGLOBAL) != 0)
                {
                    medium.tymed = TYMED.TYMED_HGLOBAL;
                    // A minimal one-byte global block is passed to GetDataHere. If that call
                    // throws, the block is freed and the handle zeroed before rethrowing, so the
                    // caller never receives a freed handle.
                    medium.unionmember = NativeMethods.GlobalAlloc(0x2042, 1);
                    if (medium.unionmember == IntPtr.Zero)
                        throw new OutOfMemoryException();

                    try
                    {
                        ((System.Runtime.InteropServices.ComTypes.IDataObject)this).GetDataHere(ref formatetc, ref medium);
                    }
                    catch
                    {
                        NativeMethods.GlobalFree(new HandleRef(medium, medium.unionmember));
                        medium.unionmember = IntPtr.Zero;
                        throw;
                    }
                }
                else
                {
                    medium.tymed = formatetc.tymed;
                    ((System.Runtime.InteropServices.ComTypes.IDataObject)this).GetDataHere(ref formatetc, ref medium);
                }
            }
            else
            {
                // DV_E_TYMED
                Marshal.ThrowExceptionForHR(unchecked((int)0x80040069));
            }
        }

        /// <summary>
        /// Returns true if the requested tymed overlaps any allowed bit, for example TYMED_FILE
        /// alone gives false and leads to DV_E_TYMED.
        /// </summary>
        private static bool GetTymedUseable(TYMED tymed)
        {
            for (int i = 0; i < ALLOWED_TYMEDS.Length; i++)
            {
                if ((tymed & ALLOWED_TYMEDS[i]) != 0)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion IDataObject members
    }
}
