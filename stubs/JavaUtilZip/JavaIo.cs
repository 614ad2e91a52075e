// Stands in for the J# class library's java.io streams (FileInputStream, FileOutputStream): the
// members ZipUtil calls, over System.IO.FileStream. Java bytes are signed, hence sbyte buffers.
using System;
using System.IO;

namespace java.io
{
    public abstract class OutputStream
    {
        public abstract void write(sbyte[] b, int off, int len);

        public virtual void flush()
        {
        }

        public virtual void close()
        {
        }
    }

    public class FileOutputStream : OutputStream
    {
        private FileStream m_stream;

        public FileOutputStream(string name)
        {
            m_stream = new FileStream(name, FileMode.Create, FileAccess.Write);
        }

        internal Stream BaseStream
        {
            get { return m_stream; }
        }

        public override void write(sbyte[] b, int off, int len)
        {
            m_stream.Write((byte[])(Array)b, off, len);
        }

        // Like Java's, flush and close do nothing once the stream is closed.
        public override void flush()
        {
            if (m_stream != null)
                m_stream.Flush();
        }

        public override void close()
        {
            if (m_stream != null)
            {
                m_stream.Dispose();
                m_stream = null;
            }
        }
    }

    public class FileInputStream
    {
        private FileStream m_stream;

        public FileInputStream(string name)
        {
            m_stream = new FileStream(name, FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// Returns the count read, or -1 at the end of the file.
        /// </summary>
        public int read(sbyte[] b, int off, int len)
        {
            if (len == 0)
                return 0;
            int n = m_stream.Read((byte[])(Array)b, off, len);
            return n == 0 ? -1 : n;
        }

        public void close()
        {
            if (m_stream != null)
            {
                m_stream.Dispose();
                m_stream = null;
            }
        }
    }
}
