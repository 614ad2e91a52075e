/*
 * Keeps one remote endpoint reachable and moves data through two message queues. CreateIpa
 * resolves the host, first as a literal address and then through DNS. A DNS failure raises
 * DnsHostNameResolutionFailed so outside code can supply an address through
 * SetIpResolvedByAutoDiscovery. A failed resolution arms a one-shot timer whose callback runs
 * ReInitialize, which disposes the client and calls CreateIpa again, so resolution repeats until
 * it succeeds. Outgoing messages are pushed to the send queue and incoming ones to the dispatch
 * queue, and each queue later calls the DoSend or DoDispatch override.
 */
using Crestron.Net.Utils;
using Crestron.Net.Utils.MessageQueue;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;

namespace Crestron.Net.Socket
{
	public abstract class CnSocket : System.IDisposable
	{
		private System.Action<object, SocketEventArgs> m_socketEvent;

		protected System.Net.IPAddress m_ipa;

		protected System.Net.IPEndPoint m_ipEp;

		protected int m_iPort;

		protected string m_strIpHost;

		/// <summary>
		/// Written by SetIpResolvedByAutoDiscovery and read once by ResolveIpFromHostName, which
		/// clears it after use. Both accesses hold m_syncObjAutoDiscoveryResolveHostName.
		/// </summary>
		protected string m_strAutoDiscoveryResolvedIP;

		protected System.Timers.Timer m_retrialTimer;

		/// <summary>
		/// Used as an atomic 0/1 flag. ReInitialize sets it to 1 to stop a second retrial from
		/// starting, and CreateIpa sets it back to 0 after each resolution attempt.
		/// </summary>
		protected int m_iDoingRetrial;

		/// <summary>
		/// Set by the first logged resolution error and cleared only after a successful resolution,
		/// so a host that keeps failing logs a single message per failure streak.
		/// </summary>
		private bool m_iLoggedIpResError;

		protected MsgQueue m_msgQueueSend;

		protected MsgQueue m_msgQueueDispatch;

		private CnsParser m_parser;

		protected bool m_bDisposing;

		protected bool m_bClientDisposed;

		private readonly object m_syncObjAutoDiscoveryResolveHostName = new object();

