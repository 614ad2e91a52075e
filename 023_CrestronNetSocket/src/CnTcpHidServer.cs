/*
 * Listens for HID client connections and republishes each connection's input and request events as
 * events on the server. When each socket is registered, this class subscribes to the socket's
 * mouse, keyboard and socket events and to the request events of its parser. Each handler then
 * forwards the event through CnsHelper.RaiseEvent. Applications subscribe here once instead of per
 * connection, and usually reply through the sender socket. If SSL is on, the constructor prepares
 * the secure configuration before any port is opened.
 */
using System;
using System.Net.Sockets;
using Crestron.Net.Utils;
using System.Security.Cryptography.X509Certificates;
using Crestron.Net.Utils.SystemInput;
using Crestron.Net.Utils.Win32;

namespace Crestron.Net.Socket
{
	public class CnTcpHidServer : CnTcpServer<CnTcpHidServerSocket>
	{
		public event Action<object, Crestron.Net.Utils.SystemInput.MouseEventArgs> MouseEvent;
		public event Action<object, Crestron.Net.Utils.SystemInput.KeyboardEventArgs> KeyboardEvent;
		public event Action<object, AuthenticateRequestEventArgs> AuthenticateRequest;
		public event Action<object, CapabilityRequestEventArgs> CapabilityRequest;
		public event Action<object, RemoteDisplaysRequestEventArgs> RemoteDisplaysRequest;
		public event Action<object, RemoteCmdsRequestEventArgs> RemoteCmdsRequest;
		public event Action<object, RemoteCmdSendEventArgs> RemoteCmdSend;
		public event Action<object, LanguagesRequestEventArgs> LanguagesRequest;
		public event Action<object, SocketEventArgs> SocketEvent;
		public event Action<object, MonitorStatusRequestEventArgs> MonitorStatusRequest;
		public event Action<object, SessionStatusRequestEventArgs> SessionStatusRequest;
		public event Action<object, DeviceTimeRequestEventArgs> DeviceTimeRequest;
		public event Action<object, InfoRequestEventArgs> InfoRequest;
		public event Action<object, JsonRequestEventArgs> JsonRequest;
		public event Action<object, ClipboardResponseEventArgs> ClipboardResponse;

		/// <summary>
		/// Empty settingsPath or certPath leaves the matching CSecureConfig default unchanged. The
		/// paths are set before the config object is created and init(true) runs, so init sees
		/// them. Without sslEnable nothing is configured and SecureSession keeps its default.
		/// </summary>
		public CnTcpHidServer(bool sslEnable, string settingsPath = "", string certPath = "")
		{
			if (sslEnable)
			{
                
				if (settingsPath.Length > 0)
					CSecureConfig.UserSettingPath = settingsPath;

				if (certPath.Length > 0)
					CSecureConfig.UserCertPath = certPath;




				CSecureConfig config = new CSecureConfig();
				config.init(true);
				SecureSession = SecureMode.Basic;
			}
		}

		public CnTcpHidServer() { }

		/// <summary>
		/// Listens on port 49500 when no port is given.
		/// </summary>
		public void Initialize()
		{
			Initialize(49500);
		}

		public override void Initialize(int iPort)
		{
			base.Initialize(iPort);
		}

		/// <summary>
		/// The base handlers are attached first, then the HID-specific ones. Each socket gets its
		/// own subscriptions, so events from every connection reach the same server events.
		/// </summary>
		protected override void RegisterSocketEvent<TSocket>(TSocket socketRef)
		{
			base.RegisterSocketEvent<TSocket>(socketRef);
			CnTcpHidServerSocket socket = socketRef as CnTcpHidServerSocket;
			socket.MouseEvent += new Action<object, Crestron.Net.Utils.SystemInput.MouseEventArgs>(OnMouseEvent);
			socket.KeyboardEvent += new Action<object, Crestron.Net.Utils.SystemInput.KeyboardEventArgs>(OnKeyStateChanged);
			socket.Parser.AuthenticationRequest += new Action<object, AuthenticateRequestEventArgs>(OnAuthenticationRequest);
			socket.Parser.CapabilityRequest += new Action<object, CapabilityRequestEventArgs>(OnCapabilityRequest);
			socket.Parser.RemoteDisplaysRequest += new Action<object, RemoteDisplaysRequestEventArgs>(OnRemoteDisplaysRequest);
			socket.Parser.RemoteCmdsRequest += new Action<object, RemoteCmdsRequestEventArgs>(OnRemoteCmdsRequest);
			socket.Parser.RemoteCmdSend += new Action<object, RemoteCmdSendEventArgs>(OnRemoteCmdSend);
			socket.Parser.LanguagesRequest += new Action<object, LanguagesRequestEventArgs>(OnLanguagesRequest);
			socket.Parser.MonitorStatusRequest += new Action<object, MonitorStatusRequestEventArgs>(OnMonitorStatusRequest);
			socket.Parser.SessionStatusRequest += new Action<object, SessionStatusRequestEventArgs>(OnSessionStatusRequest);
			socket.Parser.DeviceTimeRequest += new Action<object, DeviceTimeRequestEventArgs>(OnDeviceTimeRequest);
			socket.Parser.JsonDataRequest += new Action<object, JsonRequestEventArgs>(OnJsonRequest);
			socket.Parser.InfoRequest += new Action<object, InfoRequestEventArgs>(OnInfoRequest);
			socket.SocketEvent += new Action<object, SocketEventArgs>(Socket_SocketEvent);
			socket.Parser.ClipboardDataResponse += new Action<object, ClipboardResponseEventArgs>(OnClipboardResponse);
			
        }

