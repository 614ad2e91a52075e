/*
 * Event-argument types carrying the payloads of auto-discovery replies and of authentication,
 * capability, info, JSON, language, session, monitor, remote-command and heartbeat messages. Most
 * take every value in their constructor and expose it read-only. A few allow a status or flag to
 * be changed later. Nearly all carry an opaque custom object that is stored and handed back
 * untouched, so a handler can tie a reply to the request or connection it came from.
 */
using System;

using Crestron.Net.Utils.MessageQueue;

namespace Crestron.Net.Socket
{
    /// <summary>
    /// Describes one auto-discovery reply. Only the packet type is fixed by the constructor; every
    /// other value is filled in afterwards through setters.
    /// </summary>
    public class AutoDiscoveryQueryResponseEventArgs : EventArgs
    {
        UdpCipPacketType m_packetType;
        AutoDiscoveryQueryFlag m_queryFlag;
        string m_hostName;
        string m_firmwareName;
        short m_ipId;

        object m_custObj;
        /// <summary>
        /// Public field that IpAddr also reads and writes, so both always show the same address.
        /// </summary>
        public System.Net.IPAddress Address;

        public UdpCipPacketType PacketType
        {
            get
            {
                return m_packetType;
            }
        }

        public AutoDiscoveryQueryFlag QueryFlag
        {
            get
            {
                return m_queryFlag;
            }
            set
            {
                m_queryFlag = value;
            }
        }

        public string HostName
        {
            get
            {
                return m_hostName;
            }
            set
            {
                m_hostName = value;
            }
        }

        public string FirmwareName
        {
            get
            {
                return m_firmwareName;
            }
            set
            {
                m_firmwareName = value;
            }
        }

        public short IpId
        {
            get
            {
                return m_ipId;
            }
            set
            {
                m_ipId = value;
            }
        }

        public System.Net.IPAddress IpAddr
        {
            get
            {
                return Address;
            }
            set
            {
                Address = value;
            }
        }

        /// <summary>
        /// Opaque caller object carried with the reply; nothing in this class reads it.
        /// </summary>
        public object CustParam
        {
            get
            {
                return m_custObj;
            }
            set
            {
                m_custObj = value;
            }
        }

        /// <summary>
        /// Convenience property which aliases to QueryFlag.
        /// </summary>
        public AutoDiscoveryQueryFlag Flag
        {
            get
            {
                return m_queryFlag;
            }
            set
            {
                m_queryFlag = value;
            }
        }


        public AutoDiscoveryQueryResponseEventArgs(UdpCipPacketType type) : base()
        {
            m_packetType = type;
        }
    }

    /// <summary>
    /// User and password are fixed at construction. The "" initialisers are overwritten by whatever
    /// the constructor receives, null included.
    /// </summary>
    public class AuthenticateRequestEventArgs : EventArgs
    {
        string m_strUser = "";
        string m_strPwd = "";

        object m_custObj;

        public string User
        {
            get
            {
                return m_strUser;
            }
        }

        public string Password
        {
            get
            {
                return m_strPwd;
            }
        }

        public object CustObj
        {
            get
            {
                return m_custObj;
            }
        }

        public AuthenticateRequestEventArgs(string user, string pwd, object custObj)
        {
            m_strUser = user;
            m_strPwd = pwd;

            m_custObj = custObj;
        }
    }

    /// <summary>
    /// Carries the token, port and protocol returned for an authentication; none can change after
    /// construction.
    /// </summary>
    public class AuthenticateResponseEventArgs : EventArgs
    {
        string m_strToken = "";
        int m_iPort;
        NetworkProtocol m_iProtocol;
        object m_objCustParam;

        public string Token
        {
            get
            {
                return m_strToken;
            }
        }

        public int Port
        {
            get
            {
                return m_iPort;
            }
        }

        public object CustParam
        {
            get
            {
                return m_objCustParam;
            }
        }

        public NetworkProtocol Protocol
        {
            get
            {
                return m_iProtocol;
            }
        }

        public AuthenticateResponseEventArgs(string token, int iPort,
            NetworkProtocol protocol, object custObj)
        {
            m_strToken = token;
            m_iPort = iPort;
            m_iProtocol = protocol;

            m_objCustParam = custObj;
        }
    }

    /// <summary>
    /// Carries the version string of a capability request together with the caller's object.
    /// </summary>
    public class CapabilityRequestEventArgs : EventArgs
    {
        string m_strVer = "";

        object m_custObj;

