using System;
using System.IO;
using System.Linq;
using Xunit;

namespace VersionCheckers.Tests
{
    /// <summary>031 CheckWMISupport: Main over IsWMISupported.dll, and Installer1 run by Mono's installutil.</summary>
    public class CheckWMISupportTests
    {
        [Fact]
        public void MainPrintsWhetherTheBoardSupportsWmi()
        {
            using (var mono = new Mono())
            {
                bool wmi = Directory.Exists("/sys/bus/wmi/devices") && Directory.EnumerateFileSystemEntries("/sys/bus/wmi/devices").Any();

                var result = mono.Run(Mono.Built("031_CheckWMISupport", "CheckWMISupport.exe"));

                Assert.Equal(0, result.Code);
                Assert.Equal("IsWMISupported " + wmi, result.Output.Trim());
            }
        }

        [Fact]
        public void InstallSetsTheWatchdogModelTypeAndRunsAsIoIns()
        {
            using (var mono = new Mono())
            {
                string key = Path.Combine(mono.Dir, "registry", "LocalMachine", "software", "briveria", "briveria watchdog timer");
                Directory.CreateDirectory(key);
                string asus = Path.Combine(mono.Dir, "tmp", "asuswdt");
                Directory.CreateDirectory(asus);
                File.Copy(Mono.Built("stubs/AsIoIns", "AsIoIns.exe"), Path.Combine(asus, "AsIoIns.exe"));
                string app = Path.Combine(mono.Dir, "app");
                Directory.CreateDirectory(app);
                foreach (string file in Directory.GetFiles(Path.GetDirectoryName(Mono.Built("031_CheckWMISupport", "CheckWMISupport.exe"))))
                {
                    File.Copy(file, Path.Combine(app, Path.GetFileName(file)));
                }
                mono.Env["MONO_REGISTRY_PATH"] = Path.Combine(mono.Dir, "registry");
                mono.Env["TMPDIR"] = Path.Combine(mono.Dir, "tmp") + "/";
                string installUtil = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "installutil.exe");

                // The installer is run from the folder its files were unpacked to, as setup does.
                var result = mono.Run(installUtil, "../../app/CheckWMISupport.exe", asus);

                Assert.Equal(0, result.Code);
                Assert.Contains("OnAfterInstall", result.Output);
                string values = File.ReadAllText(Path.Combine(key, "values.xml"));
                Assert.Contains("name=\"Model Type WMI\"", values);
                Assert.Contains(">5</value>", values);
                for (int i = 0; i < 50 && !File.Exists(Path.Combine(asus, "AsIoIns.done")); i++)
                {
                    System.Threading.Thread.Sleep(100);
                }
                Assert.True(File.Exists(Path.Combine(asus, "AsIoIns.done")));
            }
        }
    }
}
