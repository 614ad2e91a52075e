/*
 * Creates an in-memory cache service whose default expiry in minutes comes from the argument or
 * StaticCacheTimeout. The connection string is not used.
 */
namespace Crestron.Utilities
{
    public class InMemoryCacheServiceBuilder : ICacheBuilderService
    {
        public ICacheService BuildCacheService(string connectionString = "", int timeOut = 0)
        {
            int cacheTimeout = 60;//default value
            // A value that int.TryParse rejects, such as "abc", sets the timeout to 0.
            if (timeOut <= 0)
            {
                if (CacheServiceDIResolver.Config.AppSettings.ContainsKey("StaticCacheTimeout"))
                    int.TryParse(CacheServiceDIResolver.Config.AppSettings["StaticCacheTimeout"], out cacheTimeout);
            }
            else
                cacheTimeout = timeOut;
            return new InMemoryCacheService(cacheTimeout);
        }
    }
}
