using System.IO;
using Xunit;

namespace ConsoleTools.Tests
{
    /// <summary>033 JalsaTor: the overnight installer update.</summary>
    public class JalsaTorTests
    {
        const string Installer = @"C:\Progra~1\Crestron\CCS400\UpdateTemp\CCS-400.exe";
        const string Rigel = @"SOFTWARE\Crestron Electronics Inc.\RigelSettings";
        const string Firmware = @"SOFTWARE\Crestron Electronics Inc.\Packs\Firmware";

        static string Lay(ProgramRunner r)
        {
            string tree = r.LayWindowsFile(Installer, ProgramRunner.Built("CCS-400.exe"));
            // The installer is started under the long folder name; Progra~1 is its short alias.
            r.Link("Progra~1", "C:/Program Files");
            r.Link(Installer.Replace('\\', '/'), @"C:\Program Files\Crestron\CCS400\UpdateTemp\CCS-400.exe");
            return Path.Combine(Path.GetDirectoryName(tree), "install.log");
        }

        [Fact]
        public void UpdatesDisabled_DeletesInstallerWithoutRunningIt()
        {
            using (var r = new ProgramRunner())
            {
                string installLog = Lay(r);
                r.SetMachineValue(Rigel, "WindowsUpdateEnabled", 0);
                Assert.Equal(0, r.Run("JalsaTor.exe"));
                Assert.False(r.LiteralExists(Installer));
                Assert.False(File.Exists(installLog));
                Assert.Contains("WindowsUpdateEnabled = 0", r.Log("OvernightInstall.log"));
            }
        }

        // The stand-in installer carries file version 2.5.0.0.
        [Theory]
        [InlineData("2.0.0.0", false, true)]
        [InlineData("2.5.0.0", false, false)]
        [InlineData("2.0.0.0", true, false)]
        public void Enabled_RunsInstallerOnlyWhenNewerAndNoXioFlag(string installed, bool xioFlag, bool runs)
        {
            using (var r = new ProgramRunner())
            {
                string installLog = Lay(r);
                r.SetMachineValue(Rigel, "WindowsUpdateEnabled", 1);
                r.SetMachineValue(Firmware, "Version", installed);
                if (xioFlag) r.LayWindowsFile(@"C:\Progra~1\Crestron\CCS400\bin\XioUpdate.flg");
                Assert.Equal(0, r.Run("JalsaTor.exe"));
                Assert.Equal(runs, r.LiteralExists(Installer));
                Assert.Equal(runs ? "install /S /v/qn\n" : null, File.Exists(installLog) ? File.ReadAllText(installLog) : null);
            }
        }
    }
}
