using System.IO;
using Xunit;

namespace VersionCheckers.Tests
{
    /// <summary>020 VerchkUCPR: UCPR.dat [Details] to Packages\UCPR\Verchk*.json.</summary>
    public class VerchkUCPRTests
    {
        [Theory]
        [InlineData("", "Version=1.0.2.3\r\nName=UC-PR", "VerchkUCPR.json", "UCPR", "1.0.2.3", "1.0.2.3")]
        [InlineData("", "Version=Not Installed", "VerchkUCPR.json", "UCPR", "0000", "Not Installed")]
        [InlineData("", "Name=UC-PR", "VerchkUCPR.json", "UCPR", "0000", "")]
        [InlineData("Firmware", "Firmware=2.1\r\nName=UC-PR-MER", "VerchkFirmware.json", "Firmware", "2.1", "2.1")]
        [InlineData("VERSION", "VERSION=2.1\r\nName=UC-PR-MER", "VerchkVERSION.json", "VERSION", "0000", "2.1")]
        public void WritesTheVersionFromUcprDat(string arg, string details, string file, string pkg, string version, string read)
        {
            using (var mono = new Mono())
            {
                string packages = mono.Ccs400(@"Packages/UCPR");
                string user = Path.Combine(mono.Dir, "user");
                Directory.CreateDirectory(Path.Combine(user, "hwSettings"));
                File.WriteAllText(Path.Combine(user, "hwSettings", "UCPR.dat"), "[Details]\r\n" + details + "\r\n");
                mono.Env["CRESTRON_USER"] = user;

                var result = mono.Run(Mono.Built("020_VerchkUCPR", "VerchkUCPR.exe"), arg);

                Assert.Equal(0, result.Code);
                Assert.Equal("{\"PkgName\":\"" + pkg + "\",\"Version\":\"" + version + "\"}", File.ReadAllText(Path.Combine(packages, file)));
                Assert.Contains("Version details = [" + read + "]", result.Output);
            }
        }
    }
}
