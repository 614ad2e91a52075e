using Obrotec.Device.Discovery.Usb.Wmi;
using Obrotec.Device.Model;
using Xunit;

namespace RalroTia.Tests
{
    public class UsbDevicePathParserTests
    {
        [Fact]
        public void RootDeviceIdIsSplitIntoVidPidSerialAndHardwareId()
        {
            const string id = @"USB\VID_2BD9&PID_0011\CC15F150730P";

            Assert.Equal(((ushort)0x2BD9, (ushort)0x0011), UsbDevicePathParser.UsbVidPidFromDeviceId(id));
            Assert.Equal("CC15F150730P", UsbDevicePathParser.UsbSerialFromDeviceId(id));
            Assert.Equal(@"USB\VID_2BD9&PID_0011", UsbDevicePathParser.UsbHardwareIdFromDeviceId(id));
            Assert.True(UsbDevicePathParser.IsRootUsbDevice(id));
            Assert.True(UsbDevicePathParser.IsObrotecUsbDevice(id));
            Assert.Equal(DeviceModel.UsbCamera, UsbDevicePathParser.GetModelInfo(id).Model);
        }

        [Fact]
        public void InterfaceIdIsUsbButNotRoot()
        {
            const string id = @"USB\VID_2BD9&PID_0011&MI_00\6&1A2B3C&0&0000";

            Assert.True(UsbDevicePathParser.IsUsbDevice(id));
            Assert.False(UsbDevicePathParser.IsRootUsbDevice(id));
            // A root deletion removes stored ids by this prefix, so it must not carry the interface part.
            Assert.Equal(@"USB\VID_2BD9&PID_0011", UsbDevicePathParser.UsbHardwareIdFromDeviceId(id));
        }

        [Fact]
        public void OtherVendorsAndNonUsbIdsAreNotObrotec()
        {
            Assert.False(UsbDevicePathParser.IsObrotecUsbDevice(@"USB\VID_045E&PID_08C6\6F5CCD1"));
            Assert.Equal(DeviceModel.Unknown, UsbDevicePathParser.GetModelInfo(@"USB\VID_045E&PID_08C6\6F5CCD1").Model);

            foreach (var id in new[] { @"PCI\VEN_8086&DEV_15B8\3&11583659&0&FE", "", null })
            {
                Assert.False(UsbDevicePathParser.IsUsbDevice(id));
                Assert.Equal(((ushort)0, (ushort)0), UsbDevicePathParser.UsbVidPidFromDeviceId(id));
                Assert.Equal("", UsbDevicePathParser.UsbSerialFromDeviceId(id));
            }
        }

        [Fact]
        public void UsbToPoeAdapterIdMatchesItsModelCaseInsensitively()
        {
            var (vid, pid) = DeviceModel.ObrotecUsbToPoe.GetVidPid();
            var id = $@"usb\vid_{vid:x4}&pid_{pid:x4}\a1b2";

            Assert.Equal(DeviceModel.ObrotecUsbToPoe, UsbDevicePathParser.GetModelInfo(id).Model);
            Assert.Equal("a1b2", UsbDevicePathParser.UsbSerialFromDeviceId(id));
        }
    }
}
