using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsoleTools.Tests
{
    /// <summary>024 CCSEngineManifestUpdater.</summary>
    public class ManifestUpdaterTests
    {
        static JArray Read(ProgramRunner r) => JArray.Parse(File.ReadAllText(Path.Combine(r.Dir, "ccsupdate.txt")));

        [Fact]
        public void AddsNewModel_ThenUpdatesIt_DeletingTheOldPuf()
        {
            string host = Dns.GetHostName();
            using (var r = new ProgramRunner())
            {
                Assert.Equal(0, r.Run("CCSEngineManifestUpdater.exe", "-f", r.Dir, "-d", "TSW-~60", "-p", "one.puf", "-v", "1.0"));
                var entry = Read(r)[0];
                Assert.Equal("TSW-*60", (string)entry["DeviceModel"]);
                Assert.Equal("https://" + host + "/one.puf", (string)entry["filesToUpdate"][0]["FileUrl"]);
                Assert.Equal("https://" + host + "/TSW-x60_version.txt", (string)entry["filesToUpdate"][0]["FileHashUrl"]);
                Assert.Equal("1.0", File.ReadAllText(Path.Combine(r.Dir, "TSW-x60_version.txt")));

                File.WriteAllText(Path.Combine(r.Dir, "one.puf"), "old");
                Assert.Equal(0, r.Run("CCSEngineManifestUpdater.exe", "-f", r.Dir, "-d", "MERCURY", "-p", "m.puf", "-v", "3"));
                Assert.Equal(0, r.Run("CCSEngineManifestUpdater.exe", "-f", r.Dir, "-d", "TSW-*60", "-p", "two.puf", "-v", "2.0"));
                var all = Read(r);
                Assert.Equal(2, all.Count);
                Assert.Equal("https://" + host + "/two.puf", (string)all[0]["filesToUpdate"][0]["FileUrl"]);
                Assert.False(File.Exists(Path.Combine(r.Dir, "one.puf")));
                Assert.Equal("2.0", File.ReadAllText(Path.Combine(r.Dir, "TSW-x60_version.txt")));

                // Same puf again: nothing to do, exit 1.
                Assert.Equal(1, r.Run("CCSEngineManifestUpdater.exe", "-f", r.Dir, "-d", "TSW-*60", "-p", "two.puf", "-v", "2.0"));
            }
        }

        [Fact]
        public void SamePufUnderAnotherHost_KeepsThePuf()
        {
            string host = Dns.GetHostName();
            using (var r = new ProgramRunner())
            {
                File.WriteAllText(Path.Combine(r.Dir, "ccsupdate.txt"),
                    "[{\"DeviceModel\":\"MERCURY\",\"filesToUpdate\":[{\"FileUrl\":\"https://oldpc/m.puf\",\"FileHashUrl\":\"https://oldpc/MERCURY_version.txt\",\"FileType\":\"firmware\"}]}]");
                File.WriteAllText(Path.Combine(r.Dir, "m.puf"), "new");
                Assert.Equal(0, r.Run("CCSEngineManifestUpdater.exe", "-f", r.Dir, "-d", "MERCURY", "-p", "m.puf", "-v", "2"));
                Assert.Equal("https://" + host + "/m.puf", (string)Read(r)[0]["filesToUpdate"][0]["FileUrl"]);
                Assert.True(File.Exists(Path.Combine(r.Dir, "m.puf")));
            }
        }

        [Fact]
        public void HostnameMode_RewritesEveryHost()
        {
            using (var r = new ProgramRunner())
            {
                File.WriteAllText(Path.Combine(r.Dir, "ccsupdate.txt"),
                    "[{\"DeviceModel\":\"MERCURY\",\"filesToUpdate\":[{\"FileUrl\":\"https://oldpc/m.puf\",\"FileHashUrl\":\"https://oldpc/MERCURY_version.txt\",\"FileType\":\"firmware\"}]}]");
                Assert.Equal(0, r.Run("CCSEngineManifestUpdater.exe", "-h", "127.0.0.1", "-f", r.Dir));
                var file = Read(r)[0]["filesToUpdate"][0];
                Assert.Equal("https://127.0.0.1/m.puf", (string)file["FileUrl"]);
                Assert.Equal("https://127.0.0.1/MERCURY_version.txt", (string)file["FileHashUrl"]);
            }
        }

        [Fact]
        public void RemoteMode_TakesBaseUrlFromConsoleIni()
        {
            using (var r = new ProgramRunner())
            {
                File.WriteAllText(Path.Combine(r.Dir, "Console.ini"), "[ManifestUpdate]\r\nBaseURL=http://127.0.0.1:1/dl\r\n");
                r.Env["CRESTRON_INTERNAL_SETTINGS"] = r.Dir;
                Assert.Equal(0, r.Run("CCSEngineManifestUpdater.exe", "-r", "-f", r.Dir, "-d", "TSW-*60", "-p", "r.puf", "-v", "9"));
                var file = Read(r)[0]["filesToUpdate"][0];
                Assert.Equal("http://127.0.0.1:1/dl/r.puf", (string)file["FileUrl"]);
                Assert.Equal("http://127.0.0.1:1/dl/TSW-x60_9.txt", (string)file["FileHashUrl"]);
                Assert.False(File.Exists(Path.Combine(r.Dir, "TSW-x60_version.txt")));
            }
        }

        [Theory]
        [InlineData("-d", "MERCURY", "-p", "m.puf", "-v", "1")]
        [InlineData("-f", ".", "-p", "m.puf", "-v", "1")]
        [InlineData("-f", ".", "-d", "MERCURY", "-v", "1")]
        [InlineData("-f", ".", "-d", "MERCURY", "-p", "m.puf")]
        public void MissingArgument_Exits1WithoutManifest(params string[] args)
        {
            using (var r = new ProgramRunner())
            {
                Assert.Equal(1, r.Run("CCSEngineManifestUpdater.exe", args));
                Assert.False(File.Exists(Path.Combine(r.Dir, "ccsupdate.txt")));
            }
        }
    }
}
