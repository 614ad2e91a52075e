using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NetMQ;
using NetMQ.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UcUSBManager.IPC;
using Xunit;
using USBDevice = UcUSBManager.USBDeviceWatcher.USBDevice;

namespace HelperSuite.Tests
{
    /// <summary>
    /// 021 UCCresStore, 010 UcUSBManager and 014's service, which starts both: they use the fixed
    /// NetMQ ports 41900/41901, so they run one after another in this class.
    /// </summary>
    public class StoreAndServiceTests : IDisposable
    {
        readonly IDisposable portsLock = Sandbox.FixedPortsLock();

        /// <summary>Each test starts only once the previous test's processes and sockets have let go of the ports.</summary>
        public StoreAndServiceTests()
        {
            Assert.True(Sandbox.WaitFor(() => Sandbox.PortsFree(41900, 41901)), "ports 41900/41901 are still held");
        }

        public void Dispose() => portsLock.Dispose();

        static RRMsg Ask(RequestSocket req, RRAction action, RRObjectType type, string payload = "")
        {
            req.SendFrame(JsonConvert.SerializeObject(new RRMsg { requestAction = action, requestResponseType = type, requestPayLoad = payload, transactionID = Guid.NewGuid().ToString() }));
            Assert.True(req.TryReceiveFrameString(TimeSpan.FromSeconds(10), out string reply), action + " " + type + " got no reply");
            return JsonConvert.DeserializeObject<RRMsg>(reply);
        }

        [Fact]
        public void CresStoreAnswersRequestsSavesTheStoreAndPublishesChildDevices()
        {
            using (var box = new Sandbox())
            {
                string exe = Path.Combine(box.Deploy("021_UCCresStore", "Cresstore"), "UCCresStore.exe");
                box.Start("mono", "\"" + exe + "\"");
                Assert.True(Sandbox.WaitFor(() => box.Log("UCCresStore.log").Contains("Listening for request")), box.Log("UCCresStore.log"));
                using (var sub = new SubscriberSocket())
                using (var req = new RequestSocket())
                {
                    sub.Connect("tcp://127.0.0.1:41901");
                    sub.Subscribe("ChildDevices");
                    req.Connect("tcp://127.0.0.1:41900");
                    System.Threading.Thread.Sleep(500);

                    // Before any USB list the child device list is empty.
                    Assert.Equal("{}", Ask(req, RRAction.Get, RRObjectType.ChildDevicesObject).requestPayLoad);

                    var devices = new List<USBDevice>
                    {
                        new USBDevice { DeviceName = "UC-SB2-CAM", Connected = true, Type = "Camera", Status = "OK", Firmware = "1.2.3", IpAddress = "10.0.0.5" },
                        new USBDevice { DeviceName = "HD-CONV-USB-300", Connected = false, Type = "Converter", Status = "Unknown" },
                    };
                    var ack = Ask(req, RRAction.Set, RRObjectType.USBManagerChildDevicesObject, JsonConvert.SerializeObject(devices));
                    Assert.Equal(RRAction.Ack, ack.requestAction);
                    Assert.Equal("OK", ack.requestPayLoad);

                    Assert.True(sub.TryReceiveFrameString(TimeSpan.FromSeconds(10), out string topic));
                    Assert.Equal("ChildDevices", topic);
                    var published = JObject.Parse(sub.ReceiveFrameString());
                    Assert.Equal("FULL", (string)published["requestAction"]);
                    var list = JObject.Parse((string)published["requestPayLoad"]);
                    Assert.Equal("UC-SB2-CAM", (string)list["ChildDevice1"]["Model"]);
                    Assert.Equal("False", (string)list["ChildDevice2"]["ConnectionStatus"]);

                    var got = Ask(req, RRAction.Get, RRObjectType.ChildDevicesObject);
                    Assert.Equal(RRObjectType.ChildDevicesObject, got.requestResponseType);
                    var stored = JObject.Parse(got.requestPayLoad);
                    Assert.Equal("1.2.3", (string)stored["ChildDevice1"]["FirmwareVersion"]);
                    Assert.Equal("Camera", (string)stored["ChildDevice1"]["Type"]);
                    Assert.Equal("OK", (string)stored["ChildDevice1"]["Status"]);

                    string cameras = "{\"Cameras\":{\"Camera1\":{\"Name\":\"UC-SB2-CAM\",\"IsConnected\":true,\"SoftwareVersion\":\"1.2.3\"}}}";
                    Assert.Equal("OK", Ask(req, RRAction.Set, RRObjectType.CameraDevices, cameras).requestPayLoad);
                    var camera = JObject.Parse(Ask(req, RRAction.Get, RRObjectType.CameraDevices).requestPayLoad)["Cameras"]["Camera1"];
                    Assert.Equal("UC-SB2-CAM", (string)camera["Name"]);
                    Assert.Equal("1.2.3", (string)camera["SoftwareVersion"]);

                    // Every section answers a Get; a Status request is acknowledged, so the
                    // socket goes on answering after it.
                    foreach (RRObjectType t in Enum.GetValues(typeof(RRObjectType)))
                        Assert.Equal(RRAction.Get, Ask(req, RRAction.Get, t).requestAction);
                    Assert.Equal(RRAction.Ack, Ask(req, RRAction.Status, RRObjectType.None).requestAction);
                    Assert.StartsWith("Not process", Ask(req, RRAction.None, RRObjectType.None).requestPayLoad);
                }
                Assert.Equal(2, JArray.Parse(File.ReadAllText(Path.Combine(box.Settings, "UsbManagerList.json"))).Count);
                Assert.Contains("UC-SB2-CAM", File.ReadAllText(Path.Combine(box.Settings, "CameraDevicesManagerList.json")));
                var store = JObject.Parse(File.ReadAllText(Path.Combine(box.Settings, "CresStoreObject.json")));
                Assert.Equal("UC-SB2-CAM", (string)store["ChildDevices"]["ChildDeviceList"]["ChildDevice1"]["Model"]);
            }
        }

