using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace HelperSuite.Tests
{
    /// <summary>
    /// A temp folder with the CRESTRON_* folders inside it, and the built programs of the tree.
    /// The programs get the System.Management stand-in through MONO_PATH (Mono's own throws
    /// NotImplementedException), with the WMI rows of <see cref="WmiData"/>: none until a test writes it.
    /// </summary>
    public sealed class Sandbox : IDisposable
    {
        public static readonly string Root = FindRoot();
        static readonly string Configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\')).Parent.Name;

        public string Dir { get; } = Path.Combine(Path.GetTempPath(), "hst-" + Guid.NewGuid().ToString("N"));
        public string Logs => Path.Combine(Dir, "logs");
        public string Settings => Path.Combine(Dir, "settings");
        public string Firmware => Path.Combine(Dir, "fw");
        public string WmiData => Path.Combine(Dir, "wmi.json");
        public Dictionary<string, string> Env { get; } = new Dictionary<string, string>();
        readonly List<Process> started = new List<Process>();

        public Sandbox()
        {
            Directory.CreateDirectory(Logs);
            Directory.CreateDirectory(Settings);
            Directory.CreateDirectory(Firmware);
            Directory.CreateDirectory(Path.Combine(Dir, "root", "Packages"));
            Env["MONO_IOMAP"] = "all";
            Env["CRESTRON_LOG"] = Logs;
            Env["CRESTRON_LOGS"] = Logs;
            Env["CRESTRON_ROOT"] = Path.Combine(Dir, "root");
            Env["CRESTRON_SETTINGS"] = Settings;
            Env["CRESTRON_INTERNAL_SETTINGS"] = Settings;
            Env["CRESTRON_FIRMWARE"] = Firmware;
            Env["MONO_PATH"] = WmiStandIn;
            Env["WMI_DATA"] = WmiData;
        }

        static string FindRoot()
        {
            var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(d.FullName, "Directory.Build.props"))) d = d.Parent;
            return d.FullName;
        }

        public static string BuiltDir(string project) => Path.Combine(Root, project, "bin", Configuration, "net48");

        /// <summary>The stand-in's build folder; it stays out of the programs' own folders.</summary>
        public static string WmiStandIn => BuiltDir("stubs/SystemManagement");

        /// <summary>Copies a program's build folder to a folder of the sandbox.</summary>
        public string Deploy(string project, string into)
        {
            string dest = Path.Combine(Dir, into);
            Directory.CreateDirectory(dest);
            foreach (string f in Directory.GetFiles(BuiltDir(project)))
                File.Copy(f, Path.Combine(dest, Path.GetFileName(f)), true);
            return dest;
        }

        public Process Start(string file, string args = "", bool redirectInput = false)
        {
            var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, WorkingDirectory = Dir, RedirectStandardInput = redirectInput };
            foreach (var kv in Env) psi.EnvironmentVariables[kv.Key] = kv.Value;
            var p = Process.Start(psi);
            started.Add(p);
            return p;
        }

        public string Log(string name)
        {
            string f = Path.Combine(Logs, name);
            // Shared for writing: a reader that denies it makes a logger in this process drop its line.
            try
            {
                using (var s = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var r = new StreamReader(s))
                    return r.ReadToEnd();
            }
            catch (IOException) { return ""; }
        }

        public static bool WaitFor(Func<bool> cond, int ms = 30000)
        {
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < ms) { if (cond()) return true; Thread.Sleep(100); }
            return cond();
        }

        public static bool Alive(int pid)
        {
            try { return !Process.GetProcessById(pid).HasExited; } catch (ArgumentException) { return false; }
        }

        /// <summary>True when nothing listens on these ports of 127.0.0.1.</summary>
        public static bool PortsFree(params int[] ports) => ports.All(port =>
        {
            var probe = new TcpListener(IPAddress.Loopback, port);
            try { probe.Start(); return true; }
            catch (SocketException) { return false; }
            finally { probe.Stop(); }
        });

        /// <summary>
        /// Holds 127.0.0.1:41899 while a test uses the fixed ports 41900/41901, so test runs on the
        /// same machine take turns; the port is let go when the holder ends, even by a crash.
        /// </summary>
        public static IDisposable FixedPortsLock()
        {
            var sw = Stopwatch.StartNew();
            while (true)
            {
                var holder = new TcpListener(IPAddress.Loopback, 41899);
                try { holder.Start(); return new Releaser(holder.Stop); }
                catch (SocketException) when (sw.ElapsedMilliseconds < 300000) { Thread.Sleep(200); }
            }
        }

        sealed class Releaser : IDisposable
        {
            readonly Action release;
            public Releaser(Action release) { this.release = release; }
            public void Dispose() => release();
        }

        /// <summary>Ends a process and waits until it is gone, so its ports are free again.</summary>
        public static void End(Process p)
        {
            try { if (!p.HasExited) p.Kill(); } catch { }
            try { p.WaitForExit(10000); } catch { }
        }

        public static void End(int pid)
        {
            Process p;
            try { p = Process.GetProcessById(pid); } catch (ArgumentException) { return; }
            End(p);
        }

        public void Dispose()
        {
            foreach (var p in started) End(p);
            try { Directory.Delete(Dir, true); } catch { }
        }
    }
}
