/*
 * Registers a device with the first contact service by POSTing an IncomingDevice as JSON and
 * reading back a DeviceRegistrationResponse. CreateAsync builds the address from BaseUrl by
 * replacing an {id} placeholder with the escaped id. It then traces the system proxy and sends the
 * request with a new HttpClient on each call. A 200 reply is parsed into the response. A 204
 * reply, or a 200 body that is empty or unreadable, gives null, and any other status throws.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Crestron.Net.Utils;
using Newtonsoft.Json;

namespace Net.IOTHUB.FCS
{
    public class HydrogenFirstContactClient
    {
        private string _baseUrl = "";

        public HydrogenFirstContactClient(string baseUrl)
        {
            BaseUrl = baseUrl;
        }

        /// <summary>
        /// Read on each CreateAsync call. If the value has no {id} placeholder, Replace finds
        /// nothing and the URL is sent unchanged.
        /// </summary>
        public string BaseUrl
        {
            get { return _baseUrl; }
            set { _baseUrl = value; }
        }

        /// <summary>
        /// </summary>
        /// <returns>Ok</returns>
        public System.Threading.Tasks.Task<DeviceRegistrationResponse> CreateAsync(IncomingDevice incomingDevice, string id)
        {
            // Convenience overload whose request cannot be cancelled.
            return CreateAsync(incomingDevice,id, System.Threading.CancellationToken.None);
        }

        public async System.Threading.Tasks.Task<DeviceRegistrationResponse> CreateAsync(IncomingDevice incomingDevice, string id, System.Threading.CancellationToken cancellationToken)
        {
              var urlBuilder_ = new System.Text.StringBuilder();
            urlBuilder_.Append(string.Format("{0}", BaseUrl));
                // A null id throws ArgumentNullException before any network work; otherwise
                // escaping turns "a b" into "a%20b" inside the URL.
                if (id == null)
                    throw new System.ArgumentNullException("id");
                else
                    urlBuilder_.Replace("{id}", System.Uri.EscapeDataString(id.ToString()));



            try
            {

                // Only the proxy chosen for a sample address is traced, and the catch keeps a
                // lookup failure from stopping registration.
                var proxyUri = WebRequest.GetSystemWebProxy().GetProxy(new Uri("http://www.google.com"));

                DbgTrace.TraceAlways("proxyUri.Host [" + proxyUri.Host + "]");
                DbgTrace.TraceAlways("proxyUri.AbsoluteUri [" + proxyUri.AbsoluteUri + "]");
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Exception trying to get Proxy setting" + e.ToString() );
            }

           
            using (var client_ = new HttpClient())
            {
                var request_ = new System.Net.Http.HttpRequestMessage();


                DbgTrace.TraceAlwaysJson("FCS Json = " + Newtonsoft.Json.JsonConvert.SerializeObject(incomingDevice));
                // Opt-in serialization of IncomingDevice leaves out Key and IoTHubUri, so they are
                // not part of the body.
                var content_ =new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(incomingDevice));
                // StringContent defaults to text/plain with a UTF-8 charset; only the media type
                // is replaced, so the charset parameter stays.
                content_.Headers.ContentType.MediaType = "application/json";
                request_.Content = content_;
                request_.Method = new System.Net.Http.HttpMethod("POST");
                request_.RequestUri = new System.Uri(urlBuilder_.ToString(), System.UriKind.RelativeOrAbsolute);
                request_.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                // ResponseContentRead buffers the whole body before this await finishes, so the
                // token also covers the download; ConfigureAwait(false) avoids resuming on the
                // caller's context.
                var response_ = await client_.SendAsync(request_, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false);

                var responseData_ = await response_.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                var status_ = ((int)response_.StatusCode).ToString();
                // The status is compared as text. A 404 becomes "404" and reaches the throwing
                // branch, while a 204 matches neither branch and returns null.
                if (status_ == "200")
                {
                    DeviceRegistrationResponse result_ = null;
                    try
                    {
                        // An empty 200 body leaves result_ null. A body without Owned or Status
                        // throws during deserialization, is traced by the catch, and also ends in
                        // null.
                        if( responseData_.Length > 0 )
                            result_= Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceRegistrationResponse>(System.Text.Encoding.UTF8.GetString(responseData_, 0, responseData_.Length));

                        
                        return result_;
                    }
                    catch (System.Exception exception)
                    {
                        DbgTrace.TraceAlways(string.Format("Could not deserialize the response body.", status_, responseData_, exception));
                    }
                }
                else
                if (status_ != "200" && status_ != "204")
                {
                    var message_ = string.Format("The HTTP status code of the response was not expected (" + (int)response_.StatusCode + ").", status_, responseData_, null);
                    DbgTrace.TraceAlways(message_);
                    throw new System.Exception(message_);
                }

                return null;
            }
        }
    }
}
