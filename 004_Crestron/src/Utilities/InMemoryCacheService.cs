using System;
using System.Runtime.Caching;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace Crestron.Utilities
{
    /// <summary>
    /// Every instance shares MemoryCache.Default, so keys are process-wide. The per-instance
    /// timeout only applies to entries this instance writes.
    /// </summary>
    public class InMemoryCacheService : ICacheService
    {
        private static readonly MemoryCache _cache = MemoryCache.Default;
        private readonly int _inMemoryCacheTimeout = 60;

        public InMemoryCacheService(int inMemoryCacheTimeout = 60)
        {
            this._inMemoryCacheTimeout = inMemoryCacheTimeout;
        }

        /// <summary>
        /// Contains and Get are separate calls, so an entry that expires between them reads as
        /// null. A value of another type also reads as null through the as cast.
        /// </summary>
        public virtual T GetValue<T>(string key) where T : class
        {
            if (_cache.Contains(key))
                return _cache.Get(key) as T;
            return null;
        }

        /// <summary>
        /// When you use await, the rest of the method code will execute only after the completion of the awaited operation.
        /// But it will not block the main thread.
        /// The main thread will keep on serving the incoming requests which are independent of this call.
        /// Returns the cached object if it exists, otherwise null.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        public virtual async Task<T> GetOrAddValueAsync<T>(string key) where T : class
        {
            // Completes after a one-millisecond delay. It only reads and never adds an entry.
            await Task.Delay(1);
            if (_cache.Contains(key)) 
                return _cache.Get(key) as T;
            return null;
        }

        /// <summary>
        /// If the GetOrAddValueAsync method performs the below operation, given the delegate function is not null.
        /// 1. Get object from the cache, if it’s exists then return it.
        /// 2. If the object doesn’t exist then, create a new object to fetch all the data by call the delegate function.
        /// 3. Stores the returned value from delegate function as cacheObj
        /// 4. Add the cacheObj to cache and set the cache expired time with given value
        /// 5. Returns the object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="retrieveDelegate"></param>
        /// <param name="expiration"></param>
        /// <returns></returns>
        public T GetOrAddValue<T>(string key, Func<T> retrieveDelegate = null, int? expirationInMinute = null, string dependsOnKey = null) where T : class
        {
            // A stored value of a different type reads as null, and the loader result then
            // replaces it.
            var cacheObj = _cache.Get(key) as T;
            if (cacheObj == null && retrieveDelegate != null)
            {
                cacheObj = retrieveDelegate.Invoke();
                if (cacheObj != null)
                    InternalcacheOperation(key, cacheObj, expirationInMinute, dependsOnKey);
            }
            // cacheObj is already a T or null and is returned as is.
            return cacheObj;
        }
        /// <summary>
        /// If the GetOrAddValueAsync method performs the below operation, given the delegate function is not null.
        /// 1. Get object from the cache, if it’s exists then return it.
        /// 2. If the object doesn’t exist then, create a new object to fetch all the data by call the delegate function.
        /// 3. Stores the returned value from delegate function as cacheObj
        /// 4. Add the cacheObj to cache and set the cache expired time with given value
        /// 5. Returns the object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="retrieveDelegate"></param>
        /// <param name="expiration"></param>
        /// <returns></returns>
        public async Task<T> GetOrAddValueAsync<T>(string key, Func<T> retrieveDelegate = null, int? expirationInMinute = null, string dependsOnKey = null) where T : class
        {
            var cacheObj = _cache.Get(key) as T;
            if (cacheObj == null && retrieveDelegate != null)
            {
                cacheObj = retrieveDelegate.Invoke();
                // A null loader result is logged and not cached, so the next call runs the loader
                // again.
                if (cacheObj != null)
                {
                    InternalcacheOperation(key, cacheObj, expirationInMinute, dependsOnKey);
                    CacheServiceDIResolver.Log.Write($"Added data for cache key - {key} to inmemory cache.", Log.Severity.Trace);
                }
                else
                {
                    CacheServiceDIResolver.Log.Write($"retrieveDelegate returned null for cache key - {key}", Log.Severity.Warning);
                }
            }
            // Nothing here is awaited asynchronously, so the loader runs on the calling thread and
            // the task completes synchronously.
            return await Task.FromResult(cacheObj);
        }
        /// <summary>
        /// To remove a value from cache.
        /// </summary>
        /// <param name="key"></param>
        public virtual void Remove(string key)
        {
            // Removing a key that is not present does nothing.
            InternalcacheOperation(key, isRemove: true);
        }
        /// <summary>
        /// To check whether the cache data is already present in the cache
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public virtual bool Contains(string key)
        {
            return _cache.Contains(key);
        }

        /// <summary>
        /// To remove or add to cache.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="cacheObj"></param>
        /// <param name="expirationInMinute"></param>
        /// <param name="isRemove"></param>
        private void InternalcacheOperation(string key, object cacheObj = null, int? expirationInMinute = null, string dependsOnKey = null, bool isRemove = false)
        {
            // if expiration is not given, then set default value
            DateTimeOffset expiry = !expirationInMinute.HasValue ? DateTimeOffset.Now.AddMinutes(this._inMemoryCacheTimeout) : DateTimeOffset.Now.AddMinutes(expirationInMinute.Value);
            // Add leaves an existing entry in place, so a replace removes the old entry first.
            // Contains, Remove and Add are separate calls with no lock between them.
            try
            {
                //if removing cache
                if (isRemove)
                {
                    // remove cache key if already exists, otherwise ignore it
                    if (_cache.Contains(key))
                        _cache.Remove(key);
                }
                else
                {
                    // Expiry is absolute from now. Null minutes use the instance timeout, so a
                    // 60-minute timeout at 10:00 gives 11:00.
                    CacheItemPolicy cacheItemPolicy = new CacheItemPolicy { AbsoluteExpiration = expiry };
                    //if dependency exists
                    if (!string.IsNullOrWhiteSpace(dependsOnKey))
                    {
                        // The new entry is evicted when the dependsOnKey entry changes or is
                        // removed.
                        cacheItemPolicy.ChangeMonitors.Add(_cache.CreateCacheEntryChangeMonitor(new string[] { dependsOnKey }));
                    }
                    //remove if key exists
                    if (_cache.Contains(key))
                        _cache.Remove(key);
                    // add to cache
                    _cache.Add(key, cacheObj, cacheItemPolicy);
                }
            }
            finally
            {
            }
        }
       /// <summary>
       /// To add or update to cache
       /// </summary>
       /// <typeparam name="T"></typeparam>
       /// <param name="key"></param>
       /// <param name="cacheObj"></param>
       /// <param name="expiration"></param>
       /// <param name="dependsOnKey"></param>
        public virtual void AddOrUpdate<T>(string key, T cacheObj, int? expiration, string dependsOnKey = null)
        {
            InternalcacheOperation(key, cacheObj, expiration, dependsOnKey);
        }

        public async Task<T> GetOrAddValueAsync<T>(string key, Func<Task<T>> retrieveDelegate = null, int? expirationInMinute = null) where T : class
        {
            var cacheObj = _cache.Get(key) as T;
            if (cacheObj == null && retrieveDelegate != null)
            {
                // Callers that miss at the same time each await their own loader call.
                cacheObj = await retrieveDelegate.Invoke();
                if (cacheObj != null)
                {
                    InternalcacheOperation(key, cacheObj, expirationInMinute);
                    CacheServiceDIResolver.Log.Write($"Added data for cache key - {key} to inmemory cache.", Log.Severity.Trace);
                }
                else
                {
                    CacheServiceDIResolver.Log.Write($"retrieveDelegate returned null for cache key - {key}", Log.Severity.Warning);
                }
            }
            return cacheObj;
        }
        /// <summary>
        /// To get all cached keys.
        /// </summary>
        public virtual IEnumerable<string> AllKeys => _cache.Select(x => x.Key);
    }
}
