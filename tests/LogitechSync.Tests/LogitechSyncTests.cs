using System;
using System.IO;
using Crestron.UtsSlaveMgr;
using Garlanix.Proto;
using UtsSlaveMgr.Tests;
using Xunit;

namespace LogitechSync.Tests
{
    /// <summary>
    /// The program with the firmware side connected, the Sync service stand-in on its port, and the
    /// Logitech Sync slave created and enabled by the firmware's joins.
    /// </summary>
    public sealed class SyncFixture : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "logisync-" + Guid.NewGuid().ToString("N"));
        public readonly SyncService Service;
        public readonly ProgramFixture Program;
        public readonly IpcMsg Version;
        public readonly IpcMsg FirstState;
        public readonly IpcMsg CameraName;

        public SyncFixture()
        {
            Directory.CreateDirectory(Dir);
            Service = new SyncService(Dir);
            Program = new ProgramFixture();
            Firmware fw = Program.Firmware;

            // Creating the slave sends the empty product at once; its first connection ends
            // straight away because the firmware has not enabled it yet.
            fw.CreateSlave((int)SlaveType.LogitechSync);
            Assert.Contains("Not Connected", fw.Next(0x43, (int)Serial.LOGITECH_SYNC_DATA_TO_XIO).Value);
            Assert.True(Wait.Until(() => Service.SessionsEnded == 1));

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

        public void Dispose()
        {
            Program.Firmware.Digital((int)SlaveType.LogitechSync, (int)Digital.LOGITECH_SYNC_DISABLED, 1);
            Wait.Until(() => Service.SessionsEnded == 2);
            Service.Dispose();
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
        }

        [Fact]
        public void RightSightJoinsSetTheServiceAndReportItsState()
        {
            // The product's new state is pulsed on the join that names it, then sent whole.
            m_fw.Digital((int)SlaveType.LogitechSync, (int)Digital.LOGITECH_RIGHTSIGHT_DISABLED, 1);
            Join((int)Digital.LOGITECH_RIGHTSIGHT_DISABLED);
            State("\"IsRightSightEnabled\":false");
            Assert.False(m_fx.Service.Product.RightSightConfiguration.Enabled);

            m_fw.Digital((int)SlaveType.LogitechSync, (int)Digital.LOGITECH_RIGHTSIGHT_ENABLED, 1);
            Join((int)Digital.LOGITECH_RIGHTSIGHT_ENABLED);
            State("\"IsRightSightEnabled\":true");
            Request set = Wait.Take(m_fx.Service.Requests, r => r.VideoSettingsRequest?.SetRightSightConfigurationRequest?.Enabled == true);
            Assert.Equal(Product.Types.Model.Rally, set.VideoSettingsRequest.SetRightSightConfigurationRequest.ProductModel);
            Assert.Equal(m_fx.Service.Product.Uuid, set.VideoSettingsRequest.SetRightSightConfigurationRequest.ProductUuid);
        }

        [Fact]
        public void UpdateNowUpdatesTheFirmwareThroughTheService()
        {
            m_fw.Digital((int)SlaveType.LogitechSync, (int)Digital.LOGITECH_UPDATE_NOW, 1);

            Wait.Take(m_fx.Service.Requests, r => r.FirmwareRequest?.UpdateAllFirmwareRequest != null);
            // The completed event makes the slave fetch the products again, with the new firmware.
            State("\"FirmwareVersion\":\"1.11.0\"");
        }
    }
}
