using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Crestron.UtsSlaveMgr;
using Hydrogen.TestHosts;
using Newtonsoft.Json.Linq;
using UtsSlaveMgr.Tests;
using Xunit;

namespace Hydrogen.Tests
{
    /// <summary>
    /// The cloud slave against the local first-contact service and hub: it registers from its
    /// delayed-start timers, and the hub's direct methods run through the slave's own handlers.
    /// </summary>
    public sealed class SlaveHydrogenTests : IClassFixture<SlaveHydrogenTests.Slave>
    {
        readonly Slave m_s;
        readonly string m_root;
        readonly HubProcess m_hub;
        readonly SlaveHydrogen m_slave;

        public SlaveHydrogenTests(Slave s)
        {
            m_s = s; m_root = s.m_root; m_hub = s.m_hub; m_slave = s.m_slave;
        }

        string Ini(string key) => m_s.Ini(key);

        /// <summary>One slave for the whole class: slaves share the process-wide settings folders.</summary>
        public sealed class Slave : IDisposable
        {
            const string HubKey = "c2VjcmV0LWRldmljZS1rZXktZm9yLXRlc3Rz";
            internal readonly string m_root = Path.Combine(Path.GetTempPath(), "hydrogen-" + Guid.NewGuid().ToString("N"));
            internal readonly HubProcess m_hub = new HubProcess(HubKey);
            internal readonly SlaveHydrogen m_slave;

            public Slave()
            {
                foreach (string d in new[] { "settings", "usb", "fw", "user/hwSettings", "logs" })
                    Directory.CreateDirectory(Path.Combine(m_root, d));
                Environment.SetEnvironmentVariable("CRESTRON_SETTINGS", Path.Combine(m_root, "settings"));
                Environment.SetEnvironmentVariable("CRESTRON_USB_UPDATE", Path.Combine(m_root, "usb"));
                Environment.SetEnvironmentVariable("CRESTRON_FIRMWARE_UPDATE", Path.Combine(m_root, "fw"));
                Environment.SetEnvironmentVariable("CRESTRON_FIRMWARE", Path.Combine(m_root, "fw"));
                Environment.SetEnvironmentVariable("CRESTRON_USER", Path.Combine(m_root, "user"));
                Environment.SetEnvironmentVariable("CRESTRON_LOGS", Path.Combine(m_root, "logs"));
                File.WriteAllText(Path.Combine(m_root, "settings", "hydrogen.ini"), "[Details]\nHUrl=" + m_hub.Url + "{id}\n");
                File.WriteAllText(Path.Combine(m_root, "user", "hwSettings", "hw.dat"), "[HW]\nTSID=7001\n");
                File.WriteAllText(Path.Combine(m_root, "fw", "UpxTaskMgr.ini"), "[version]\nPackageVersion=2.5.0\n");

                m_slave = new SlaveHydrogen(null, null, SlaveType.Hydrogen);
                m_slave.Initialize();
                // The firmware reports the camera before the cloud link starts.
                m_slave.SendSerial((int)Serial.PRIMARY_CAMERA_NAME, "Huddly IQ");
                // Both start timers wait 120 s: run their handlers now. Mono has no WMI, so the first
                // stops at the BIOS version read; the manager is then built and hooked as it would.
                Call("InitializeDelayedEvent");
                var details = new Crestron.UtsSlaveMgr.Slaves.Hydrogen.CCSHydrogenDetails();
                details.GetDetails();
                var mgr = new Net.IOTHUB.Hydrogen.HydrogenMgr(details);
                mgr.Initialize();
                Set("_CCSHydrogenDetails", details);
                Set("_HydrogenMgr", mgr);
                mgr.FSCRegistrationStatusEvent += (s, e) => Call("OnHydrogenMgr_FSCRegistrationStatusEvent", s, e);
                mgr.HydrogenDeviceUpdateEvent += (s, e) => Call("OnHydrogenMgr_HydrogenDeviceUpdateEvent", s, e);
                mgr.HydrogenConnectionStatusEvent += (s, e) => Call("_HydrogenMgr_HydrogenConnectionStatusEvent", s, e);
                Call("OnDelayRegisterTimer_Elapsed", null, null);
                Assert.True(m_hub.Connected.Wait(15000), "slave did not reach the hub");
                Assert.True(Wait.Until(() => Ini("CurrentStateMachine") == "HYDRGN_STATES_HEART_BEAT_LOOP"));
                // On connect the full details pass the throttle queues (each checks once a second).
                Assert.Single(m_hub.Collect("Device", 1, 5000));
            }

