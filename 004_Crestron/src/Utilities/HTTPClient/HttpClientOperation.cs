/*
 * Sends JSON requests by PUT, POST or GET and parses the reply with Json.NET into a dynamic value,
 * a JObject for a JSON object. Each call builds and disposes its own HttpClient, asks for
 * application/json, and copies the caller's headers onto the client's default headers. PUT and
 * POST also serialize the body as UTF-8 JSON. Any exception, including one for a non-success
 * status, is written to the console and becomes a null result.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http.Headers;

namespace Crestron.Utilities.HTTPClient
{
    /// <summary>
    /// Use HTTP Client for Put, Get and Post Operation
    /// </summary>
    public static class HttpClientOperation
    {
        /// <summary>
        /// Returns the parsed reply, or null on any exception. Unlike GetRequest, headers is
        /// enumerated without a null check, so a null dictionary ends in the catch and yields null.
        /// </summary>
        public static async Task<object> PutRequest<T>(string uri, T content, Dictionary<string, string> headers)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(@"application/json"));
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        // Names that HttpClient reserves for content headers, such as
                        // Content-Type, make Add throw here, so the whole call returns null.
                        client.DefaultRequestHeaders.Add(header.Key, header.Value);
                    }
                    // A null content serializes to the JSON text null and is still sent as the
                    // body.
                    var serialized = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
                    using (var response = await client.PutAsync(uri, serialized))
                    {
                        // Throws HttpRequestException for any status outside 200-299, which the
                        // catch below turns into null.
                        response.EnsureSuccessStatusCode();
                        var responseBody = await response.Content.ReadAsStringAsync();
                        // A reply body of JSON null also gives null, so a null result does not
                        // always mean the request failed.
                        return JsonConvert.DeserializeObject<dynamic>(responseBody);
                    }
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return null;
            }
        }

        public static async Task<object> PostRequest<T>(string uri, T content, Dictionary<string, string> headers)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(@"application/json"));
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        client.DefaultRequestHeaders.Add(header.Key, header.Value);
                    }
                    var serialized = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
                    using (var response = await client.PostAsync(uri, serialized))
                    {
                        response.EnsureSuccessStatusCode();
                        var responseBody = await response.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<dynamic>(responseBody);
                    }
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Same flow as the other two, without a request body; here a null headers dictionary
        /// simply adds no headers.
        /// </summary>
        public static async Task<object> GetRequest(string uri, Dictionary<string, string> headers)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(@"application/json"));
                    if (headers != null)
                    {
                        foreach (KeyValuePair<string, string> header in headers)
                        {
                            client.DefaultRequestHeaders.Add(header.Key, header.Value);
                        }
                    }

                    using (var response = await client.GetAsync(uri))
                    {
                        response.EnsureSuccessStatusCode();
                        var responseBody = await response.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<dynamic>(responseBody);
                    }
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return null;
            }
        }
    }
}
