using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace UsbTools.Tests
{
    /// <summary>
    /// UsbDev against the sound bar stand-in, which is attached through LIBUSB_SOUNDBAR.
    /// </summary>
    public class UsbDevTests : IDisposable
    {
        static readonly Assembly Program = typeof(UsbDev.ExitVal).Assembly;
        readonly string _user = Tools.TempDir();

        public UsbDevTests()
        {
            Directory.CreateDirectory(Path.Combine(_user, "hwSettings"));
            Environment.SetEnvironmentVariable("CRESTRON_USER", _user);
        }

        public void Dispose() => Environment.SetEnvironmentVariable("LIBUSB_SOUNDBAR", null);

        static int Main(params string[] args) =>
            (int)Program.GetType("UsbDev.Program").GetMethod("Main").Invoke(null, new object[] { args });

        [Fact]
        public void BadArguments_GiveTheirExitValues()
        {
            Assert.Equal((int)UsbDev.ExitVal.NoVerbArgument, Main());
            Assert.Equal((int)UsbDev.ExitVal.NoDeviceArgument, Main("ver"));
            Assert.Equal((int)UsbDev.ExitVal.UnknownDevice, Main("ver", "vid_14be&pid_0099"));
            Assert.Equal((int)UsbDev.ExitVal.UnknownVerb, Main("reset", "vid_14be&pid_0032"));
            Assert.Equal((int)UsbDev.ExitVal.UnknownVerb, Main("switch", "VID_14BE&PID_0033"));
        }

        [Fact]
        public void Ver_WithoutSoundBar_IsDeviceNotFound()
        {
            Assert.Equal((int)UsbDev.ExitVal.DeviceNotFound, Main("ver", "vid_14be&pid_0032"));
            Assert.False(File.Exists(Path.Combine(_user, "hwSettings", "hw.dat")));
        }

        [Fact]
        public void Ver_PacksVersionInExitCode_AndWritesHwDat()
        {
            Environment.SetEnvironmentVariable("LIBUSB_SOUNDBAR", "14be:0032=1.4.0.7");
            Assert.Equal(0x01040007, Main(" VER ", "vid_14be&pid_0032"));
            string[] lines = File.ReadAllLines(Path.Combine(_user, "hwSettings", "hw.dat"));
            Assert.Equal(new[] { "[SB]", "Version=1.4.0.7" }, lines);
        }

        [Fact]
        public void Switch_BringsTheBarBackAsUac2()
        {
            Environment.SetEnvironmentVariable("LIBUSB_SOUNDBAR", "14be:0032=2.0.0.1");
            Assert.Equal((int)UsbDev.ExitVal.DeviceNotFound, Main("ver", "vid_14be&pid_0033"));
            Assert.Equal((int)UsbDev.ExitVal.Success, Main("switch", "vid_14be&pid_0032"));
            Assert.Equal(0x02000001, Main("ver", "vid_14be&pid_0033"));
        }

        [Fact]
        public void Test_SendsTheConfiguredSetupPacket()
        {
            var (code, output) = Tools.Run(Program, _user, new[] { "LIBUSB_SOUNDBAR", "14be:0032=3.1.4.1" }, "test", "vid_14be&pid_0032");
            Assert.True(code == 0, output);
            Assert.Contains("Setup RequestType[0xC1] Request[0x5] Value[0x2] Index[0x0] Length[0x4]", output);
            Assert.Contains("byte[2] = 0x4", output);
        }
    }
}
