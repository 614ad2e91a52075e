/*
 * Sends DELETE requests to a configured base address and turns the HTTP status into a bool. The
 * constructor stores a caller-supplied HttpClient and a lazily built default Json.NET settings
 * object. BaseUrl must be set before DeleteOperationAsync is called, because the request address
 * is built from it on each call. DeleteOperationAsync adds the caller's headers, sends the
 * request, and then branches on the numeric status code. A 200 body is parsed and returned, 204
 * yields false, 404 yields false when its body parses as a bool, and other codes end in an
 * exception.
 */
using ClientProxy;
using microservice_configManagerLib;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Crestron.Utilities
{
    public class APIClient : BaseClientProxyClass
    {
        /// <summary>
        /// Injected and never disposed here, so its lifetime belongs to the caller, and the same
        /// instance serves every call.
        /// </summary>
        private System.Net.Http.HttpClient _httpClient;
        /// <summary>
        /// Built on the first deserialization and reused afterwards; it holds only Json.NET
        /// defaults.
        /// </summary>
        private Lazy<Newtonsoft.Json.JsonSerializerSettings> _settings;

        /// <summary>
        /// Empty until BaseUrl is set. With an empty value the request address is just "/" plus the
        /// resource, which is a relative URI.
        /// </summary>
        private string _baseUrl = "";
        public APIClient(IConfigManager configuration, System.Net.Http.HttpClient httpClient) : base(configuration)
        {
            _httpClient = httpClient;
            _settings = new Lazy<Newtonsoft.Json.JsonSerializerSettings>(() =>
            {
                var settings = new Newtonsoft.Json.JsonSerializerSettings();
                return settings;
            });
        }

        public string BaseUrl
        {
            get { return _baseUrl; }
            set { _baseUrl = value; }
        }

        public async System.Threading.Tasks.Task<bool> DeleteOperationAsync(string resourceParameter, System.Collections.Generic.Dictionary<string, string> headerParameter, System.Threading.CancellationToken cancellationToken)
        {
            var urlBuilder_ = new System.Text.StringBuilder();
            // Example: BaseUrl "base" and resourceParameter "items/5" give "base/items/5". A
            // BaseUrl that ends in a slash gives a doubled slash.
            urlBuilder_.Append(_baseUrl).Append("/" + resourceParameter);

            var client_ = _httpClient;
            try
            {
                // This assigns the process-wide ServicePointManager setting, so it changes the
                // allowed TLS versions for every connection the process opens, not only this
                // request.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                using (var request_ = new System.Net.Http.HttpRequestMessage())
                {
                    request_.Method = new System.Net.Http.HttpMethod("DELETE");
                    request_.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                    // A null or empty dictionary adds nothing. Headers.Add validates each name, so
                    // a content header such as Content-Type, or a malformed value, throws before
                    // anything is sent.
                    if (headerParameter != null && headerParameter.Count > 0)
                    {
                        foreach (var keyValuePair in headerParameter)
                        {
                            request_.Headers.Add(keyValuePair.Key, keyValuePair.Value);
                        }
                    }

                    var url_ = urlBuilder_.ToString();
                    // RelativeOrAbsolute accepts both forms. A relative address only works if the
                    // HttpClient has a BaseAddress to resolve it against.
                    request_.RequestUri = new System.Uri(url_, System.UriKind.RelativeOrAbsolute);

                    // ResponseHeadersRead returns as soon as the headers arrive, so the body is
                    // read later inside each status branch. Disposing the response releases the
                    // connection.
                    using (var response_ = await client_.SendAsync(request_, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false))
                    {
                        var jsonString = response_.Content.ReadAsStringAsync();

                        // Response headers and content headers are merged into one dictionary. A
                        // content header with the same key as a response header overwrites it.
                        var headers_ = System.Linq.Enumerable.ToDictionary(response_.Headers, h_ => h_.Key, h_ => h_.Value);
                        foreach (var item_ in response_.Content.Headers)
                            headers_[item_.Key] = item_.Value;

                        // The status is compared as text; for example, StatusCode 404 becomes
                        // "404".
                        var status_ = ((int)response_.StatusCode).ToString();
                        if (status_ == "200")
                        {
                            var responseData_ = await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                            var result_ = default(bool);
                            try
                            {
                                // A body that is not a JSON boolean, such as an object, makes
                                // DeserializeObject throw, and that exception is rethrown to the
                                // caller.
                                result_ = Newtonsoft.Json.JsonConvert.DeserializeObject<bool>(responseData_, _settings.Value);
                                return result_;
                            }
                            catch (Exception exception)
                            {
                                throw exception;
                            }
                        }
                        // Trace for 500: the body is parsed but the result is not kept. Control
                        // then reaches the 404 test below, whose else branch throws the
                        // unexpected-status exception because 500 is neither 200 nor 204.
                        if (status_ == "500")
                        {
                            var responseData_ = await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                            var result_ = default(bool);
                            try
                            {
                                result_ = Newtonsoft.Json.JsonConvert.DeserializeObject<bool>(responseData_, _settings.Value);
                            }
                            catch (Exception exception)
                            {

                                throw exception;
                            }
                        }
                        // For 404 the parsed value is discarded and the method falls through to
                        // return false. It throws only if the body fails to parse.
                        if (status_ == "404")
                        {
                            var responseData_ = await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                            var result_ = default(bool);
                            try
                            {
                                result_ = Newtonsoft.Json.JsonConvert.DeserializeObject<bool>(responseData_, _settings.Value);
                            }
                            catch (Exception exception)
                            {

                                throw exception;
                            }
                        }
                        else
                        if (status_ != "200" && status_ != "204")
                        {
                            var responseData_ = await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new Exception(string.Format("The HTTP status code of the response was not expected ( {0} )", (int)response_.StatusCode));
                        }

                        // Reached for 404 and 204.
                        return false;
                    }
                }
            }
            finally
            {

            }
        }

    }
}
