/*
 * Downloads files over HTTP (asynchronously or blocking), uploads a file with a blocking PUT, and
 * sends text requests that return the response body. Each operation builds a new CertWebClient or
 * HttpWebRequest and gives it one of the two certificate callbacks defined here. Every operation
 * except HttpDownload also sets the process-wide ServicePointManager.SecurityProtocol to TLS 1.0,
 * 1.1 and 1.2. The download and upload methods share one proxy rule, driven by ProxyUser,
 * ProxyPassword and ProxyDomain, so those must be set before the call. Caught failures are logged
 * through Log and come back as false or as the exception message in place of a response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Web;

namespace Crestron.Net.Utils.Http.Client
{
    /// <summary>
    /// Holds the proxy credentials and the download progress state that persist between calls on
    /// one instance; each transfer method otherwise works on its own client object.
    /// </summary>
    public class HTTPClient
    {
        string m_Proxy = string.Empty;
        string m_ProxyUser = string.Empty;
        string m_ProxyPassword = string.Empty;
        string m_ProxyDomain = string.Empty;
        /// <summary>
        /// Overwritten by each text-request method just before it builds its client, so it only
        /// holds the choice made by the most recent call.
        /// </summary>
        RemoteCertificateValidationCallback m_CertCallback;

        #region Static Vars
        /// <summary>
        /// Progress counters filled by DownloadProgressChanged while holding m_objSync, so each
        /// getter below returns a value written as a whole.
        /// </summary>
        long m_TotalBytes;
        long m_BytesReceived;
        long m_Percent;
        object m_objSync = new object();

        public long TotalBytes
        {
            get
            {
                // Reading under the same lock as DownloadProgressChanged means a read never
                // happens while a progress update is in the middle of being written.
                lock (m_objSync)
                {
                    return m_TotalBytes;
                }
            }
            set
            {
                m_TotalBytes = value;
            }
        }


        public long BytesReceived
        {
            get
            {
                lock (m_objSync)
                {
                    return m_BytesReceived;
                }
            }
            set
            {
                m_BytesReceived = value;
            }
        }

        public long Percent
        {
            get
            {
                lock (m_objSync)
                {
                    return m_Percent;
                }
            }
            set
            {
                m_Percent = value;
            }
        }


        /// <summary>
        /// Set by both download methods to the filename argument before the request starts, so it
        /// names the file of the latest download attempt even when that attempt fails.
        /// </summary>
        string m_FileName;
        public string FileName
        {
            get
            {
                return m_FileName;
            }
            set
            {
                m_FileName = value;
            }
        }


        /// <summary>
        /// Replaced by every HttpDownload call, so webClient returns the client of the most recent
        /// asynchronous download, or null before the first one.
        /// </summary>
        CertWebClient client = null;
        public WebClient webClient
        {
            get
            {
                return client;
            }
        }


        public string ProxyUser
        {
            get
            {
                return m_ProxyUser;
            }
            set
            {
                m_ProxyUser = value;
            }
        }

        public string ProxyPassword
        {
            get
            {
                return m_ProxyPassword;
            }
            set
            {
                m_ProxyPassword = value;
            }
        }
        public string ProxyDomain
        {
            get
            {
                return m_ProxyDomain;
            }
            set
            {
                m_ProxyDomain = value;
            }
        }
        #endregion

        #region Log
        /// <summary>
        /// Every failure in this class is reported only through this call, because the methods
        /// return false or a message string instead of throwing.
        /// </summary>
        protected void Log(string msg)
        {
            DbgTrace.TraceAlways(msg, new object[0]);
        }
        #endregion

        #region Download file

        private void DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            Log("File downloaded");
        }

        /// <summary>
        /// Copies the event's totals into the shared counters in one locked block, so TotalBytes,
        /// BytesReceived and Percent come from the same event. For example, 512 of 2048 bytes is
        /// stored with Percent 25.
        /// </summary>
        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            lock (m_objSync)
            {
                m_TotalBytes = e.TotalBytesToReceive;
                BytesReceived = e.BytesReceived;
                m_Percent = e.ProgressPercentage;
                Log("Download progress: bytes  " + e.BytesReceived + " of " + e.TotalBytesToReceive + "[" + e.ProgressPercentage + "%]");
            }
        }


        /// <summary>
        /// Starts the download and returns right away, so true means only that the transfer began
        /// without a synchronous exception. Completion and errors arrive later through
        /// AsyncCompletedHandler. This method always uses ValidateRemoteCertificate and leaves
        /// SecurityProtocol unchanged.
        /// </summary>
        public bool HttpDownload(string url, string filename, string localLocation, System.ComponentModel.AsyncCompletedEventHandler AsyncCompletedHandler, DownloadProgressChangedEventHandler DownloadProgressChangedEvent)
        {
            bool bRet = false;

            try
            {
                Log("Call HttpDownload " + url + " file " + filename);

                m_FileName = filename;
                client = new CertWebClient();

                // Only when all three proxy fields are empty does the client get the system
                // default proxy with the default network credentials; if any one is set, the
                // fields supply the proxy credentials.
                if (m_ProxyUser == string.Empty &&
                    m_ProxyPassword == string.Empty &&
                    m_ProxyDomain == string.Empty)
                {
                    // The default proxy is copied into a new WebProxy that carries the same
                    // address and bypass settings, plus the credentials just placed on it.
                    WebProxy oldProxy = WebProxy.GetDefaultProxy();
                    oldProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    client.Proxy = new WebProxy(oldProxy.Address, oldProxy.BypassProxyOnLocal, oldProxy.BypassList, oldProxy.Credentials);
                    Log("Using default settings for download");
                }
                else
                {
                    WebProxy wp1 = WebProxy.GetDefaultProxy();
                    // An empty ProxyDomain uses the two-argument NetworkCredential, so no empty
                    // domain is sent with the user name.
                    if( m_ProxyDomain == string.Empty )
                        wp1.Credentials = new NetworkCredential(m_ProxyUser, m_ProxyPassword);
                    else
                        wp1.Credentials = new NetworkCredential(m_ProxyUser, m_ProxyPassword, m_ProxyDomain);
                    client.Proxy = wp1;
                    Log("Using Credential [" + m_ProxyUser + "] for download");
                }

                Uri u = new Uri(url + "/" + filename);

                //set up the webrequest certificate check
                client.CertificateValidation = new RemoteCertificateValidationCallback(ValidateRemoteCertificate);


                // Handlers are attached before DownloadFileAsync starts the transfer, so no
                // completion or progress event fires before the caller is subscribed.
                if (AsyncCompletedHandler != null)
                    client.DownloadFileCompleted += AsyncCompletedHandler;
                if (DownloadProgressChangedEvent != null)
                    client.DownloadProgressChanged += DownloadProgressChangedEvent;
                client.DownloadFileAsync(u, localLocation);
                bRet = true;
            }
            catch (System.Net.WebException ex)
            {
                Log(ex.Message);
            }
            catch (System.NotSupportedException ex)
            {
                Log(ex.Message);
            }
            catch (System.UriFormatException ex)
            {
                Log(ex.Message);
            }
            return bRet;
        }
        #endregion


        #region Blocking Download
        /// <summary>
        /// Blocks until the file is written to localLocation, then disposes the client. It returns
        /// true only if DownloadFile finished without one of the three caught exception types.
        /// Exception types other than those three propagate to the caller.
        /// </summary>
        public bool HttpSyncDownload(string url, string filename, string localLocation, bool certValidate = false )
        {
            bool bRet = false;
            CertWebClient req = null;
            try
            {
                Log("Call HttpDownload " + url + " file " + filename);

                m_FileName = filename;
                
                req = new CertWebClient();

                // Same proxy choice as in HttpDownload: default proxy and default credentials when
                // all three proxy fields are empty, otherwise the stored credentials.
                if (m_ProxyUser == string.Empty &&
                    m_ProxyPassword == string.Empty &&
                    m_ProxyDomain == string.Empty)
                {
                    WebProxy oldProxy = WebProxy.GetDefaultProxy();
                    oldProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    req.Proxy = new WebProxy(oldProxy.Address, oldProxy.BypassProxyOnLocal, oldProxy.BypassList, oldProxy.Credentials);
                    Log("Using default settings for download");
                }
                else
                {
                    WebProxy wp1 = WebProxy.GetDefaultProxy();
                    if (m_ProxyDomain == string.Empty)
                        wp1.Credentials = new NetworkCredential(m_ProxyUser, m_ProxyPassword);
                    else
                        wp1.Credentials = new NetworkCredential(m_ProxyUser, m_ProxyPassword, m_ProxyDomain);
                    req.Proxy = wp1;
                    Log("Using Credential [" + m_ProxyUser + "] for download");
                }

                Uri u = new Uri(url + "/" + filename);

                //set up the websrequest global parameters
                if (certValidate)
                {
                    req.CertificateValidation = new RemoteCertificateValidationCallback(ValidateRemoteCertificate);
                    // SecurityProtocol is static on ServicePointManager, so this assignment
                    // applies to every later connection in the process, not only to this client.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                }
                else
                {
                    req.CertificateValidation = new RemoteCertificateValidationCallback(NoValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                }

                // Blocks the calling thread for the whole transfer.
                req.DownloadFile( u, localLocation );
                bRet = true;
            }
            catch (System.Net.WebException ex)
            {
                Log(ex.Message);
            }
            catch (System.NotSupportedException ex)
            {
                Log(ex.Message);
            }
            catch (System.UriFormatException ex)
            {
                Log(ex.Message);
            }

            if( req != null )
                req.Dispose();
            return bRet;
        }

        #endregion


        #region Blocking Upload
        /// <summary>
        /// Sends the local file named by filename to url with a PUT and returns true if no
        /// exception occurred. The final catch takes every exception type, so this method never
        /// throws.
        /// </summary>
        public bool HttpSyncUpload(string url, string filename, string user, string password, bool certValidate = false)
        {
            bool bRet = false;
            CertWebClient req = null;
            try
            {
                req = new CertWebClient();

                // An empty user sends the process's default credentials instead. A null user
                // throws here, which the final catch turns into a false result.
                if (user.Length == 0)
                    req.Credentials = CredentialCache.DefaultCredentials;
                else
                    req.Credentials = new NetworkCredential(user, password);


                // The proxy is chosen by the same rule as in the download methods, independently
                // of the user and password used for the server itself.
                if (m_ProxyUser == string.Empty &&
                    m_ProxyPassword == string.Empty &&
                    m_ProxyDomain == string.Empty)
                {
                    WebProxy oldProxy = WebProxy.GetDefaultProxy();
                    oldProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    req.Proxy = new WebProxy(oldProxy.Address, oldProxy.BypassProxyOnLocal, oldProxy.BypassList, oldProxy.Credentials);
                    Log("Using default settings for download");
                }
                else
                {
                    WebProxy wp1 = WebProxy.GetDefaultProxy();
                    if (m_ProxyDomain == string.Empty)
                        wp1.Credentials = new NetworkCredential(m_ProxyUser, m_ProxyPassword);
                    else
                        wp1.Credentials = new NetworkCredential(m_ProxyUser, m_ProxyPassword, m_ProxyDomain);
                    req.Proxy = wp1;
                    Log("Using Credential [" + m_ProxyUser + "] for download");
                }

                //set up the websrequest global parameters
                if (certValidate)
                {
                    req.CertificateValidation = new RemoteCertificateValidationCallback(ValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                }
                else
                {
                    req.CertificateValidation = new RemoteCertificateValidationCallback(NoValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                }

                Uri u = new Uri(url);
                // UploadFile reads the local file at filename and sends its contents as the body
                // of the PUT request to u.
                req.UploadFile(u, "PUT", filename);
                bRet = true;
            }
            catch (ArgumentNullException e)
            {
                Log(e.Message);
            }
            catch (System.Net.WebException ex)
            {
                Log(ex.Message);
            }
            catch (Exception ex)
            {
                Log(ex.Message);
            }

            if (req != null)
                req.Dispose();
            return bRet;
        }

        #endregion


        #region NonGenerics

        /// <summary>
        /// Sets the process-wide WebRequest.DefaultWebProxy from the system proxy, but only when
        /// that proxy has an address. Otherwise the existing default is left in place.
        /// </summary>
        private static void SetProxy()
        {
            WebProxy oldProxy = WebProxy.GetDefaultProxy();
            if (oldProxy.Address != null)
            {
                oldProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                WebRequest.DefaultWebProxy = new WebProxy(oldProxy.Address, oldProxy.BypassProxyOnLocal, oldProxy.BypassList, oldProxy.Credentials);
            }
        }

        /// <summary>
        /// Returns the response body of a GET to url. On a caught exception it returns that
        /// exception's message instead, so the caller cannot tell the two apart by type.
        /// </summary>
        public string HTTPSRequest(string url, bool certValidate)
        {
            string ret = string.Empty;

            // Built before the try, so a null or malformed url throws to the caller instead of
            // being turned into a returned message.
            Uri u = new Uri(url);
            
            try 
	        {
                if (certValidate)
                {
                    m_CertCallback = new RemoteCertificateValidationCallback(ValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                }
                else
                {
                    m_CertCallback = new RemoteCertificateValidationCallback(NoValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                }

                // The three nested usings dispose the reader, the stream and the client in reverse
                // order once the body is read.
                using (WebClient client = new CertWebClient { CertificateValidation = m_CertCallback })
                using (Stream strm = client.OpenRead(u))
                using (StreamReader reader = new StreamReader(strm))
                {
                    ret = reader.ReadToEnd();
                }
                u = null;
	        }
            catch (ArgumentNullException e)
            {
                ret = e.Message;
                Log(e.Message);
            }
            catch (System.Net.WebException ex)
            {
                ret = ex.Message;
                Log(ex.Message);
            }
            catch (System.NotSupportedException ex)
            {
                ret = ex.Message;
                Log(ex.Message);
            }

            u = null;
            return ret;
        }

        /// <summary>
        /// Sends an authenticated GET and reads the whole response body, which is then discarded.
        /// Success and failure are visible only in the log.
        /// </summary>
        public void HTTPSRequest(string url, bool certValidate, string user, string password, string domain )
        {
            try
            {
                Uri u = new Uri(url);

                if (certValidate)
                {
                    m_CertCallback = new RemoteCertificateValidationCallback(ValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                }
                else
                {
                    m_CertCallback = new RemoteCertificateValidationCallback(NoValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                }

                using (WebClient client = new CertWebClient { CertificateValidation = m_CertCallback })
                {
                    // The user, password and domain are used as server credentials on this client
                    // only; no proxy is configured here.
                    client.Credentials = new NetworkCredential(user, password, domain);
                    Stream strm = client.OpenRead(u);
                    string str = string.Empty;

                    using (StreamReader reader = new StreamReader(strm))
                    {
                        reader.ReadToEnd();
                    }
                }

            }
            catch (ArgumentNullException e)
            {
                Log(e.Message);
            }
            catch (System.Net.WebException ex)
            {
                Log(ex.Message);
            }
            catch (System.NotSupportedException ex)
            {
                Log(ex.Message);
            }
        }

        /// <summary>
        /// Accepts the certificate only when the TLS policy check found no errors. Otherwise it
        /// logs the certificate subject and the error flags, then rejects it.
        /// </summary>
        public bool ValidateRemoteCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
        {            
            if (error == SslPolicyErrors.None)
                return true;

            Log("X509Certificate [" + cert.Subject + "] Policy Error: '" + error.ToString() + "'");

            return false;
        }

        /// <summary>
        /// Returns the same result as ValidateRemoteCertificate for every input, but logs nothing.
        /// </summary>
        public bool NoValidateRemoteCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
        {
            return error == SslPolicyErrors.None;
        }

        /// <summary>
        /// Posts msg as a form-encoded body and returns true only when the response text is exactly
        /// "OK". Any other reply, including an empty one, gives false.
        /// </summary>
        public bool HTTPSendDataString( string url, bool certValidate, string msg, string user = "", string password = "", string domain = "" )
        {
            bool bRet = false;
            try
            {
                if (certValidate)
                {
                    m_CertCallback = new RemoteCertificateValidationCallback(ValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                }
                else
                {
                    m_CertCallback = new RemoteCertificateValidationCallback(NoValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                }

                //client
                WebClient wCli = new CertWebClient { CertificateValidation = m_CertCallback };


                // Encoding.ASCII turns every character outside 7-bit ASCII into '?', so msg should
                // already be URL-encoded ASCII.
                byte[] bytes = System.Text.Encoding.ASCII.GetBytes(msg);
                wCli.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                byte[] response = wCli.UploadData(url, bytes);

                string strRes = System.Text.Encoding.ASCII.GetString(response);

                // CompareTo returns 0 only for an equal string, so "ok" or "OK\n" both give false.
                if (strRes.CompareTo("OK") == 0)
                    bRet = true;
            }
            catch (System.Net.WebException ex)
            {
                Log(ex.Message);
            }
            catch (ArgumentNullException e)
            {
                Log(e.Message);
            }


            return bRet;
        }
        #endregion

        #region HTTP REST
        /// <summary>
        /// Sends the paired names and values as a form-encoded body using RequestType as the HTTP
        /// method. It returns the response body, or the exception message on a caught failure.
        /// paramVal must have at least as many entries as paramName.
        /// </summary>
        public string HttpRESTNameValuePairPost(string url, string[] paramName, string[] paramVal, bool certValidate = false, string RequestType = "POST")
        {
            string newString = null;
            
            try
            {
                if (certValidate)
                {
                    m_CertCallback = new RemoteCertificateValidationCallback(ValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                }
                else
                {
                    m_CertCallback = new RemoteCertificateValidationCallback(NoValidateRemoteCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                }


                HttpWebRequest req = WebRequest.Create(new Uri(url)) as HttpWebRequest;
                // The callback is set on this request alone, so the global ServicePointManager
                // callback is not changed.
                req.ServerCertificateValidationCallback = m_CertCallback;

                req.Method = RequestType;
                req.ContentType = "application/x-www-form-urlencoded";

                StringBuilder sBuilder = new StringBuilder();

                //form parameter
                int i;
                // Only values are URL-encoded; names go in as given. For example, names {"a","b"}
                // with values {"1","x y"} build "a=1&b=x+y&" before the trailing ampersand is
                // removed.
                for (i = 0; i < paramName.Length; i++)
                {
                    sBuilder.Append(paramName[i]);
                    sBuilder.Append("=");
                    sBuilder.Append(HttpUtility.UrlEncode(paramVal[i]));
                    sBuilder.Append("&");
                }
                // The trailing '&' exists only if at least one pair was appended, so empty arrays
                // leave an empty body with ContentLength 0.
                if (sBuilder.Length > 0 && sBuilder[sBuilder.Length - 1] == '&')
                    sBuilder.Remove(sBuilder.Length - 1, 1);

                byte[] data = System.Text.Encoding.UTF8.GetBytes(sBuilder.ToString());
                // ContentLength must be set before GetRequestStream, and it must equal the number
                // of bytes written or the request fails.
                req.ContentLength = data.Length;

                using (Stream stream = req.GetRequestStream())
                    stream.Write(data, 0, data.Length);

                // GetResponse throws WebException for error status codes, so an error reply comes
                // back as its message, not as its body.
                using (HttpWebResponse response = (req.GetResponse()) as HttpWebResponse)
                {
                    StreamReader reader = new StreamReader(response.GetResponseStream());
                    newString = reader.ReadToEnd();
                }
            }
            catch (ArgumentNullException e)
            {
                newString = e.Message;
                Log(e.Message);
            }
            catch (System.Net.WebException ex)
            {
                newString = ex.Message;
                Log(ex.Message);
            }
            catch (System.NotSupportedException ex)
            {
                newString = ex.Message;
                Log(ex.Message);
            }
            

            return newString;
        }


        /// <summary>
        /// Sends dataStr with the given method and returns the response body or a caught
        /// exception's message. certValidate is fixed to false, so requests always use
        /// NoValidateRemoteCertificate.
        /// </summary>
        public string HttpRESTDataString(string url, string dataStr, string RequestType = "POST")
        {
            bool certValidate = false;
            string newString = null;
            if (certValidate)
            {
                m_CertCallback = new RemoteCertificateValidationCallback(ValidateRemoteCertificate);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
            else
            {
                m_CertCallback = new RemoteCertificateValidationCallback(NoValidateRemoteCertificate);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }

            // The comparison is case-sensitive, so only "GET" takes this path, which reads the
            // response with OpenRead and ignores dataStr. "get" falls through to the body-writing
            // path.
            if (RequestType.CompareTo( "GET") == 0 )
            {
                string ret = string.Empty;
                try
                {
                    // Unlike HTTPSRequest, the Uri is built inside the try, so a null or malformed
                    // url is logged and returned as a message here.
                    Uri u = new Uri(url);

                    if (certValidate)
                    {
                        m_CertCallback = new RemoteCertificateValidationCallback(ValidateRemoteCertificate);
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    }
                    else
                    {
                        m_CertCallback = new RemoteCertificateValidationCallback(NoValidateRemoteCertificate);
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    }

                    using (WebClient client = new CertWebClient { CertificateValidation = m_CertCallback })
                    using (Stream strm = client.OpenRead(u))
                    using (StreamReader reader = new StreamReader(strm))
                    {
                        ret = reader.ReadToEnd();
                    }
                }
                catch (ArgumentNullException e)
                {
                    ret = e.Message;
                    Log(e.Message);
                }
                catch (System.Net.WebException ex)
                {
                    ret = ex.Message;
                    Log(ex.Message);
                }
                catch (System.NotSupportedException ex)
                {
                    ret = ex.Message;
                    Log(ex.Message);
                }

                return ret;
            }

            try
            {

                HttpWebRequest req = WebRequest.Create(new Uri(url)) as HttpWebRequest;
                req.ServerCertificateValidationCallback = m_CertCallback;

                req.Method = RequestType;
                req.ContentType = "application/x-www-form-urlencoded";

                // UTF-8 is used here, unlike the ASCII used by HTTPSendDataString, so non-ASCII
                // text is sent unchanged.
                byte[] data = System.Text.Encoding.UTF8.GetBytes(dataStr);
                req.ContentLength = data.Length;

                using (Stream stream = req.GetRequestStream())
                    stream.Write(data, 0, data.Length);

                using (HttpWebResponse response = (req.GetResponse()) as HttpWebResponse)
                {
                    StreamReader reader = new StreamReader(response.GetResponseStream());
                    newString = reader.ReadToEnd();
                }
            }
            catch (ArgumentNullException e)
            {
                newString = e.Message;
                Log(e.Message);
            }
            catch (System.Net.WebException ex)
            {
                newString = ex.Message;
                Log(ex.Message);
            }
            catch (System.NotSupportedException ex)
            {
                newString = ex.Message;
                Log(ex.Message);
            }

            return newString;
        }


        public string HttpRESTPostDataString(string url, string dataStr)
        {
            // The RESTEventType fields hold the method names that HttpRESTDataString compares
            // against.
            return HttpRESTDataString(url, dataStr, RESTEventType.POST);
        }

        public string HttpRESTPutDataString(string url, string dataStr)
        {
            return HttpRESTDataString(url, dataStr, RESTEventType.PUT);
        }

        public string HttpRESTGetDataString(string url)
        {            
            // The empty data string is never sent, because the GET path does not write a body.
            return HttpRESTDataString(url, "", RESTEventType.GET);
        }

        public string HttpRESTDeleteDataString(string url, string dataStr)
        {
            return HttpRESTDataString(url, dataStr, RESTEventType.DELETE);
        }
        #endregion
    }


    /// <summary>
    /// A WebClient whose requests check the server certificate with CertificateValidation,
    /// so the check asked for one transfer leaves other connections of the process as they are.
    /// </summary>
    public class CertWebClient : WebClient
    {
        /// <summary>
        /// Assigned to each HttpWebRequest this client creates. If it is left null, the request
        /// uses the default certificate validation.
        /// </summary>
        public RemoteCertificateValidationCallback CertificateValidation;

        /// <summary>
        /// WebClient calls this for each request, so the callback is attached per request. Requests
        /// other than HttpWebRequest are returned without a callback.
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
    /// Named HTTP method strings passed as RequestType to HttpRESTDataString; only GET changes its
    /// path there.
    /// </summary>
    public class RESTEventType
    {

        public static string POST = "POST";
        public static string PUT = "PUT";
        public static string GET = "GET";
        public static string DELETE = "DELETE";
        public RESTEventType()
        {

        }
    }
}
