// Stands in for the J# class library's java.util.zip (ZipEntry, ZipOutputStream): the members
// ZipUtil calls, writing a deflated zip through System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;
using java.io;

namespace java.util.zip
{
    public class ZipEntry
    {
        private string m_name;

        public ZipEntry(string name)
        {
            m_name = name;
        }

        public string getName()
        {
            return m_name;
        }
    }

    public class ZipOutputStream : OutputStream
    {
        private OutputStream m_out;
        private ZipArchive m_archive;
        private Stream m_entryStream;

        public ZipOutputStream(OutputStream outStream)
        {
            m_out = outStream;
            FileOutputStream fos = outStream as FileOutputStream;
            if (fos == null)
                throw new ArgumentException("ZipOutputStream writes to a FileOutputStream");
            m_archive = new ZipArchive(fos.BaseStream, ZipArchiveMode.Create, true);
        }

        /// <summary>
        /// Closes any open entry and starts the next one; write adds to it.
        /// </summary>
        public void putNextEntry(ZipEntry entry)
        {
            closeEntry();
            m_entryStream = m_archive.CreateEntry(entry.getName(), CompressionLevel.Optimal).Open();
        }

        public void closeEntry()
        {
            if (m_entryStream != null)
            {
                m_entryStream.Dispose();
                m_entryStream = null;
            }
        }

        public override void write(sbyte[] b, int off, int len)
        {
            if (m_entryStream == null)
                throw new InvalidOperationException("no current zip entry");
            m_entryStream.Write((byte[])(Array)b, off, len);
        }

        /// <summary>
        /// Finishes the archive (central directory) and closes the underlying stream.
        /// </summary>
        public override void close()
        {
            if (m_archive != null)
            {
                closeEntry();
                m_archive.Dispose();
                m_archive = null;
                m_out.close();
            }
        }
    }
}
