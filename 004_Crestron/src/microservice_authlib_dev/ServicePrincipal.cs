using microservice_configManagerLib;
using Microsoft.Azure.Services.AppAuthentication;

namespace microservice_authlib_dev
{
    /// <summary>
    /// Service-to-service bearer tokens for calls between the microservices.
    /// </summary>
    public static class ServicePrincipal
    {
        /// <summary>
        /// Token for ida:Resource, issued by ida:Authority to the managed identity ida:ClientId.
        /// Throws when no token can be had.
        /// </summary>
        public static string GetS2SAccessTokenForProdMSA(IConfigManager config)
        {
            var provider = new AzureServiceTokenProvider("RunAs=App;AppId=" + config.AppSettings["ida:ClientId"], config.AppSettings["ida:Authority"]);
            return provider.GetAccessTokenAsync(config.AppSettings["ida:Resource"]).GetAwaiter().GetResult();
        }
    }
}
