/*
 * Wraps the first socket of a TCP HID client collection and forwards mouse button, mouse move and
 * key events to it.
 */
namespace Crestron.Net.Socket
{
    public class CnTcpClientHID : CnTcpClient<CnTcpHidClientSocket>
    {
        private CnTcpHidClientSocket m_socketClientMK;

        public override void Initialize(string strIPAddr, int iPort)
        {
            base.Initialize(strIPAddr, iPort);
            // Initialize must run before any Send method; until then the field is null and every
            // forwarder would throw.
            this.m_socketClientMK = base[0];
        }

        public void SendLBtnPress(int iX, int iY, bool bAbsolute)
        {
            this.m_socketClientMK.SendLBtnPress(iX, iY, bAbsolute);
        }

        public void SendLBtnRelease(int iX, int iY, bool bAbsolute)
        {
            this.m_socketClientMK.SendLBtnRelease(iX, iY, bAbsolute);
        }

        public void SendMouseMove(int iX, int iY, bool bAbsolute)
        {
            this.m_socketClientMK.SendMouseMove(iX, iY, bAbsolute);
        }

        /// <summary>
        /// The key code and modifier are passed to the socket unchanged.
        /// </summary>
        public void SendKeyDown(ushort vk, ushort mod)
        {
            this.m_socketClientMK.SendKeyDown(vk, mod);
        }

        public void SendKeyUp(ushort vk, ushort mod)
        {
            this.m_socketClientMK.SendKeyUp(vk, mod);
        }
    }
}
