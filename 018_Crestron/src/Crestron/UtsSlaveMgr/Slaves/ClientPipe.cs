using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using Crestron.Net.Utils;

namespace Crestron.UtsSlaveMgr.Slaves
{
    /// <summary>
    /// A string received on a pipe.
    /// </summary>
    public class PipeEventArgs : EventArgs
    {
        public PipeEventArgs(string str)
        {
            String = str;
        }

        public string String { get; }
    }

    /// <summary>
    /// Client end of a named pipe that carries strings. Each string travels as a 4-byte
    /// little-endian length followed by that many UTF-8 bytes.
    /// </summary>
    public class ClientPipe
    {
        private const int ConnectTimeout = 2000;
        private readonly NamedPipeClientStream m_pipe;
        private readonly Action<ClientPipe> m_asyncReaderStart;
        private readonly object m_writeLock = new object();

        public event EventHandler<PipeEventArgs> DataReceived;
        public event EventHandler<EventArgs> PipeClosed;

        public ClientPipe(string serverName, string pipeName, Action<ClientPipe> asyncReaderStart)
        {
            m_asyncReaderStart = asyncReaderStart;
            m_pipe = new NamedPipeClientStream(serverName, pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        }

        /// <summary>
        /// Returns false when no server answers within the timeout.
        /// </summary>
        public bool Connect()
        {
            try
            {
                m_pipe.Connect(ConnectTimeout);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("ClientPipe: connect failed, err={0}", ex.Message);
                return false;
            }
            m_asyncReaderStart?.Invoke(this);
            return true;
        }

        /// <summary>
        /// Reads strings until the pipe closes, raising DataReceived for each and PipeClosed at
        /// the end.
        /// </summary>
        public void StartStringReaderAsync()
        {
            Task.Run(() =>
            {
                try
                {
                    while (true)
                    {
                        byte[] len = ReadBytes(4);
                        if (len == null)
                        {
                            break;
                        }
                        byte[] data = ReadBytes(BitConverter.ToInt32(len, 0));
                        if (data == null)
                        {
                            break;
                        }
                        DataReceived?.Invoke(this, new PipeEventArgs(Encoding.UTF8.GetString(data)));
                    }
                }
                catch (Exception ex)
                {
                    DbgTrace.TraceError("ClientPipe: read failed, err={0}", ex.Message);
                }
                PipeClosed?.Invoke(this, EventArgs.Empty);
            });
        }

        private byte[] ReadBytes(int count)
        {
            byte[] buf = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = m_pipe.Read(buf, read, count - read);
                if (n <= 0)
                {
                    return null;
                }
                read += n;
            }
            return buf;
        }

        public void WriteString(string str)
        {
            byte[] data = Encoding.UTF8.GetBytes(str);
            lock (m_writeLock)
            {
                m_pipe.Write(BitConverter.GetBytes(data.Length), 0, 4);
                m_pipe.Write(data, 0, data.Length);
                m_pipe.Flush();
            }
        }

        public void Close()
        {
            m_pipe.Dispose();
        }
    }
}
