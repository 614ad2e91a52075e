/*
 * Creates a Redis cache service whose connection string and default expiry fall back to app
 * settings when not given.
 */
namespace Crestron.Utilities
{
    public class RedisCacheServiceBuilder : ICacheBuilderService
    {
        public ICacheService BuildCacheService(string connectionString = "", int timeOut = 0)
        {

            string connString = string.IsNullOrEmpty(connectionString) ? CacheServiceDIResolver.Config.AppSettings["StaticCacheConnectionString"] : connectionString;
            int cacheTimeout = 60; //default value
            // Example: with timeOut 0 and StaticCacheTimeout "15", the expiry is 15 minutes.
            // Without that setting, it stays 60.
            if (timeOut <= 0)
            {
                if (CacheServiceDIResolver.Config.AppSettings.ContainsKey("StaticCacheTimeout"))
                    int.TryParse(CacheServiceDIResolver.Config.AppSettings["StaticCacheTimeout"], out cacheTimeout);
            }
            else
                cacheTimeout = timeOut;
            return new RedisCacheService(connString, cacheTimeout);
        }
    }
}
