using System;
using System.Net.Http;
using System.Net.Http.Headers;
using microservice_authlib_dev;
using Crestron.Utilities;


namespace Crestron.ClientProxy
{
    /// <summary>
    /// The config and log are static, so every derived proxy shares them. Initialize must run
    /// before SetHttpClient, and a later call replaces both for all proxies.
    /// </summary>
    public class ProxyBase
    {
        #region protected static members
        protected static microservice_configManagerLib.IConfigManager _config;
        protected static Crestron.Utilities.ILog _log;
        #endregion
        #region public methods
        
        /// <summary>
        /// This method initializes the proxy with a provided IConfigManager and a provided ILog implementation
        /// </summary>
        /// <param name="config"></param>
        /// <param name="log"></param>
        public static void Initialize(microservice_configManagerLib.IConfigManager config, Crestron.Utilities.ILog log)
        {
            _config = config;
            _log = log;
        }
        #endregion
        #region protected methods
        /// <summary>
        /// This utility method takes an HttpClient instance and sets up the default headers in a standard way
        /// </summary>
        /// <param name="client"></param>
        protected static void SetHttpClient(HttpClient client)
        {
            string bearer = string.Empty;
            // A token failure is logged and not rethrown. The Authorization header is then left as
            // it was, and the client can still send requests without a bearer token.
            try
            {
                bearer = ServicePrincipal.GetS2SAccessTokenForProdMSA(_config);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bearer);
            }
            catch (Exception e)
            {
                // Logs the authority, client id and resource, not the token, to identify which
                // registration failed. These reads use the dictionary directly, so each key must
                // exist.
                string authority = _config.AppSettings["ida:Authority"];
                string clientId = _config.AppSettings["ida:ClientId"];
                string resource = _config.AppSettings["ida:Resource"];
                _log.Write($"{ e.GetType().Name } encountered when retrieving authentication token. Authority: { authority }, " +
                                 $"clientId: { clientId }, resource: { resource }");
                _log.WriteException(e);
            }
        }
        #endregion
    }
}
