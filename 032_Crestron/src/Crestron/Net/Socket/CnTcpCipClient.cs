/*
 * Manages a set of CIP client sockets, one per device connection, behind one event stream and one
 * join-sending API. Initialize creates a socket through the base class, sets its IP id, device id
 * and encoding, subscribes to its CipEvent and connects it. Socket events are then re-raised with
 * this client as sender. Sends find a socket under m_objSyncList by device id, or take every
 * socket, and hand it the join. A DNS failure surfaces as DnsHostNameResolutionFailed so a caller
 * can reply through OnHostNameResolvedByAutoDiscovery.
 */
using Crestron.Net.Utils;
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Crestron.Net.Socket
{
	public class CnTcpCipClient : CnTcpClient<CnTcpCipClientSocket>, ICipClient
	{
		private System.Action<object, TcpCipEventArgs> m_cipEvent;

		/// <summary>
		/// Created on the first SendDigitalRepeat and released in Dispose(true).
		/// </summary>
		private RepeatDigitalMgrClient m_rpdtMgr;

		/// <summary>
		/// Uses the same compare-and-exchange subscription loop as SocketEvent in CnSocket.
		/// </summary>
		public event System.Action<object, TcpCipEventArgs> CipEvent
		{
			add
			{
				System.Action<object, TcpCipEventArgs> action = this.m_cipEvent;
				System.Action<object, TcpCipEventArgs> action2;
				do
				{
					action2 = action;
					System.Action<object, TcpCipEventArgs> value2 = (System.Action<object, TcpCipEventArgs>)System.Delegate.Combine(action2, value);
					action = System.Threading.Interlocked.CompareExchange<System.Action<object, TcpCipEventArgs>>(ref this.m_cipEvent, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				System.Action<object, TcpCipEventArgs> action = this.m_cipEvent;
				System.Action<object, TcpCipEventArgs> action2;
				do
				{
					action2 = action;
					System.Action<object, TcpCipEventArgs> value2 = (System.Action<object, TcpCipEventArgs>)System.Delegate.Remove(action2, value);
					action = System.Threading.Interlocked.CompareExchange<System.Action<object, TcpCipEventArgs>>(ref this.m_cipEvent, value2, action2);
				}
				while (action != action2);
			}
		}

		public CnTcpCipClient()
		{
			base.SecureSession = SecureMode.None;
		}

        public CnTcpCipClient(SecureMode mode)
        {
            base.SecureSession = mode;
        }

		/// <summary>
		/// The socket is fully configured, event handler included, before Connect runs, so a later
		/// callback on it already carries the right device id and IP id.
		/// </summary>
		public void Initialize(string strIPAddr, int iPort, int iIpId, int iDeviceId, System.Text.Encoding encoding)
		{
			CnTcpCipClientSocket socket = base.CreateCnSocketInstance();
            socket.SessionSecureMode = this.SecureSession;
			socket.CipSocket.IpId = iIpId;
			socket.CipSocket.DeviceId = iDeviceId;
			socket.CipSocket.TextEncoding = encoding;
			socket.CipSocket.CipEvent += new System.Action<object, TcpCipEventArgs>(this.OnCipEvent);
			base.Connect(socket, strIPAddr, iPort);
		}

		/// <summary>
		/// Uses 41794 as the port.
		/// </summary>
		public void Initialize(string strIPAddr, int iIpId, int iDeviceId, System.Text.Encoding encoder)
		{
			this.Initialize(strIPAddr, 41794, iIpId, iDeviceId, encoder);
		}

		/// <summary>
		/// Re-raises with this client as sender, so subscribers see the client rather than the
		/// individual socket.
		/// </summary>
		private void OnCipEvent(object sender, TcpCipEventArgs args)
		{
			CnsHelper.RaiseEvent<TcpCipEventArgs>(this.m_cipEvent, this, args);
		}

		/// <summary>
		/// Passes the failing host name along in CustParam so a subscriber can resolve it and
		/// answer through OnHostNameResolvedByAutoDiscovery.
		/// </summary>
		protected override void OnDnsHostNameResolutionFailed(object sender, SocketEventArgs args)
		{
			TcpCipEventArgs tcpCipEventArgs = new TcpCipEventArgs(TcpCipEventType.DnsHostNameResolutionFailed, 0);
			tcpCipEventArgs.CustParam = args.CustParam;
			CnsHelper.RaiseEvent<TcpCipEventArgs>(this.m_cipEvent, this, tcpCipEventArgs);
		}

		/// <summary>
		/// Turns a socket close into a Disconnect event tagged with that socket's device id, so
		/// subscribers can tell which device dropped.
		/// </summary>
		protected override void OnSocketedClosed(object sender, SocketEventArgs args)
		{
			CnTcpCipClientSocket cnTcpCipClientSocket = sender as CnTcpCipClientSocket;
			TcpCipEventArgs tcpCipEventArgs = new TcpCipEventArgs(TcpCipEventType.Disconnect, 0);
			tcpCipEventArgs.DeviceId = cnTcpCipClientSocket.CipSocket.DeviceId;
			CnsHelper.RaiseEvent<TcpCipEventArgs>(this.m_cipEvent, this, tcpCipEventArgs);
		}

		/// <summary>
		/// Matches the host name case-insensitively, and only the first matching socket receives
		/// the address. The socket uses it on its next resolution attempt, not immediately.
		/// </summary>
		public void OnHostNameResolvedByAutoDiscovery(string hostName, string ipAddr)
		{
			CnTcpCipClientSocket socket = this.GetSocket(hostName);
			if (socket != null)
			{
				try
				{
					socket.SetIpResolvedByAutoDiscovery(ipAddr);
				}
				catch (System.Exception ex)
				{
					DbgTrace.TraceError("Failed to proc host name resolved by AD msg, err={0}", new object[]
					{
						ex.Message.ToString()
					});
				}
			}
		}

		/// <summary>
		/// Releases the repeat-digital manager first and then calls the base Dispose.
		/// </summary>
		protected override void Dispose(bool bDisposing)
		{
			if (bDisposing && this.m_rpdtMgr != null)
			{
				this.m_rpdtMgr.Dispose();
				this.m_rpdtMgr = null;
			}
			base.Dispose(bDisposing);
		}

		/// <summary>
		/// Looks the socket up by address, port, IP id and device id, then passes the result, which
		/// may be null, to UpdateSocketList with false. Errors are traced, not thrown.
		/// </summary>
		public void Dispose(string strIPAddr, int iPort, int iIpId, int iDeviceId)
		{
			try
			{
				CnTcpCipClientSocket socket = this.GetSocket(strIPAddr, iPort, iIpId, iDeviceId);
				base.UpdateSocketList(socket, false);
			}
			catch (System.Exception ex)
			{
				DbgTrace.TraceLocal("Failed to shut down socket, err={0}", new object[]
				{
					ex.Message.ToString()
				});
			}
		}

		public void Dispose(int iDeviceId)
		{
			try
			{
				CnTcpCipClientSocket socket = this.GetSocket(iDeviceId);
				base.UpdateSocketList(socket, false);
			}
			catch (System.Exception ex)
			{
				DbgTrace.TraceLocal("Failed to shut down socket, err={0}", new object[]
				{
					ex.Message.ToString()
				});
			}
		}

		/// <summary>
		/// All four fields must match, and the first match is returned. The result is null when
		/// nothing matches or enumeration throws. The lock is released in finally even on an early
		/// return.
		/// </summary>
		protected CnTcpCipClientSocket GetSocket(string strIPAddr, int iPort, int iIpId, int iDeviceId)
		{
			object syncObj = this.m_objSyncList;
			bool flag = false;
			try
			{
				System.Threading.Monitor.Enter(syncObj, ref flag);
				foreach (CnTcpCipClientSocket current in this)
				{
					if (current.CipSocket.IpId == iIpId)
					{
						if (current.IpHost == strIPAddr && current.Port == iPort)
						{
							if (current.CipSocket.DeviceId == iDeviceId)
							{
								return current;
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				DbgTrace.TraceLocal("Failed to retrieve socket, err={0}", new object[]
				{
					ex.Message.ToString()
				});
			}
			finally
			{
				if (flag)
				{
					System.Threading.Monitor.Exit(syncObj);
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first socket with this device id, so if two sockets share an id the later
		/// one is never found here.
		/// </summary>
		protected CnTcpCipClientSocket GetSocket(int iDeviceId)
		{
			object syncObj = this.m_objSyncList;
			bool flag = false;
			try
			{
				System.Threading.Monitor.Enter(syncObj, ref flag);
				foreach (CnTcpCipClientSocket current in this)
				{
					if (current.CipSocket.DeviceId == iDeviceId)
					{
						return current;
					}
				}
			}
			catch (System.Exception ex)
			{
				DbgTrace.TraceLocal("Failed to retrieve socket, err={0}", new object[]
				{
					ex.Message.ToString()
				});
			}
			finally
			{
				if (flag)
				{
					System.Threading.Monitor.Exit(syncObj);
				}
			}
			return null;
		}

		private CnTcpCipClientSocket GetSocket(string hostName)
		{
			object syncObj = this.m_objSyncList;
			bool flag = false;
			try
			{
				System.Threading.Monitor.Enter(syncObj, ref flag);
				foreach (CnTcpCipClientSocket current in this)
				{
					if (string.Compare(current.IpHost, hostName, true) == 0)
					{
						return current;
					}
				}
			}
			catch (System.Exception ex)
			{
				DbgTrace.TraceError("Failed to retrieve socket, err={0}", new object[]
				{
					ex.Message.ToString()
				});
			}
			finally
			{
				if (flag)
				{
					System.Threading.Monitor.Exit(syncObj);
				}
			}
			return null;
		}

		/// <summary>
		/// An unknown device id is ignored silently; the same holds for the three request methods
		/// below.
		/// </summary>
		public void SendUpdateRequest(int iDeviceId)
		{
			CnTcpCipClientSocket socket = this.GetSocket(iDeviceId);
			if (socket != null)
				socket.CipSocket.SendUpdateRequest();
		}

        public void SendUpdateRequestEOU(int iDeviceId)
        {
            CnTcpCipClientSocket socket = this.GetSocket(iDeviceId);
            if (socket != null)
                socket.CipSocket.SendUpdateRequestEOU();
        }

        public void SendSelectiveUpdateRequest(int iDeviceId)
        {
            CnTcpCipClientSocket socket = this.GetSocket(iDeviceId);
            if (socket != null)
                socket.CipSocket.SendSelectiveUpdateRequest();
        }

		public void SendEndofJoinQueryResponse(int iDeviceId)
		{
			CnTcpCipClientSocket socket = this.GetSocket(iDeviceId);
			if (socket != null)
				socket.CipSocket.SendEndofJoinQueryResponse();
		}

		public void SendJoin(CnsMsg msg, int iDeviceId)
		{
			this.SendJoin(msg.MsgType, iDeviceId, msg.MsgId, msg.IntValue, msg.StringValue, msg.Slots);
		}

		/// <summary>
		/// A device id of -1 sends to every socket while the list lock is held. Any other id finds
		/// the first matching socket under the lock and sends after releasing it. Example:
		/// SendJoin(Analog, -1, 10, 500, null, slots) sends analog join 10 with value 500 on every
		/// connection; with id 3, only the first socket with device id 3 gets it.
		/// </summary>
		public void SendJoin(CnsMsgType type, int iDeviceId, int iJoin, int iValue, string strValue, System.Collections.Generic.List<byte> slots)
		{
			try
			{
				if (iDeviceId == -1)
				{
					object syncObj = this.m_objSyncList;
					bool flag = false;
					try
					{
						System.Threading.Monitor.Enter(syncObj, ref flag);
						foreach (CnTcpCipClientSocket current in this)
						{
							this.SendJoin(current, type, iJoin, iValue, strValue, slots);
						}
					}
					finally
					{
						if (flag)
						{
							System.Threading.Monitor.Exit(syncObj);
						}
					}
				}
				else
				{
					CnTcpCipClientSocket cnTcpCipClientSocket = null;
					object syncObj = this.m_objSyncList;
					bool flag2 = false;
					try
					{
						System.Threading.Monitor.Enter(syncObj, ref flag2);
						foreach (CnTcpCipClientSocket current2 in this)
						{
							if (current2.CipSocket.DeviceId == iDeviceId)
							{
								cnTcpCipClientSocket = current2;
								break;
							}
						}
					}
					finally
					{
						if (flag2)
						{
							System.Threading.Monitor.Exit(syncObj);
						}
					}
					if (cnTcpCipClientSocket != null)
					{
						this.SendJoin(cnTcpCipClientSocket, type, iJoin, iValue, strValue, slots);
					}
				}
			}
			catch (System.Exception ex)
			{
				DbgTrace.TraceLocal("Failed to send join, err={0}", new object[]
				{
					ex.Message.ToString()
				});
			}
		}

		/// <summary>
		/// Message types other than these four fall through the switch and send nothing.
		/// </summary>
		private void SendJoin(CnTcpCipClientSocket socket, CnsMsgType type, int iJoin, int iValue, string strValue, System.Collections.Generic.List<byte> slots)
		{
			switch (type)
			{
			case CnsMsgType.Digital:
				socket.CipSocket.SendDigital(iJoin, iValue, slots);
				break;
			case CnsMsgType.DigitalRepeat:
				socket.CipSocket.SendDigitalRepeat(iJoin, iValue, slots);
				break;
			case CnsMsgType.Analog:
				socket.CipSocket.SendAnalog(iJoin, iValue, slots);
				break;
			case CnsMsgType.Serial:
				socket.CipSocket.SendSerial(iJoin, strValue, slots);
				break;
			}
		}

        public void SendDigital(int iDeviceId, int iJoin, int iValue, System.Collections.Generic.List<byte> slots)
        {
            this.SendJoin(CnsMsgType.Digital, iDeviceId, iJoin, iValue, null, slots);
        }
		/// <summary>
		/// Goes through the repeat-digital manager, which is created and bound to this client on
		/// first use, instead of calling SendJoin directly.
		/// </summary>
		public void SendDigitalRepeat(int iDeviceId, int iJoin, int iValue, System.Collections.Generic.List<byte> slots)
		{
			if (this.m_rpdtMgr == null)
			{
				this.m_rpdtMgr = new RepeatDigitalMgrClient();
				this.m_rpdtMgr.Initialize(this);
			}
			this.m_rpdtMgr.SendRepeatDigital(iDeviceId, iJoin, iValue, slots);
		}

        public void SendAnalog(int iDeviceId, int iJoin, int iValue, System.Collections.Generic.List<byte> slots)
        {
            this.SendJoin(CnsMsgType.Analog, iDeviceId, iJoin, iValue, null, slots);
        }

		/// <summary>
		/// A serial join carries its value in strValue, so the integer value is fixed at 0.
		/// </summary>
		public void SendSerial(int iDeviceId, int iJoin, string strValue, System.Collections.Generic.List<byte> slots)
		{
			this.SendJoin(CnsMsgType.Serial, iDeviceId, iJoin, 0, strValue, slots);
		}
	}
}
