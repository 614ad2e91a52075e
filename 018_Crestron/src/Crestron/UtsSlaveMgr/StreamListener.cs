/*
 * Maintains a client connection to a local named pipe on background threads and exchanges text
 * messages with the process at the other end. ConnectPipe starts a connect thread that retries
 * with growing delays. Once connected, that thread switches the pipe to message mode and starts
 * two workers: a listener thread, which decodes each pipe message and passes it to
 * OnPipeMessageHandler, and a keep-alive thread, which sends a heartbeat every five minutes and
 * reconnects if the pipe has dropped. After connecting, it also watches a process found by a fixed
 * name; when that process exits, it waits 15 seconds and rebuilds everything through
 * ReconnectPipe. All these threads share the stream, the thread fields and the callbacks, while
 * subclasses choose the pipe options, the text encoding and the heartbeat payload.
 */
using Crestron.Net.Utils;
using Crestron.Net.Utils.Http.Bson;
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Text;
using System.Threading;



namespace Crestron.UtsSlaveMgr
{
	public class StreamListener
	{
		/// <summary>
		/// ReconnectPipe replaces this object, so every method reads the field afresh on each use
		/// instead of keeping a local copy.
		/// </summary>
		protected System.IO.Pipes.NamedPipeClientStream m_Stream;
		protected string m_streamName = "";
		protected Thread m_ListenerThread;
		protected Thread m_ConnectThread;
		protected Thread m_KeepAliveThread;
		/// <summary>
		/// Encodes outgoing text and decodes incoming bytes, so both ends of the pipe must use the
		/// same encoding; a subclass may replace it in its constructor.
		/// </summary>
		protected Encoding m_encoder = Encoding.Unicode;
		protected Process m_skypeProcess;

		/// <summary>
		/// The virtual CreateStream is called from here, so an override runs before the derived
		/// constructor body and can rely only on its argument.
		/// </summary>
		public StreamListener(string sName)
		{
			m_Stream = CreateStream(sName);
			m_streamName = sName;
		}
		protected virtual NamedPipeClientStream CreateStream(string sName)
		{
			// The "." server name means a pipe on the local machine.
			return new NamedPipeClientStream(".", sName, PipeDirection.InOut, PipeOptions.Asynchronous);			
		}

		/// <summary>
		/// Returns at once; the actual connecting and retrying run on m_ConnectThread.
		/// </summary>
		public void ConnectPipe()
		{
			try
			{
				this.m_ConnectThread = new Thread(new ThreadStart(this.ConnectProc));
				this.m_ConnectThread.Start();
			}
			catch (System.Exception err)
			{
				DbgTrace.TraceError("[{0}] Exception SlaveSfb-ConnectPipe, err={1}", m_streamName, err.Message);
			}
		}

		private void OnInternalPipeConnected()
		{
			try
			{
				if (OnPipeConnectedHandler != null)
				{
					OnPipeConnectedHandler();
				}

				m_skypeProcess = null;
				// Indexing with [0] throws when no process has that name; the catch below then
				// logs it, after the connected handler has already run.
				m_skypeProcess = Process.GetProcessesByName("Microsoft.SkypeRoomSystem")[0];
				DbgTrace.TraceAlways("[{0}] GetProcessesByName returned: PID {1}", m_streamName, m_skypeProcess.Id);

				if (m_skypeProcess != null)
				{
					if (m_skypeProcess.HasExited)
					{
						// It exited already, trigger this condition immediately
						SkypeProcess_Exited(null, EventArgs.Empty);
					}
					// Exited is raised only once EnableRaisingEvents is true, and the handler runs
					// on a thread other than this one.
					m_skypeProcess.Exited += SkypeProcess_Exited;
					m_skypeProcess.EnableRaisingEvents = true;
				}
			}
			catch (System.Exception err)
			{
				DbgTrace.TraceError("[{0}] Exception SlaveSfb-OnPipeConnected, err={1}", m_streamName, err.Message);
			}
		}

		/// <summary>
		/// Tears down the stream and both worker threads, then starts a fresh connect cycle;
		/// SendMessage calls it after a write failure, and SkypeProcess_Exited calls it when the
		/// watched process ends.
		/// </summary>
		public void ReconnectPipe()
		{
			try
			{
				DbgTrace.TraceAlways("[{0}] Starting Pipe reconnect process...", m_streamName);

				//Send disconnect signalling first
				if (OnPipeDisconnectedHandler != null)
				{
					OnPipeDisconnectedHandler();
				}

				//Dispose stream and reopen
				if (m_Stream != null)
				{
					// A closed pipe stream cannot connect again, so a new one is built with the
					// same pipe name.
					m_Stream.Close();
					m_Stream = null;
					m_Stream = CreateStream(m_streamName);
				}

				// Both workers use the old stream, so they are stopped before ConnectPipe starts
				// new ones.
				m_ListenerThread.Abort();
				m_ListenerThread = null;
				m_KeepAliveThread.Abort();
				m_KeepAliveThread = null;

				ConnectPipe();
			}
			catch (System.Exception err)
			{
				DbgTrace.TraceError("[{0}] Exception ReconnectPipe, err={1}", m_streamName, err.Message);
			}
		}

