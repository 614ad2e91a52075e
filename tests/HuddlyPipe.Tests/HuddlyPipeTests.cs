using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Crestron.UtsSlaveMgr;
using UtsSlaveMgr.Tests;
using Xunit;

namespace HuddlyPipe.Tests
{
    /// <summary>
    /// The slave manager's Huddly slave and the helper program (HuddlyDotNetSrv, on one stand-in
    /// camera) over the pipe: what the helper reports becomes joins toward the firmware, and a
    /// framing join from the firmware reaches the helper.
    /// </summary>
    public class HuddlyPipeTests
    {
        private const int Slave = 0x43;

        [Fact]
        public void HelperReportsBecomeJoinsAndFramingJoinReachesHelper()
        {
            using (var fx = new ProgramFixture())
            {
                Type slaveType = typeof(Crestron.UtsSlaveMgr.HuddlyDotNetSlave);
                FieldInfo instance = slaveType.GetField("mThis", BindingFlags.NonPublic | BindingFlags.Static);
                fx.Firmware.CreateSlave(Slave);
                Assert.True(Wait.Until(() => instance.GetValue(null) != null));
                object slave = instance.GetValue(null);

                var seen = new List<IpcMsg>();
                Action<int, int, string> saw = (type, join, value) => Assert.True(Wait.Until(() =>
                {
                    while (fx.Firmware.Msgs.TryTake(out IpcMsg m)) seen.Add(m);
                    return seen.Any(m => m.Type == type && m.Join == join && m.Value == value);
                }, 20000), $"no join {join:x}={value}; seen: " + string.Join(", ", seen.Select(m => $"{m.Type:x}/{m.Join:x}={m.Value}")));

                // The camera is attached: the slave starts its worker and the count's throttle timer.
                fx.Firmware.Digital(Slave, (int)Digital.HUDDLY_CAMERA_CONNECTED, 1);

                string bin = AppContext.BaseDirectory.TrimEnd('/', '\\');
                string config = Path.GetFileName(Path.GetDirectoryName(bin));
                string srv = Path.GetFullPath(Path.Combine(bin, "../../../../../035_HuddlyDotNetSrv/bin", config, "net10.0/HuddlyDotNetSrv.dll"));
                var psi = new ProcessStartInfo("dotnet", "\"" + srv + "\"") { UseShellExecute = false };
                psi.EnvironmentVariables["TMPDIR"] = Path.GetTempPath();
                psi.EnvironmentVariables["CRESTRON_LOG"] = fx.Root;
                psi.EnvironmentVariables["HUDDLY_CAMERA"] = "name=IQ;serial=A1;fw=1.4.2;framing=Manual,GeniusFraming,GalleryView;people=1,2";
                using (Process helper = Process.Start(psi))
                {
                    try
                    {
                        // The slave's own start path names the helper's Windows install folder;
                        // the helper is started above, and the slave connects and sends its setup
                        // as it does once the helper runs.
                        MethodInfo connect = slaveType.GetMethod("ConnectPipe", BindingFlags.NonPublic | BindingFlags.Instance);
                        Assert.True(Wait.Until(() => (bool)connect.Invoke(slave, null), 20000));
                        string setup = (string)slaveType.GetMethod("GetSetupMessage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(slave, null);
                        slaveType.GetMethod("ToServer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(slave, new object[] { setup });

                        // Device info and features on connect.
                        saw(0x43, (int)Serial.HUDDLY_SERIAL_NUMBER, "A1");
                        saw(0x43, (int)Serial.UCENGINE_CAMERA_NAME, "IQ");
                        saw(0x43, (int)Serial.UCENGINE_CAMERA_FW_VERSION, "1.4.2");
                        saw(0x21, (int)Digital.HUDDLY_L1_GALLERY_VIEW_SUPPORT, "1");
                        saw(0x43, (int)Serial.HUDDLY_FEATURES_LIST, "Manual, GeniusFraming, GalleryView");
                        saw(0x43, (int)Serial.HUDDLY_CURR_FRM_MODE, "Manual");

                        // People count: active at once, the count on the throttle tick.
                        saw(0x21, (int)Digital.HUDDLY_ROOM_OCCUPANT_COUNT_ACTIVE, "1");
                        saw(0x22, (int)Analog.HUDDLY_ROOM_OCCUPANT_COUNT, "2");

                        // Auto-frame on with zoom mode 1 is gallery view on an IQ: the helper sets
                        // it and reports it as the current framing mode.
                        fx.Firmware.Digital(Slave, (int)Digital.HUDDLYIQ_AUTO_FRAME_ON, 1);
                        fx.Firmware.Analog(Slave, (int)Analog.HUDDLY_AUTOZOOM_MODE, 1);
                        saw(0x43, (int)Serial.HUDDLY_CURR_FRM_MODE, "GalleryView");
                        Assert.Contains("\"AutoZoomMode\":\"GalleryView\"", ReadShared(Path.Combine(fx.Root, "HuddlyDotNetSrv.log")));
                    }
                    finally
                    {
                        // Camera gone: the slave's threads end.
                        fx.Firmware.Digital(Slave, (int)Digital.HUDDLY_CAMERA_CONNECTED, 0);
                        if (!helper.HasExited) helper.Kill();
                        helper.WaitForExit(5000);
                    }
                }
            }
        }

        private static string ReadShared(string path)
        {
            using (var s = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var r = new StreamReader(s))
            {
                return r.ReadToEnd();
            }
        }
    }
}
