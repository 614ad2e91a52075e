/*
 * Runs a TCP server on the MK port that merges HID events from every accepted socket into its own
 * two events. RegisterSocketEvent subscribes to each socket as it is registered. Mouse events are
 * re-raised with the server as sender, and key-state changes pass through unchanged.
 */
namespace Crestron.Net.Socket
{
    public class CnTcpHidServer : CnTcpServer<CnTcpHidServerSocket>
    {
        public event System.Action<object, Crestron.Net.Utils.SystemInput.MouseEventArgs> MouseEvent;
        public event System.Action<ushort, ushort, bool> KeyStateChanged;
        public void Initialize()
        {
            base.Initialize((int)TcpPort.MK);
        }
        /// <summary>
        /// Base registration runs first, then this server's handlers are attached to the socket's
        /// HID events.
        /// </summary>
        protected override void RegisterSocketEvent<TSocket>(TSocket socketRef)
        {
            base.RegisterSocketEvent<TSocket>(socketRef);
            CnTcpHidServerSocket pSocket = socketRef as CnTcpHidServerSocket;
            pSocket.MouseEvent += new System.Action<object, Crestron.Net.Utils.SystemInput.MouseEventArgs>(OnMouseEvent);
            pSocket.KeyStateChanged += new System.Action<ushort, ushort, bool>(OnKeyStateChanged);
        }
        private void OnMouseEvent(
            object arg1, Crestron.Net.Utils.SystemInput.MouseEventArgs arg2)
        {
            CnsHelper.RaiseEvent(MouseEvent, this, arg2);
        }
        private void OnKeyStateChanged(ushort keyCode, ushort mod, bool bPressed)
        {
            CnsHelper.RaiseEvent(KeyStateChanged, keyCode, mod, bPressed);
        }
    }
}