        public string Version
        {
            get
            {
                return m_strVer;
            }
        }

        public object CustObj
        {
            get
            {
                return m_custObj;
            }
        }

        public CapabilityRequestEventArgs(string ver, object custObj)
        {
            m_strVer = ver;

            m_custObj = custObj;
        }
    }

    /// <summary>
    /// Capability is an unsigned 64-bit value passed through as received; this class gives its bits
    /// no meaning.
    /// </summary>
    public class CapabilityResponseEventArgs : EventArgs
    {
        string m_strProductName = "";
        string m_strVer = "";
        ulong m_iCapability;

        object m_objCustParam;

        public string ProductName
        {
            get
            {
                return m_strProductName;
            }
        }

        public string Version
        {
            get
            {
                return m_strVer;
            }
        }

        public ulong Capability
        {
            get
            {
                return m_iCapability;
            }
        }

        public object CustParam
        {
            get
            {
                return m_objCustParam;
            }
        }

        public CapabilityResponseEventArgs(string prodName, string ver, ulong capability, object custObj)
        {
            m_strProductName = prodName;
            m_strVer = ver;
            m_iCapability = capability;

            m_objCustParam = custObj;
        }
    }

    /// <summary>
    /// Carries a clipboard message string and the caller's object, both read-only.
    /// </summary>
    public class ClipboardResponseEventArgs : EventArgs
    {
        string msg;
        object custObj;
        public string Msg
        {
            get { return msg; }
        }

        public object CustObj
        {
            get
            {
                return custObj;
            }
        }

        public ClipboardResponseEventArgs(string msg, object custObj)
        {
            this.msg = msg;
            this.custObj = custObj;
        }
    }

    /// <summary>
    /// Status can be changed after construction, unlike most of these classes; CustObj cannot.
    /// </summary>
    public class DeviceTimeRequestEventArgs : EventArgs
    {

        int m_status;

        object m_custObj;

        public int Status
        {
            get
            {
                return m_status;
            }
            set
            {
                m_status = value;
            }
        }

        public object CustObj
        {
            get
            {
                return m_custObj;
            }
        }

        public DeviceTimeRequestEventArgs(int s, object custObj)
        {
            m_status = s;

            m_custObj = custObj;
        }
    }

    /// <summary>
    /// Carries an info request string and the caller's object.
    /// </summary>
    public class InfoRequestEventArgs : EventArgs
    {
        string m_strInfo = "";

        object m_custObj;

        public string Info
        {
            get
            {
                return m_strInfo;
            }
        }

        public object CustObj
        {
            get
            {
                return m_custObj;
            }
        }

        public InfoRequestEventArgs(string info, object custObj)
        {
            m_strInfo = info;

            m_custObj = custObj;
        }
    }

    /// <summary>
    /// Carries the token of an info reply and the caller's object, both read-only.
    /// </summary>
    public class InfoResponseEventArgs : EventArgs
    {
        string m_strToken = "";
        object m_objCustParam;

        public string Token
        {
            get
            {
                return m_strToken;
            }
        }

        public object CustParam
        {
            get
            {
                return m_objCustParam;
            }
        }

        public InfoResponseEventArgs(string token, object custObj)
        {
            m_strToken = token;
            m_objCustParam = custObj;
        }
    }

    /// <summary>
    /// Carries a JSON payload as a raw string; nothing here parses it.
    /// </summary>
    public class JsonRequestEventArgs : EventArgs
    {
        string m_strJson = "";

        object m_custObj;

        public string JsonStr
        {
            get
            {
                return m_strJson;
            }
        }

        public object CustObj
        {
            get
            {
                return m_custObj;
            }
        }

        public JsonRequestEventArgs(string json, object custObj)
        {
            m_strJson = json;

            m_custObj = custObj;
        }
    }

    /// <summary>
    /// The request status is an int, while SessionStatusResponseEventArgs holds a short.
    /// </summary>
    public class SessionStatusRequestEventArgs : EventArgs
    {
        int m_status;

        object m_custObj;

        public int Status
        {
            get
            {
                return m_status;
            }
            set
            {
                m_status = value;
            }
        }

        public object CustObj
        {
            get
            {
                return m_custObj;
            }
        }

        public SessionStatusRequestEventArgs(int s, object custObj)
        {
            m_status = s;

            m_custObj = custObj;
        }
    }

    /// <summary>
    /// The reply status is a short and can be changed after construction.
    /// </summary>
    public class SessionStatusResponseEventArgs : EventArgs
    {
        short m_status;

