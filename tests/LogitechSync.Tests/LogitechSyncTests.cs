using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Crestron.UtsSlaveMgr;
using Garlanix.Proto;
using Google.Protobuf;
using UtsSlaveMgr.Tests;
using Xunit;

namespace LogitechSync.Tests
{
    /// <summary>
    /// The program with the firmware side connected, the Sync service stand-in started as its README
    /// says on its port, and the Logitech Sync slave created and enabled by the firmware's joins.
    /// </summary>
    public sealed class SyncFixture : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "logisync-" + Guid.NewGuid().ToString("N"));
        public readonly Process Service;
        /// <summary>Every request the slave sent, as the service printed it.</summary>
        public readonly BlockingCollection<Request> Requests = new BlockingCollection<Request>();
        public int SessionsEnded;
        public readonly ProgramFixture Program;
        public readonly IpcMsg Version;
        public readonly IpcMsg FirstState;
        public readonly IpcMsg CameraName;

        public SyncFixture()
        {
            Directory.CreateDirectory(Dir);
            Trust(Dir);
            string bin = AppContext.BaseDirectory.TrimEnd('/', '\\');
            string config = Path.GetFileName(Path.GetDirectoryName(bin));
            string exe = Path.GetFullPath(Path.Combine(bin, "../../../../../stubs/LogitechSyncService/bin", config, "net48/LogitechSyncService.exe"));
            var listening = new ManualResetEventSlim();
            Wait.Until(() => Wait.PortFree(9506), 180000);
            Service = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" cert=c.pfx password=sync port=9506")
            {
                UseShellExecute = false,
                WorkingDirectory = Dir,
                RedirectStandardOutput = true,
            });
            Service.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null) return;
                if (e.Data.StartsWith("request ")) Requests.Add(JsonParser.Default.Parse<Request>(e.Data.Substring(8)));
                else if (e.Data == "connection closed") Interlocked.Increment(ref SessionsEnded);
                else if (e.Data.StartsWith("listening")) listening.Set();
            };
            Service.BeginOutputReadLine();
            // The service is a process of its own: stop it when the start fails.
            try
            {
                Assert.True(listening.Wait(30000));
                Program = new ProgramFixture();
                Firmware fw = Program.Firmware;

                // Creating the slave sends the empty product at once; its first connection ends
                // straight away because the firmware has not enabled it yet.
                fw.CreateSlave((int)SlaveType.LogitechSync);
                Assert.Contains("Not Connected", fw.Next(0x43, (int)Serial.LOGITECH_SYNC_DATA_TO_XIO).Value);
                Assert.True(Wait.Until(() => SessionsEnded == 1));

                // The enable join starts the listening thread after a delay; start it now as the delay's
                // timer does.
                fw.Digital((int)SlaveType.LogitechSync, (int)Digital.LOGITECH_SYNC_ENABLED, 1);
                var slave = (SlaveLogitechSync)Program.Ipc.GetSlave(SlaveType.LogitechSync);
                Assert.True(Wait.Until(() => (bool)typeof(SlaveLogitechSync).GetField("m_bKeepRunningGarlanixSync",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(slave)));
                slave.StartListeningThread();

                Version = fw.Next(0x43, (int)Serial.LOGITECH_SYNC_VERSION);
                CameraName = fw.Next(0x43, (int)Serial.UCENGINE_CAMERA_NAME);
                FirstState = fw.Next(0x43, (int)Serial.LOGITECH_SYNC_DATA_TO_XIO);
            }
            catch (Exception)
            {
                Service.Kill();
                throw;
            }
        }

        /// <summary>
        /// Makes a self-signed certificate for 127.0.0.1 and puts it in the user trust store of the
        /// config folder this process uses, since the slave checks the chain against that store.
        /// </summary>
        private static void Trust(string dir)
        {
            string config = Path.Combine(dir, ".config");
            Directory.CreateDirectory(config);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=127.0.0.1 -keyout k.pem -out c.pem"
                + " -addext subjectAltName=IP:127.0.0.1 -addext basicConstraints=critical,CA:TRUE", dir);
            Run("openssl", "pkcs12 -export -legacy -in c.pem -inkey k.pem -out c.pfx -passout pass:sync", dir);
            Run("cert-sync", "--user c.pem", dir);
        }

        private static void Run(string file, string args, string dir)
        {
            var psi = new ProcessStartInfo(file, args)
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            psi.EnvironmentVariables["HOME"] = dir;
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new InvalidOperationException(file + " " + args + ": " + output);
            }
        }

        public void Dispose()
        {
            Program.Firmware.Digital((int)SlaveType.LogitechSync, (int)Digital.LOGITECH_SYNC_DISABLED, 1);
            Wait.Until(() => SessionsEnded == 2);
            Service.Kill();
            Service.WaitForExit(10000);
            Program.Dispose();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// The slave against the Sync service: the product and host information become joins, and the
    /// firmware's RightSight and update joins reach the service and come back as state.
    /// </summary>
    public class LogitechSyncTests : IClassFixture<SyncFixture>
    {
        private readonly SyncFixture m_fx;
        private readonly Firmware m_fw;

        public LogitechSyncTests(SyncFixture fx)
        {
            m_fx = fx;
            m_fw = fx.Program.Firmware;
        }

        private IpcMsg State(string contains)
        {
            return Wait.Take(m_fw.Msgs, m => m.Type == 0x43 && m.Join == (int)Serial.LOGITECH_SYNC_DATA_TO_XIO && m.Value.Contains(contains));
        }

        private void Join(int join)
        {
            Wait.Take(m_fw.Msgs, m => m.Join == join && m.Value == "1");
        }

        [Fact]
        public void ProductAndHostInformationBecomeJoins()
        {
            Assert.Equal("2.4.146", m_fx.Version.Value);
            Assert.Equal("Rally Camera", m_fx.CameraName.Value);
            string state = m_fx.FirstState.Value;
            Assert.Contains("\"ProductName\":\"Rally\"", state);
            Assert.Contains("\"SyncSoftwareVersion\":\"2.4.146\"", state);
            Assert.Contains("\"SerialNumber\":\"SN1\"", state);
            Assert.Contains("\"IsFirmwareUpdateAvailable\":true", state);
        }

        [Fact]
        public void RightSightJoinsSetTheServiceAndReportItsState()
        {
            // The product's new state is pulsed on the join that names it, then sent whole.
            m_fw.Digital((int)SlaveType.LogitechSync, (int)Digital.LOGITECH_RIGHTSIGHT_DISABLED, 1);
            Join((int)Digital.LOGITECH_RIGHTSIGHT_DISABLED);
            State("\"IsRightSightEnabled\":false");
            Wait.Take(m_fx.Requests, r => r.VideoSettingsRequest?.SetRightSightConfigurationRequest?.Enabled == false);

            m_fw.Digital((int)SlaveType.LogitechSync, (int)Digital.LOGITECH_RIGHTSIGHT_ENABLED, 1);
            Join((int)Digital.LOGITECH_RIGHTSIGHT_ENABLED);
            State("\"IsRightSightEnabled\":true");
            Request set = Wait.Take(m_fx.Requests, r => r.VideoSettingsRequest?.SetRightSightConfigurationRequest?.Enabled == true);
            Assert.Equal(Product.Types.Model.Rally, set.VideoSettingsRequest.SetRightSightConfigurationRequest.ProductModel);
            Assert.Equal("usb#vid_046d&pid_0881&mi_00", set.VideoSettingsRequest.SetRightSightConfigurationRequest.ProductUuid);
        }

        [Fact]
        public void UpdateNowUpdatesTheFirmwareThroughTheService()
        {
            m_fw.Digital((int)SlaveType.LogitechSync, (int)Digital.LOGITECH_UPDATE_NOW, 1);

            Wait.Take(m_fx.Requests, r => r.FirmwareRequest?.UpdateAllFirmwareRequest != null);
            // The completed event makes the slave fetch the products again, with the new firmware.
            State("\"FirmwareVersion\":\"1.11.0\"");
        }
    }
}
