/*
 * Downloads one file over HTTP with WebClient, either in the background with caller-supplied
 * completion and progress handlers, or blocking until the file is written. Both download methods
 * pick the proxy the same way. With no proxy user, password and domain set, they use the system
 * default proxy with the current user's network credentials. Otherwise they use the default proxy
 * with credentials built from those strings. Both install a process-wide certificate check before
 * the request. The progress counters are read under m_objSync and are filled by
 * DownloadProgressChanged while it holds that lock.
 */
using System;
using System.Net;
using System.ComponentModel;
using UtsWebUpgrader.Trace;

namespace UtsWebUpgrader.Comm
{
    class DownloaderClient
    {
        string m_Proxy = String.Empty;
        string m_ProxyUser = String.Empty;
        string m_ProxyPassword = String.Empty;
        string m_ProxyDomain = String.Empty;

        /// <summary>
        /// The three counters share m_objSync. Getters lock it and setters do not;
        /// DownloadProgressChanged writes all three inside one lock, so a reader sees values from
        /// the same progress report.
        /// </summary>
        private long m_TotalBytes;
        private object m_objSync = new object();
        private long m_BytesReceived;
        private long m_Percent;

        private string m_FileName;
        /// <summary>
        /// Replaced on each HttpDownload call and exposed through webClient. HttpSyncDownload uses
        /// its own local instance and leaves this field unchanged.
        /// </summary>
        private WebClient client;

        public long TotalBytes
        {
            get
            {
                lock (m_objSync)
                {
                    return (m_TotalBytes);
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
                    return (m_BytesReceived);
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
                    return (m_Percent);
                }
            }
            set
            {
                m_Percent = value;
            }
        }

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

        private void DownloadFileCompleted(Object sender, AsyncCompletedEventArgs e)
        {
            UpdateTrace.TraceAlways("File downloaded");
        }
     
       /// <summary>
       /// Copies one progress report into the counters. BytesReceived goes through its property
       /// setter, which does not lock, but the surrounding lock already covers it.
       /// </summary>
       private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        { 
            lock (m_objSync)
            {
                m_TotalBytes = e.TotalBytesToReceive;
                this.BytesReceived = e.BytesReceived;
                m_Percent = e.ProgressPercentage;
                UpdateTrace.TraceDebug("Download progress: bytes  " + e.BytesReceived + " of " + e.TotalBytesToReceive + "[" + e.ProgressPercentage + "%]");           
            }
        }

        /// <summary>
        /// Returns true as soon as the asynchronous download has started, not when it finishes.
        /// Completion and progress reach the caller only through the two handlers, either of which
        /// may be null. WebException, NotSupportedException and UriFormatException are traced and
        /// give false; other exception types propagate to the caller.
        /// </summary>
        public bool HttpDownload(String url, string filename, String localLocation, AsyncCompletedEventHandler AsyncCompletedHandler, DownloadProgressChangedEventHandler DownloadProgressChangedEvent)
        {
            bool fRetVal = false;
            try
            {
                UpdateTrace.TraceAlways("Call HttpDownload " + url + " file " + filename);

                m_FileName = filename;

                // A new WebClient on every call, so handlers attached by a previous call are not
                // carried over. When user, password and domain are all empty, a new WebProxy is
                // built from the default proxy's address, bypass settings and the current user's
                // network credentials.
                client = new WebClient();

                //check for proxy
                if (m_ProxyUser == String.Empty && m_ProxyPassword == String.Empty && m_ProxyDomain == String.Empty)
                {
                    
                    // retrieve the proxy
                    System.Net.WebProxy proxyDefault = System.Net.WebProxy.GetDefaultProxy();
                    // set the credentials for the proxy 
                    proxyDefault.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                     // create a new proxy to contact the 
                    client.Proxy = new WebProxy(proxyDefault.Address, proxyDefault.BypassProxyOnLocal, proxyDefault.BypassList, proxyDefault.Credentials);
                    UpdateTrace.TraceAlways("Using default settings for download");
                }
                else
                {
                    // Reached when any of user, password or domain is non-empty. An empty domain
                    // selects the two-argument NetworkCredential, so user and password with no
                    // domain send no domain at all. Unlike the branch above, the default proxy
                    // object itself is assigned rather than a new copy.
                    var proxyDefault = System.Net.WebProxy.GetDefaultProxy();
                    //set the credentials for the proxy 
                      if (m_ProxyDomain == String.Empty)
                          proxyDefault.Credentials = new System.Net.NetworkCredential(m_ProxyUser, m_ProxyPassword);
                      else
                          proxyDefault.Credentials = new System.Net.NetworkCredential(m_ProxyUser, m_ProxyPassword, m_ProxyDomain);
                    client.Proxy = proxyDefault;
                    UpdateTrace.TraceAlways("Using Credential [" + m_ProxyUser + "] for download");
                }


               // Joined with a single slash, so a url already ending in '/' yields '//' before the
               // file name. A url without a scheme is not an absolute URI and throws
               // UriFormatException, which is caught below.
               Uri OrgUri = new Uri(url + "/" + filename);

                // Accept only valid SSL server certificates.
                System.Net.ServicePointManager.ServerCertificateValidationCallback =
                   ((sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None);
                
                //Create Event for asynchronous download
                if (AsyncCompletedHandler != null)
                    client.DownloadFileCompleted += new AsyncCompletedEventHandler(AsyncCompletedHandler);
                if (DownloadProgressChangedEvent != null) 
                    client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressChangedEvent);

                // The certificate callback set just above is a static ServicePointManager setting.
                // It applies to every HTTPS connection in the process, not only this client, and
                // is overwritten on each call. localLocation is the full target path of the file.
                client.DownloadFileAsync(OrgUri, localLocation);
                fRetVal = true;
                
            }
            catch (System.Net.WebException webException)
            {
                UpdateTrace.TraceCritical(webException.Message);
            }
            catch (System.NotSupportedException ns)
            {
                UpdateTrace.TraceCritical(ns.Message);
            }
            catch (System.UriFormatException ue)
            {
                UpdateTrace.TraceCritical(ue.Message);
            }

            return fRetVal;

        }

