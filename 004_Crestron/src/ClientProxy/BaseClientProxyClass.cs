using microservice_authlib_dev;
using microservice_configManagerLib;
using System;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace ClientProxy
{
    /// <summary>
    /// Base class for all client proxy instances
    /// for microservice framework
    /// </summary>
    public class BaseClientProxyClass
    {
        /// <summary>
        /// Required; every client built here fetches its service token through it.
        /// </summary>
        IConfigManager _configmanager;

        /// <summary>
        /// constructor for base class
        /// Configuration manager instance is required
        /// </summary>
        /// <param name="configManager"></param>
        public BaseClientProxyClass(IConfigManager configManager)
        {
            this._configmanager = configManager;
        }

        /// <summary>
        /// Creates an HttpClient carrying a service principal bearer token for secured web API calls
        /// </summary>
        /// <returns></returns>
        protected async Task<HttpClient> CreateHttpClientAsync(CancellationToken cancellationToken)
        {
            // A new client is built on each call, and the caller owns and disposes it.
            var client = new HttpClient();
            // The token is fetched on a pool thread, and the header is set before the client is
            // returned.
            await Task.Factory.StartNew(() =>
            {
                var configManager = _configmanager;
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", ServicePrincipal.GetS2SAccessTokenForProdMSA(configManager));
            });
            return client;
        }       
    }
}
