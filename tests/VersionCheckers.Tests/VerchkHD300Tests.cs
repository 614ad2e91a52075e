using System.Diagnostics;
using System.IO;
using Xunit;

namespace VersionCheckers.Tests
{
    /// <summary>025 VerchkHD300: runs Packages\HD-CONV-USB-300\Verchk.bat and reads its output.txt.</summary>
    public class VerchkHD300Tests
    {
        [Theory]
        [InlineData("1.4.7", "1.4.7")]
        [InlineData(null, "0000")]
        public void WritesTheConvertersVersion(string firmware, string version)
        {
            using (var mono = new Mono())
            {
                string root = mono.Ccs400();
                string package = mono.Ccs400(@"Packages/HD-CONV-USB-300");
                string bat = Path.Combine(package, "Verchk.bat");
                File.Copy(Path.Combine(Mono.Root, "stubs", "Verchk", "Verchk.bat"), bat);
                Process.Start("chmod", "+x \"" + bat + "\"").WaitForExit();
                mono.Env["CRESTRON_ROOT"] = root;
                mono.Env["HD_CONV_USB_300_FW"] = firmware;

                var result = mono.Run(Mono.Built("025_VerchkHD300", "VerchkHD300.exe"));

                Assert.Equal(0, result.Code);
                Assert.Equal("{\"PkgName\":\"HD-CONV-USB-300\",\"Version\":\"" + version + "\"}", File.ReadAllText(Path.Combine(package, "VerchkHD.json")));
            }
        }
    }
}
