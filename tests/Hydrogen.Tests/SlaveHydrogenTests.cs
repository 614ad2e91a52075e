using System;
using System.IO;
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
    public sealed class SlaveHydrogenTests : IDisposable
    {
        const string HubKey = "c2VjcmV0LWRldmljZS1rZXktZm9yLXRlc3Rz";
        readonly string m_root = Path.Combine(Path.GetTempPath(), "hydrogen-" + Guid.NewGuid().ToString("N"));
        readonly LocalHub m_hub = new LocalHub(HubKey);
        readonly LocalFcs m_fcs = new LocalFcs();
        readonly SlaveHydrogen m_slave;

        public SlaveHydrogenTests()
        {
            foreach (string d in new[] { "settings", "usb", "fw", "user/hwSettings", "logs" })
                Directory.CreateDirectory(Path.Combine(m_root, d));
            Environment.SetEnvironmentVariable("CRESTRON_SETTINGS", Path.Combine(m_root, "settings"));
            Environment.SetEnvironmentVariable("CRESTRON_USB_UPDATE", Path.Combine(m_root, "usb"));
            Environment.SetEnvironmentVariable("CRESTRON_FIRMWARE_UPDATE", Path.Combine(m_root, "fw"));
            Environment.SetEnvironmentVariable("CRESTRON_FIRMWARE", Path.Combine(m_root, "fw"));
            Environment.SetEnvironmentVariable("CRESTRON_USER", Path.Combine(m_root, "user"));
            Environment.SetEnvironmentVariable("CRESTRON_LOGS", Path.Combine(m_root, "logs"));
            File.WriteAllText(Path.Combine(m_root, "settings", "hydrogen.ini"), "[Details]\nHUrl=" + m_fcs.Url + "{id}\n");
            File.WriteAllText(Path.Combine(m_root, "user", "hwSettings", "hw.dat"), "[HW]\nTSID=7001\n");
            m_fcs.Response = LocalFcs.Registered(m_hub.HostName, HubKey);

            m_slave = new SlaveHydrogen(null, null, SlaveType.Hydrogen);
            m_slave.Initialize();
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
            Thread.Sleep(300);
        }

        object Call(string name, params object[] args)
        {
            return typeof(SlaveHydrogen).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_slave, args.Length == 0 ? null : args);
        }

        void Set(string name, object value)
        {
            typeof(SlaveHydrogen).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(m_slave, value);
        }

        string Ini(string key)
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
            m_fcs.Dispose();
            try { Directory.Delete(m_root, true); } catch (IOException) { }
        }

        [Fact]
        public void RegistersThenServesRefreshAndLogUpload()
        {
            // The device is registered under its adapter's MAC and the ini file serial.
            JObject posted = JObject.Parse(m_fcs.LastBody);
            Assert.EndsWith("_-1", (string)posted["Cid"]);
            Assert.Equal(m_fcs.LastPath.Substring(m_fcs.LastPath.LastIndexOf('/') + 1), (string)posted["Cid"]);
            Assert.Contains("7001", (string)posted["SerialNumber"]);
            Assert.Equal((string)posted["Cid"], m_hub.ConnectedDeviceId);
            Assert.Equal("60", Ini("IoTHeartbeatInterval"));

            // A get-state (refresh) request is accepted.
            string get = new JObject { ["Type"] = "GetState", ["Stype"] = "DeviceState", ["Cid"] = posted["Cid"] }.ToString();
            Assert.Equal(200, m_hub.Invoke("receive", get).Item1);

            // A log upload request: the slave asks the firmware for a zip, then PUTs it.
            var put = new TaskCompletionSource<Tuple<string, string, string>>();
            var http = new HttpListener();
            string url = "http://127.0.0.1:" + LocalFcs.FreePort() + "/logs/";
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
                File.WriteAllText(Path.Combine(m_root, "fw", name), "zipped logs");
                m_slave.SendSerial((int)Serial.DIAGNOSTIC_UPLOAD_ADDRESS, "XiODone");

                Assert.True(put.Task.Wait(10000), "no upload arrived");
                Assert.Equal("PUT", put.Task.Result.Item1);
                Assert.Equal("/logs/" + name + "?sig=abc|BlockBlob", put.Task.Result.Item2);
                Assert.Equal("zipped logs", put.Task.Result.Item3);
            }
            finally
            {
                http.Close();
            }
        }
    }
}
