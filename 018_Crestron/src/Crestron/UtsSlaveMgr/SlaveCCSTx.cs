/*
 * Slave server that adds no message handling of its own and listens on a fixed port once
 * Initialize runs.
 */
using Crestron.CrestronIO;
using Crestron.Net.Utils;
using Crestron.Utilities;

namespace Crestron.UtsSlaveMgr
{
    class SlaveCCSTx : SlaveServerBase
    {
        public SlaveCCSTx(IpcServer ipcServer, MainWindow mainWindow, SlaveType type)
            : base(ipcServer, mainWindow, type)
        {
        }

        public override void Initialize()
        {
            StartListen(49352);
        }
       
    }
}
