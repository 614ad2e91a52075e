/*
 * Calls a direct method named receive on the IoT hub device whose id is the message's Cid, sending
 * the message as JSON with a 30 second timeout.
 */
using Microsoft.Azure.Devices;
using Microsoft.Azure.Devices.Common.Exceptions;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using microservice_configManagerLib;

namespace Crestron.Utilities {
	public class IoTHubServiceClient {
		static ServiceClient _client;
		static IConfigManager _config;
		public IoTHubServiceClient(IConfigManager config) {
			_config = config;
			_log = new Log(_config);
		}
		static ILog _log;
		/// <summary>
		/// Creates the shared client over AMQP on first use and blocks until it is open, and
		/// setting it to null makes the next read create a new one.
		/// </summary>
		ServiceClient Client {
			get {
				if (_client == null) {
					string client_connectionString = _config.AppSettings["IoTHubConnStr"];
					_client = ServiceClient.CreateFromConnectionString(client_connectionString, TransportType.Amqp);
					_client.OpenAsync().Wait();
				}
				return _client;
			}
			set { _client = value; }
		}

		public async Task<Boolean> Send<T>(T device) where T : Crestron.CynolorMessage.Message {
			try {
				CloudToDeviceMethod method = new CloudToDeviceMethod(methodName: "receive", responseTimeout: new TimeSpan(hours: 0, minutes: 0, seconds: 30));
				method.SetPayloadJson(JsonConvert.SerializeObject(device));
				var response = await Client.InvokeDeviceMethodAsync(device.Cid, method);
				if (response.Status == 200) {
					return true;
				}
			}
			catch (DeviceNotFoundException err) {
				_log.WriteException(err, "", "", "", "", device.Cid);
				await Client.CloseAsync();
				Client = null;
			}
			catch (Exception err) {
				_log.WriteException(err, "", "", "", "", device.Cid);
				await Client.CloseAsync();
				Client = null;
				throw;
			}
			return false;
		}
	}
}
