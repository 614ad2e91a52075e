namespace Crestron.UtsSlaveMgr
{
    /// <summary>
    /// Stands in for the JabraSlave slave while its own files are out of the build: IpcServer creates
    /// it, and it relays nothing.
    /// </summary>
    class JabraSlave : SlaveServerBase
    {
        public JabraSlave(IpcServer ipcServer, MainWindow mainWindow, SlaveType type)
            : base(ipcServer, mainWindow, type)
        {
        }
    }
}
