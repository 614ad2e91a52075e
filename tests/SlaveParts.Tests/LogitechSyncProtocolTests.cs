using System;
using System.Linq;
using Google.Protobuf;
using Garlanix.Proto;
using Crestron.UtsSlaveMgr.Slaves.LogitechSyncProduct;
using Newtonsoft.Json;
using Xunit;

namespace SlaveParts.Tests
{
    /// <summary>
    /// The Sync service's replies as wire bytes, read back through the slave's own parsing: the slave
    /// turns each reply into JSON with ToString and maps it by name onto its plain classes.
    /// </summary>
    public class LogitechSyncProtocolTests
    {
        static GarlanixSyncMessage Reply(Response response)
        {
            var sent = new GarlanixSyncMessage { Header = new Header { Guid = Guid.NewGuid().ToString() }, Response = response };
            return GarlanixSyncMessage.Parser.ParseFrom(sent.ToByteArray());
        }

        static Product Rally()
        {
            var camera = new Device
            {
                Uuid = "cam-1",
                Name = "Rally Camera",
                ConnectionState = SyncConnectionState.InUse,
                IsConnectedToHost = true,
            };
            camera.Properties.Add(1, "00:11:22:33:44:55");
            camera.Information.Add(new DeviceInfo { Type = DeviceInfo.Types.Type.Self, Pid = 0x85E, FirmwareVersion = "1.2" });
            camera.Information.Add(new DeviceInfo { Type = DeviceInfo.Types.Type.Video, FirmwareVersion = "3.4" });
            var product = new Product
            {
                Uuid = "usb#vid_046d&pid_0881",
                Model = Product.Types.Model.Rally,
                Name = "Rally",
                FirmwarePackageVersion = "1.10.0",
                SerialNumber = "SN1",
                ConnectionState = SyncConnectionState.Online,
                UpdateState = SyncUpdateState.Available,
                RightSightConfiguration = new RightSightConfiguration { Enabled = true, Status = "OK", LastModified = 1700000000 },
            };
            product.Devices.Add(camera);
            return product;
        }

        [Fact]
        public void ProductListReplyFillsTheProductTheControllerIsSent()
        {
            var all = new GetAllProductsResponse();
            all.Products.Add(Rally());
            var reply = Reply(new Response { ProductResponse = new ProductResponse { GetAllProductsResponse = all } });
            Assert.Equal(Response.PayloadOneofCase.ProductResponse, reply.Response.PayloadCase);

            // The slave's reply handler logs the devices through the JSON form and throws if a name does not map.
            ParseResponses.ParseResponse.ProductResponse(ref reply);

            string json = reply.Response.ProductResponse.ToString().Replace("\"1\":", "\"_1\":").Replace("\"2\":", "\"_2\":");
            var products = JsonConvert.DeserializeObject<AllProducts.ProductsObject>(json);
            AllProducts.Product prod = products.getAllProductsResponse.products.Single();
            Assert.Equal("SYNC_CONNECTION_STATE_ONLINE", prod.connectionState);

            var sync = new LogitechSyncProduct();
            sync.FillProductInfo(ref prod);
            sync.FillDeviceInfo(prod.devices[0], "Device0", ref sync);
            Assert.Equal("Rally", sync.ProductName);
            Assert.Equal("RALLY", sync.ProductModel);
            Assert.Equal("Online", sync.ConnectionState);
            Assert.Equal("True", sync.IsRightSightEnabled);
            Assert.Equal("True", sync.IsFirmwareUpdateAvailable);
            var device = sync.Devices["Device0"];
            Assert.Equal("Online", device.ConnectionState);
            Assert.Equal("00:11:22:33:44:55", device.MacAddress);
            Assert.Equal("1.2, VIDEO:3.4, PID:0x085E", device.FirmwareVersion);
        }

        [Fact]
        public void HostInformationReplyGivesTheSyncVersion()
        {
            var host = new GetHostInformationResponse { Information = new HostInformation { SyncVersion = "2.4.146", HostName = "room" } };
            var reply = Reply(new Response { ConfigurationResponse = new GarlanixSyncConfigurationResponse { GetHostInformationResponse = host } });

            Assert.Equal("2.4.146", ParseResponses.ParseResponse.ConfigurationResponse(ref reply));
        }

        [Fact]
        public void RightSightReplyWithErrorsIsReportedAsFailed()
        {
            var failed = new SetRightSightConfigurationResponse { ProductUuid = "p" };
            failed.Errors.Add(new Error { ErrorCode = 7, ErrorMessage = "busy" });
            var bad = Reply(new Response { VideoSettingsResponse = new VideoSettingsResponse { SetRightSightConfigurationResponse = failed } });
            var good = Reply(new Response { VideoSettingsResponse = new VideoSettingsResponse { SetRightSightConfigurationResponse = new SetRightSightConfigurationResponse { ProductUuid = "p" } } });

            Assert.False(ParseResponses.ParseResponse.VideoSettingsResponse(ref bad));
            Assert.True(ParseResponses.ParseResponse.VideoSettingsResponse(ref good));
        }
    }
}
