/*
 * Holds a primary Redis connection, configured from app settings, and a failover one, configured
 * from the failover settings, in static fields shared by every instance. Connect runs only on the
 * first read of the matching static property. Read a property only after a constructor has set its
 * field, because an empty connection string merely logs a message and leaves that field untouched.
 */
using StackExchange.Redis;
using System;
using microservice_configManagerLib;

namespace Crestron.Utilities {
	public class CacheHelper {
		static Lazy<ConnectionMultiplexer> _primaryCacheLazyConnection;
		static Lazy<ConnectionMultiplexer> _failOverCacheLazyConnection;
		public CacheHelper(IConfigManager config, ILog log, FailOverConfigs failOverConfigs) {
			#region PrimaryCacheConnection	
			string primaryCacheConnectionString = config.AppSettings["RedisCacheConnectionString"];
			if (!String.IsNullOrEmpty(primaryCacheConnectionString))
				_primaryCacheLazyConnection = new Lazy<ConnectionMultiplexer>(() => {
					return ConnectionMultiplexer.Connect(primaryCacheConnectionString);
				}, System.Threading.LazyThreadSafetyMode.PublicationOnly);
			else
				log.Write("Missing primaryCacheConnectionString configuration setting. Unable to construct PrimaryCacheConnection");
			#endregion

			#region FailOverCacheConnection				
			string failOverCacheConnectionString = failOverConfigs.RedisFailOverConnectionString;
			if (!String.IsNullOrEmpty(failOverCacheConnectionString))
				_failOverCacheLazyConnection = new Lazy<ConnectionMultiplexer>(() => {
					return ConnectionMultiplexer.Connect(failOverCacheConnectionString);
				}, System.Threading.LazyThreadSafetyMode.PublicationOnly);
			else
				log.Write("Missing failOverCacheConnectionString configuration setting. Unable to construct FailOverCacheConnection");
			#endregion
		}

		public static ConnectionMultiplexer PrimaryCacheConnection {
			get {
				return _primaryCacheLazyConnection.Value;
			}
		}

		public static ConnectionMultiplexer FailOverCacheConnection {
			get {
				return _failOverCacheLazyConnection.Value;
			}
		}
	}
}