        [Fact]
        public void UsbManagerSendsItsDeviceListToTheStore()
        {
            using (var box = new Sandbox())
            using (var rep = new ResponseSocket())
            {
                rep.Bind("tcp://127.0.0.1:41900");
                File.WriteAllText(Path.Combine(box.Dir, "root", "Packages", "Devices.json"), "{\"USBDevices\":[{\"DeviceName\":\"UC-SB2-CAM\",\"VID\":\"14BE\",\"PID\":\"0096\"}]}");
                // The camera is in the catalogue, the scanner is not.
                File.WriteAllText(box.WmiData, @"{ ""Win32_PnPEntity"": [
                    { ""PNPClass"": ""Camera"", ""DeviceID"": ""USB\\VID_14BE&PID_0096&MI_00\\6&1A2B3C&0&0000"", ""Caption"": ""UC-SB2-CAM Camera"", ""Description"": ""USB Video Device"", ""Status"": ""OK"" },
                    { ""PNPClass"": ""Image"", ""DeviceID"": ""USB\\VID_04A9&PID_1909\\5&22E4"", ""Caption"": ""Scanner"", ""Status"": ""OK"" } ] }");
                string exe = Path.Combine(box.Deploy("010_UcUSBManager", "UCUSBManager"), "UCUSBManager.exe");
                box.Start("mono", "\"" + exe + "\"");
                Assert.True(rep.TryReceiveFrameString(TimeSpan.FromSeconds(60), out string request));
                rep.SendFrame(JsonConvert.SerializeObject(new RRMsg { requestAction = RRAction.Ack, requestPayLoad = "OK" }));
                var msg = JsonConvert.DeserializeObject<RRMsg>(request);
                Assert.Equal(RRAction.Set, msg.requestAction);
                Assert.Equal(RRObjectType.USBManagerChildDevicesObject, msg.requestResponseType);
                Assert.Equal(RRActionLevel.UPDATE, msg.requestResponseActionLevel);
                Assert.Equal(36, msg.transactionID.Length);
                var camera = Assert.Single(JArray.Parse(msg.requestPayLoad));
                Assert.Equal("UC-SB2-CAM", (string)camera["DeviceName"]);
                Assert.Equal("14BE", (string)camera["VID"]);
                Assert.Equal("0096", (string)camera["PID"]);
                Assert.Equal("6&1A2B3C&0&0000", (string)camera["SID"]);
                Assert.Equal("USB Video Device", (string)camera["Model"]);
                Assert.Equal("OK", (string)camera["Status"]);
                Assert.True((bool)camera["Connected"]);
                Assert.True(Sandbox.WaitFor(() => box.Log("UCServiceAgent_USBDeviceWatcher.log").Contains("Receive Response back")));
            }
        }

