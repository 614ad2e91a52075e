using System;
using System.Reflection;
using Crestron.UtsSlaveMgr;
using JabraSDK;
using UtsSlaveMgr.Tests;
using Xunit;

namespace SlaveParts.Tests
{
    /// <summary>
    /// The camera slave on the SDK stand-in's one camera: its details and people count become joins,
    /// and the firmware's joins set framing, zoom speed and presets on the camera.
    /// </summary>
    [Collection("Program")]
    public class JabraSlaveTests
    {
        private readonly ProgramFixture m_fx;

        public JabraSlaveTests(ProgramFixture fx)
        {
            m_fx = fx;
        }

        [Fact]
        public void CameraDetailsCountAndControlsGoThroughTheSlave()
        {
            Environment.SetEnvironmentVariable("JABRA_CAMERA", "name=Video Bar;serial=SN42;fw=2.1.0;people=3");
            var slave = new JabraSlave(m_fx.Ipc, m_fx.Window, SlaveType.JabraSlave);
            slave.Init();

            Assert.Equal("Video Bar", m_fx.Firmware.Next(0x43, (int)Serial.UCENGINE_CAMERA_NAME).Value);
            Assert.Equal("SN42", m_fx.Firmware.Next(0x43, (int)Serial.HUDDLY_SERIAL_NUMBER).Value);
            Assert.Equal("2.1.0", m_fx.Firmware.Next(0x43, (int)Serial.UCENGINE_CAMERA_FW_VERSION).Value);
            Camera camera = (Camera)typeof(Crestron.UtsSlaveMgr.Slaves.JabraSlave.JabraCamera).GetField("m_device", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

            // Counting on, in people-count mode: the camera's count is sent as the occupant count.
            slave.SendDigital(27746, 1);
            slave.SendDigital(27748, 1);
            slave.HandleCameraStatusMsg("test");
            Assert.True(Wait.Until(() => m_fx.Firmware.Msgs.TryTake(out var m, 1000)
                && m.Type == 0x22 && m.Join == (int)Analog.HUDDLY_ROOM_OCCUPANT_COUNT && m.Value == "3"));
            Assert.Equal(NotificationUsage.PeopleCount, camera.Usage);

            // Auto-frame on, then speaker framing; auto-frame off goes back to the full view.
            slave.SendDigital(17351, 1);
            slave.SendDigital(27782, 1);
            Assert.Equal(VideoMode.ActiveSpeaker, camera.VideoMode);
            slave.SendDigital(17350, 1);
            Assert.Equal(VideoMode.FullScreen, camera.VideoMode);

            // Zoom speed joins (27788 to 27792) set the camera's latency, only while auto-frame is on.
            slave.SendDigital(27789, 1);
            Assert.Equal(IntelligentZoomLatency.Medium, camera.Latency);
            slave.SendDigital(17351, 1);
            slave.SendDigital(27789, 1);
            Assert.Equal(IntelligentZoomLatency.Comfortable, camera.Latency);

            // Recall preset 2 picks the slot, save stores the position there, recall brings it back.
            slave.SendDigital(18541, 1);
            camera.SetPanTilt(15, -5);
            camera.SetZoom(4);
            slave.SendDigital(27783, 1);
            camera.SetPanTilt(0, 0);
            camera.SetZoom(1);
            slave.SendDigital(18541, 1);
            Assert.Equal((15, -5), camera.GetPanTilt());
            Assert.Equal(4, camera.GetZoom());
        }
    }
}
