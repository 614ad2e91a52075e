using System;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// The event args for AuthenticateResposne event, used to inform application the server token
    /// and the endpoint it belongs.
    /// </summary>
    public class AuthenticateResponseEventArgs : System.EventArgs
    {
        /// <summary>
        /// The returned token.
        /// </summary>
        public string Token
        {
            get { return m_strToken; }
        }

        /// <summary>
        /// The port associated with the token.
        /// </summary>
        public int Port
        {
            get { return m_iPort; }
        }

        /// <summary>
        /// The custom parameter specified by application in this module.
        /// </summary>
        public object CustParam
        {
            get { return m_objCustParam; }
        }
        /// <summary>
        /// Every field is set only in the constructor, so instances do not change after creation.
        /// </summary>
        private int m_iPort;

        /// <summary>
        /// The protocol associated with the port and token.
        /// </summary>
        public NetworkProtocol Protocol
        {
            get { return m_iProtocol; }
        }
        private NetworkProtocol m_iProtocol;
        private object m_objCustParam;
        /// <summary>
        /// The constructor always overwrites this "" default, so Token is null whenever null is
        /// passed in.
        /// </summary>
        private string m_strToken = "";

        /// <summary>
        /// Constructor for token response args.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="iPort">The associated port.</param>
        /// <param name="protocol">The associated protocol.</param>
        /// <param name="custObj">The custom parameter</param>
        public AuthenticateResponseEventArgs(string token, int iPort, NetworkProtocol protocol, object custObj)
        {
            m_strToken = token;
            m_iPort = iPort;
            m_iProtocol = protocol;
            m_objCustParam = custObj;
        }
    }
}
