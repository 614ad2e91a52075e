/*
 * Builds one process-wide cache service on first request and hands back that same instance
 * afterwards. The first call stores the config and log in CacheServiceDIResolver and takes a lock
 * through _threadSafe. It then reads StaticCacheProvider to choose a Redis or in-memory builder
 * and builds the service with the configured connection string. Once built, later calls return
 * _cacheService without locking.
 */
using microservice_configManagerLib;
using System.Linq;

namespace Crestron.Utilities
{
    public class CacheProvider
    {
        private static ICacheService _cacheService;
        private static bool isInitialized = false;
        private static ThreadSafe _threadSafe = new ThreadSafe();
        /// <summary>
        /// To create instance of static cache based on cache connection string and application settings.
        /// </summary>
        /// <param name="configManager"></param>
        /// <param name="cacheConnectionStringKey"></param>
        /// <returns></returns>
        public static ICacheService CacheService(IConfigManager configManager, ILog log, string cacheConnectionStringKey = "StaticCacheConnectionString")
        {
            // Records whether this call took the lock, so the finally block releases only a lock
            // it holds.
            bool isLocked = false;
            // Fast path that ignores the config and log arguments once the service exists.
            if (_cacheService != null)
                return _cacheService;

            if (isInitialized)
            {
                if (_cacheService != null)
                    return _cacheService;
            }
            try
            {
                #region Initialize DI Resovler
                // Must be set before building, because both builders read StaticCacheTimeout from
                // CacheServiceDIResolver.Config.
                CacheServiceDIResolver.Config = configManager;
                CacheServiceDIResolver.Log = log;
                int DefaultTimeout = -2147483647; 
                isLocked = _threadSafe.ExecuteThreadSafe(DefaultTimeout);
                // Rechecked under the lock, since another caller may have built the service while
                // this one waited.
                if (isInitialized)
                {
                    if (_cacheService != null)
                        return _cacheService;
                }
                #endregion Initialize DI Resovler

                #region Get cache provider type
                string providerString = string.Empty;
                EnumCacheProvider cacheEnum = EnumCacheProvider.InMemory;
                if (CacheServiceDIResolver.Config.AppSettings.ContainsKey("StaticCacheProvider"))
                {
                    providerString = CacheServiceDIResolver.Config.AppSettings["StaticCacheProvider"];
                    if (!string.IsNullOrEmpty(providerString))
                    {
                        System.Enum.TryParse(providerString, out cacheEnum);
                    }
                }
                #endregion Get cache provider type

                #region initiate the service  

                // Any parsed provider value other than InMemory selects the Redis builder.
                ICacheBuilderService cacheBuilder = (cacheEnum != EnumCacheProvider.InMemory) ? new RedisCacheServiceBuilder() :
                    new InMemoryCacheServiceBuilder();

                // Null when the key is absent. The Redis builder then falls back to
                // StaticCacheConnectionString, and the in-memory builder ignores it.
                var cacheconnectionstring = CacheServiceDIResolver.Config.AppSettings.Keys.Contains(cacheConnectionStringKey) ? CacheServiceDIResolver.Config.AppSettings[cacheConnectionStringKey] : null;


                return _cacheService = cacheBuilder.BuildCacheService(cacheconnectionstring);
                #endregion initiate the service
            }
            finally
            {
                // Runs even when building throws, which leaves _cacheService null so the next call
                // builds again.
                if (isLocked)
                {
                    _threadSafe.EndThreadSafe();
                    isInitialized = true;
                }
            }
        }

        /// <summary>
        /// To create instance of static cache based on app auth token configurations.
        /// </summary>
        /// <param name="cacheConnectionStringKey"></param>
        /// <returns></returns>
        public static ICacheService CacheService(string cacheConnectionStringKey = "StaticCacheConnectionString")
        {
            // Takes its config and log from CrestronAuthorizeDIResolver.
            return CacheService(CrestronAuthorizeDIResolver.Config, CrestronAuthorizeDIResolver.Log, cacheConnectionStringKey);
        }
    }
}
