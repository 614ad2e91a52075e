/*
 * Holds the state that a CIP session shares with its parent TCP socket: the parent, the connected
 * flag, the handle, the IP id and the text encoding. The send helpers pack digital, analog, serial
 * and control messages and queue each one on the parent. Events raised here go to this object's
 * own CipEvent subscribers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Crestron.Net.Utils;

namespace Crestron.Net.Socket
{
    public class CnCipSocket
    {
        protected CnTcpSocket m_parent;
        protected bool m_bCipConnected;
        protected byte m_connectMode;
        /// <summary>
        /// Set by the client subclass from a connect response. Most packers below use it, while
        /// SendDigital packs 0.
        /// </summary>
        protected short m_iHandle;
        /// <summary>
        /// -1 until assigned. RaiseCipEvent puts it into events, whereas the client subclass uses
        /// its device id.
        /// </summary>
        protected int m_iIpId = -1;
        protected Encoding m_TextEncoder = Encoding.ASCII;

        public event Action<object, TcpCipEventArgs> CipEvent;

        internal bool CipConnected
        {
            get { return m_bCipConnected; }
            set { m_bCipConnected = value; }
        }

        public int IpId
        {
            get { return m_iIpId; }
            set { m_iIpId = value; }
        }

        public Encoding TextEncoding
        {
            get { return m_TextEncoder; }
            set { m_TextEncoder = value; }
        }

        /// <summary>
        /// The object is cast with as, so anything that is not a TcpCipEventArgs is passed on as
        /// null. The method returns true in every case.
        /// </summary>
        internal bool DoDispatch(object sender, object obj)
        {
            TcpCipEventArgs cipEventArgs = obj as TcpCipEventArgs;

            CnsHelper.RaiseEvent(CipEvent, this, cipEventArgs);
            
            return true;
        }

        internal void RaiseCipEvent(TcpCipEventType type)
        {
            TcpCipEventArgs args = new TcpCipEventArgs(type, m_iIpId);
            args.DeviceAddr = m_parent.IpHost;
            DoDispatch(this, args); // sender no use in cip raiser
        }

        #region send function
        public void SendDigital(int iJoin, int iValue, List<byte> slots)
        {
            int iSendLen = 0;
            byte[] packet = CnsPacker.PackDigital(0, iJoin, iValue, slots, ref iSendLen, CntPacketType.Digital);
            m_parent.Send(CnsHelper.ConvertByteArrayToCnsMsg(packet, iSendLen));
        }

        public void SendAnalog(int iJoin, int iValue, List<byte> slots)
        {
            int iSendLen = 0;
            byte[] packet = CnsPacker.PackAnalog14(m_iHandle, iJoin, iValue, slots, ref iSendLen);
            m_parent.Send(CnsHelper.ConvertByteArrayToCnsMsg(packet, iSendLen));
        }

        public void SendSerial(int iJoin, string strValue, List<byte> slots)
        {
            int iSendLen = 0;
            // PackSerials15 returns either a single CnsMsg or a List<CnsMsg>, and iSendLen tells
            // which. A value of 1 means one message; any other value is treated as a list and sent
            // in order.
            object packet = CnsPacker.PackSerials15(m_iHandle, iJoin, strValue, slots, ref iSendLen, m_TextEncoder);
             
            if (iSendLen == 1)
            {
                m_parent.Send((CnsMsg)packet);
            }
            else
            {
                List<CnsMsg> listPackets = packet as List<CnsMsg>;
                foreach (CnsMsg buf in listPackets)
                {
                    m_parent.Send(buf);
                }
            }
        }

        public void SendCSI(short IPID, byte[] MAC, short AppID, string strHost)
        {
            object packet = CnsPacker.PackCSI(IPID, AppID, MAC, strHost);
            m_parent.Send((CnsMsg)packet);
        }

        public void SendFITCRedirect(ushort Port, byte Flag, string strHost)
        {
            object packet = CnsPacker.PackFITCRedirect(Port, Flag, strHost);
            m_parent.Send((CnsMsg)packet);
        }

        public void SendFITCNotLic(byte flag)
        {
            object packet = CnsPacker.PackFITCNotLIC(flag);
            m_parent.Send((CnsMsg)packet);
        }
        #endregion
    }
}