		/// <summary>
		/// The 15-second sleep blocks whichever thread raised the event.
		/// </summary>
		private void SkypeProcess_Exited(object sender, EventArgs e)
		{
			DbgTrace.TraceAlways("[{0}] SkypeProcess_Exited Called: {1}", m_streamName, e);

			// Wait for Agent to load and reconnect.
			System.Threading.Thread.Sleep(15000);

			//Reconnect
			ReconnectPipe();
		}

		static string GetProjectDir()
		{
            string dirPath = "";
            dirPath = System.Environment.GetEnvironmentVariable("CRESTRON_PROJECT");
            if (!string.IsNullOrEmpty(dirPath))
            {
                dirPath = dirPath + "\\";
                return dirPath;
            }
            else // default location if CRESTRON_PROJECT is not set
            {
                return "C:\\Program Files\\Crestron\\CCS400\\User\\Display\\";
            }
		}

		//Default Event Handlers
		public delegate void OnPipeMessage(string strMessage);
		public delegate void OnPipeConnected();
		public delegate void OnPipeDisconnected();
		public delegate bool ConnectCheck();

		public OnPipeMessage OnPipeMessageHandler;
		public OnPipeConnected OnPipeConnectedHandler;
		public OnPipeDisconnected OnPipeDisconnectedHandler;
		public ConnectCheck ConnectCheckHandler;

		/// <summary>
		/// With no check handler set, connecting is always allowed.
		/// </summary>
		protected virtual bool CanConnectPipe()
		{
			if (ConnectCheckHandler != null)
			{
				return ConnectCheckHandler();
			}

			return true;
		}

		/// <summary>
		/// Returns false only when Connect throws, for example when no server answers within the 15
		/// ms timeout. When connecting is disabled it returns true without connecting, so callers
		/// test IsConnected instead of the result.
		/// </summary>
		private bool TryConnect()
		{
			try
			{
				if (CanConnectPipe())
				{
					DbgTrace.TraceAlways("[{0}] Connecting...", m_streamName);
					// The argument is a timeout in milliseconds.
					this.m_Stream.Connect(15);
				}
				else
				{
					DbgTrace.TraceAlways("[{0}] Pipe connection disabled. Waiting for Engine connection.", m_streamName);
				}

				return true;
			}
			catch (System.Exception err)
			{
				DbgTrace.TraceError(err.ToString());

				return false;
			}
		}

		private void ConnectProc()
		{
			try
			{
				int iRetry = 0;

				DbgTrace.TraceAlways("[{0}] Waiting for pipe connection", m_streamName);

				TryConnect();

				// Use retry count and incremental delay
				while (this.m_Stream.IsConnected == false)
				{
					DbgTrace.TraceVerbose("[{0}] Pipe still not connected. {1}.", m_streamName, iRetry);

					// iRetry is 1 on the first pass. Passes 1 to 29 each wait 5 s, about 145 s in
					// all; passes 30 to 99 wait 300 s each, 70 waits or 350 minutes; from pass 100
					// on, each wait is one hour.
					if (++iRetry < 30)
					{
						// Retry every 5s for 150s
						System.Threading.Thread.Sleep(5000);
					}
					else if (iRetry < 100)
					{
						// Retry every 5mins for 5hours
						System.Threading.Thread.Sleep(300000);
					}
					else
					{
						// Then retry hourly indefinitely
						System.Threading.Thread.Sleep(3600000);
					}

					TryConnect();
				}

				DbgTrace.TraceAlways("[{0}] Connection complete.", m_streamName);

				// Message read mode can only be set on a connected pipe, and GetNextPipeMessage
				// relies on it to find message boundaries.
				this.m_Stream.ReadMode = PipeTransmissionMode.Message;

				this.m_ListenerThread = new Thread(new ThreadStart(this.ListenerProc));
				this.m_ListenerThread.Start();

				//For weird instances of detecting the agent connection, but not the stream connection,
				//We need to do a backup connection watchdog to keep the pipe updated. This is because we will need to 
				//re-detect everything about the connection.
				this.m_KeepAliveThread = new Thread(new ThreadStart(this.KeepAliveProc));
				this.m_KeepAliveThread.Start();

				// Runs on the connect thread, after both worker threads have started.
				OnInternalPipeConnected();
			}
			catch (System.Exception err)
			{
				DbgTrace.TraceError("[{0}] Exception SlaveSfb-ConnectProc, err={1}", m_streamName, err.Message);
			}
		}