            object Call(string name, params object[] args)
            {
                return typeof(SlaveHydrogen).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_slave, args.Length == 0 ? null : args);
            }

            void Set(string name, object value)
            {
                typeof(SlaveHydrogen).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(m_slave, value);
            }

            internal string Ini(string key)
            {
                string path = Path.Combine(m_root, "settings", "hydrogen.ini");
                foreach (string line in File.ReadAllLines(path))
                    if (line.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
                        return line.Substring(key.Length + 1).Trim();
                return null;
            }

            public void Dispose()
            {
                m_slave.Disconnect();
                m_hub.Dispose();
                try { Directory.Delete(m_root, true); } catch (IOException) { }
            }
        }

        [Fact]
        public void RegistersThenServesRefreshAndLogUpload()
        {
            // The device is registered under its adapter's MAC and the ini file serial.
            JObject posted = JObject.Parse(m_hub.LastBody);
            Assert.EndsWith("_-1", (string)posted["Cid"]);
            Assert.Equal(m_hub.LastPath.Substring(m_hub.LastPath.LastIndexOf('/') + 1), (string)posted["Cid"]);
            Assert.Contains("7001", (string)posted["SerialNumber"]);
            Assert.Equal((string)posted["Cid"], m_hub.ConnectedDeviceId);
            Assert.Equal("60", Ini("IoTHeartbeatInterval"));

            // A get-state (refresh) request is accepted.
            string get = new JObject { ["Type"] = "GetState", ["Stype"] = "DeviceState", ["Cid"] = posted["Cid"] }.ToString();
            while (m_hub.Events.TryTake(out _)) { }
            Assert.Equal(200, m_hub.Invoke("receive", get).Item1);
            // The full details go out again, the camera named and its zoom mode set.
            JObject full = JObject.Parse((string)Wait.Take(m_hub.Events, e => ((string)e["text"]).Contains("\"CameraAccessory\""), 5000)["text"]);
            Assert.Equal("Full", (string)full["Stype"]);
            Assert.Equal("HUDDLY IQ", (string)full["Device"]["CameraAccessory"]["CameraName"]);
            Assert.NotNull(full["Device"]["CameraAccessory"]["AutoZoomMode"]);

            // A log upload request: the slave asks the firmware for a zip, then PUTs it.
            var put = new TaskCompletionSource<Tuple<string, string, string>>();
            var http = new HttpListener();
            string url = "http://127.0.0.1:" + Wait.FreePort() + "/logs/";
            http.Prefixes.Add(url);
            http.Start();
            Task.Run(async () =>
            {
                var ctx = await http.GetContextAsync();
                using (var r = new StreamReader(ctx.Request.InputStream))
                    put.TrySetResult(Tuple.Create(ctx.Request.HttpMethod, ctx.Request.Url.PathAndQuery + "|" + ctx.Request.Headers["x-ms-blob-type"], r.ReadToEnd()));
                ctx.Response.StatusCode = 201;
                ctx.Response.Close();
            });
            var asked = new System.Collections.Concurrent.BlockingCollection<string>();
            EventHandler<HydrogenDeviceSerialUpdateEventArgs> ask = (s, e) => { if (e.iJoin == 33048) asked.Add(e.str); };
            m_slave.HydrogenDeviceSerial += ask;
            try
            {
                string req = new JObject
                {
                    ["Type"] = "Msg", ["Stype"] = "LogFile", ["Cid"] = m_hub.ConnectedDeviceId,
                    ["Device"] = new JObject
                    {
                        ["LogFile"] = new JObject
                        {
                            ["LogFilePathUrl"] = url.TrimEnd('/'), ["SASToken"] = "?sig=abc",
                            ["Headers"] = new JArray(new JObject { ["Name"] = "x-ms-blob-type", ["Value"] = "BlockBlob" })
                        }
                    }
                }.ToString();
                Assert.Equal(200, m_hub.Invoke("receive", req).Item1);

                // The firmware zips the logs under the requested name, then reports it done.
                var custom = typeof(SlaveHydrogen).GetField("m_HCustomDevice", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_slave);
                string name = ((dynamic)custom).LogFile.LogFileName;
                Assert.StartsWith("UC_EngineLog_", name);
                // No presentation box has reported a firmware version: the name goes straight to
                // the firmware.
                Assert.Equal(name, Wait.Take(asked, a => true, 5000));
                File.WriteAllText(Path.Combine(m_root, "fw", name), "zipped logs");
                m_slave.SendSerial((int)Serial.DIAGNOSTIC_UPLOAD_ADDRESS, "XiODone");

                Assert.True(put.Task.Wait(10000), "no upload arrived");
                Assert.Equal("PUT", put.Task.Result.Item1);
                Assert.Equal("/logs/" + name + "?sig=abc|BlockBlob", put.Task.Result.Item2);
                Assert.Equal("zipped logs", put.Task.Result.Item3);
            }
            finally
            {
                m_slave.HydrogenDeviceSerial -= ask;
                http.Close();
            }
        }
    
