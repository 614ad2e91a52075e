using System;
using System.Diagnostics;
using System.IO;
using Crestron.Net.Socket;

namespace UtsSlaveMgr.Tests
{
    /// <summary>
    /// UtsSlaveMgr.exe started as its README says, under Mono with the WMI stand-in on MONO_PATH,
    /// and the firmware side connected to its IPC server on the fixed port 49302. WMI rows come from
    /// <see cref="WmiData"/> (none until a test writes it).
    /// </summary>
    public sealed class ProgramProcess : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "usm-" + Guid.NewGuid().ToString("N"));
        public readonly Process Process;
        public readonly Firmware Firmware;

        public ProgramProcess()
        {
            Directory.CreateDirectory(Logs);
            Directory.CreateDirectory(Settings);
            string bin = AppContext.BaseDirectory.TrimEnd('/', '\\');
            string config = Path.GetFileName(Path.GetDirectoryName(bin));
            string top = Path.GetFullPath(Path.Combine(bin, "../../../../.."));
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(top, "018_Crestron/bin", config, "net48/UtsSlaveMgr.exe") + "\"")
            {
                UseShellExecute = false,
                WorkingDirectory = Root,
            };
            psi.EnvironmentVariables["MONO_PATH"] = Path.Combine(top, "stubs/SystemManagement/bin", config, "net48");
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["WMI_DATA"] = WmiData;
            psi.EnvironmentVariables["CRESTRON_LOGS"] = Logs;
            psi.EnvironmentVariables["CRESTRON_SETTINGS"] = Settings;
            psi.EnvironmentVariables["TMPDIR"] = Path.GetTempPath();
            // The port is fixed by the program: wait out another run that holds it.
            Wait.Until(() => Wait.PortFree((int)TcpPort.IPC_SlaveMgr), 180000);
            Process = Process.Start(psi);
            Firmware = new Firmware();
            if (!Wait.Until(() => Firmware.Connected, 30000))
            {
                Dispose();
                throw new TimeoutException("UtsSlaveMgr.exe did not accept the firmware; its log:\n" + Log);
            }
        }

        public string Logs => Path.Combine(Root, "logs");
        public string Settings => Path.Combine(Root, "settings");
        public string WmiData => Path.Combine(Root, "wmi.json");

        public string Log
        {
            get
            {
                string f = Path.Combine(Logs, "UtsSlaveMgr.log");
                if (!File.Exists(f)) return "";
                using (var s = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var r = new StreamReader(s))
                    return r.ReadToEnd();
            }
        }

        public void Dispose()
        {
            Firmware?.Dispose();
            try { if (!Process.HasExited) Process.Kill(); Process.WaitForExit(10000); } catch (InvalidOperationException) { }
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
