namespace Crestron.UtsSlaveMgr
{
    /// <summary>
    /// Stands in for the SlaveLogitechSync slave while its own files are out of the build: IpcServer creates
    /// it, and it relays nothing.
    /// </summary>
    class SlaveLogitechSync : SlaveServerBase
    {
        public SlaveLogitechSync(IpcServer ipcServer, MainWindow mainWindow, SlaveType type)
            : base(ipcServer, mainWindow, type)
        {
        }
    }
}
