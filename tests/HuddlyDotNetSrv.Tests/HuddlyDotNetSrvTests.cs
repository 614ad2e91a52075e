using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HuddlyDotNetSrv.Tests
{
    public class HuddlyDotNetSrvTests
    {
        private static string NewTempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "huddlysrv-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Starts the program for one camera, with its pipe and logs in a folder of its own.</summary>
        private static Process StartServer(string dir, string camera)
        {
            var psi = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "HuddlyDotNetSrv.dll"))
            {
                WorkingDirectory = AppContext.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            psi.Environment["TMPDIR"] = dir;
            psi.Environment["CRESTRON_LOG"] = dir;
            psi.Environment["HUDDLY_CAMERA"] = camera;
            var p = Process.Start(psi);
            p.OutputDataReceived += (s, e) => { };
            p.BeginOutputReadLine();
            return p;
        }

        /// <summary>Reads lines until one holding a JSON message with the key, collecting every message.</summary>
        private static async Task<JObject> WaitFor(StreamReader reader, List<JObject> seen, string key)
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(20));
            while (true)
            {
                string line = await reader.ReadLineAsync(cts.Token);
                Assert.NotNull(line);
                if (!line.StartsWith("{\"Message\":{")) continue;
                var msg = (JObject)JObject.Parse(line)["Message"];
                seen.Add(msg);
                if (msg.ContainsKey(key)) return msg;
            }
        }

        [Fact]
        public async Task PipeRoundTrip_ReportsCameraAppliesSetupCountsPeopleAndCollectsLog()
        {
            string dir = NewTempDir();
            using var server = StartServer(dir, "name=L1;serial=L1X9;fw=1.3.0+sha.12ab;subfw=2.0.1-rc.1+sha.9;" +
                                                "framing=Manual,GeniusFraming,GalleryView;mode=GeniusFraming;people=1,2,2,0;log=camera log");
            try
            {
                using var pipe = new NamedPipeClientStream(".", Path.Combine(dir, "CoreFxPipe_HuddlyDotNetSrvPipe"), PipeDirection.InOut);
                await pipe.ConnectAsync(20000);
                var reader = new StreamReader(pipe);
                var writer = new StreamWriter(pipe) { AutoFlush = true };
                var seen = new List<JObject>();

                // On connect: the device info (first key DeviceInfo), then the supported features.
                JObject info = await WaitFor(reader, seen, "DeviceInfo");
                Assert.Equal("DeviceInfo", info.Properties().First().Name);
                Assert.Equal("Connected", (string)info["ConnectionState"]);
                Assert.Equal("Huddly", (string)info["Manufacturer"]);
                Assert.Equal("2.0.1-rc.1+1.3.0", (string)info["CameraFwVersion"]);
                Assert.Equal("L1 2.0.1-rc.1+1.3.0", (string)info["SoftwareVersion"]);
                JObject features = await WaitFor(reader, seen, "SupportedFeatures");
                Assert.Equal("3", (string)features["SupportedFramingModes"]);
                Assert.Equal("GalleryView", (string)features["FramingMode 2"]);
                Assert.Equal("GeniusFraming", (string)features["CurrentFramingMode"]);

                // The setup switches framing and starts counting; counts go out only when they change.
                await writer.WriteLineAsync("{\"Message\":{\"Setup\":\"5\",\"AutoFrameEnable\":\"true\",\"AutoZoomMode\":\"GalleryView\"," +
                                            "\"CountingEnable\":\"true\",\"CountingMode\":\"true\",\"Throttle\":\"10\"}}");
                JObject framing = await WaitFor(reader, seen, "CurrentFramingMode");
                Assert.Equal("GalleryView", (string)framing["CurrentFramingMode"]);
                var persons = new List<string>();
                while (persons.LastOrDefault() != "0")
                {
                    persons.Add((string)(await WaitFor(reader, seen, "PeopleCountPerson"))["PeopleCountPerson"]);
                }
                Assert.Equal(new[] { "1", "2", "0" }, persons);

                // A mode the camera lacks is refused and the current mode stays.
                await writer.WriteLineAsync("{\"Message\":{\"Update\":\"1\",\"AutoZoomMode\":\"Director\"}}");
                string refused;
                do { refused = await reader.ReadLineAsync(); } while (!refused.StartsWith("Failed to set FramingMode"));
                Assert.Equal("Failed to set FramingMode to 'Director'.", refused);

                await writer.WriteLineAsync("{\"Message\":{\"Update\":\"1\",\"CollectDeviceLogs\":\"1\"}}");
                JObject log = await WaitFor(reader, seen, "LogCollected");
                Assert.Equal("Yes", (string)log["LogCollected"]);
                string file = Assert.Single(Directory.GetFiles(dir, "Huddly_L1_L1X9_*.log"));
                Assert.Equal("camera log", File.ReadAllText(file));
                Assert.Contains("[FromSlave]", File.ReadAllText(Path.Combine(dir, "HuddlyDotNetSrv.log")));
            }
            finally
            {
                server.Kill();
            }
        }

        [Fact]
        public void DeleteOldFiles_KeepsTheNewestFourCameraLogs()
        {
            string dir = NewTempDir();
            Environment.SetEnvironmentVariable("CRESTRON_LOG", dir);
            for (int i = 0; i < 6; i++)
            {
                File.WriteAllText(Path.Combine(dir, $"Huddly_L1_{i}.log"), "x");
                Thread.Sleep(30);
            }
            File.WriteAllText(Path.Combine(dir, "Other.log"), "x");

            DeviceLog.DeleteOldFiles();

            Assert.Equal(new[] { "Huddly_L1_2.log", "Huddly_L1_3.log", "Huddly_L1_4.log", "Huddly_L1_5.log", "Other.log" },
                         Directory.GetFiles(dir).Select(Path.GetFileName).Where(n => !n.StartsWith("HuddlyDotNetSrv")).OrderBy(n => n));
        }
    }
}
