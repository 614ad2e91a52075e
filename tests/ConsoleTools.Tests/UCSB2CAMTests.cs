using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Xunit;

namespace ConsoleTools.Tests
{
    /// <summary>002 VerchkUCSB2CAM, 008 UCSB2CAMUpdate and 037 UCSB2Manifest, which runs both.</summary>
    public class UCSB2CAMTests
    {
        const string Manifest = @"C:\inetpub\wwwroot\ccsupdate.txt";

        static string CcsUpdate(string host) =>
            "[{\"DeviceModel\":\"UC-SB2-CAM-A*\",\"filesToUpdate\":[{\"FileUrl\":\"https://" + host + "/cam.puf\",\"FileHashUrl\":\"https://" + host + "/UC-SB2-CAM-Ax_version.txt\",\"FileType\":\"firmware\"}]}," +
            "{\"DeviceModel\":\"TSW-*60\",\"filesToUpdate\":[{\"FileUrl\":\"https://" + host + "/tsw.puf\",\"FileHashUrl\":\"https://" + host + "/TSW-x60_version.txt\",\"FileType\":\"firmware\"}]}]";

        static string JsonPath(ProgramRunner r) => Path.Combine(r.Dir, "Crestron", "CCS400", "Packages", "UC-SB2-CAM", "VerchkUCSB2CAM.json");

        /// <summary>
        /// 037 finds the tools under ProgramFiles\Crestron\CCS400; under Mono ProgramFiles is empty, so that
        /// is Crestron/CCS400 in the working folder, which is also CRESTRON_ROOT for the checker.
        /// </summary>
        static void LayInstall(ProgramRunner r, string checker)
        {
            string bin = Path.Combine(r.Dir, "Crestron", "CCS400", "bin");
            Directory.CreateDirectory(bin);
            Directory.CreateDirectory(Path.GetDirectoryName(JsonPath(r)));
            foreach (var f in new[] { "HidSharp.dll", "Newtonsoft.Json.dll", "UCSB2CAMUpdate.exe" })
                File.Copy(ProgramRunner.Built(f), Path.Combine(bin, f));
            File.Copy(ProgramRunner.Built(checker), Path.Combine(bin, "VerchkUCSB2CAM.exe"));
            ProgramRunner.Shell("chmod", "+x", Path.Combine(bin, "VerchkUCSB2CAM.exe"), Path.Combine(bin, "UCSB2CAMUpdate.exe"));
            r.Env["CRESTRON_ROOT"] = Path.Combine(r.Dir, "Crestron", "CCS400");
        }

        [Fact]
        public void Checker_WithoutCamera_Writes0000()
        {
            using (var r = new ProgramRunner())
            {
                r.Env["CRESTRON_ROOT"] = r.Dir;
                Directory.CreateDirectory(Path.Combine(r.Dir, "Packages", "UC-SB2-CAM"));
                Assert.Equal(0, r.Run("VerchkUCSB2CAM.exe"));
                Assert.Equal("{\"PkgName\":\"UC-SB2-CAM\",\"Version\":\"0000\",\"IPAddress\":\"\"}",
                    File.ReadAllText(Path.Combine(r.Dir, "Packages", "UC-SB2-CAM", "VerchkUCSB2CAM.json")));
            }
        }

        [Fact]
        public void Updater_ExitCodes_NoArgumentAndNoCamera()
        {
            using (var r = new ProgramRunner())
            {
                // Exit codes are cut to 8 bits on Linux.
                Assert.Equal(1111 & 0xFF, r.Run("UCSB2CAMUpdate.exe") & 0xFF);
                Assert.Equal(1001 & 0xFF, r.Run("UCSB2CAMUpdate.exe", "127.0.0.1") & 0xFF);
                Assert.Contains("Send Mainfest URL status =  Failed", r.Log("UCSB2CAMUpdate.log"));
            }
        }

        [Fact]
        public void Manifest_RunsRealChecker_NoCamera_LeavesManifest()
        {
            using (var r = new ProgramRunner())
            {
                LayInstall(r, "VerchkUCSB2CAM.exe");
                string manifest = r.LayWindowsFile(Manifest, text: CcsUpdate("old.example"));
                r.Run("UCSB2Manifest.exe");
                string log = System.Text.Encoding.Unicode.GetString(File.ReadAllBytes(Path.Combine(r.Logs, "Maintenance.log")));
                Assert.Contains("VerchkUCSB2CAM.exe ran successfully.", log);
                Assert.Contains("\"Version\":\"0000\"", File.ReadAllText(JsonPath(r)));
                Assert.Contains("skip call UCSB2CAM Update", log);
                Assert.Equal(CcsUpdate("old.example"), File.ReadAllText(manifest));
            }
        }

        [Fact]
        public void Manifest_CameraOnThisSubnet_RewritesCameraHostsAndRunsUpdater()
        {
            string pcIp = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet && n.OperationalStatus == OperationalStatus.Up)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => a.Address.ToString()).FirstOrDefault();
            Assert.NotNull(pcIp);
            var octets = pcIp.Split('.');
            using (var r = new ProgramRunner())
            {
                LayInstall(r, "UCSB2CAMAttached.exe");
                r.Env["UCSB2CAM_VERSION"] = "1.0.12";
                r.Env["UCSB2CAM_IP"] = octets[0] + "." + octets[1] + ".250.250";
                r.LayWindowsFile(Manifest, text: CcsUpdate("old.example"));
                r.Run("UCSB2Manifest.exe");
                string log = System.Text.Encoding.Unicode.GetString(File.ReadAllBytes(Path.Combine(r.Logs, "Maintenance.log")));
                string manifest = r.ReadLiteral(Manifest);
                Assert.Contains("https://" + pcIp + "/cam.puf", manifest);
                Assert.Contains("https://" + pcIp + "/UC-SB2-CAM-Ax_version.txt", manifest);
                Assert.Contains("https://old.example/tsw.puf", manifest);
                Assert.Contains("UCSB2CAMUpdate.exe Arguments " + pcIp + " exited with code: " + (1001 & 0xFF), log);
            }
        }
    }
}
