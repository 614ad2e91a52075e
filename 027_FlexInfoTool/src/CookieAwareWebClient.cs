/*
 * Extends WebClient so each HTTP request it builds uses one shared public CookieContainer,
 * carrying cookies from earlier responses into later requests.
 */
using System.Net;
using System;

namespace FlexInfoTool
{
    public class CookieAwareWebClient : WebClient
    {
        public CookieContainer CookieContainer = new CookieContainer();
        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            if (request is HttpWebRequest httpRequest)
            {
                httpRequest.CookieContainer = CookieContainer;
            }
            return request;
        }
    }
}
