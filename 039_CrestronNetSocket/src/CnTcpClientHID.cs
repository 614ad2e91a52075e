/*
 * Puts mouse and keyboard sending on top of the generic TCP client with an HID socket. Each call
 * is forwarded to the socket at index zero, which Initialize caches.
 */
using System;

namespace Crestron.Net.Socket
{
    public class CnTcpClientHID : CnTcpClient<CnTcpHidClientSocket>
    {
        private CnTcpHidClientSocket m_socketClientMK;

        public override void Initialize(string strIPAddr, int iPort)
        {
            base.Initialize(strIPAddr, iPort);
            // The first socket is cached after base initialization. The Send methods use this
            // field, so Initialize must be called before them.
            m_socketClientMK = this[0];
        }

        public void SendLBtnPress(int iX, int iY, bool bAbsolute)
        {
            m_socketClientMK.SendLBtnPress(iX, iY, bAbsolute);
        }
        public void SendLBtnRelease(int iX, int iY, bool bAbsolute)
        {
            m_socketClientMK.SendLBtnRelease(iX, iY, bAbsolute);
        }
        public void SendMouseMove(int iX, int iY, bool bAbsolute)
        {
            m_socketClientMK.SendMouseMove(iX, iY, bAbsolute);
        }
        public void SendKeyDown(UInt16 vk, UInt16 mod)
        {
            m_socketClientMK.SendKeyDown(vk, mod);
        }
        public void SendKeyUp(UInt16 vk, UInt16 mod)
        {
            m_socketClientMK.SendKeyUp(vk, mod);
        }

    }
}
