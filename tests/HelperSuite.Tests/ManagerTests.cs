extern alias UCManager;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using UcUSBManager;
using Xunit;
using Zero = UCManager::UCSessionZeroManager;

namespace HelperSuite.Tests
{
    /// <summary>
    /// 015 UCManager and 010's version check. UCManager runs as a program with the WMI stand-in;
    /// its network and logon workers run here too, with the events their sources raise.
    /// </summary>
    public class ManagerTests
    {
        [Fact]
        public void UCManagerStaysUpAndLogsItsStartUpListings()
        {
            using (var box = new Sandbox())
            {
                File.WriteAllText(box.WmiData, @"{
                    ""Win32_OperatingSystem"": [{ ""LastBootUpTime"": ""20261214013000.000000+000"", ""Primary"": true }],
                    ""Win32_USBHub"": [{ ""DeviceID"": ""USB\\VID_14BE&PID_0086\\1"", ""Name"": ""Flex Hub"" }] }");
                // The USB worker reads the device catalogue when it starts.
                File.WriteAllText(Path.Combine(box.Dir, "root", "Packages", "Devices.json"), "{\"USBDevices\":[{\"DeviceName\":\"FlexHub\",\"VID\":\"14BE\",\"PID\":\"0086\"}]}");
                var manager = box.Start("mono", "\"" + Path.Combine(Sandbox.BuiltDir("015_UCSessionZeroManager"), "UCManager.exe") + "\"");
                foreach (string worker in new[] { "NetworkMonitor", "USBDeviceMonitor", "LogonMonitor", "ComPortMonitor", "ProcessMonitor", "DisplayMonitor" })
                    Assert.True(Sandbox.WaitFor(() => box.Log("UCServiceAgent.log").Contains("Start " + worker + " Thread")), worker + "\n" + box.Log("UCServiceAgent.log"));
                Assert.True(Sandbox.WaitFor(() => box.Log("UCServiceAgent.log").Contains("End of List of Comm Ports")), box.Log("UCServiceAgent.log"));
                Assert.False(manager.WaitForExit(3000), "UCManager ended\n" + box.Log("UCServiceAgent.log"));

                string log = box.Log("UCServiceAgent.log");
                Assert.Contains("UCManager Started", log);
                Assert.Contains("UpTime:" + new DateTime(2026, 12, 14, 1, 30, 0, DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss"), log);
                Assert.Contains(" USB Name=[Flex Hub] DeviceID=[USB\\VID_14BE&PID_0086\\1", log);
                Assert.Contains("End of list of USB Devices", log);
                Assert.Contains("Name=lo ", log);
                Assert.Contains("EnumDisplays, dp=", log);
                // Mono has no COM+ event system: the logon worker logs that its SENS subscription failed.
                Assert.Contains("[LogonEvents]Exception ex=", log);
                Assert.DoesNotContain("Exception", log.Replace("[LogonEvents]Exception", ""));
            }
        }

        static void Invoke(string method, params object[] args) =>
            typeof(Zero.UCSessionZeroManager).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

        [Fact]
        public void NetworkAndLogonEventsAreLoggedUntilStopped()
        {
            using (var box = new Sandbox())
            {
                string before = Environment.GetEnvironmentVariable("CRESTRON_LOG");
                Environment.SetEnvironmentVariable("CRESTRON_LOG", box.Logs);
                try
                {
                    var network = new Zero.UCManagerMonitorDetails("NetworkMonitor");
                    var logon = new Zero.UCManagerMonitorDetails("LogonMonitor");
                    var t1 = new Thread(o => Invoke("NetworkMonitorThread", o));
                    var t2 = new Thread(o => Invoke("LogonMonitorThread", o));
                    t1.Start(network);
                    t2.Start(logon);

                    Invoke("OnNetworkAddressChanged", null, EventArgs.Empty);
                    // SENS calls the subscriber with the user of whichever session the event is in.
                    var sens = new Zero.LogonEvents();
                    sens.LogonEvent += (s, e) => Invoke("OnLogonEvent", s, e);
                    Zero.ISensLogon2 subscriber = sens;
                    subscriber.Logon("ROOM\\ann", 2);
                    subscriber.Logoff("ROOM\\bob", 3);
                    subscriber.SessionDisconnect("ROOM\\cy", 4);
                    subscriber.SessionReconnect("ROOM\\dee", 5);
                    subscriber.PostShell("ROOM\\eve", 6);

                    Assert.True(Sandbox.WaitFor(() => box.Log("UCServiceAgent.log").Contains("End of Network Details"), 15000), box.Log("UCServiceAgent.log"));
                    Assert.True(Sandbox.WaitFor(() => box.Log("UCServiceAgent.log").Contains("Event =PostShell-User=ROOM\\eve")), box.Log("UCServiceAgent.log"));
                    string log = box.Log("UCServiceAgent.log");
                    Assert.Contains("Got a Network Event", log);
                    Assert.Contains("Name=lo ", log);
                    foreach (string line in new[] { "Logon-User=ROOM\\ann", "Logoff-User=ROOM\\bob", "SessionDisconnect-User=ROOM\\cy", "SessionReconnect-User=ROOM\\dee" })
                        Assert.Contains("Event =" + line, log);

                    network.KeepRunning.Cancel();
                    logon.KeepRunning.Cancel();
                    Assert.True(t1.Join(10000) && t2.Join(10000));
                    Assert.Contains("End NetworkMonitor Thread", box.Log("UCServiceAgent.log"));
                    Assert.Contains("End LogonMonitor Thread", box.Log("UCServiceAgent.log"));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("CRESTRON_LOG", before);
                }
            }
        }

        [Fact]
        public void UsbManagerReadsTheFirmwareVersionFromTheVersionCheckCommand()
        {
            // The form sends to the fixed port 41900.
            using var portsLock = Sandbox.FixedPortsLock();
            var form = new Form1();
            string dir = Path.Combine(Path.GetTempPath(), "hst-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var watcher = new USBDeviceWatcher(form);
                string Check(string output, string path = "cam")
                {
                    string file = Path.Combine(dir, Guid.NewGuid().ToString("N"));
                    File.WriteAllText(file, output);
                    return watcher.getVersion(path, "/bin/cat", file, "0", "UC-SB2-CAM");
                }
                Assert.Equal("1.2.3", Check("Checking...\n{\"PkgName\":\"UC-SB2-CAM\",\"Version\":\"1.2.3\",\"IPAddress\":\"\"}\n"));
                Assert.Null(Check("{\"Build\":\"7\"}"));
                Assert.Null(Check("no json"));
                Assert.Null(Check("{\"Version\":\"1\"}", ""));
            }
            finally
            {
                form.Dispose();
                // The form's start queued its (empty) device list for port 41900; its sender waits
                // up to a second for a reply and would hand the list to a store started meanwhile.
                Assert.True(((Thread)typeof(Form1).GetField("_RequestResponseServerThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Join(10000));
                Directory.Delete(dir, true);
            }
        }
    }
}
