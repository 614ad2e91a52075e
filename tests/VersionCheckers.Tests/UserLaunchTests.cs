using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace VersionCheckers.Tests
{
    /// <summary>
    /// 022 UserLaunch. File.Exists looks for "C:\Program Files\ZoomRooms\bin\ZoomRooms.exe" as one
    /// name in the current folder, while Mono's shell execute drops the drive and starts
    /// "/Program Files/ZoomRooms/bin/ZoomRooms.exe": the stand-in is put at both.
    /// </summary>
    public class UserLaunchTests
    {
        [Fact]
        public void StartsZoomRoomsWhenItIsNotRunningAndOnlyLogsWhenItIs()
        {
            string bin = "/Program Files/ZoomRooms/bin";
            string stub = Mono.Built("stubs/ZoomRooms", "ZoomRooms.exe");
            Assert.Empty(Process.GetProcessesByName("ZoomRooms"));
            bool madeRoot = !Directory.Exists("/Program Files");
            Directory.CreateDirectory(bin);
            using (var mono = new Mono())
            {
                try
                {
                    File.Copy(stub, Path.Combine(bin, "ZoomRooms.exe"), true);
                    // Made by cp: with MONO_IOMAP the test's own File calls would read the backslashes as folders.
                    var cp = new ProcessStartInfo("cp", "\"" + stub + "\" 'C:\\Program Files\\ZoomRooms\\bin\\ZoomRooms.exe'") { UseShellExecute = false, WorkingDirectory = mono.Dir };
                    Process.Start(cp).WaitForExit();
                    string exe = Mono.Built("022_UserLaunch", "UserLaunch.exe");
                    string log = Path.Combine(mono.Dir, "logs", "Maintenance.log");

                    Assert.Equal(0, mono.Run(exe, capture: false).Code);
                    Assert.Contains("[UserLaunch] : Taskschedular: UserLaunch job done and exit", File.ReadAllText(log, Encoding.Unicode));
                    for (int i = 0; i < 50 && Process.GetProcessesByName("ZoomRooms").Length == 0; i++)
                    {
                        Thread.Sleep(100);
                    }
                    Assert.Equal(ProcessPriorityClass.High, Assert.Single(Process.GetProcessesByName("ZoomRooms")).PriorityClass);

                    Assert.Equal(0, mono.Run(exe, capture: false).Code);
                    Assert.Contains("Taskschedular: ZoomRooms.exe already run and exit.", File.ReadAllText(log, Encoding.Unicode));
                    Assert.Single(Process.GetProcessesByName("ZoomRooms"));
                }
                finally
                {
                    File.WriteAllText(Path.Combine(bin, "ZoomRooms.quit"), "");
                    for (int i = 0; i < 50 && Process.GetProcessesByName("ZoomRooms").Length > 0; i++)
                    {
                        Thread.Sleep(100);
                    }
                    // Left behind, /Program Files would be found by other programs' tests on this machine.
                    Directory.Delete(madeRoot ? "/Program Files" : "/Program Files/ZoomRooms", true);
                }
            }
        }
    }
}