		/// <summary>
		/// Loops for the life of the thread, ending only when the thread is aborted or an exception
		/// reaches the catch.
		/// </summary>
		private void KeepAliveProc()
		{
			try
			{
				DbgTrace.TraceAlways("[{0}] Keepalive watchdog started", m_streamName);

				while (true)
				{
					System.Threading.Thread.Sleep(300000);
					SendHeartbeatMessage();
					if (!this.m_Stream.IsConnected)
					{
						DbgTrace.TraceAlways("[{0}] Keepalive watchdog triggered - Reconnecting Pipe.", m_streamName);

						// Unlike ReconnectPipe, this reuses the same stream object and starts only
						// a new listener, since this thread keeps running.
						TryConnect();

						if (m_Stream.IsConnected)
						{
							DbgTrace.TraceAlways("[{0}] Reconnection complete", m_streamName);

							this.m_Stream.ReadMode = PipeTransmissionMode.Message;
							this.m_ListenerThread = new Thread(new ThreadStart(this.ListenerProc));
							this.m_ListenerThread.Start();

							OnInternalPipeConnected();
						}
						else
						{
							DbgTrace.TraceAlways("[{0}] Reconnection failed", m_streamName);
						}
					}
				}
			}
			catch (System.Exception err)
			{
				DbgTrace.TraceError("[{0}] Exception SlaveSfb-KeepAliveProc, err={1}", m_streamName, err.Message);
			}
		}

		/// <summary>
		/// When the pipe is disconnected it only logs. On a write exception it waits 5 s and calls
		/// ReconnectPipe on the caller's thread.
		/// </summary>
		public void SendMessage(string message)
		{
			try
			{
				if (this.m_Stream.IsConnected)
				{
					DbgTrace.TraceAlways("[{0}] StreamListener Tx: {1}", m_streamName, message);
					byte[] buffer = m_encoder.GetBytes(message);
					this.m_Stream.Write(buffer, 0, buffer.Length);
					this.m_Stream.Flush();
				}
				else
				{
					DbgTrace.TraceAlways("[{0}] StreamListener Tx (Failed): {1}", m_streamName, message);
				}
			}
			catch (System.Exception err)
			{
				DbgTrace.TraceError("[{0}] Exception SlaveSfb-SendMessage, err={1}", m_streamName, err.Message);
				System.Threading.Thread.Sleep(5000);
				this.ReconnectPipe();
			}
		}

        /// <summary>
        /// Serializes a new message object to JSON and writes it with the current encoder; failures
        /// are only logged, leaving recovery to the keep-alive loop.
        /// </summary>
        protected virtual void SendHeartbeatMessage()
        {
            try
            {
                if (m_Stream.IsConnected)
                {
                    SkypeConnectMessage  msg  = new SkypeConnectMessage();
                    var str = BSonUtil.jsonSerialize(msg);
                    byte[] buffer = m_encoder.GetBytes(str);
                    this.m_Stream.Write(buffer, 0, buffer.Length);
                    this.m_Stream.Flush();
                }
                else
                {
                    DbgTrace.TraceAlways("[{0}] Heartbeat message send failed.", m_streamName);
                }
            }
            catch (System.Exception err)
            {
                DbgTrace.TraceError("[{0}] Exception SlaveSfb-SendHeartbeatMessage, err={1}", m_streamName, err.Message);
            }
        }

        /// <summary>
        /// Ends when GetNextPipeMessage returns null, that is when the pipe is disconnected or a
        /// whole read produced no bytes.
        /// </summary>
        private void ListenerProc()
		{
			try
			{
				DbgTrace.TraceAlways("[{0}] Starting listener thread on pipe", m_streamName);

				string message;
				while ((message = this.GetNextPipeMessage()) != null)
				{
					DbgTrace.TraceAlways("[{0}] StreamListener Rx: {1}", m_streamName, message);
					if (OnPipeMessageHandler != null)
						OnPipeMessageHandler(message);
				}
			}
			catch (System.Exception err)
			{
				DbgTrace.TraceError("[{0}] Exception SlaveSfb-ListenerProc, err={1}", m_streamName, err.Message);
			}
		}

		/// Read the next message from the pipe
		private string GetNextPipeMessage()
		{
			if (this.m_Stream == null || !this.m_Stream.IsConnected)
			{
				return null;
			}

			StringBuilder messageBuilder = new StringBuilder();
			int totalBytesRead = 0;
			// Reads at most 4 bytes per call. A 10-byte message comes back as 4, 4 and 2 bytes,
			// and IsMessageComplete turns true only after the last read.
			byte[] messageBytes = new byte[4];
			// A stateful decoder keeps the bytes of a character that is split across two reads.
			// Passing IsMessageComplete as the flush flag emits any leftovers at the end of the
			// message.
			Decoder decoder = m_encoder.GetDecoder();
			char[] messageChars = new char[m_encoder.GetMaxCharCount(messageBytes.Length)];
			do
			{
				int bytesRead = m_Stream.Read(messageBytes, 0, messageBytes.Length);
				int charCount = decoder.GetChars(messageBytes, 0, bytesRead, messageChars, 0, m_Stream.IsMessageComplete);
				messageBuilder.Append(messageChars, 0, charCount);
				totalBytesRead += bytesRead;
			} while (!m_Stream.IsMessageComplete);

			// Zero bytes in total means the read reached the end of the stream, which is reported
			// as null to stop the listener.
			return totalBytesRead > 0 ? messageBuilder.ToString() : null;
		}
	}
}
