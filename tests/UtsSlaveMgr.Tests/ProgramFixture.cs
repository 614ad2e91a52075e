using System;
using System.IO;
using Crestron.UtsSlaveMgr;
using Xunit;

namespace UtsSlaveMgr.Tests
{
    /// <summary>
    /// The program's main window with its IPC server on the fixed port 49302, and the firmware side
    /// connected to it, so the joins a slave sends can be read back. The port is fixed by the program,
    /// so one such fixture runs at a time.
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
            Window = new MainWindow();
            var field = typeof(MainWindow).GetField("m_ipcServer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Ipc = (IpcServer)field.GetValue(Window);
            if (Ipc == null)
            {
                // Mono has no WMI, so MainWindow's start-up skips the IPC server: start it as it would.
                Ipc = new IpcServer();
                field.SetValue(Window, Ipc);
                Ipc.Initialize(Window);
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