		/// <summary>
		/// Add and remove swap the delegate with a compare-and-exchange loop instead of a lock.
		/// Each pass combines the handler with a snapshot and retries if another thread replaced
		/// the field in between, so concurrent subscriptions are not lost.
		/// </summary>
		public event System.Action<object, SocketEventArgs> SocketEvent
		{
			add
			{
				System.Action<object, SocketEventArgs> action = this.m_socketEvent;
				System.Action<object, SocketEventArgs> action2;
				do
				{
					action2 = action;
					System.Action<object, SocketEventArgs> value2 = (System.Action<object, SocketEventArgs>)System.Delegate.Combine(action2, value);
					action = System.Threading.Interlocked.CompareExchange<System.Action<object, SocketEventArgs>>(ref this.m_socketEvent, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				System.Action<object, SocketEventArgs> action = this.m_socketEvent;
				System.Action<object, SocketEventArgs> action2;
				do
				{
					action2 = action;
					System.Action<object, SocketEventArgs> value2 = (System.Action<object, SocketEventArgs>)System.Delegate.Remove(action2, value);
					action = System.Threading.Interlocked.CompareExchange<System.Action<object, SocketEventArgs>>(ref this.m_socketEvent, value2, action2);
				}
				while (action != action2);
			}
		}

		public CnsParser Parser
		{
			get
			{
				return this.m_parser;
			}
		}

		public int Port
		{
			get
			{
				return this.m_iPort;
			}
			set
			{
				this.m_iPort = value;
			}
		}

		public string IpHost
		{
			get
			{
				return this.m_strIpHost;
			}
		}

		public System.Net.IPEndPoint IpEp
		{
			get
			{
				return this.m_ipEp;
			}
			set
			{
				this.m_ipEp = value;
			}
		}

		/// <summary>
		/// AutoReset is off, so each Start yields exactly one Elapsed callback, and a further
		/// attempt needs RestartRetrialTime to be called again.
		/// </summary>
		public CnSocket()
		{
			this.m_parser = new CnsParser();
			this.m_retrialTimer = new System.Timers.Timer();
			this.m_retrialTimer.AutoReset = false;
			this.m_retrialTimer.Elapsed += new ElapsedEventHandler(this.OnRetrialTimer);
		}

		public void Dispose()
		{
			// The flag is set before the virtual Dispose runs, so code running during teardown
			// already sees it as true.
			this.m_bDisposing = true;
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases only the retrial timer and the parser; the queues are released by
		/// DisposeClient. Exceptions are traced, not rethrown.
		/// </summary>
		protected virtual void Dispose(bool bDisposing)
		{
			try
			{
				if (bDisposing)
				{
					this.DestroyRetrialTimer();
					if (this.m_parser != null)
					{
						this.m_parser.Dispose();
						this.m_parser = null;
					}
				}
			}
			catch (System.Exception ex)
			{
				DbgTrace.TraceLocal("Failed to dispose cns socket, err={0}", new object[]
				{
					ex.Message.ToString()
				});
			}
		}

		/// <summary>
		/// Disposes both queues but keeps the references, so the Initialize methods below reuse the
		/// same queue objects by calling Initialize on them again.
		/// </summary>
		protected virtual void DisposeClient()
		{
			try
			{
				this.m_ipEp = null;
				if (this.m_msgQueueSend != null)
				{
					this.m_msgQueueSend.Dispose();
				}
				if (this.m_msgQueueDispatch != null)
				{
					this.m_msgQueueDispatch.Dispose();
				}
			}
			catch (System.Exception ex)
			{
				DbgTrace.TraceLocal("Exception on CnSocket-DisposeClient, err={0}", new object[]
				{
					ex.Message.ToString()
				});
			}
		}

		protected void RaiseSocketEvent(object sender, SocketEventArgs args)
		{
			CnsHelper.RaiseEvent<SocketEventArgs>(this.m_socketEvent, sender, args);
		}

		/// <summary>
		/// Stores the host and port first so ReInitialize can retry with them. On failure the
		/// IpaResolveFailed interval arms the timer, and OnRetrialTimer then leads back here
		/// through ReInitialize.
		/// </summary>
		protected void CreateIpa(string strIpHost, int iPort)
		{
			this.m_strIpHost = strIpHost;
			this.m_iPort = iPort;
			try
			{
				if (this.ResolveIpAddress(strIpHost, iPort))
				{
					DbgTrace.TraceInformation("Resolved ip addr={0}", new object[]
					{
						strIpHost
					});
					System.Threading.Interlocked.Exchange(ref this.m_iDoingRetrial, 0);
					this.m_iLoggedIpResError = false;
					this.OnIpaCreated();
				}
				else
				{
					System.Threading.Interlocked.Exchange(ref this.m_iDoingRetrial, 0);
                    DbgTrace.TraceLocal("CreateIpEndPoint failed, time={0}, thread={1}", new object[]
					{
						System.DateTime.Now.ToLongTimeString(),
						System.Threading.Thread.CurrentThread.ManagedThreadId
					});
					this.RestartRetrialTime(RetrialTimerInterval.IpaResolveFailed, -1);
				}
			}
			catch (System.ArgumentOutOfRangeException ex)
			{
				this.m_ipEp = null;
				DbgTrace.TraceError("Failed to create ip end point, ip={0}, err={1}", new object[]
				{
					this.m_strIpHost,
					ex.Message.ToString()
				});
			}
		}

		protected virtual void OnIpaCreated()
		{
		}

		/// <summary>
		/// Returns false at once if a retrial is already running. Otherwise it polls
		/// m_bClientDisposed up to four times with a 250 ms sleep, about one second in all, calling
		/// DisposeClient after each sleep and stopping early once the flag is true. It then
		/// resolves again with the stored host and port.
		/// </summary>
		protected virtual bool ReInitialize()
		{
			if (System.Threading.Interlocked.Exchange(ref this.m_iDoingRetrial, 1) == 1)
			{
				return false;
			}
			if (!this.m_bClientDisposed)
			{
				this.DisposeClient();
			}
			int num = 4;
			while (num-- > 0)
			{
				if (this.m_bClientDisposed)
				{
					break;
				}
				System.Threading.Thread.Sleep(250);
				this.DisposeClient();
			}
			this.CreateIpa(this.m_strIpHost, this.m_iPort);
			return true;
		}

		private bool ResolveIpAddress(string strIPAddr, int iPort)
		{
			bool result;
			try
			{
				this.m_ipa = System.Net.IPAddress.Parse(strIPAddr);
				result = true;
			}
			catch (System.FormatException ex)
			{
				this.LogIpResolutionErrMsg("Failed to resolve ip addr - invalid format, {0}, err={1}", new object[]
				{
					strIPAddr,
					ex.Message.ToString()
				});
				if (!this.ResolveIpFromHostName(strIPAddr))
				{
					result = false;
				}
				else
				{
					result = true;
				}
			}
			catch (System.Exception ex2)
			{
				this.m_ipa = null;
				this.LogIpResolutionErrMsg("Failed to resolve ip addr={0}, err={1}", new object[]
				{
					strIPAddr,
					ex2.Message.ToString()
				});
				result = false;
			}
			return result;
		}

		private bool ResolveIpFromHostName(string strHostName)
		{
			bool result;
			try
			{
				object syncObj = this.m_syncObjAutoDiscoveryResolveHostName;
				bool flag = false;
				try
				{
					System.Threading.Monitor.Enter(syncObj, ref flag);
					if (!string.IsNullOrEmpty(this.m_strAutoDiscoveryResolvedIP))
					{
						this.m_ipa = System.Net.IPAddress.Parse(this.m_strAutoDiscoveryResolvedIP);
						this.m_strAutoDiscoveryResolvedIP = null;
						result = true;
						return result;
					}
				}
				finally
				{
					if (flag)
					{
						System.Threading.Monitor.Exit(syncObj);
					}
				}
				// The lock is released before the DNS call, so a slow lookup does not block
				// SetIpResolvedByAutoDiscovery.
				System.Net.IPHostEntry hostEntry = System.Net.Dns.GetHostEntry(strHostName);
				// Only the first returned address is used. An empty list throws and ends in the
				// general catch with a false result.
				this.m_ipa = hostEntry.AddressList[0];
				result = true;
			}
			catch (System.ArgumentNullException ex)
			{
				this.LogIpResolutionErrMsg("Failed to resolve ip addr={0}, err={1}", new object[]
				{
					strHostName,
					ex.Message.ToString()
				});
				result = false;
			}
			catch (System.ArgumentOutOfRangeException ex2)
			{
				this.LogIpResolutionErrMsg("Failed to resolve ip addr={0}, err={1}", new object[]
				{
					strHostName,
					ex2.Message.ToString()
				});
				result = false;
			}
			catch (System.Net.Sockets.SocketException ex3)
			{
				this.LogIpResolutionErrMsg("Failed to resolve ip addr from host name={0}, err={1}", new object[]
				{
					strHostName,
					ex3.Message.ToString()
				});
				// Only a SocketException, meaning DNS could not resolve the name, asks for
				// auto-discovery; the other failures just return false.
				this.InitHostNameResolutionByAutoDiscovery(strHostName);
				result = false;
			}
			catch (System.Exception ex4)
			{
				this.LogIpResolutionErrMsg("Failed to resolve ip addr={0}, err={1}", new object[]
				{
					strHostName,
					ex4.Message.ToString()
				});
				result = false;
			}
			return result;
		}

		private void InitHostNameResolutionByAutoDiscovery(string strHostName)
		{
			SocketEventArgs args = new SocketEventArgs(SocketEventType.DnsHostNameResolutionFailed)
			{
				CustParam = strHostName
			};
			this.RaiseSocketEvent(this, args);
		}

		public void SetIpResolvedByAutoDiscovery(string strIP)
		{
			try
			{
				object syncObj = this.m_syncObjAutoDiscoveryResolveHostName;
				bool flag = false;
				try
				{
					System.Threading.Monitor.Enter(syncObj, ref flag);
					this.m_strAutoDiscoveryResolvedIP = strIP;
				}
				finally
				{
					if (flag)
					{
						System.Threading.Monitor.Exit(syncObj);
					}
				}
			}
			catch (System.Exception)
			{
				DbgTrace.TraceError("Failed to set IP resolved by auto-discovery", new object[0]);
			}
		}

		protected void DestroyRetrialTimer()
		{
			if (this.m_retrialTimer != null)
			{
				this.m_retrialTimer.Stop();
				this.m_retrialTimer.Close();
				this.m_retrialTimer = null;
			}
		}

		internal void StopRetrialTimer()
		{
			if (this.m_retrialTimer != null)
			{
				this.m_retrialTimer.Stop();
			}
			DbgTrace.TraceLocal("Stop retrial timer", new object[0]);
		}

		/// <summary>
		/// The enum value becomes the timer interval in milliseconds, and iRecursiveTime appears
		/// only in the trace. Once the timer has been destroyed, nothing is armed and only the
		/// trace is written.
		/// </summary>
		internal virtual void RestartRetrialTime(RetrialTimerInterval reTrialTime, int iRecursiveTime)
		{
			if (this.m_retrialTimer != null)
			{
				this.m_retrialTimer.Interval = (double)((int)reTrialTime);
				this.m_retrialTimer.Start();
			}
			DbgTrace.TraceLocal("Restart retrial timer = {0}, {1}", new object[]
			{
				reTrialTime.ToString(),
				iRecursiveTime.ToString()
			});
		}

		/// <summary>
		/// Runs on a thread-pool thread. ReInitialize returns false when a retrial is already in
		/// progress, and that result is ignored here.
		/// </summary>
		private void OnRetrialTimer(object sender, System.Timers.ElapsedEventArgs e)
		{
			this.StopRetrialTimer();
			this.ReInitialize();
		}

		private void LogIpResolutionErrMsg(string format, params object[] arg)
		{
			if (!this.m_iLoggedIpResError)
			{
				this.m_iLoggedIpResError = true;
				DbgTrace.TraceAlways(format, arg);
			}
		}

		/// <summary>
		/// Builds the queue and wires DoSend only once, but Initialize runs on every call so the
		/// queue can be restarted after DisposeClient.
		/// </summary>
		protected void InitializeSendMsgQueue()
		{
			if (this.m_msgQueueSend == null)
			{
				this.m_msgQueueSend = new MsgQueue(0);
				this.m_msgQueueSend.ResetThreadTimerInterval = 60000u;
				this.m_msgQueueSend.MaxMsgCountInQueue = 0;
				this.m_msgQueueSend.DispatchMsgEvent += new DispatchMsgEventHandler(this.DoSend);
			}
			this.m_msgQueueSend.Initialize();
		}

		internal void Send(byte[] data, int iDataLen)
		{
			CnsMsg cnsMsg = new CnsMsg(CnsMsgType.Data);
			cnsMsg.ByteData = data;
			cnsMsg.IntValue = iDataLen;
			this.Send(cnsMsg);
		}

		/// <summary>
		/// Only enqueues the message; the write happens later, when the queue calls DoSend. Any
		/// exception, such as one from a queue that was never initialized, is swallowed and the
		/// message is dropped.
		/// </summary>
		internal virtual void Send(CnsMsg msg)
		{
			try
			{
				this.m_msgQueueSend.PushMsg(msg);
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// The base handler sends nothing and reports false; a subclass provides the real send.
		/// </summary>
		internal virtual bool DoSend(object sender, object obj)
		{
			return false;
		}

		/// <summary>
		/// Same pattern as the send queue, with DoDispatch as the handler.
		/// </summary>
		protected void InitializeDispatchMsgQueue()
		{
			if (this.m_msgQueueDispatch == null)
			{
				this.m_msgQueueDispatch = new MsgQueue(0);
				this.m_msgQueueDispatch.ResetThreadTimerInterval = 120000u;
				this.m_msgQueueDispatch.MaxMsgCountInQueue = 0;
				this.m_msgQueueDispatch.DispatchMsgEvent += new DispatchMsgEventHandler(this.DoDispatch);
			}
			this.m_msgQueueDispatch.Initialize();
		}

		internal virtual void Dispatch(TcpCipEventArgs msg)
		{
			try
			{
				this.m_msgQueueDispatch.PushMsg(msg);
			}
			catch (System.Exception)
			{
			}
		}

		internal virtual bool DoDispatch(object sender, object obj)
		{
			return false;
		}
	}
}
