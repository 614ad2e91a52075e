using System.Diagnostics;
using System.IO;
using Xunit;

namespace HelperSuite.Tests
{
    /// <summary>030 LaunchCCS: starts UtpTaskMgr.exe and UtsUpdateScreenMonitor.exe 0 and restores the ini.</summary>
    public class LaunchCCSTests
    {
        static int Run(Sandbox box)
        {
            var p = box.Start("mono", "\"" + Path.Combine(Sandbox.BuiltDir("030_LaunchCCS"), "LaunchCCS.exe") + "\"");
            Assert.True(p.WaitForExit(120000));
            return p.ExitCode;
        }

        [Fact]
        public void StartsBothProgramsAndKeepsTheHideSetting()
        {
            using (var box = new Sandbox())
            {
                foreach (string name in new[] { "UtpTaskMgr", "UtsUpdateScreenMonitor" })
                    File.Copy(Path.Combine(Sandbox.BuiltDir("stubs/" + name), name + ".exe"), Path.Combine(box.Firmware, name + ".exe"));
                string ini = Path.Combine(box.Settings, "UtsUpdateScreen.ini");
                File.WriteAllText(ini, "[DISPLAY]\r\nHide=1\r\n");

                Assert.Equal(0, Run(box));
                Assert.Matches(@"^Started pid=\d+ args=\n$", box.Log("UtpTaskMgr.log"));
                Assert.Matches(@"^Started pid=\d+ args=0\n$", box.Log("UtsUpdateScreenMonitor.log"));
                Assert.Contains("At Start GetWindowStatusString =1", box.Log("CCSStart.log"));
                Assert.Contains("Hide=1", File.ReadAllText(ini));
            }
        }

        [Fact]
        public void ExitsWith1000WhenTheTaskManagerCannotStart()
        {
            using (var box = new Sandbox())
            {
                // Present but not a program: the wait ends at once and the start fails.
                File.WriteAllText(Path.Combine(box.Firmware, "UtpTaskMgr.exe"), "not a program");
                // Environment.Exit(1000): a Linux exit status keeps the low byte, 1000 & 0xFF.
                Assert.Equal(1000 & 0xFF, Run(box));
                Assert.Contains("Exception in trying to start Device", box.Log("CCSStart.log"));
                Assert.Equal("", box.Log("UtsUpdateScreenMonitor.log"));
            }
        }
    }
}
