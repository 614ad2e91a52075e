using Newtonsoft.Json;
using StackExchange.Redis;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Crestron.Utilities
{
    /// <summary>
    /// Values are stored as JSON strings through Newtonsoft.Json, so only serializable state
    /// round-trips. dependsOnKey is accepted but never used in this class.
    /// </summary>
    public class RedisCacheService : ICacheService
    {
        private string _redisConnectionString;
        private readonly System.Lazy<ConnectionMultiplexer> _lazyConnection;
        private ConnectionMultiplexer _redisConnection;

        private readonly int _redisCacheTimeout = 60;

        /// <summary>
        /// If redisCacheTimeout is not given, then by default value of 60 would be taken
        /// </summary>
        /// <param name="redisConnectionString"></param>
        /// <param name="redisCacheTimeout"></param>
        public RedisCacheService(string redisConnectionString, int redisCacheTimeout = 60)
        {
            this._redisConnectionString = redisConnectionString;
            this._redisCacheTimeout = redisCacheTimeout;
            // Lazy in PublicationOnly mode may run Connect for several concurrent first callers and keeps the first result.
            // If Connect throws, the exception is not kept, so a later access tries to connect again.
            this._lazyConnection = new System.Lazy<ConnectionMultiplexer>(() =>
            {
                CacheServiceDIResolver.Log.Write($"Connecting Redis Cache)", Log.Severity.Trace);
                ConnectionMultiplexer connectionMultiplexer = ConnectionMultiplexer.Connect(_redisConnectionString);
                 CacheServiceDIResolver.Log.Write($"connected Redis Cache)", Log.Severity.Trace);
                return connectionMultiplexer;
            }, System.Threading.LazyThreadSafetyMode.PublicationOnly);
        }

        /// <summary>
        /// To get the cache instance of redis cache server - to store or retrieve data from cache
        /// </summary>
        private IDatabase RedisCacheDatabase
        {
            get
            {
                // After the first access, _lazyConnection.Value always returns the same
                // multiplexer, so a disconnected one is handed back rather than replaced.
                if (_redisConnection == null || !_redisConnection.IsConnected)
                {
                    _redisConnection = _lazyConnection.Value;
                }
                return _redisConnection.GetDatabase();
            }
        }

        #region Interface implementations
        /// <summary>
        /// Redis does not support key enumeration or Contains, so callers must expect
        /// NotSupportedException.
        /// </summary>
        public IEnumerable<string> AllKeys => throw new System.NotSupportedException();

        /// <summary>
        /// To store data or object in cache.
        /// if cache data is already exists then overrides it.
        /// Cache is set to expire at the specified time if not extended
        /// </summary>
        /// <param name="key"></param>
        /// <param name="cacheObj"></param>
        /// <param name="expirationInMinute"></param>
        public void AddOrUpdate<T>(string key, T cacheObj, int? expirationInMinute = null, string dependsOnKey = null)
        {
            // The value expires after expirationInMinute; null minutes use the instance timeout.
            RedisCacheDatabase.StringSet(key, JsonConvert.SerializeObject(cacheObj), System.TimeSpan.FromMinutes(expirationInMinute ?? this._redisCacheTimeout));
        }
        /// <summary>
        /// To check whether the cache data is already present in the cache
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool Contains(string key)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// TIf the data already exists then it will be retrieved it from the cache.
        /// If the cache does not contain the specified key then we need to pass an delegate function to get the data if we want to create cache. 
        /// Once we get the data from delegate then we need to add this into the cache so that further calls to this method with the same cache key will be read from the memory.
        /// If you would pass delegate null and cache does not exists, then there wont be any data stored in the cache.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="retrieveDelegate"></param>
        /// <param name="expiration"></param>
        /// <returns></returns>
        public T GetOrAddValue<T>(string key, System.Func<T> retrieveDelegate = null, int? expirationInMinute = null, string dependsOnKey = null) where T : class
        {
            try
            {
                // Any Redis or JSON failure below goes to the catch, which still runs the loader.
                // If StringSet failed after the loader ran, the loader runs a second time.
                RedisValue dataStr = RedisCacheDatabase.StringGet(key);
                T dataObj = null;
                // A missing key reads as a null RedisValue. Both that and an empty string count as
                // a miss.
                if (!string.IsNullOrEmpty(dataStr))
                {
                    return JsonConvert.DeserializeObject<T>(dataStr);
                }
                else
                {
                    if (retrieveDelegate != null)
                    {
                        // Null minutes use the instance timeout, so a 60-minute timeout gives a
                        // 60-minute TTL.
                        int expirTime = !expirationInMinute.HasValue ? this._redisCacheTimeout : expirationInMinute.Value;
                        //use delegate to get the data
                        dataObj = retrieveDelegate.Invoke();
                        if (dataObj != null)
                        {
                            RedisCacheDatabase.StringSet(key, JsonConvert.SerializeObject(dataObj), System.TimeSpan.FromMinutes(expirTime));
                        }
                        else
                        {
                            CacheServiceDIResolver.Log.Write($"retrieveDelegate returned null to add to cache:  key - {key}", Log.Severity.Warning);
                        }
                    }
                }
                return dataObj ?? null;
            }
            catch (System.Exception exception)
            {
                CacheServiceDIResolver.Log.Write($"Exception in adding/getting  Redis cache - {exception.ToString()} ", Log.Severity.Error);
                T dataObj = null;
                if (retrieveDelegate != null)
                {
                    //use delegate to get the data
                    dataObj = retrieveDelegate.Invoke();
                }
                return dataObj;//make call to BLL/DAL to retrieve objects.
            }

        }
        /// <summary>
        /// Only the in-memory service supports an async lookup without a loader.
        /// </summary>
        public Task<T> GetOrAddValueAsync<T>(string key) where T : class
        {
            throw new System.NotSupportedException();
        }
        /// <summary>
        /// TIf the data already exists then it will be retrieved it from the cache.
        ///  
        ///  If the cache does not contain the specified key then we need to pass an delegate function to get the data if we want to create cache. 
        ///  Once we get the data from delegate then we need to add this into the cache
        ///  so that further calls to this method with the same cache key will be read from the memory.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="retrieveDelegate"></param>
        /// <param name="expirationInMinute"></param>
        /// <returns></returns>
        public async Task<T> GetOrAddValueAsync<T>(string key, System.Func<Task<T>> retrieveDelegate = null, int? expirationInMinute = null) where T : class
        {
            // There is no try/catch here, so connection and serialization errors reach the caller.
            // StringGet blocks the calling thread.
            RedisValue dataStr = RedisCacheDatabase.StringGet(key);
            T dataObj = null;
            if (!string.IsNullOrEmpty(dataStr))
            {
                CacheServiceDIResolver.Log.Write($"Found  data for cache key - {key} from redis cache.", Log.Severity.Trace);
                return JsonConvert.DeserializeObject<T>(dataStr);
            }
            if (retrieveDelegate != null)
            {
                int expirTime = !expirationInMinute.HasValue ? this._redisCacheTimeout : expirationInMinute.Value;
                //use delegate to get the data
                dataObj = await retrieveDelegate.Invoke();
                // A null result is stored as the JSON text null. Until it expires, later calls
                // find a non-empty value, deserialize it to null and skip the loader.
                RedisCacheDatabase.StringSet(key, JsonConvert.SerializeObject(dataObj), System.TimeSpan.FromMinutes(expirTime));
            }

            // The loaded value is already of type T and is returned as is.
            return dataObj;
        }
        public async Task<T> GetOrAddValueAsync<T>(string key, System.Func<T> retrieveDelegate = null, int? expirationInMinute = null, string dependsOnKey = null) where T : class
        {
            RedisValue dataStr = RedisCacheDatabase.StringGet(key);
            T dataObj = null;
            if (!string.IsNullOrEmpty(dataStr))
            {
                CacheServiceDIResolver.Log.Write($"Found  data for cache key - {key} from redis cache.", Log.Severity.Trace);
                return JsonConvert.DeserializeObject<T>(dataStr);
            }
            if (retrieveDelegate != null)
            {
                int expirTime = !expirationInMinute.HasValue ? this._redisCacheTimeout : expirationInMinute.Value;
                //use delegate to get the data
                dataObj = retrieveDelegate.Invoke();
                // As in the overload above, a null loader result is stored as the JSON text null
                // and is served until it expires.
                RedisCacheDatabase.StringSet(key, JsonConvert.SerializeObject(dataObj), System.TimeSpan.FromMinutes(expirTime));
            }

            return await Task.FromResult(dataObj);
        }
       /// <summary>
       /// To retrieve cache data.
       /// </summary>
       /// <typeparam name="T"></typeparam>
       /// <param name="key"></param>
       /// <returns></returns>
        public T GetValue<T>(string key) where T : class
        {
            RedisValue dataStr = RedisCacheDatabase.StringGet(key);
            //if value is not null convert it to corresponding object type.
            if (!string.IsNullOrEmpty(dataStr))
                return JsonConvert.DeserializeObject<T>(dataStr);
            else return null;
        }
        /// <summary>
        /// To remove a value from cache.
        /// </summary>
        /// <param name="key"></param>
        public void Remove(string key)
        {
            // Deleting a key that does not exist does nothing in Redis.
            RedisCacheDatabase.KeyDelete(key);
        }
        #endregion Interface implementations
    }
}
