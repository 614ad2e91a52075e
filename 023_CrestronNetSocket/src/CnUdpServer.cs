using System;
using Crestron.Net.Utils;

namespace Crestron.Net.Socket
{
	/// <summary>
	/// Owns one listening socket plus a locked list of per-endpoint sockets of type T.
	/// </summary>
	public abstract class CnUdpServer<T> : CnSocketCollection<T>, ICnsServer
		where T : new()
	{
		protected	CnUdpServerSocket m_listener = null;
        protected override void Dispose(bool bDisposing)
        {
            // The socket list is released first and the listener after it.
            base.Dispose(bDisposing);
            if(bDisposing)
            {
                if (m_listener != null) 
                { 
                    m_listener.Dispose(); m_listener = null; 
                }
            }
        }

		/// <summary>
		/// Initialize 
		/// </summary>
		public virtual void Initialize(int iPort)
		{
			// Order matters: the listener is created, then subscribed, then initialized, so events
			// raised by Initialize are not missed. Subclasses supply a derived listener through
			// CreateListener.
			m_listener = CreateListener();
			RegisterSocketEvent();
			m_listener.Initialize(null, iPort);
		}

		protected virtual CnUdpServerSocket CreateListener()
		{
			return new CnUdpServerSocket();
		}

		/// <summary>
		/// Register socket event, all its children inheriting this class should override this function
		/// </summary>
		protected virtual void RegisterSocketEvent()
		{
            m_listener.SocketEvent += OnSocketEvent;
		}

        /// <summary>
        /// Call back when socket is closed
        /// </summary>
		protected override void OnSocketedClosed(object sender, SocketEventArgs args)
		{
            // sender must be a T. Any other sender makes the cast throw.
            UpdateSocketList((T)sender, false);
		}

		/// <summary>
		/// Add a socket for the endpoint, or return the existing one
		/// </summary>
		/// <param name="ep"></param>
		/// <returns></returns>
		protected T AddSocket(System.Net.IPEndPoint ep)
		{
			T socket = default(T);
			try
			{
				lock (m_objSyncList)
				{
					//check to see if the ep already exist
					foreach(T sckt in this)
					{
                        if((sckt as CnSocket).IpEp.ToString() == ep.ToString())
						{
							return sckt;
						}
					}
                    // The socket is created and added inside the lock, so two concurrent calls for
                    // one endpoint cannot both add it.
                    socket = Activator.CreateInstance<T>();
					base.Add(socket);
					DbgTrace.TraceAlways("Added socket to list, count={0}", Count);
				}
                // Event wiring and OnIpaCreated run outside the lock, and only for
                // CnUdpRemoteClientSocket instances.
                CnUdpRemoteClientSocket clntSocket = socket as CnUdpRemoteClientSocket;
				if (clntSocket != null)
				{
					clntSocket.SocketEvent += OnSocketEvent;
					clntSocket.OnIpaCreated(ep);
				}
			}
			catch (Exception ex)
			{
				DbgTrace.TraceError("Failed to add socket, err={0}", ex.Message.ToString());
			}
			// After an exception this returns whatever was created so far, which may be
			// default(T).
			return socket;
		}

		/// <summary>
		/// Get socket based on endpoint
		/// </summary>
		protected T GetSocket(System.Net.IPEndPoint ep)
		{
			try
			{
				lock (m_objSyncList)
				{
					if (Count > 0)
					{
						foreach(T sckt in this)
						{
							if(object.Equals(((CnSocket)(object)sckt).IpEp, ep)) 
							{
								return sckt;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				DbgTrace.TraceLocal("Failed to retrieve socket, err={0}", ex.Message.ToString());
			}
			// Returns default(T), which is null for reference types, when the list is empty or
			// nothing matches.
			return default(T);
		}
	}
}
