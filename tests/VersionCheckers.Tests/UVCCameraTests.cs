using System.IO;
using Xunit;

namespace VersionCheckers.Tests
{
    /// <summary>009 UVCCameraUpgrader and 012 VerchkUVCCamera: UVCCamera.exe and the package folders.</summary>
    public class UVCCameraTests
    {
        [Fact]
        public void UpgraderRunsUVCCameraWithThePackageFromUpdateIni()
        {
            using (var mono = new Mono())
            {
                string package = mono.Ccs400(@"Packages/UVCCamera-I");
                File.WriteAllText(Path.Combine(package, "update.ini"), "[Details]\r\nPackage=fw_i20.bin\r\n");
                File.WriteAllBytes(Path.Combine(package, "fw_i20.bin"), new byte[1234]);
                Directory.CreateDirectory(Path.Combine(mono.Dir, "UVCCamera"));
                File.Copy(Mono.Built("stubs/UVCCamera", "UVCCamera.exe"), Path.Combine(mono.Dir, "UVCCamera", "UVCCamera.exe"));
                mono.Env["CRESTRON_FIRMWARE"] = mono.Dir;
                mono.Env["UVC_CAMERA_FW_VERSION"] = "1.0.7";

                var result = mono.Run(Mono.Built("009_UVCCameraUpgrader", "UVCCameraUpgrader.exe"), "i20");

                Assert.Equal(0, result.Code);
                string log = mono.Log("UVCCameraUpgrader_i20.log");
                Assert.Contains("Data = Writing 1234 bytes from C:/Program Files/Crestron/CCS400/Packages/UVCCamera-I/fw_i20.bin", log);
                Assert.Contains("Data = Firmware update done", log);
            }
        }

        /// <summary>WMI rows for 012, through the System.Management stand-in: one USB hub with this ID.</summary>
        static void Wmi(Mono mono, string usbId)
        {
            File.WriteAllText(Path.Combine(mono.Dir, "wmi.json"),
                "{\"Win32_USBHub\":[{\"DeviceID\":\"USB\\\\" + usbId + "\\\\5&2A0\",\"Name\":\"USB Composite Device\"}]," +
                "\"Win32_PnPEntity\":[{\"Caption\":\"UVC Camera\",\"PNPDeviceID\":\"USB\\\\" + usbId + "&MI_00\\\\6&1\",\"PNPClass\":\"Camera\"}]}");
            mono.Env["WMI_DATA"] = Path.Combine(mono.Dir, "wmi.json");
            mono.Env["MONO_PATH"] = Path.GetDirectoryName(Mono.Built("stubs/SystemManagement", "System.Management.dll"));
            mono.Env["CRESTRON_FIRMWARE"] = mono.Dir;
        }

        [Fact]
        public void VersionCheckerReadsTheAttachedCameraThroughUVCCamera()
        {
            using (var mono = new Mono())
            {
                string package = mono.Ccs400(@"Packages/UVCCamera-I");
                Directory.CreateDirectory(Path.Combine(mono.Dir, "UVCCamera"));
                File.Copy(Mono.Built("stubs/UVCCamera", "UVCCamera.exe"), Path.Combine(mono.Dir, "UVCCamera", "UVCCamera.exe"));
                mono.Env["UVC_CAMERA_FW_VERSION"] = "1.0.7";
                Wmi(mono, "VID_14BE&PID_0056");

                var result = mono.Run(Mono.Built("012_VerchkUVCCamera", "VerchkUVCCamera.exe"), "i20");

                Assert.Equal(0, result.Code);
                Assert.Equal("{\"PkgName\":\"UVCCamera-i20\",\"Version\":\"1.0.7\"}", File.ReadAllText(Path.Combine(package, "Verchk.json")));
                Assert.Contains("Found Beyond camera", mono.Log("UVCCameraVersionChecker_i20.log"));
            }
        }

        [Fact]
        public void VersionCheckerWritesNoDeviceWhenTheCameraIsNotAttached()
        {
            using (var mono = new Mono())
            {
                string package = mono.Ccs400(@"Packages/UVCCamera-P");
                // Another model of the camera is attached.
                Wmi(mono, "VID_14BE&PID_0056");

                var result = mono.Run(Mono.Built("012_VerchkUVCCamera", "VerchkUVCCamera.exe"), "P12");

                Assert.Equal(0, result.Code);
                Assert.Equal("{\"PkgName\":\"UVCCamera-p12\",\"Version\":\"0000\"}", File.ReadAllText(Path.Combine(package, "Verchk.json")));
                Assert.Contains("Didn't find device type =[p12] ID =[VID_14BE&PID_0059]", mono.Log("UVCCameraVersionChecker_p12.log"));
            }
        }

        [Fact]
        public void VersionCheckerEndsNormallyWhenThePackageFolderIsMissing()
        {
            using (var mono = new Mono())
            {
                // CCS400 is there, its Packages\UVCCamera-P folder is not.
                mono.Ccs400();
                Wmi(mono, "VID_14BE&PID_0056");

                var result = mono.Run(Mono.Built("012_VerchkUVCCamera", "VerchkUVCCamera.exe"), "p12");

                Assert.Equal(0, result.Code);
                Assert.Contains("Release lock", mono.Log("UVCCameraVersionChecker_p12.log"));
            }
        }
    }
}
