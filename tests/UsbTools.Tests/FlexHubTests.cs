extern alias Hub;
extern alias Chk;
using System;
using System.IO;
using System.Linq;
using HidSharp;
using Xunit;
using HubHid = Hub::USBInterface.USBHidInterface;
using ChkHid = Chk::USBInterface.USBHidInterface;

namespace UsbTools.Tests
{
    public class FlexHubTests : IDisposable
    {
        static readonly Type Upgrader = typeof(HubHid).Assembly.GetType("FlexHubUpgrader.Program");
        static readonly Type Checker = typeof(ChkHid).Assembly.GetType("VerchkFlexHub.Program");
        readonly string _dir = Tools.TempDir();
        readonly FakeHub _hub = new FakeHub("/dev/hidraw-flexhub");

        public FlexHubTests()
        {
            Environment.SetEnvironmentVariable("CRESTRON_LOG", _dir);
            UseDevices(new FakeDeviceList(new FakeHub("/dev/hidraw-other", 0x0099), _hub));
        }

        public void Dispose() => UseDevices(null);

        static void UseDevices(DeviceList list)
        {
            foreach (Type t in new[] { typeof(HubHid), typeof(ChkHid) })
                t.GetProperty("Devices", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, list);
        }

        [Fact]
        public void Upgrader_WithoutHub_Exits1003()
        {
            var (code, output) = Tools.Run(typeof(HubHid).Assembly, _dir, new[] { "CRESTRON_LOG", _dir, "CRESTRON_LOGS", _dir });
            Assert.Equal(Tools.ExitCode(1003), code);
            Assert.Contains("Exiting with status = 1003", File.ReadAllText(Path.Combine(_dir, "FlexHubUpgrader.log")));
        }

        [Fact]
        public void VersionChecker_WithoutHub_Writes0000()
        {
            string packages = Path.Combine(_dir, "C:", "Program Files", "Crestron", "CCS400", "Packages", "FlexHub");
            Directory.CreateDirectory(packages);
            var (code, _) = Tools.Run(typeof(ChkHid).Assembly, _dir, new[] { "CRESTRON_LOG", _dir, "CRESTRON_LOGS", _dir });
            Assert.Equal(0, code);
            Assert.Equal("{\"PkgName\":\"Flex-Hub\",\"Version\":\"0000\",\"IPA\":\"\"}", File.ReadAllText(Path.Combine(packages, "VerchkFlexHub.json")));
        }

        [Fact]
        public void ListsHubWithItsReports()
        {
            HubHid.USBHIDDeviceDetails[] list = HubHid.getConnectedDevices();
            Assert.Equal(new ushort[] { 0x99, 0x86 }, list.Select(d => d.PID));
            var hid = new HubHid.HID_DEVICE();
            HubHid.OpenFillHIDDeviceDetails(list[1].devicePath, ref hid);
            Assert.Contains(hid.OutputData, r => r.ReportID == 100 && r.UsagePage == 0xFF00);
            Assert.Equal(new byte[] { 1 }, hid.InputData.Select(r => r.ReportID));
            Assert.Equal("FF00", HubHid.numToHexString(hid.OutputData[0].UsagePage));
        }

        [Fact]
        public void ReadQueue_HoldsRepliesAsChars()
        {
            HubHid.USBHIDDeviceDetails[] list = HubHid.getConnectedDevices();
            HubHid.InitReadStream(ref list[1]);
            _hub.Replies.Add(new byte[] { 1, 0, 2, (byte)'o', (byte)'k' });
            var start = DateTime.UtcNow;
            while (list[1].ReadQueue.Count() == 0 && (DateTime.UtcNow - start).TotalSeconds < 5) { }
            object reply = null;
            list[1].ReadQueue.PopMsg(ref reply);
            Assert.Equal(new[] { '\x01', '\0', '\x02', 'o', 'k' }, (char[])reply);
            HubHid.CleanUp(ref list[1]);
            Assert.Null(list[1].ReadQueue);
        }

        [Fact]
        public void VersionChecker_ReadsVersionAndAddress_AndTurnsOffUpdates()
        {
            _hub.Values["DeviceInfo/DeviceVersion"] = "\"1.02.0003\"";
            _hub.Values["NetworkAdapters/Adapters/EthernetLan/IPv4/Addresses/0/Address"] = "[\"192.0.2.10\"]";
            _hub.Values["AutoUpdateMaster/IsEnabled"] = "true";
            _hub.Values["CloudSettings/XioCloud/IsCloudUpdateEnabled"] = "true";

            Assert.Equal("1.02.0003", Tools.Call(Checker, "GetVersion"));
            // Brackets and line breaks around the address turn into spaces.
            Assert.Equal(" 192.0.2.10 ", Tools.Call(Checker, "GetIPA"));
            Assert.True((bool)Tools.Call(Checker, "SetDisableAutoUpdate"));
            Assert.True((bool)Tools.Call(Checker, "SetIsCloudUpdateEnabled", false));
            Assert.Equal("false", Tools.Call(Checker, "AutoUpdateMasterIsEnabled"));
            Assert.Equal("false", Tools.Call(Checker, "IsCloudUpdateEnabled"));

            // Path reports are 65 bytes: ID, ASCII key, zeros; the request is padded to the report.
            byte[] first = _hub.Writes[0];
            Assert.Equal(FakeHub.ReportLength, first.Length);
            Assert.Equal(new byte[] { 100, (byte)'D', (byte)'e' }, first.Take(3));
            Assert.Equal(0, first[11]);
            Assert.Equal(new byte[] { 0x76, 0x02, 0 }, _hub.Writes[2].Take(3));
        }

        [Fact]
        public void Upgrader_ReadsLabel_SetsStorageFlag_AndReboots()
        {
            _hub.Values["UsbPorts/DevicePorts/Device01/Endpoints/MassStorage/Volumes/Volume01/Label"] = "\"Hub Drive\"";
            var args = new object[] { "" };
            Tools.Call(Upgrader, "GetMassStorageName", args);
            Assert.Equal("HubDrive", args[0]);

            _hub.Values["UsbPorts/DevicePorts/Device01/Endpoints/MassStorage/IsEnabled"] = "false";
            Assert.False((bool)Tools.Call(Upgrader, "GetMassStorageIsEnableStatus"));
            Assert.True((bool)Tools.Call(Upgrader, "SetMassStorageStatus", true));
            Assert.Equal("true", _hub.Values["UsbPorts/DevicePorts/Device01/Endpoints/MassStorage/IsEnabled"]);
            Assert.True((bool)Tools.Call(Upgrader, "GetMassStorageIsEnableStatus"));

            Assert.True((bool)Tools.Call(Upgrader, "RebootFlexHub"));
            Assert.Equal(new byte[] { 0x7A, 1, 0 }, _hub.Writes.Last().Take(3));
        }
    }
}
