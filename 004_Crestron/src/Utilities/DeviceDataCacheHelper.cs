/*
 * Exposes one shared Redis connection for device data, created on the first read of Connection
 * from a connection string in app settings.
 */
using StackExchange.Redis;
using System;
using microservice_configManagerLib;

namespace Crestron.Utilities {
	public class DeviceDataCacheHelper {
		static string redisCacheEndpoint = null;
		static IConfigManager _config;
		public DeviceDataCacheHelper(IConfigManager config) {
			_config = config;
		}
		public static ConnectionMultiplexer Connection {
			get {
				return lazyConnection.Value;
			}
		}

		/// <summary>
		/// This factory runs on the first read of Connection and reads _config at that point, so a
		/// constructor must have been called first.
		/// </summary>
		static Lazy<ConnectionMultiplexer> lazyConnection = new Lazy<ConnectionMultiplexer>(() => {
			redisCacheEndpoint = _config.AppSettings["DeviceDataRedisCacheConnectionString"];
			return ConnectionMultiplexer.Connect(redisCacheEndpoint);
		}, System.Threading.LazyThreadSafetyMode.PublicationOnly);
	}
}
