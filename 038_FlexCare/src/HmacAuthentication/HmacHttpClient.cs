using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace HmacAuthentication
{
    /// <summary>
    /// REST client whose requests carry an HMAC signature of the request.
    /// </summary>
    public interface IHmacHttpClient
    {
        /// <summary>
        /// Posts Content as JSON to RequestUri, relative to the base address, and returns the
        /// JSON reply as T.
        /// </summary>
        Task<T> Post<T>(string RequestUri, object Content);
    }

    /// <summary>
    /// Signs each request for the calling engine. The client id is the engine identity text
    /// (serial, MAC address and material number as JSON), sent Base64-encoded; the signing key is
    /// the SHA-256 hash of that text. The header is
    /// "Authorization: hmac {clientId}:{signature}:{nonce}:{timestamp}", where the signature is the
    /// Base64 HMAC-SHA256 of clientId + method + lower-case escaped URL + timestamp + nonce + Base64
    /// MD5 of the body.
    /// </summary>
    public class HmacHttpClient : IHmacHttpClient
    {
        public const string AuthenticationScheme = "hmac";

        private readonly Uri BaseAddress;
        private readonly string ClientId;
        private readonly byte[] SigningKey;

        public HmacHttpClient(string BaseUrl, string ClientIdentity)
        {
            this.BaseAddress = new Uri(BaseUrl.EndsWith("/") ? BaseUrl : BaseUrl + "/");
            this.ClientId = Convert.ToBase64String(Encoding.UTF8.GetBytes(ClientIdentity ?? string.Empty));
            using (var sha = SHA256.Create())
            {
                this.SigningKey = sha.ComputeHash(Encoding.UTF8.GetBytes(ClientIdentity ?? string.Empty));
            }
        }

        public async Task<T> Post<T>(string RequestUri, object Content)
        {
            string body = JsonConvert.SerializeObject(Content);
            Uri uri = new Uri(BaseAddress, RequestUri);

            using (var client = new HttpClient())
            using (var request = new HttpRequestMessage(HttpMethod.Post, uri))
            {
                byte[] bodyBytes = Encoding.UTF8.GetBytes(body);
                request.Content = new ByteArrayContent(bodyBytes);
                request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json") { CharSet = "utf-8" };

                string nonce = Guid.NewGuid().ToString("N");
                string timestamp = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString();
                string signature = Sign(ClientId, SigningKey, "POST", uri, timestamp, nonce, bodyBytes);

                request.Headers.TryAddWithoutValidation("Authorization", $"{AuthenticationScheme} {ClientId}:{signature}:{nonce}:{timestamp}");

                using (var response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    string reply = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    // A rejected call that still answers with a JSON body (e.g. an ErrorMessage)
                    // is handed back for the caller to read.
                    if (!response.IsSuccessStatusCode && string.IsNullOrWhiteSpace(reply))
                    {
                        throw new HttpRequestException($"{(int)response.StatusCode} {response.ReasonPhrase}");
                    }

                    return JsonConvert.DeserializeObject<T>(reply);
                }
            }
        }

        public static string Sign(string ClientId, byte[] Key, string Method, Uri RequestUri, string Timestamp, string Nonce, byte[] Body)
        {
            string bodyHash = string.Empty;
            if (Body != null && Body.Length > 0)
            {
                using (var md5 = MD5.Create())
                {
                    bodyHash = Convert.ToBase64String(md5.ComputeHash(Body));
                }
            }

            string url = Uri.EscapeDataString(RequestUri.AbsoluteUri.ToLowerInvariant());
            string data = ClientId + Method + url + Timestamp + Nonce + bodyHash;

            using (var hmac = new HMACSHA256(Key))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)));
            }
        }
    }
}
