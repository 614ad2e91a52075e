/*
 * Builds an ICacheService from an optional connection string and timeout; EnumCacheProvider names
 * the Redis and in-memory backends.
 */
using System.Runtime.CompilerServices;

namespace Crestron.Utilities
{
    public interface ICacheBuilderService
    {
        ICacheService BuildCacheService(string connectionString = "", int cacheTimeOut = 0);        
    } 

    public enum EnumCacheProvider
    {
        Redis,
        InMemory
    }    
}
