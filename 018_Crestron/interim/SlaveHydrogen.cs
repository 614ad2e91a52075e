namespace Crestron.UtsSlaveMgr
{
    /// <summary>
    /// Stands in for the SlaveHydrogen slave while its own files are out of the build: IpcServer creates
    /// it, and it relays nothing.
    /// </summary>
    class SlaveHydrogen : SlaveServerBase
    {
        public SlaveHydrogen(IpcServer ipcServer, MainWindow mainWindow, SlaveType type)
            : base(ipcServer, mainWindow, type)
        {
        }
    }
}
