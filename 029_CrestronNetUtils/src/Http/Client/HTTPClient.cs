/*
 * Wraps WebClient and HttpWebRequest to download files, upload files with PUT, and send GET, POST,
 * PUT and DELETE requests, reporting failure through a bool or a returned string for the exception
 * types each method catches. Before each transfer a proxy is chosen from m_ProxyUser,
 * m_ProxyPassword and m_ProxyDomain. When all three are empty, the system default proxy is copied
 * with the logged-on user's network credentials; otherwise the given credentials are put on the
 * system default proxy. Certificate checking is picked per call between ValidateRemoteCertificate
 * and NoValidateRemoteCertificate and handed to CertWebClient or to the request itself, while
 * ServicePointManager.SecurityProtocol is set process-wide to SystemDefault each time. The
 * progress counters are written under m_objSync by the progress handler and read under the same
 * lock by their properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Permissions;
using System.Web;
using Crestron.Net.Utils.Printf;

namespace Crestron.Net.Utils.Http.Client
{
    /// <summary>
    /// One instance keeps the proxy credentials, the last file name and the progress counters
    /// between calls, so setting ProxyUser, ProxyPassword or ProxyDomain changes how every later
    /// transfer on that instance reaches the network.
    /// </summary>
    public class HTTPClient
    {
        private string m_Proxy = String.Empty;
        /// <summary>
        /// All three proxy fields start empty, and the transfer methods take all three being empty
        /// as the sign to use default network credentials on the system proxy.
        /// </summary>
        private string m_ProxyUser = String.Empty;
        private string m_ProxyPassword = String.Empty;
        private string m_ProxyDomain = String.Empty;
        /// <summary>
        /// Lock object for the three progress counters; the getters take it so a reader sees values
        /// that DownloadProgressChanged wrote together.
        /// </summary>
        private object m_objSync = new object();
        private long m_TotalBytes;
        private long m_BytesReceived;
        private long m_Percent;
        private string m_FileName;
        /// <summary>
        /// Set by HttpDownload to the client of the download it started and exposed through
        /// webClient; each call replaces it with a new instance.
        /// </summary>
        private WebClient client;
        /// <summary>
        /// Last chosen certificate check; each request method overwrites it before building its
        /// client, so its value matters only during the call that set it.
        /// </summary>
        private RemoteCertificateValidationCallback m_CertCallback;
        /// <summary>
        /// Caller-supplied client used by HttpAsyncUpload, which needs it assigned beforehand and
        /// attaches the chosen certificate check only when it is a CertWebClient.
        /// </summary>
        public WebClient UploadClient;
        /// <summary>
        /// Every message of this class goes through here to DbgTrace.TraceAlways, including URLs
        /// and proxy user names.
        /// </summary>
        protected void Log(string msg)
        {
            DbgTrace.TraceAlways(msg);
            return;
        }

        /// <summary>
        /// Values as last reported by DownloadProgressChanged; reads take m_objSync so they match
        /// the handler's locked update.
        /// </summary>
        public long TotalBytes { get { lock (m_objSync) return m_TotalBytes; } set { m_TotalBytes = value; } }
        public long BytesReceived { get { lock (m_objSync) return m_BytesReceived; } set { m_BytesReceived = value; } }
        public long Percent { get { lock (m_objSync) return m_Percent; } set { m_Percent = value; } }

        /// <summary>
        /// Set by the download methods to their filename argument, the remote name appended to the
        /// URL, not the local path.
        /// </summary>
        public string FileName
        {
            get { return m_FileName; }
            set { m_FileName = value; }
        }

        public string ProxyUser
        {
            get { return m_ProxyUser; }
            set { m_ProxyUser = value; }
        }

        public string ProxyPassword
        {
            get { return m_ProxyPassword; }
            set { m_ProxyPassword = value; }
        }

        public string ProxyDomain
        {
            get { return m_ProxyDomain; }
            set { m_ProxyDomain = value; }
        }

        /// <summary>
        /// Logs completion and nothing else; HttpDownload attaches the caller's handler to its
        /// client, not this one.
        /// </summary>
        private void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            Log("File downloaded");
        }

        /// <summary>
        /// The client from the latest HttpDownload, null before the first call; through it a caller
        /// can watch or cancel the running download.
        /// </summary>
        public WebClient webClient { get { return client; } }

        /// <summary>
        /// Copies the event's counts under m_objSync so the three properties change together; for
        /// example 512 of 2048 bytes gives a percentage of 25.
        /// </summary>
        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            lock (m_objSync)
            {
                m_TotalBytes = e.TotalBytesToReceive;
                // The setter does not lock again; the lock already held here covers this write.
                BytesReceived = e.BytesReceived;
                m_Percent = e.ProgressPercentage;
                Log("Download progress: bytes  " + e.BytesReceived + " of " + e.TotalBytesToReceive + "[" + e.ProgressPercentage + "%]");
            }
        }

        /// <summary>
        /// Starts a background download of url + '/' + filename into localLocation and returns true
        /// once it has started, not when the file arrives. Completion and progress reach only the
        /// handlers passed in, either of which may be null. WebException, NotSupportedException and
        /// UriFormatException are logged and give false.
        /// </summary>
        public bool HttpDownload(string url, string filename, string localLocation, AsyncCompletedEventHandler AsyncCompletedHandler, DownloadProgressChangedEventHandler DownloadProgressChangedEvent)
        {
            bool Status = false;
            try
            {
                Log("Call HttpDownload " + url + " file " + filename);

                m_FileName = filename;
                client = new System.Net.WebClient();

                // With no proxy credentials configured, copy the system default proxy but give it
                // the logged-on user's network credentials, so an authenticating proxy can still
                // be passed.
                if ((m_ProxyUser == String.Empty) && (m_ProxyPassword == String.Empty) && (m_ProxyDomain == String.Empty))
                {
                    WebProxy proxy = WebProxy.GetDefaultProxy();
                    proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    client.Proxy = new WebProxy(proxy.Address, proxy.BypassProxyOnLocal, proxy.BypassList, proxy.Credentials);
                    Log("Using default settings for download");
                }
                else
                {
                    // Get the system current proxy
                    WebProxy proxy = WebProxy.GetDefaultProxy();
                    // A domain is handed to NetworkCredential only when one is set, so an empty
                    // domain is not sent.
                    if (m_ProxyDomain == String.Empty)
                        proxy.Credentials = new NetworkCredential(m_ProxyUser, m_ProxyPassword);
                    else
                        proxy.Credentials = new NetworkCredential(m_ProxyUser, m_ProxyPassword, m_ProxyDomain);
                    client.Proxy = proxy;
                    Log("Using Credential [" + m_ProxyUser + "] for download");

                }
                Uri uri = new Uri(url + '/' + filename);

                // Handlers are added to the fresh client from this call, so they do not accumulate
                // across calls.
                if (AsyncCompletedHandler != null) client.DownloadFileCompleted += AsyncCompletedHandler; ;
                if (DownloadProgressChangedEvent != null) client.DownloadProgressChanged += DownloadProgressChangedEvent;
                // Returns at once; the file at localLocation is complete only when the completion
                // handler runs, and transfer errors arrive there in the event's Error rather than
                // as an exception here.
                client.DownloadFileAsync(uri, localLocation);
                Status = true;

            }
            catch (WebException e)
            {
                Log(e.Message);
            }
            catch (NotSupportedException e)
            {
                Log(e.Message);
            }
            catch (UriFormatException e)
            {
                Log(e.Message);
            }
            return Status;

        }

        /// <summary>
        /// Blocking form of HttpDownload: it downloads url + '/' + filename to localLocation and
        /// returns true only after the file has been written. certValidate chooses between checking
        /// the server certificate and accepting any, applied to this client only through
        /// CertWebClient. The client is disposed after both success and the caught failures.
        /// </summary>
        public bool HttpSyncDownload(string url, string filename, string localLocation, bool certValidate = false)
        {
            bool Status = false;
            CertWebClient client = null;
            try
            {
                Log("Call HttpDownload " + url + " file " + filename);

                HttpWebRequest myReq = (HttpWebRequest)WebRequest.Create("http://www.microsoft.com");
                m_FileName = filename;
                client = new CertWebClient();
                // Same proxy choice as HttpDownload, applied to this call's own client.
                if ((m_ProxyUser == String.Empty) && (m_ProxyPassword == String.Empty) && (m_ProxyDomain == String.Empty))
                {
                    WebProxy proxy = WebProxy.GetDefaultProxy();
                    proxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                    client.Proxy = new WebProxy(proxy.Address, proxy.BypassProxyOnLocal, proxy.BypassList, proxy.Credentials);
                    Log("Using default settings for download");
                }
                else
                {
                    // Get the system current proxy
                    WebProxy proxy = WebProxy.GetDefaultProxy();
                    if (m_ProxyDomain == String.Empty)
                        proxy.Credentials = new NetworkCredential(m_ProxyUser, m_ProxyPassword);
                    else
                        proxy.Credentials = new NetworkCredential(m_ProxyUser, m_ProxyPassword, m_ProxyDomain);
                    client.Proxy = proxy;
                    Log("Using Credential [" + m_ProxyUser + "] for download");
                }
                Uri uri = new Uri(url + '/' + filename);
                // The certificate check goes on this client's requests only, but SecurityProtocol
                // is set process-wide in either branch, so later connections of the process use
                // the system default protocol set.
                if (certValidate)
                {
                    client.CertificateValidation = new RemoteCertificateValidationCallback(ValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                }
                else
                {
                    client.CertificateValidation = new RemoteCertificateValidationCallback(NoValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                }

                // Blocks until the file is written; HTTP error statuses throw WebException, which
                // is logged below and turns into false.
                client.DownloadFile(uri, localLocation);
                Status = true;
            }
            catch (WebException e)
            {
                Log(e.Message);
            }
            catch (NotSupportedException e)
            {
                Log(e.Message);
            }
            catch (UriFormatException e)
            {
                Log(e.Message);
            }
            if (client != null)
                client.Dispose();
            return Status;

        }

        /// <summary>
        /// Sends the local file named by filename to url with the PUT method after copying each
        /// header onto the client, and logs the response body. An empty user sends the process's
        /// default credentials to the server, otherwise user and password. Every exception is
        /// logged and gives false, and the client is disposed in all of those cases.
        /// </summary>
        public bool HttpSyncUpload(string url, string filename, Header[] headers, string user, string password, bool certValidate = false)
        {
            bool Status = false;
            CertWebClient uploadClient = null;
            try
            {


                uploadClient = new CertWebClient();
                // Reads user.Length, so a null user throws here and ends in the general catch as
                // false; a null headers array does the same at the loop.
                if (user.Length == 0)
                {
                    // DefaultCredentials are those of the security context the process runs under.
                    uploadClient.Credentials = CredentialCache.DefaultCredentials;
                }
                else
                {
                    uploadClient.Credentials = new System.Net.NetworkCredential(user, password);
                }

                // Proxy credentials are chosen independently of the server credentials set above.
                if ((m_ProxyUser == String.Empty) && (m_ProxyPassword == String.Empty) && (m_ProxyDomain == String.Empty))
                {
                    WebProxy proxy = WebProxy.GetDefaultProxy();
                    proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    uploadClient.Proxy = new WebProxy(proxy.Address, proxy.BypassProxyOnLocal, proxy.BypassList, proxy.Credentials);
                    Log("Using default settings for download");
                }
                else
                {
                    // Get the system current proxy
                    WebProxy proxy = WebProxy.GetDefaultProxy();
                    if (m_ProxyDomain == string.Empty)
                        proxy.Credentials = new NetworkCredential(m_ProxyUser, m_ProxyPassword);
                    else
                        proxy.Credentials = new NetworkCredential(m_ProxyUser, m_ProxyPassword, m_ProxyDomain);
                    uploadClient.Proxy = proxy;
                    Log("Using Credential [" + m_ProxyUser + "] for download");

                }
                if (certValidate)
                {
                    uploadClient.CertificateValidation = new RemoteCertificateValidationCallback(ValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                }
                else
                {
                    uploadClient.CertificateValidation = new RemoteCertificateValidationCallback(NoValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                }

                // Headers are set by name, so a later entry with the same name replaces an earlier
                // one: two entries named Authorization leave only the second.
                foreach (Header aHeader in headers)
                {
                    uploadClient.Headers[aHeader.Name] = aHeader.Value;
                }

                Uri uri = new Uri(url);
                // Blocks until the server answers; the reply bytes are decoded as ASCII only to be
                // logged.
                byte[] responseArray = uploadClient.UploadFile(uri, "PUT", filename);
                String responseStr = System.Text.Encoding.ASCII.GetString(responseArray);
                Log("Upload of URL[" + url + "]");
                Log("Upload of Log File[" + filename + "] Status=[" + responseStr + "]");
                Status = true;
            }
            catch (ArgumentNullException argEx)
            {
                Log(argEx.ToString());
            }
            catch (WebException webEx)
            {
                Log(webEx.ToString());
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
            }
            if (uploadClient != null)
                uploadClient.Dispose();
            return Status;


        }
        /// <summary>
        /// Same upload as the overload above, without extra headers and with one log line fewer.
        /// </summary>
        public bool HttpSyncUpload(string url, string filename, string user, string password, bool certValidate = false)
        {
            bool Status = false;

            CertWebClient uploadClient = null;
            try
            {


                uploadClient = new CertWebClient();
                // As in the other overload, a null user throws here and is reported as false by
                // the general catch.
                if (user.Length == 0)
                {
                    uploadClient.Credentials = CredentialCache.DefaultCredentials;
                }
                else
                {
                    uploadClient.Credentials = new System.Net.NetworkCredential(user, password);
                }

                if ((m_ProxyUser == String.Empty) && (m_ProxyPassword == String.Empty) && (m_ProxyDomain == String.Empty))
                {
                    WebProxy proxy = WebProxy.GetDefaultProxy();
                    proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    uploadClient.Proxy = new WebProxy(proxy.Address, proxy.BypassProxyOnLocal, proxy.BypassList, proxy.Credentials);
                    Log("Using default settings for download");
                }
                else
                {
                    // Get the system current proxy
                    WebProxy proxy = WebProxy.GetDefaultProxy();
                    if (m_ProxyDomain == string.Empty)
                        proxy.Credentials = new NetworkCredential(m_ProxyUser, m_ProxyPassword);
                    else
                        proxy.Credentials = new NetworkCredential(m_ProxyUser, m_ProxyPassword, m_ProxyDomain);
                    uploadClient.Proxy = proxy;
                    Log("Using Credential [" + m_ProxyUser + "] for download");

                }
                if (certValidate)
                {
                    uploadClient.CertificateValidation = new RemoteCertificateValidationCallback(ValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                }
                else
                {
                    uploadClient.CertificateValidation = new RemoteCertificateValidationCallback(NoValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                }

                // The URL is used as given; unlike the downloads, no file name is appended to it.
                Uri uri = new Uri(url);
                byte[] responseArray = uploadClient.UploadFile(uri, "PUT", filename);
                String responseStr = System.Text.Encoding.ASCII.GetString(responseArray);
                Log("Upload of Log File[" + filename + "] Status=[" + responseStr + "]");
                Status = true;
            }
            catch (ArgumentNullException argEx)
            {
                Log(argEx.ToString());
            }
            catch (WebException webEx)
            {
                Log(webEx.ToString());
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
            }
            if (uploadClient != null)
                uploadClient.Dispose();
            return Status;


        }

        /// <summary>
        /// Starts a PUT upload of filename on the caller-assigned UploadClient and returns true
        /// once the upload has been started. If UploadClient is null its first use throws, which
        /// the general catch logs and turns into false.
        /// </summary>
        public bool HttpAsyncUpload(string url, string filename, Header[] headers, string user, string password, bool certValidate = false)
        {
            bool Status = true;

            try
            {

                
                if (user.Length == 0)
                {
                    UploadClient.Credentials = CredentialCache.DefaultCredentials;
                }
                else
                {
                    UploadClient.Credentials = new System.Net.NetworkCredential(user, password);
                }

                if ((m_ProxyUser == String.Empty) && (m_ProxyPassword == String.Empty) && (m_ProxyDomain == String.Empty))
                {
                    WebProxy proxy = WebProxy.GetDefaultProxy();
                    proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    UploadClient.Proxy = new WebProxy(proxy.Address, proxy.BypassProxyOnLocal, proxy.BypassList, proxy.Credentials);
                    Log("[HttpAsyncUpload]-Using default settings for download");
                }
                else
                {
                    // Get the system current proxy
                    WebProxy proxy = WebProxy.GetDefaultProxy();
                    if (m_ProxyDomain == string.Empty)
                        proxy.Credentials = new NetworkCredential(m_ProxyUser, m_ProxyPassword);
                    else
                        proxy.Credentials = new NetworkCredential(m_ProxyUser, m_ProxyPassword, m_ProxyDomain);
                    UploadClient.Proxy = proxy;
                    Log("[HttpAsyncUpload]-Using Credential [" + m_ProxyUser + "] for download");

                }
                // The check is stored in m_CertCallback first and attached below only when
                // UploadClient is a CertWebClient; a plain WebClient keeps the process-wide
                // certificate behavior.
                if (certValidate)
                {
                    m_CertCallback = new RemoteCertificateValidationCallback(ValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                }
                else
                {
                    m_CertCallback = new RemoteCertificateValidationCallback(NoValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                }

                // Header entries overwrite by name, as in HttpSyncUpload.
                foreach (Header aHeader in headers)
                {
                    UploadClient.Headers[aHeader.Name] = aHeader.Value;
                }

                Uri uri = new Uri(url);
                if (UploadClient is CertWebClient)
                    ((CertWebClient)UploadClient).CertificateValidation = m_CertCallback;
                // Returns before the transfer ends, so errors of the transfer itself do not reach
                // the catch blocks here.
                UploadClient.UploadFileAsync(uri, "PUT", filename);
                Log("[HttpAsyncUpload]-Uploading of Log File[" + filename + "] Url=[" + url + "]");
                Status = true;
            }
            catch (ArgumentNullException argEx)
            {
                Log("[HttpAsyncUpload]Exception =" + argEx.ToString());
                Status = false;
            }
            catch (WebException webEx)
            {
                Log("[HttpAsyncUpload]Exception = " + webEx.ToString());
                Status = false;
            }
            catch (Exception ex)
            {
                Log("[HttpAsyncUpload]Exception =" + ex.ToString());
                Status = false;
            }
            if (UploadClient != null)
                UploadClient.Dispose();
            return Status;


        }
        /// <summary>
        /// Replaces the process-wide WebRequest.DefaultWebProxy with a copy of the system proxy
        /// carrying the logged-on user's network credentials, but only when a proxy address is
        /// configured; otherwise the default stays as it was.
        /// </summary>
        private static void SetProxy()
        {
            WebProxy proxy = WebProxy.GetDefaultProxy();
            if (proxy.Address != null)
            {
                proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                WebRequest.DefaultWebProxy = new WebProxy(proxy.Address, proxy.BypassProxyOnLocal, proxy.BypassList, proxy.Credentials);
            }

        }

        /// <summary>
        /// Performs a GET on url and returns the body as text, or the exception message in its
        /// place for the caught error types, so a caller cannot tell an error from a body by the
        /// return type. A malformed url throws UriFormatException before the try and reaches the
        /// caller.
        /// </summary>
        public string HTTPSRequest(string url, bool certValidate)
        {
            string result = string.Empty;
            Uri address = new Uri(url);
            try
            {
                if (certValidate)
                {
                    m_CertCallback = new RemoteCertificateValidationCallback(ValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                }
                else
                {
                    m_CertCallback = new RemoteCertificateValidationCallback(NoValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                }
                // CertWebClient puts the chosen check on this request only; the using blocks close
                // the stream and client even when reading fails.
                using (WebClient client = new CertWebClient { CertificateValidation = m_CertCallback })
                {
                    // StreamReader decodes as UTF-8 unless the body starts with a byte order mark,
                    // whatever charset the server declares.
                    using (StreamReader sr = new StreamReader(client.OpenRead(address)))
                    {
                        result = sr.ReadToEnd();
                    }

                }
                address = null;
            }
            catch (ArgumentNullException e)
            {
                result = e.Message;
                Log(e.Message);
            }
            catch (WebException e)
            {
                result = e.Message;
                Log(e.Message);
            }
            catch (NotSupportedException e)
            {
                result = e.Message;
                Log(e.Message);
            }
            address = null;

            return result;
        }
        /// <summary>
        /// Sends a GET with user, password and domain as server credentials and reads the whole
        /// body; the method returns nothing and only logs the caught errors. A malformed url throws
        /// UriFormatException, which none of the catches handle.
        /// </summary>
        public void HTTPSRequest(string url, bool certValidate, string user, string password, string domain)
        {
            try
            {
                Uri address = new Uri(url);

                if (certValidate)
                {
                    m_CertCallback = new RemoteCertificateValidationCallback(ValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                }
                else
                {
                    m_CertCallback = new RemoteCertificateValidationCallback(NoValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                }
                using (WebClient client = new CertWebClient { CertificateValidation = m_CertCallback })
                {
                    client.Credentials = new NetworkCredential(user, password, domain);
                    Stream data = client.OpenRead(address);
                    string result = string.Empty;
                    using (StreamReader aReader = new StreamReader(data))
                    {
                        string s = aReader.ReadToEnd();

                    }

                }
            }
            catch (ArgumentNullException e)
            {
                Log(e.Message);
            }
            catch (WebException e)
            {
                Log(e.Message);
            }
            catch (NotSupportedException e)
            {
                Log(e.Message);
            }
        }
        /// <summary>
        /// Accepts the certificate only when the platform reported no policy errors; any error,
        /// such as a name mismatch or an untrusted chain, is logged with the certificate subject
        /// and refuses the connection, which the request then reports as a WebException.
        /// </summary>
        public bool ValidateRemoteCertificate(object sender, X509Certificate cert, X509Chain chain,
                                       System.Net.Security.SslPolicyErrors error)
        {
            if (error == SslPolicyErrors.None)
            {
                return true;
            }

            Log("X509Certificate [" + cert.Subject + "] Policy Error: '" + error.ToString() + "'");

            return false;
        }
        /// <summary>
        /// Accepts every certificate whatever errors were found, so the connection goes ahead with
        /// any server certificate; picked when certValidate is false.
        /// </summary>
        public bool NoValidateRemoteCertificate(object sender, X509Certificate cert, X509Chain chain,
                               System.Net.Security.SslPolicyErrors error)
        {
            return true;
        }

        /// <summary>
        /// Posts msg as form data and returns true only when the whole response body is exactly OK;
        /// any other body, such as 'ok' or 'OK' followed by a newline, gives false.
        /// </summary>
        public bool HTTPSendDataString(string url, bool certValidate, string msg, string user = "", string password = "", string domain = "")
        {
            bool Status = false;

            try
            {
                if (certValidate)
                {
                    m_CertCallback = new RemoteCertificateValidationCallback(ValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                }
                else
                {
                    m_CertCallback = new RemoteCertificateValidationCallback(NoValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                }
                WebClient client = new CertWebClient { CertificateValidation = m_CertCallback };
                // Encoded as ASCII, so each character outside ASCII is sent as '?'.
                byte[] data = Encoding.ASCII.GetBytes(msg);
                client.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                // UploadData without a method argument sends POST.
                byte[] responseArray = client.UploadData(url, data);
                if (Encoding.ASCII.GetString(responseArray).CompareTo("OK") == 0)
                    Status = true;
            }
            catch (WebException webEx)
            {
                Log(webEx.Message);
            }
            catch (ArgumentNullException argEx)
            {
                Log(argEx.Message);
            }
            return Status;
        }


        /// <summary>
        /// Sends paramName[i]=UrlEncode(paramVal[i]) pairs joined by '&amp;' as a form body with
        /// RequestType, POST by default, and returns the response body or the message of a caught
        /// exception. paramVal must be at least as long as paramName; a shorter one throws
        /// IndexOutOfRangeException, which is not caught, and extra values are ignored.
        /// </summary>
        public string HttpRESTNameValuePairPost(string url, string[] paramName, string[] paramVal, bool certValidate = false, string RequestType = "POST")
        {

            string strRsp = null;
            try
            {
                if (certValidate)
                {
                    m_CertCallback = new RemoteCertificateValidationCallback(ValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                }
                else
                {
                    m_CertCallback = new RemoteCertificateValidationCallback(NoValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                }

                // The check is set on this request directly, so it applies to this request in
                // place of any process-wide callback.
                HttpWebRequest req = WebRequest.Create(new Uri(url)) as HttpWebRequest;
                req.ServerCertificateValidationCallback = m_CertCallback;
                req.Method = RequestType;
                req.ContentType = "application/x-www-form-urlencoded";
                StringBuilder _params = new StringBuilder();

                // Names are appended as given and only values are URL-encoded: for a=1 and b='x y'
                // the builder holds 'a=1&b=x+y&' before the trailing '&' is cut.
                for (int i = 0; i < paramName.Length; i++)
                {
                    _params.Append(paramName[i]);
                    _params.Append("=");
                    _params.Append(HttpUtility.UrlEncode(paramVal[i]));
                    _params.Append("&");
                }

                // Removes the single trailing '&'; with no parameters the builder is empty and a
                // body of length zero is sent.
                if (_params.Length > 0 && _params[_params.Length - 1] == '&')
                    _params.Remove(_params.Length - 1, 1);

                byte[] requestBytes = Encoding.UTF8.GetBytes(_params.ToString());
                // ContentLength is the UTF-8 byte count, not the character count, and has to be
                // set before GetRequestStream.
                req.ContentLength = requestBytes.Length;

                using (Stream requestStream = req.GetRequestStream())
                    requestStream.Write(requestBytes, 0, requestBytes.Length);

                // GetResponse throws WebException for HTTP error statuses, so an error reply
                // yields the exception message rather than the server's body.
                using (HttpWebResponse response = req.GetResponse() as HttpWebResponse)
                    strRsp = (new StreamReader(response.GetResponseStream())).ReadToEnd();


            }
            catch (ArgumentNullException argEx)
            {
                strRsp = argEx.Message;
                Log(argEx.Message);
            }
            catch (WebException webEx)
            {
                strRsp = webEx.Message;
                Log(webEx.Message);
            }
            catch (NotSupportedException notEx)
            {
                strRsp = notEx.Message;
                Log(notEx.Message);
            }
            return strRsp;

        }
        /// <summary>
        /// Sends dataStr with the given method and returns the response body, or the message of a
        /// caught exception; for GET it ignores dataStr and reads url through CertWebClient.
        /// certValidate is fixed to true, so every call checks the server certificate with
        /// ValidateRemoteCertificate.
        /// </summary>
        public string HttpRESTDataString(string url, string dataStr, string RequestType = "POST")
        {
            bool certValidate = true;

            string strRsp = null;
            if (certValidate)
            {
                m_CertCallback = new RemoteCertificateValidationCallback(ValidateRemoteCertificate);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
            }
            else
            {
                m_CertCallback = new RemoteCertificateValidationCallback(NoValidateRemoteCertificate);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
            }
            // Only the exact string GET takes this path; other casings go to the body-sending path
            // below.
            if (RequestType.CompareTo("GET") == 0)
            {
                string retVal = string.Empty;
                try
                {

                    Uri address = new Uri(url);

                    if (certValidate)
                    {
                        m_CertCallback = new RemoteCertificateValidationCallback(ValidateRemoteCertificate);
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                    }
                    else
                    {
                        m_CertCallback = new RemoteCertificateValidationCallback(NoValidateRemoteCertificate);
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                    }
                    using (WebClient client = new CertWebClient { CertificateValidation = m_CertCallback })
                    {

                        using (StreamReader sr = new StreamReader(client.OpenRead(address)))
                        {
                            retVal = sr.ReadToEnd();
                        }

                    }
                }
                catch (ArgumentNullException argEx)
                {
                    retVal = argEx.Message;
                    Log(argEx.Message);
                }
                catch (WebException webEx)
                {
                    retVal = webEx.Message;
                    Log(webEx.Message);
                }
                catch (NotSupportedException notEx)
                {
                    retVal = notEx.Message;
                    Log(notEx.Message);
                }
                return retVal;
            }


            // Non-GET path: dataStr is sent UTF-8 encoded as a form body as it stands, so the
            // caller must form-encode it; an empty string sends a body of length zero.
            try
            {
                HttpWebRequest req = WebRequest.Create(new Uri(url)) as HttpWebRequest;
                req.ServerCertificateValidationCallback = m_CertCallback;
                req.Method = RequestType;
                req.ContentType = "application/x-www-form-urlencoded";

                byte[] requestBytes = Encoding.UTF8.GetBytes(dataStr);
                req.ContentLength = requestBytes.Length;

                using (Stream requestStream = req.GetRequestStream())
                    requestStream.Write(requestBytes, 0, requestBytes.Length);

                // As in HttpRESTNameValuePairPost, an HTTP error status comes back as the
                // exception message.
                using (HttpWebResponse response = req.GetResponse() as HttpWebResponse)
                    strRsp = (new StreamReader(response.GetResponseStream())).ReadToEnd();


            }
            catch (ArgumentNullException argEx)
            {
                strRsp = argEx.Message;
                Log(argEx.Message);
            }
            catch (WebException webEx)
            {
                strRsp = webEx.Message;
                Log(webEx.Message);
            }
            catch (NotSupportedException notEx)
            {
                strRsp = notEx.Message;
                Log(notEx.Message);
            }
            return strRsp;

        }
        public string HttpRESTPostDataString(string url, string dataStr)
        {
            // RESTEventType supplies the method name that HttpRESTDataString sends.
            return this.HttpRESTDataString(url, dataStr, RESTEventType.POST);
        }
        public string HttpRESTPutDataString(string url, string dataStr)
        {
            return this.HttpRESTDataString(url, dataStr, RESTEventType.PUT);
        }
        public string HttpRESTGetDataString(string url)
        {
            // Passes an empty body, which HttpRESTDataString's GET path ignores.
            return this.HttpRESTDataString(url, "", RESTEventType.GET);
        }
        public string HttpRESTDeleteDataString(string url, string dataStr)
        {
            // DELETE takes the body-sending path, so dataStr goes out as a form body.
            return this.HttpRESTDataString(url, dataStr, RESTEventType.DELETE);
        }



    }

    /// <summary>
    /// A WebClient whose requests check the server certificate with CertificateValidation,
    /// so the check asked for one transfer leaves other connections of the process as they are.
    /// </summary>
    public class CertWebClient : WebClient
    {
        /// <summary>
        /// Assigned to each HttpWebRequest this client creates; null leaves a request without its
        /// own callback.
        /// </summary>
        public RemoteCertificateValidationCallback CertificateValidation;

        /// <summary>
        /// WebClient calls this for every request, so the callback set on this instance applies to
        /// each upload, download or read done through it; requests that are not HttpWebRequest are
        /// returned unchanged.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            if (request is HttpWebRequest)
                ((HttpWebRequest)request).ServerCertificateValidationCallback = CertificateValidation;
            return request;
        }
    }

    /// <summary>
    /// Method names held in public static fields rather than constants, so assigning one changes
    /// the method that every helper reading it sends.
    /// </summary>
    public class RESTEventType
    {
        public static string POST = "POST";
        public static string PUT = "PUT";
        public static string GET = "GET";
        public static string DELETE = "DELETE";
    }
}
