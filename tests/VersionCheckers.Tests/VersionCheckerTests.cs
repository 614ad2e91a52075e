using System.IO;
using Xunit;

namespace VersionCheckers.Tests
{
    /// <summary>006 VersionChecker: runs USB3_Version_Checker.exe and writes VerchkHD.json.</summary>
    public class VersionCheckerTests
    {
        [Theory]
        [InlineData("HD-CONV-USB-200", "EXT-HD-CONV-USB-200 5 12", @"Packages/HD-CONV-USB-200", "HD-CONV-USB-200", "012.005")]
        [InlineData("", "HD-CONV-USB-100 17 3", @"Packages", "HD-CONV-USB-100", "003.017")]
        [InlineData("HD-CONV-USB-200", null, @"Packages/HD-CONV-USB-200", "HD-CONV-USB-200", "0000")]
        [InlineData("HD-CONV-USB-200", "EXT-HD-CONV-USB-100 1 2", @"Packages/HD-CONV-USB-200", "HD-CONV-USB-200", "0000")]
        public void WritesTheAttachedDevicesVersion(string type, string attached, string folder, string pkg, string version)
        {
            using (var mono = new Mono())
            {
                string packages = mono.Ccs400(folder);
                mono.Env["CRESTRON_FIRMWARE"] = Path.GetDirectoryName(Mono.Built("stubs/USB3_Version_Checker", "USB3_Version_Checker.exe"));
                mono.Env["USB3_CAPTURE_DEVICE"] = attached;

                mono.Run(Mono.Built("006_VersionChecker", "VersionChecker.exe"), type);

                Assert.Equal("{\"PkgName\":\"" + pkg + "\",\"Version\":\"" + version + "\"}",
                    File.ReadAllText(Path.Combine(packages, "VerchkHD.json")));
                Assert.Contains("Version Checker Done", mono.Log("HD-UpgradeVersionChecker.log"));
            }
        }
    }
}
