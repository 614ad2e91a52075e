/*
 * TCP HID server that accepts CnTcpHidServerSocket clients and republishes their input and
 * protocol requests as its own events. When each socket is registered, the server subscribes to
 * its mouse and keyboard events and to the authentication, capability, remote display, remote
 * command and language requests from its parser. Every handler forwards the arguments through
 * CnsHelper.RaiseEvent. A failure to start listening is reported through SocketEvent. SSL can be
 * turned on for the whole server at construction, and the port defaults to 49500.
 */
using System;
using Crestron.Net.Utils;
using Crestron.Net.Utils.Socket;
using Crestron.Net.Utils.SystemInput;
using Crestron.Net.Utils.Win32;

namespace Crestron.Net.Socket
{
    public class CnTcpHidServer : CnTcpServer<CnTcpHidServerSocket>
    {
        /// <summary>
        /// Constructor that enables SSL on entire TCPHid server
        /// </summary>
        /// <param name="sslEnable">Whether or not to enable SSL</param>
        public CnTcpHidServer(bool sslEnable, string settingsPath = "", string certPath = "")
        {
            //
            // Initialize server-wide SSL parameters
            //
            if (sslEnable)
            {
                // Empty path strings leave the shared CSecureConfig paths as they were, and the
                // paths must not be null because their Length is read.
                if (settingsPath.Length > 0)
                {
                    // These are static settings, so they apply to every server in the process, and
                    // they are set before the config object is created and initialized.
                    CSecureConfig.UserSettingPath = settingsPath;
                }

                if (certPath.Length > 0)
                {
                    CSecureConfig.UserCertPath = certPath;
                }

                CSecureConfig sslConfig = new CSecureConfig();
                sslConfig.init(true);

                // Sessions are marked SecureMode.Basic only after the configuration has been
                // initialized.
                this.SecureSession = SecureMode.Basic;
            }
        }

        public CnTcpHidServer()
        { 

        }
        /// <summary>
        /// Hides the base parameterless Initialize so that the default port is 49500.
        /// </summary>
        public new void Initialize()
        {
            base.Initialize(49500);
        }

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="iPort"></param>
        public override void Initialize(int iPort)
        {
            base.Initialize(iPort);
        }

        /// <summary>
        /// Base registration runs first. The cast goes through object because TSocket is a generic
        /// type. A socket of any other type makes socket null, and the subscriptions then throw.
        /// </summary>
        protected override void RegisterSocketEvent<TSocket>(TSocket socketRef)
        {
            base.RegisterSocketEvent(socketRef);

            CnTcpHidServerSocket socket = ((Object)socketRef) as CnTcpHidServerSocket;
            socket.MouseEvent += OnMouseEvent;
            socket.KeyboardEvent += OnKeyStateChanged;
            // The request events come from the socket's Parser rather than from the socket itself.
            socket.Parser.AuthenticationRequest += OnAuthenticationRequest;
            socket.Parser.CapabilityRequest += OnCapabilityRequest;
            socket.Parser.RemoteDisplaysRequest += OnRemoteDisplaysRequest;
            socket.Parser.RemoteCmdsRequest += OnRemoteCmdsRequest;
            socket.Parser.RemoteCmdSend += OnRemoteCmdSend;
            socket.Parser.LanguagesRequest += OnLanguagesRequest;
        }

        public event Action<Object, MouseEventArgs> MouseEvent;

        private void OnAuthenticationRequest(object sender, AuthenticateRequestEventArgs args)
        {
            CnsHelper.RaiseEvent(AuthenticateRequest, sender, args);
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
        /// Unlike the other handlers, this one passes the server itself as sender instead of the
        /// socket that raised the mouse event.
        /// </summary>
        private void OnMouseEvent(object arg1, MouseEventArgs arg2)
        {
            CnsHelper.RaiseEvent( MouseEvent, this, arg2 );
        }

        public event Action<Object, KeyboardEventArgs> KeyboardEvent;

        private void OnKeyStateChanged( Object sender, KeyboardEventArgs args )
        {
            CnsHelper.RaiseEvent(KeyboardEvent, sender, args);
        }

        public event Action<Object, AuthenticateRequestEventArgs> AuthenticateRequest;

        public event Action<Object, CapabilityRequestEventArgs> CapabilityRequest;

        public event Action<Object, RemoteDisplaysRequestEventArgs> RemoteDisplaysRequest;
        public event Action<Object, RemoteCmdsRequestEventArgs> RemoteCmdsRequest;
        public event Action<Object, RemoteCmdSendEventArgs> RemoteCmdSend;

        public event Action<Object, LanguagesRequestEventArgs> LanguagesRequest;

        /// <summary>
        /// Listen start failures reach subscribers through SocketEvent with the original sender and
        /// arguments.
        /// </summary>
        protected override void OnListenPortStartFailed(object sender, SocketEventArgs args)
        {
            CnsHelper.RaiseEvent(SocketEvent, sender, args);
        }

        public event Action<Object, SocketEventArgs> SocketEvent;
    }

    /// <summary>
    /// Carries a remote command type and text together with a caller-supplied object.
    /// </summary>
    public class RemoteCmdSendEventArgs : EventArgs
    {
        public RemoteCmdSendEventArgs(short type, string cmd, object custObj)
        {
            m_strCmd = cmd;
            m_cmdType = type;
            m_custObj = custObj;
        }

        public string Cmd { get { return m_strCmd; } }
        public short CmdType { get { return m_cmdType; } }
        public object CustObj { get { return m_custObj; } }

        private short m_cmdType;
        private string m_strCmd = "";
        private object m_custObj = null;
    }

    /// <summary>
    /// Carries the version string from a capability request.
    /// </summary>
    public class CapabilityRequestEventArgs : EventArgs
    {
        public CapabilityRequestEventArgs(string ver, object custObj)
        {
            m_strVer = ver;
            m_custObj = custObj;
        }

        public string Version { get { return m_strVer; } }
        public object CustObj { get { return m_custObj; } }

        private string m_strVer = "";
        private object m_custObj = null;
    }

    /// <summary>
    /// Holds the user name and password exactly as received and exposes them through read-only
    /// properties.
    /// </summary>
    public class AuthenticateRequestEventArgs : EventArgs
    {
        public AuthenticateRequestEventArgs( string user, string pwd, object custObj )
        {
            m_strUser = user;
            m_strPwd = pwd;
            m_custObj = custObj;
        }

        public string User { get { return m_strUser; } }
        public string Password { get { return m_strPwd; } }
        public object CustObj { get { return m_custObj; } }

        private string m_strUser = "";
        private string m_strPwd = "";
        private object m_custObj = null;
    }
}
