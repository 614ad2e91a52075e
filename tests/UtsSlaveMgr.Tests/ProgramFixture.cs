using System;
using System.IO;
using Crestron.Net.Socket;
using Crestron.UtsSlaveMgr;
using Xunit;

namespace UtsSlaveMgr.Tests
{
    /// <summary>
    /// The program's main window in the test host, for what needs the process's insides, with the
    /// IPC server its own start-up opens on the fixed port 49302 (the WMI stand-in lies beside the
    /// test host) and the firmware side connected to it, so the joins a slave sends can be read
    /// back. The port is fixed by the program, so one such fixture runs at a time.
    /// </summary>
    public sealed class ProgramFixture : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "usm-parts-" + Guid.NewGuid().ToString("N"));
        public readonly MainWindow Window;
        public readonly IpcServer Ipc;
        public readonly Firmware Firmware;

        public ProgramFixture()
        {
            Directory.CreateDirectory(Path.Combine(Root, "logs"));
            Directory.CreateDirectory(Path.Combine(Root, "settings"));
            Environment.SetEnvironmentVariable("CRESTRON_LOGS", Path.Combine(Root, "logs"));
            Environment.SetEnvironmentVariable("CRESTRON_SETTINGS", Path.Combine(Root, "settings"));
            // The port is fixed by the program: wait out another run that holds it.
            Wait.Until(() => Wait.PortFree((int)TcpPort.IPC_SlaveMgr), 180000);
            Window = new MainWindow();
            Ipc = (IpcServer)typeof(MainWindow).GetField("m_ipcServer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Window);
            if (Ipc == null)
            {
                Window.DisposeServers();
                Window.Dispose();
                throw new InvalidOperationException("MainWindow.Initialize started no IPC server (is the WMI stand-in System.Management.dll beside the test host?)");
            }
            Firmware = new Firmware();
            Wait.Until(() => Firmware.Connected && Ipc.FirmwareConnected());
        }

        public void Dispose()
        {
            Firmware.Dispose();
            Window.DisposeServers();
            Window.Dispose();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture> { }
}
