/*
 * Event data for TCP CIP events. The event type is fixed when the object is built, and the device
 * ID, device address, message and custom parameter can be set. Disposing the event data also
 * disposes the message it holds.
 */
using System;

namespace Crestron.Net.Socket
{
    public sealed class TcpCipEventArgs : EventArgs, IDisposable
    {
        int m_iDeviceId = -1; // ip id or client port number
        TcpCipEventType m_eventType;
        CnsMsg m_msg;
        string m_strDeviceAddr;
        object m_objCustParam;

        public TcpCipEventType CipEventType { get { return m_eventType; } }
        public int DeviceId
        {
            get { return m_iDeviceId; }
            set { m_iDeviceId = value; }
        }
        public string DeviceAddr
        {
            get { return m_strDeviceAddr; }
            set { m_strDeviceAddr = value; }
        }
        /// <summary>
        /// The message is owned by these args. Dispose disposes it and clears the reference, so it
        /// cannot be used after the args are disposed.
        /// </summary>
        public CnsMsg CnsMsg
        {
            get { return m_msg; }
            set { m_msg = value; }
        }
        public object CustParam
        {
            get { return m_objCustParam; }
            set { m_objCustParam = value; }
        }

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
            // A second Dispose finds the message already null and does nothing.
            if (bDisposing && m_msg != null)
            {
                m_msg.Dispose();
                m_msg = null;
            }
        }

    }//public sealed class TcpCipEventArgs : EventArgs



}//namespace Crestron.Net.Socket
