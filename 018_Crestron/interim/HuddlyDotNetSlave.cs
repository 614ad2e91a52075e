namespace Crestron.UtsSlaveMgr
{
    /// <summary>
    /// Stands in for the HuddlyDotNetSlave slave while its own files are out of the build: IpcServer creates
    /// it, and it relays nothing.
    /// </summary>
    class HuddlyDotNetSlave : SlaveServerBase
    {
        public HuddlyDotNetSlave(IpcServer ipcServer, MainWindow mainWindow, SlaveType type)
            : base(ipcServer, mainWindow, type)
        {
        }
    }
}
