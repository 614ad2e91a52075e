using System;
using System.IO.Pipes;
using System.Text;

namespace HuddlyNamedPipe
{
    /// <summary>
    /// Client end of the pipe to HuddlyDotNetSrv. Messages are JSON texts, one per line each way.
    /// Every line read is raised as MessageReceived; the end of the pipe is raised as an empty
    /// message, which MsgReceivedEventArgs turns into the disconnected message.
    /// </summary>
    public class PipeClient
    {
        private readonly string m_pipeName;
        private readonly PipeDirection m_direction;
        private readonly object m_lock = new object();
        private PipeClientState m_state;
        private Decoder m_decoder;

        public event EventHandler<MsgReceivedEventArgs> MessageReceived;

        public PipeClient(string pipeName, PipeDirection direction)
        {
            m_pipeName = pipeName;
            m_direction = direction;
        }

        public bool IsConnected()
        {
            PipeClientState state = m_state;
            return state != null && state.PipeClient.IsConnected;
        }

        /// <summary>
        /// Connects to the server, waiting up to timeout ms; throws TimeoutException when no
        /// server answers in time.
        /// </summary>
        public void Connect(int timeout)
        {
            var pipe = new NamedPipeClientStream(".", m_pipeName, m_direction, PipeOptions.Asynchronous);
            try
            {
                pipe.Connect(timeout);
            }
            catch
            {
                pipe.Dispose();
                throw;
            }
            m_decoder = Encoding.UTF8.GetDecoder();
            m_state = new PipeClientState(pipe);
            BeginRead(m_state);
        }

        public void Send(string message)
        {
            PipeClientState state = m_state;
            if (state == null)
            {
                throw new InvalidOperationException("The pipe is not connected");
            }
            byte[] bytes = Encoding.UTF8.GetBytes(message + "\n");
            lock (m_lock)
            {
                state.PipeClient.Write(bytes, 0, bytes.Length);
                state.PipeClient.Flush();
            }
        }

        private void BeginRead(PipeClientState state)
        {
            try
            {
                state.PipeClient.BeginRead(state.Buffer, 0, state.Buffer.Length, ReadCallback, state);
            }
            catch (Exception ex)
            {
                Crestron.Net.Utils.DbgTrace.TraceAlways("[HuddlyDotNet][PipeClient] read failed: {0}", ex.Message);
                Closed(state);
            }
        }

        private void ReadCallback(IAsyncResult ar)
        {
            var state = (PipeClientState)ar.AsyncState;
            int count;
            try
            {
                count = state.PipeClient.EndRead(ar);
            }
            catch (Exception ex)
            {
                Crestron.Net.Utils.DbgTrace.TraceAlways("[HuddlyDotNet][PipeClient] read failed: {0}", ex.Message);
                count = 0;
            }
            if (count == 0)
            {
                Closed(state);
                return;
            }

            char[] chars = new char[m_decoder.GetCharCount(state.Buffer, 0, count)];
            m_decoder.GetChars(state.Buffer, 0, count, chars, 0);
            state.Message.Append(chars);
            string text = state.Message.ToString();
            int end;
            while ((end = text.IndexOf('\n')) >= 0)
            {
                string line = text.Substring(0, end).TrimEnd('\r');
                text = text.Substring(end + 1);
                if (line.Length > 0)
                {
                    MessageReceived?.Invoke(this, new MsgReceivedEventArgs(line));
                }
            }
            state.Message.Clear().Append(text);
            BeginRead(state);
        }

        private void Closed(PipeClientState state)
        {
            state.PipeClient.Dispose();
            if (m_state == state)
            {
                m_state = null;
            }
            MessageReceived?.Invoke(this, new MsgReceivedEventArgs(""));
        }
    }
}