        [Fact]
        public void AutoUpdateMasterFetchesProjectAndNewerFirmware()
        {
            // The cloud names a manifest; its hash files decide what is fetched: a project whose
            // hash differs from the loaded one, and firmware whose version is above the device's.
            string usb = Path.Combine(m_root, "usb"), fw = Path.Combine(m_root, "fw", "XiOCCS_400.exe");
            var files = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();
            var served = new System.Collections.Concurrent.ConcurrentQueue<string>();
            var http = new HttpListener();
            string url = "http://127.0.0.1:" + Wait.FreePort() + "/";
            http.Prefixes.Add(url);
            http.Start();
            Task.Run(async () =>
            {
                while (http.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await http.GetContextAsync(); } catch (Exception) { return; }
                    served.Enqueue(ctx.Request.Url.AbsolutePath);
                    string body;
                    ctx.Response.StatusCode = files.TryGetValue(ctx.Request.Url.AbsolutePath, out body) ? 200 : 404;
                    byte[] b = Encoding.UTF8.GetBytes(body ?? "");
                    ctx.Response.OutputStream.Write(b, 0, b.Length);
                    ctx.Response.Close();
                }
            });
            Func<string, string> manifest = entries => "[{\"DeviceModel\":\"UC\",\"FilesToUpdate\":[" + entries + "]}]";
            Func<string, string, string> entry = (type, name) => "{\"FileType\":\"" + type + "\",\"FileUrl\":\"" + url + name + "\",\"FileHashUrl\":\"" + url + name + ".hash\"}";
            Func<string, int> update = path => m_hub.Invoke("receive", new JObject
            {
                ["Type"] = "Telemetry", ["Stype"] = "Full", ["Cid"] = m_hub.ConnectedDeviceId,
                ["Device"] = new JObject { ["AutoUpdateMaster"] = new JObject { ["ManifestPath"] = url + path } },
                ["Action"] = new JObject { ["Operations"] = new JArray(new JObject { ["TargetObject"] = "AutoUpdateMaster", ["Operation"] = "SetPartial" }) }
            }.ToString()).Item1;
            try
            {
                files["/m1.json"] = manifest(entry("project", "room.vtz") + "," + entry("firmware", "fw.exe"));
                files["/room.vtz"] = "project bytes";
                files["/room.vtz.hash"] = "H1";
                files["/fw.exe"] = "firmware bytes";
                files["/fw.exe.hash"] = "v2.6.0";
                files["/m2.json"] = manifest(entry("firmware", "old.exe"));
                files["/old.exe"] = "old firmware";
                files["/old.exe.hash"] = "v2.4.0";

                Assert.Equal(200, update("m1.json"));
                Assert.True(Wait.Until(() => File.Exists(Path.Combine(usb, "room.vtz")) && File.Exists(fw)), "files not fetched");
                Assert.True(Wait.Until(() => { try { return File.ReadAllText(Path.Combine(usb, "room.vtz")) == "project bytes" && File.ReadAllText(fw) == "firmware bytes"; } catch (IOException) { return false; } }));
                Assert.Contains("m1.json", File.ReadAllText(Path.Combine(usb, "AutoUpdateMaster.txt")));

                // An older firmware version is not fetched; its manifest copy is dropped.
                File.Delete(fw);
                Assert.Equal(200, update("m2.json"));
                Assert.True(Wait.Until(() => served.ToArray().Contains("/old.exe.hash") && !File.Exists(Path.Combine(usb, "ManifestFirmware.json"))));
                Thread.Sleep(500);
                Assert.DoesNotContain("/old.exe", served);
                Assert.False(File.Exists(fw));
            }
            finally
            {
                http.Close();
            }
        }
    }
}
