/*
 * Wraps a single HID client socket and forwards mouse-button, mouse-move and key calls to it.
 * Initialize must run first, because the Send methods use the socket stored there and throw
 * NullReferenceException if it is still null.
 */
namespace Crestron.Net.Socket
{
    public class CnTcpClientHID : CnTcpClient<CnTcpHidClientSocket>
    {
        #region Client MK Socket
 
        CnTcpHidClientSocket m_socketClientMK;
 
        public override void Initialize(string strIPAddr, int iPort)
        {
            base.Initialize(strIPAddr, iPort);
            // Takes the socket at index 0 of the inherited collection as the target for every Send
            // call.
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

        public void SendKeyDown(ushort vk, ushort mod)
        {
            m_socketClientMK.SendKeyDown(vk, mod);

        }

        public void SendKeyUp(ushort vk, ushort mod)
        {
            m_socketClientMK.SendKeyUp(vk, mod);

        }
        #endregion
    }
}