        object m_custObj;

        public short Status
        {
            get
            {
                return m_status;
            }
            set
            {
                m_status = value;
            }
        }

        public object CustObj
        {
            get
            {
                return m_custObj;
            }
        }

        public SessionStatusResponseEventArgs(short s, object custObj)
        {
            m_status = s;

            m_custObj = custObj;
        }
    }

    /// <summary>
    /// Holds the caller's list itself, so later changes to that list show through LanguageList.
    /// </summary>
    public class LanguagesResponseEventArgs : EventArgs
    {
        System.Collections.Generic.List<string> m_strLanguageList;
        string m_strCurLanguage;

        object m_objCustParam;

        public string CurLanguage
        {
            get
            {
                return m_strCurLanguage;
            }
        }

        public System.Collections.Generic.List<string> LanguageList
        {
            get
            {
                return m_strLanguageList;
            }
        }

        public object CustParam
        {
            get
            {
                return m_objCustParam;
            }
        }
        public LanguagesResponseEventArgs(string strCurLanguage, System.Collections.Generic.List<string> strLanguagelist, object custObj)
        {
            m_strCurLanguage = strCurLanguage;
            m_strLanguageList = strLanguagelist;

            m_objCustParam = custObj;
        }
    }

    /// <summary>
    /// Carries the current language of a request and the caller's object.
    /// </summary>
    public class LanguagesRequestEventArgs : EventArgs
    {
        string m_strCurLanguage = "";

        object m_custObj;

        public string CurLanguage
        {
            get
            {
                return m_strCurLanguage;
            }
        }

        public object CustObj
        {
            get
            {
                return m_custObj;
            }
        }

        public LanguagesRequestEventArgs(string strLang, object custObj)
        {
            m_strCurLanguage = strLang;

            m_custObj = custObj;
        }
    }

    /// <summary>
    /// The monitor status is a short and can be changed after construction.
    /// </summary>
    public class MonitorStatusResponseEventArgs : EventArgs
    {
        short m_status;

        object m_custObj;

        public short Status
        {
            get
            {
                return m_status;
            }
            set
            {
                m_status = value;
            }
        }

        public object CustObj
        {
            get
            {
                return m_custObj;
            }
        }

        public MonitorStatusResponseEventArgs(short s, object custObj)
        {
            m_status = s;

            m_custObj = custObj;
        }
    }

    /// <summary>
    /// The constructor takes the type first, then the command, then the feedback, which is not the
    /// order the fields are declared in.
    /// </summary>
    public class RemoteCmdFeedbackEventArgs : EventArgs
    {
        string m_strCmd = "";
        short m_cmdType;
        short m_cmdFeedback;

        object m_custObj;

        public string Cmd
        {
            get
            {
                return m_strCmd;
            }
        }

        public short CmdType
        {
            get
            {
                return m_cmdType;
            }
        }

        public short CmdFeedback
        {
            get
            {
                return m_cmdFeedback;
            }
        }

        public object CustObj
        {
            get
            {
                return m_custObj;
            }
        }

        public RemoteCmdFeedbackEventArgs(short type, string cmd, short feedback, object custObj)
        {
            m_strCmd = cmd;
            m_cmdType = type;
            m_cmdFeedback = feedback;

            m_custObj = custObj;
        }
    }

    /// <summary>
    /// Carries a command type and text to send, with the caller's object; all are read-only.
    /// </summary>
    public class RemoteCmdSendEventArgs : EventArgs
    {
        string m_strCmd = "";
        short m_cmdType;

        object m_custObj;

        public string Cmd
        {
            get
            {
                return m_strCmd;
            }
        }

        public short CmdType
        {
            get
            {
                return m_cmdType;
            }
        }

        public object CustObj
        {
            get
            {
                return m_custObj;
            }
        }

        public RemoteCmdSendEventArgs(short type, string cmd, object custObj)
        {
            m_strCmd = cmd;
            m_cmdType = type;

            m_custObj = custObj;
        }
    }

    /// <summary>
    /// Holds only the heartbeat event type, fixed by the constructor.
    /// </summary>
    public class HeartbeatEventArgs : EventArgs
    {
        HeartbeatEventType m_type;

        public HeartbeatEventType Type
        {
            get
            {
                return m_type;
            }
        }

        public HeartbeatEventArgs(HeartbeatEventType type) : base()
        {
            m_type = type;
        }
    }
}
