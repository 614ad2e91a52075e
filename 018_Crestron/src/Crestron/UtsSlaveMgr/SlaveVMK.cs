using Crestron.Net.Socket;

namespace Crestron.UtsSlaveMgr
{
    /// <summary>
    /// Virtual mouse-keyboard slave. It only sets the listening port; all joins go through the
    /// base class unchanged.
    /// </summary>
    class SlaveVMK : SlaveServerBase
    {
        public SlaveVMK(IpcServer ipcServer, MainWindow mainWindow, SlaveType type)
            : base(ipcServer, mainWindow, type)
        {
        }

        public override void Initialize()
        {
            StartListen((int)TcpPort.MK);
        }
    }
}
