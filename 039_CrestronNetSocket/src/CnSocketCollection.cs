/*
 * Keeps a list of sockets, each treated as a CnSocket by a cast, behind one lock. It adds and
 * removes sockets, disposing them on removal, finds the first socket whose IpHost (and optionally
 * Port) matches, and disposes all of them on Dispose. OnSocketEvent is the handler subclasses
 * attach to each socket. It routes Closed, Connected, Disconnected and DNS-failure events to
 * virtual hooks and forwards Data to the collection's own SocketEvent, with the collection as
 * sender.
 */
using System;
using System.Collections.Generic;
using Crestron.Net.Utils;
using System.Diagnostics;
using System.Net.Sockets;
using Crestron.Net.Utils.Helpers;


namespace Crestron.Net.Socket
{
	/// <summary>
	/// management of a list of sockets
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class CnSocketCollection<T>: List<T>, IDisposable
	{
		#region Members
		/// <summary>
		/// Guards only the operations in this class; List&lt;T&gt; methods called directly from
		/// outside do not take it.
		/// </summary>
		protected readonly object m_objSyncList = new object();
		#endregion

		#region SocketEvent
		public event Action<object, SocketEventArgs> SocketEvent;

		#endregion

		#region Dispose
		/// <summary>
		/// thread safe dispose operation
		/// </summary>
		public void Dispose()
		{
			// Take this object off the Finalization queue
			// and prevent finalization code from executing a second time.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// dispose method
		/// </summary>
		/// <param name="bDisposing"></param>
		protected virtual void Dispose(bool bDisposing)
		{
			if (bDisposing)
			{
				try
				{
                    // Every socket is disposed and the list cleared under the lock, so no lookup
                    // sees a disposed socket still in the list.
                    lock (m_objSyncList)
                    {
                        // close all sockets and clear list
                        if (Count > 0)
                        {
                            foreach (T socket in this)
                            {
                                DisposeSocket(socket);
                            }
                        }
                        Clear();
                    }
				}
				catch (Exception ex)
				{
					CnsDbg.TraceLocal("Failed to dispose socket collection, err={0}", ex.Message.ToString());
				}
			}
		}
		private void DisposeSocket<TSocket>(TSocket t)
		{
			try
			{
                CnSocket cs = t as CnSocket;

					cs.Dispose();
			}
			catch (Exception ex)
			{
				CnsDbg.TraceLocal("Failed to dispose socket in collection, err={0}", ex.Message.ToString());
			}
		}
		#endregion

		/// <summary>
		/// true appends the socket (List.Add allows duplicates); false removes the first equal
		/// entry and then disposes the socket, even when it was not in the list.
		/// </summary>
		public void UpdateSocketList(T socket, bool bAdd)
		{
			try
			{
				lock (m_objSyncList)
				{
					if (bAdd)
					{
						Add(socket);
						CnsDbg.TraceAlways(TraceEventType.Information, "Added socket to list, count={0}", Count);
					}
					else
					{
						Remove(socket);
						CnSocket cs = socket as CnSocket;
							cs.Dispose();
						CnsDbg.TraceAlways(TraceEventType.Information, "Removed socket from list, count={0}", Count);
					}
				}
			}
			catch (Exception ex)
			{
				CnsDbg.TraceAlways(TraceEventType.Warning, "Failed to add socket to list, err={0}", ex.Message.ToString());
			}
		}

		/// <summary>
		/// Matches against IpHost, the host string passed to CreateIpa rather than the resolved
		/// address; returns the first match, or default(T) when none matches.
		/// </summary>
		protected T GetSocket(string strIpAddr, int iPort)
		{
			try
			{
                lock (m_objSyncList)
                {
                    foreach (T socket in this)
                    {
                        CnSocket s = (CnSocket)((object)socket);
                        if (s.IpHost == strIpAddr && s.Port == iPort)
                            return socket;
                    }
                }
            }
			catch (Exception ex)
			{
				CnsDbg.TraceLocal("Failed to retrieve socket, err={0}", ex.Message.ToString());
			}
			return default(T);
        }
        
        protected T GetSocket(string strIpAddr)
        {
            try
            {
                lock (m_objSyncList)
                {
                    foreach (T socket in this)
                    {
                        CnSocket s = (CnSocket)((object)socket);
                        // Ignores the port, so with several sockets on one host the first one
                        // added wins.
                        if (s.IpHost == strIpAddr)
                            return socket;
                    }
                }
            }
            catch (Exception ex)
            {
                CnsDbg.TraceLocal("Failed to retrieve socket, err={0}", ex.Message.ToString());
            }
            return default(T);
        }
		protected void RemoveSocket(string strIpAddr)

		{
			try
			{
                lock (m_objSyncList)
                {
                    foreach (T socket in this)
                    {
                        CnSocket s = (CnSocket)((object)socket);
                        if (s.IpHost == strIpAddr)
                        {
                            Remove(socket); // release my reference
                            s.Dispose();    // call dispose directly                           

                            CnsDbg.TraceAlways(TraceEventType.Information, "Removed socket from list, count={0}", Count);
                            // Stopping here matters: after Remove, the foreach enumerator would
                            // throw on its next step.
                            break;
                        }
                    }
                }
			}
			catch (Exception ex)
			{
				CnsDbg.TraceLocal("Failed to retrieve socket, err={0}", ex.Message.ToString());
			}
		}

		/// <summary>
		/// disconnect a client
		/// </summary>
		/// <param name="strIPAddr"></param>
		/// <param name="iPort"></param>
		public void Dispose(string strIPAddr, int iPort)
		{
			try
			{
				// If no socket matches, default(T) goes to UpdateSocketList and the failure is
				// caught and traced.
				T socket = GetSocket(strIPAddr, iPort);
				UpdateSocketList(socket, false);
			}
			catch (Exception ex)
			{
				CnsDbg.TraceLocal("Failed to shut down socket, err={0}", ex.Message.ToString());
			}
		}

		#region Event Handling
		protected virtual void RaiseSocketEvent(object sender, SocketEventArgs args)
		{
			try
			{
				if (SocketEvent != null) // raise event	
					SocketEvent(this, args);
			}
			catch (Exception ex)
			{
				CnsDbg.TraceAlways(TraceEventType.Warning, "Failed to raise connect event from tcp client, err={0}", ex.Message.ToString());
			}
		}

		/// <summary>
		/// Attached to each socket by CnUdpClient.RegisterSocketEvent.
		/// </summary>
		protected virtual void OnSocketEvent(object sender, SocketEventArgs args)
		{
			try
			{
				CnsDbg.TraceLocal("OnSocketEvent, sender={0}, status={1}", sender.GetType().Name, args.SocketEventType.ToString());

				switch (args.SocketEventType)
				{
                    case SocketEventType.Closed:
						OnSocketedClosed(sender, args);
						break;
					case SocketEventType.Connected:
						OnConnected(sender, args);
						break;
					case SocketEventType.Disconnected:
						OnDisconnected(sender, args);
						break;
					case SocketEventType.Data:
						// Only Data reaches outside subscribers; the other types go to the hooks
						// below.
						RaiseSocketEvent(sender, args);
						break;
					case SocketEventType.DnsHostNameResolutionFailed:
						OnDnsHostNameResolutionFailed(sender, args);
						break;
					default:
						break;
				}
			}
			catch (Exception ex)
			{
                CnsDbg.TraceAlways(TraceEventType.Warning, "Failed to proc socket event, err={0}", ex.Message.ToString());
			}
		}

		/// <summary>
		/// send msg to listening hosts to refresh client list. will not be implemented in base class
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		protected virtual void OnDnsHostNameResolutionFailed(object sender, SocketEventArgs args)
		{
		}

		protected virtual void OnSocketedClosed(object sender, SocketEventArgs args)
		{
		}
		protected virtual void OnConnected(object sender, SocketEventArgs args)
		{
		}
		protected virtual void OnDisconnected(object sender, SocketEventArgs args)
		{
		}
		#endregion
	}
}
