/*
 * Declares a string-keyed cache restricted to reference types. The GetOrAdd variants accept a
 * synchronous or asynchronous retrieval delegate, an optional expiry in minutes and, apart from
 * the task-returning delegate form, an optional dependsOnKey.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Crestron.Utilities
{
    public interface ICacheService
    {
        T GetValue<T>(string key) where T : class;
        T GetOrAddValue<T>(string key, Func<T> retrieveDelegate = null, int? expirationInMinute = null, string dependsOnKey = null) where T : class;
        Task<T> GetOrAddValueAsync<T>(string key) where T : class;
        Task<T> GetOrAddValueAsync<T>(string key, Func<T> retrieveDelegate = null, int? expirationInMinute = null, string dependsOnKey = null) where T : class;
        /// <summary>
        /// Unlike the other GetOrAdd overloads, this one has no dependsOnKey parameter.
        /// </summary>
        Task<T> GetOrAddValueAsync<T>(string key, Func<Task<T>> retrieveDelegate = null, int? expirationInMinute = null) where T : class;
        void Remove(string key);
        bool Contains(string key);
        /// <summary>
        /// Has no class constraint, unlike the getters.
        /// </summary>
        void AddOrUpdate<T>(string key, T cacheObj, int? expirationInMinute = null, string dependsOnKey = null);
        /// <summary>
        /// Exposes every key as a read-only sequence.
        /// </summary>
        IEnumerable<string> AllKeys { get; }
    }
}