        [Fact]
        public void ServiceStartsEveryHelperRestartsOneThatExitsAndStopsThemAll()
        {
            using (var box = new Sandbox())
            {
                string calra = Path.Combine(box.Firmware, "CalraNia");
                box.Deploy("015_UCSessionZeroManager", "fw/CalraNia/UCManager");
                box.Deploy("010_UcUSBManager", "fw/CalraNia/UCUSBManager");
                box.Deploy("021_UCCresStore", "fw/CalraNia/Cresstore");
                foreach (string stub in new[] { "UCAdminCommandManager", "UCUserSessionManager" })
                {
                    Directory.CreateDirectory(Path.Combine(calra, stub));
                    File.Copy(Path.Combine(Sandbox.BuiltDir("stubs/" + stub), stub + ".exe"), Path.Combine(calra, stub, stub + ".exe"));
                }
                File.WriteAllText(Path.Combine(box.Dir, "root", "Packages", "Devices.json"), "{\"USBDevices\":[]}");
                // Mono runs the helpers by the service's backslash paths: their dependencies are
                // found through MONO_PATH, after the WMI stand-in.
                box.Env["MONO_PATH"] = string.Join(":", new[] { "UCManager", "UCUSBManager", "Cresstore" }.Select(d => Path.Combine(calra, d)).Prepend(Sandbox.WmiStandIn));
                string lockFile = Path.Combine(box.Dir, "svc.lock");
                var service = box.Start("mono-service", "--no-daemon -l:\"" + lockFile + "\" \"" + Path.Combine(Sandbox.BuiltDir("014_EvveVik"), "EvveVik.exe") + "\"");
                var pids = new List<int>();
                try
                {
                    Assert.True(Sandbox.WaitFor(() => box.Log("UCServiceAgent.log").Contains("Done Initialize")), box.Log("UCServiceAgent.log"));
                    string log = box.Log("UCServiceAgent.log");
                    pids.AddRange(Regex.Matches(log, @"iProcId=(\d+)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)));
                    foreach (string name in new[] { "UCManager Server", "UC CresStore Manager Server", "UC USB Manager Server", "UC Admin Command Manager" })
                        Assert.Contains("Started " + name + ", iProcId=", log);
                    // The session launch has no console session here, so that helper is not started.
                    Assert.Contains("Will try to start " + box.Firmware + "\\CalraNia\\UCUserSessionManager\\UCUserSessionManager.exe", log);
                    Assert.Contains("CreateProcessAsUser", box.Log("CCSStart.log"));

                    // UCUSBManager reports to UCCresStore, both started by the service.
                    Assert.True(Sandbox.WaitFor(() => File.Exists(Path.Combine(box.Settings, "UsbManagerList.json"))));
                    Assert.True(Sandbox.WaitFor(() => box.Log("UCServiceAgent.log").Contains("UCManager Started")));

                    // UCManager stays up, so the service never starts it again.
                    int manager = int.Parse(Regex.Match(log, @"Started UCManager Server, iProcId=(\d+)").Groups[1].Value);
                    Assert.False(Sandbox.WaitFor(() => !Sandbox.Alive(manager), 3000), "UCManager ended\n" + box.Log("UCServiceAgent.log"));
                    Assert.Single(Regex.Matches(box.Log("UCServiceAgent.log"), "Started UCManager Server"));
                    Assert.DoesNotContain("[OnUCManagerServerExited]", box.Log("UCServiceAgent.log"));

                    int admin = int.Parse(Regex.Match(box.Log("UCAdminCommandManager.log"), @"pid=(\d+)").Groups[1].Value);
                    Process.GetProcessById(admin).Kill();
                    Assert.True(Sandbox.WaitFor(() => Regex.Matches(box.Log("UCAdminCommandManager.log"), "Started").Count == 2));
                    // The admin helper's exit is logged under UCManager's name.
                    Assert.Contains("[OnUCAdminCommandManagerServerExited]UCManager Server Exited", box.Log("UCServiceAgent.log"));
                    pids.AddRange(Regex.Matches(box.Log("UCServiceAgent.log"), @"iProcId=(\d+)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)));
                    int again = int.Parse(Regex.Matches(box.Log("UCAdminCommandManager.log"), @"pid=(\d+)")[1].Groups[1].Value);
                    Assert.True(Sandbox.Alive(again));

                    Process.Start("kill", "-TERM " + File.ReadAllText(lockFile).Trim()).WaitForExit();
                    Assert.True(Sandbox.WaitFor(() => box.Log("UCServiceAgent.log").Contains("Service stopped")));
                    var latest = Regex.Matches(box.Log("UCServiceAgent.log"), @"iProcId=(\d+)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToList();
                    Assert.True(Sandbox.WaitFor(() => !latest.Any(Sandbox.Alive), 5000), "a helper outlived the service");
                    // UCManager appends to the same log from its own process, so a line of either may be
                    // overwritten; the first OnStop entry marks where stopping began. A helper that exits
                    // just then is still logged, but none is started again.
                    string stopLog = box.Log("UCServiceAgent.log");
                    Assert.DoesNotContain(", iProcId=", stopLog.Substring(stopLog.IndexOf("[OnStop]")));
                }
                finally
                {
                    // The service goes first, so it restarts none of the helpers ended after it.
                    Sandbox.End(service);
                    pids.AddRange(Regex.Matches(box.Log("UCServiceAgent.log"), @"iProcId=(\d+)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)));
                    foreach (int pid in pids.Distinct()) Sandbox.End(pid);
                }
            }
        }
    }
}