		/// <summary>
		/// Re-raises with the socket as sender, so listeners can tell which connection changed
		/// state.
		/// </summary>
		private void Socket_SocketEvent(object arg1, SocketEventArgs arg2)
		{
			CnsHelper.RaiseEvent(SocketEvent, arg1, arg2);
		}
		private void OnMonitorStatusRequest(object sender, MonitorStatusRequestEventArgs args)
		{
			CnsHelper.RaiseEvent(MonitorStatusRequest, sender, args);
		}

		private void OnSessionStatusRequest(object sender, SessionStatusRequestEventArgs args)
		{
			CnsHelper.RaiseEvent(SessionStatusRequest, sender, args);
		}
		private void OnAuthenticationRequest(object sender, AuthenticateRequestEventArgs args)
		{
			CnsHelper.RaiseEvent(AuthenticateRequest, sender, args);
		}

		private void OnJsonRequest(object sender, JsonRequestEventArgs args)
		{
			CnsHelper.RaiseEvent(JsonRequest, sender, args);
		}
		
		private void OnCapabilityRequest(object sender, CapabilityRequestEventArgs args)
		{
			CnsHelper.RaiseEvent(CapabilityRequest, sender, args);
		}

		private void OnRemoteDisplaysRequest(object sender, RemoteDisplaysRequestEventArgs args)
		{
			CnsHelper.RaiseEvent(RemoteDisplaysRequest, sender, args);
		}

		private void OnRemoteCmdsRequest(object sender, RemoteCmdsRequestEventArgs args)
		{
			CnsHelper.RaiseEvent(RemoteCmdsRequest, sender, args);
		}

		private void OnRemoteCmdSend(object sender, RemoteCmdSendEventArgs args)
		{
			CnsHelper.RaiseEvent(RemoteCmdSend, sender, args);
		}

		private void OnLanguagesRequest(object sender, LanguagesRequestEventArgs args)
		{
			CnsHelper.RaiseEvent(LanguagesRequest, sender, args);
		}

		/// <summary>
		/// Raises with this server as sender instead of the socket, so mouse listeners cannot tell
		/// which connection the input came from. Keyboard events keep the socket as sender.
		/// </summary>
		private void OnMouseEvent(object arg1, Crestron.Net.Utils.SystemInput.MouseEventArgs arg2)
		{
			CnsHelper.RaiseEvent(MouseEvent, this, arg2);
		}
		private void OnKeyStateChanged(object sender, Crestron.Net.Utils.SystemInput.KeyboardEventArgs args)
		{
			CnsHelper.RaiseEvent(KeyboardEvent, sender, args);
		}

		/// <summary>
		/// A failure to start listening is reported through the same SocketEvent that connection
		/// state changes use.
		/// </summary>
		protected override void OnListenPortStartFailed(object sender, SocketEventArgs args)
		{
			CnsHelper.RaiseEvent(SocketEvent, sender, args);
		}

		private void OnDeviceTimeRequest(object sender, DeviceTimeRequestEventArgs args)
		{
			CnsHelper.RaiseEvent(DeviceTimeRequest, sender, args);
		}

		private void OnInfoRequest(Object sender, InfoRequestEventArgs args)
		{
			CnsHelper.RaiseEvent(InfoRequest, sender, args);
		}

		private void OnClipboardResponse(object sender, ClipboardResponseEventArgs args)
		{
			CnsHelper.RaiseEvent(ClipboardResponse, sender, args);
		}
    }
}
