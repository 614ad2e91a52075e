/*
 * Event argument types for socket-level events and for TCP CIP device events. SocketEventArgs
 * fixes its event type at construction and leaves its data, integer value, caller object and parse
 * result open to change. TcpCipEventArgs does the same for a device id, address, message and
 * caller object, and it owns the CnsMsg it carries, releasing it on Dispose.
 */
using System;

namespace Crestron.Net.Socket
{
    public class SocketEventArgs : EventArgs
    {
        public SocketEventType SocketEventType { get { return m_eventType; } }
        /// <summary>
        /// The array is stored by reference, not copied.
        /// </summary>
        public byte[] Data { get { return m_byteData; } set { m_byteData = value; } }
        public int IntValue { get { return m_iValue; } set { m_iValue = value; } }
        public Object CustParam { get { return m_objCustParam; } set { m_objCustParam = value; } }
        public ParseResult ParseResult { get { return m_parseResult; } set { m_parseResult = value; } }
        
        public SocketEventArgs(SocketEventType type)
        {
            m_eventType = type;
        }

        public SocketEventArgs(SocketEventType type, object custObj)
        {
            m_eventType = type;
            m_objCustParam = custObj;
        }

        private SocketEventType m_eventType;
        private byte[] m_byteData;
        private int m_iValue;
        private Object m_objCustParam;
        /// <summary>
        /// Defaults to Ok, so events that never set a parse result report success.
        /// </summary>
        private ParseResult m_parseResult = ParseResult.Ok;
    }
 
    public sealed class TcpCipEventArgs : EventArgs, IDisposable
    {
        private TcpCipEventType m_eventType;
        /// <summary>
        /// The -1 initializer never survives, because the only constructor assigns the device id.
        /// </summary>
        private int m_iDeviceId = -1;
        private CnsMsg m_msg;
        private String m_strDeviceAddr;
        private object m_objCustParam;

        public TcpCipEventType CipEventType { get { return m_eventType; } }
        public int DeviceId { get { return m_iDeviceId; } set { m_iDeviceId = value; } }
        public String DeviceAddr { get { return m_strDeviceAddr; } set { m_strDeviceAddr = value; } }
        public CnsMsg CnsMsg { get { return m_msg; } set { m_msg = value; } }
        public object CustParam { get { return m_objCustParam; } set { m_objCustParam = value; } }
        
        public TcpCipEventArgs(TcpCipEventType type, int iIpId)
        {
            m_eventType = type;
            m_iDeviceId = iIpId;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                // Clearing the field after disposing makes repeated Dispose calls harmless.
                if (m_msg != null)
                {
                    m_msg.Dispose();
                    m_msg = null;
                }
            }
        }
    }
}
