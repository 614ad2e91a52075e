/*
 * Exposes one process-wide APIClient, created on first access from a static HttpClient and the
 * ApiServiceUrl setting. Locking makes concurrent first callers get the same instance.
 */
using Crestron.ClientProxy;
using microservice_configManagerLib;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Security.Policy;

namespace Crestron.Utilities
{
    public class HttpAPIClientProxy : ProxyBase
    {
        /// <summary>
        /// One HttpClient is shared by every caller, which avoids opening a new connection pool for
        /// each request.
        /// </summary>
        static HttpClient _httpClient = new HttpClient();
        private static readonly object lockSafe = new object();
        private static APIClient _client = null;

        public static APIClient Client
        {
            get
            {
                // The outer check skips the lock once the client exists. The inner check stops a
                // second thread that waited on the lock from creating another client.
                if (_client == null)
                {
                    lock (lockSafe)
                    {
                        if (_client == null)
                        {
                            _client = new APIClient(_config, _httpClient)
                            {
                                BaseUrl = _config.AppSettings["ApiServiceUrl"]

                            };
                            // Runs once, right after creation, and passes the same shared
                            // HttpClient to SetHttpClient.
                            SetHttpClient(_httpClient);
                        }
                    }
                }
                return _client;
            }
        }
    }
}