        /// <summary>
        /// Blocking variant that returns true only after DownloadFile has written the whole file to
        /// localLocation. Proxy, URI and certificate handling repeat HttpDownload, and the same
        /// three exception types are traced and turned into false.
        /// </summary>
        public bool HttpSyncDownload(String url, string filename, String localLocation)
        {
            bool fretVal = false;
            
            try
            {
                UpdateTrace.TraceAlways("Call HttpDownload " + url + " file " + filename);

                m_FileName = filename;

                // A local WebClient, so the webClient property still returns the instance from the
                // last HttpDownload, or null if none has run.
                var client = new WebClient();
                

                //check for proxy
                if (m_ProxyUser == String.Empty && m_ProxyPassword == String.Empty && m_ProxyDomain == String.Empty)
                {
                    System.Net.WebProxy proxyDefault = System.Net.WebProxy.GetDefaultProxy();
                    proxyDefault.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;

                    client.Proxy = new WebProxy(proxyDefault.Address, proxyDefault.BypassProxyOnLocal, proxyDefault.BypassList, proxyDefault.Credentials);
                    UpdateTrace.TraceAlways("Using default settings for download");
                }
                else
                {
                    var proxyDefault = System.Net.WebProxy.GetDefaultProxy();
                 //set the credentials for the proxy 
                      if (m_ProxyDomain == String.Empty)
                          proxyDefault.Credentials = new System.Net.NetworkCredential(m_ProxyUser, m_ProxyPassword);
                      else
                          proxyDefault.Credentials = new System.Net.NetworkCredential(m_ProxyUser, m_ProxyPassword, m_ProxyDomain);
                                   
                    client.Proxy = proxyDefault;
                    UpdateTrace.TraceAlways("Using Credential [" + m_ProxyUser + "] for download");
                    
                }

                Uri OrgUri = new Uri(url + "/" + filename);

                // Accept only valid SSL server certificates.
                System.Net.ServicePointManager.ServerCertificateValidationCallback =
                   ((sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None);

                client.DownloadFile(OrgUri, localLocation);
                fretVal = true;
            }
            catch (System.Net.WebException webException)
            {
                UpdateTrace.TraceCritical(webException.Message);
            }
            catch (System.NotSupportedException ns)
            {
                UpdateTrace.TraceCritical(ns.Message);
            }
            catch (System.UriFormatException ue)
            {
                UpdateTrace.TraceCritical(ue.Message);
            }
            return fretVal;
        }

        /// <summary>
        /// Installs the default proxy, with the current user's network credentials, as
        /// WebRequest.DefaultWebProxy for later requests. This happens only when the system proxy
        /// has an address; otherwise the existing default is left unchanged.
        /// </summary>
        private static void SetProxy()
        {

            var proxy = System.Net.WebProxy.GetDefaultProxy();
            if (proxy.Address != null)
            {
                proxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                WebRequest.DefaultWebProxy = new System.Net.WebProxy(proxy.Address, 
                proxy.BypassProxyOnLocal, 
                proxy.BypassList, proxy.Credentials);
            }

        }
    }
}
