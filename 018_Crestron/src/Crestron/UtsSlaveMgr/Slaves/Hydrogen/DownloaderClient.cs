/*
 * Wraps WebClient to download files through the system proxy. It uses the current user's network
 * credentials unless a proxy user, password or domain has been set. The async methods create a new
 * client, stored in client, attach the caller's handlers and start DownloadFileAsync. They return
 * false at once, so completion and errors arrive only through the handlers. DelayHttpDownload
 * waits 2 seconds on a one-shot timer before starting. HttpSyncDownload blocks on its own client
 * and returns true on success. Every method replaces the process-wide certificate callback.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Authentication;
using Net.IOTHUB;
using Crestron.Net.Utils;
using System.ComponentModel;
using System.Timers;


namespace Crestron.UtsSlaveMgr.Slaves.Hydrogen
{
	class DownloaderClient
	{
		/// <summary>
		/// These fields are empty by default, which selects default credentials. Setting any one of
		/// ProxyUser, ProxyPassword or ProxyDomain switches to explicit credentials.
		/// </summary>
		string m_Proxy = string.Empty;
		string m_ProxyUser = string.Empty;
		string m_ProxyPassword = string.Empty;
		string m_ProxyDomain = string.Empty;

		/// <summary>
		/// The progress totals are written under m_objSync by DownloadProgressChanged, and the
		/// property getters read them under the same lock.
		/// </summary>
		long m_TotalBytes;
		long m_BytesReceived;
		long m_Percent;
		string m_FileName;
		private readonly object m_objSync = new object();
		private WebClient client;
		private string m_DelaylocalLocation = string.Empty;
		private System.Timers.Timer m_DelayStartTimer;
		private Uri m_Delayuri;

		public long TotalBytes
		{
			get { lock (m_objSync) { return m_TotalBytes; } }
			set { m_TotalBytes = value; }
		}

		public long BytesReceived
		{
			get { lock (m_objSync) { return m_BytesReceived; } }
			set { m_BytesReceived = value; }
		}

		public long Percent
		{
			get { lock (m_objSync) { return m_Percent; } }
			set { m_Percent = value; }
		}

		public string FileName
		{
			get { return m_FileName; }
			set { m_FileName = value; }
		}

		/// <summary>
		/// Exposes only the client from the most recent async call, because each call replaces it.
		/// </summary>
		public WebClient webClient
		{
			get { return client; }
			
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
		private void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			Log("File downloaded");
		}

		/// <summary>
		/// Copies the totals and percent under the lock. WebClient reports TotalBytesToReceive as
		/// -1 when the server sends no content length.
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
		/// Starts an async download of url into localLocation. The false result means only that the
		/// call returned. Errors during the transfer go to AsyncCompletedHandler through
		/// AsyncCompletedEventArgs.Error. The catch blocks cover only failures while setting up.
		/// </summary>
		public bool HttpDownload(string url, string localLocation, AsyncCompletedEventHandler AsyncCompletedHandler, DownloadProgressChangedEventHandler DownloadProgressChangedEvent)
		{
			
			bool result = false;
			try
			{
				Log("Call HttpDownload " + url);
				client = new WebClient();

				Log("Using default settings for download");

				if (m_ProxyUser == string.Empty && m_ProxyPassword == string.Empty && m_ProxyDomain == string.Empty)
				{
					client.Proxy = WebRequest.GetSystemWebProxy();
					client.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
					Log("Using default settings for download");
				}
				else
				{
					client.Proxy = WebRequest.GetSystemWebProxy();
					// With no domain, the credential is built from user and password only.
					if (m_ProxyDomain == string.Empty)
					{
						client.Proxy.Credentials = new NetworkCredential(m_ProxyUser, m_ProxyPassword);
					}
					else
					{
						client.Proxy.Credentials = new NetworkCredential(m_ProxyUser, m_ProxyPassword, m_ProxyDomain);
					}
					Log("Using Credential [" + m_ProxyUser + "] for download");

				}

				Uri uri = new Uri(url);

				// This callback is global to ServicePointManager, so it applies to every request
				// made in the process. It accepts a certificate only when there are no SSL policy
				// errors.
				ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, ssl) =>
				{
					return ssl == SslPolicyErrors.None;
				};

				if (AsyncCompletedHandler != null)
				{
					client.DownloadFileCompleted += AsyncCompletedHandler;
				}
				if (DownloadProgressChangedEvent != null)
				{
					client.DownloadProgressChanged += DownloadProgressChangedEvent;
				}
				client.DownloadFileAsync(uri, localLocation);
				result = false;

			}
			catch (WebException ex)
			{
				Log(ex.Message);
			}
			catch (NotSupportedException ex)
			{
				Log(ex.Message);
			}
			catch (UriFormatException ex)
			{
				Log(ex.Message);
			}

			return result;
		}


		/// <summary>
		/// Prepares the client and handlers like HttpDownload, but keeps the URI and the path in
		/// fields. A 2000 ms timer then starts the transfer from OnDelayDownloadDelayedStartTimer.
		/// </summary>
		public bool DelayHttpDownload(string url, string localLocation, AsyncCompletedEventHandler AsyncCompletedHandler, DownloadProgressChangedEventHandler DownloadProgressChangedEvent)
		{

			bool result = false;
			try
			{
				Log("Call HttpDownload " + url);
				client = new WebClient();

				Log("Using default settings for download");

				if (m_ProxyUser == string.Empty && m_ProxyPassword == string.Empty && m_ProxyDomain == string.Empty)
				{
					client.Proxy = WebRequest.GetSystemWebProxy();
					client.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
					Log("Using default settings for download");
				}
				else
				{
					client.Proxy = WebRequest.GetSystemWebProxy();
					if (m_ProxyDomain == string.Empty)
					{
						client.Proxy.Credentials = new NetworkCredential(m_ProxyUser, m_ProxyPassword);
					}
					else
					{
						client.Proxy.Credentials = new NetworkCredential(m_ProxyUser, m_ProxyPassword, m_ProxyDomain);
					}
					Log("Using Credential [" + m_ProxyUser + "] for download");

				}

				m_DelaylocalLocation = localLocation;
				m_Delayuri = new Uri(url);

				ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, ssl) =>
				{
					return ssl == SslPolicyErrors.None;
				};

				if (AsyncCompletedHandler != null)
				{
					client.DownloadFileCompleted += AsyncCompletedHandler;
				}
				if (DownloadProgressChangedEvent != null)
				{
					client.DownloadProgressChanged += DownloadProgressChangedEvent;
				}

				// With AutoReset set to false, the timer fires once on a thread-pool thread.
				m_DelayStartTimer = new System.Timers.Timer(2000);
				m_DelayStartTimer.AutoReset = false;
				m_DelayStartTimer.Elapsed += OnDelayDownloadDelayedStartTimer;
				m_DelayStartTimer.Start();

				result = false;

			}
			catch (WebException ex)
			{
				Log(ex.Message);
			}
			catch (NotSupportedException ex)
			{
				Log(ex.Message);
			}
			catch (UriFormatException ex)
			{
				Log(ex.Message);
			}

			return result;
		}

		/// <summary>
		/// Disposes the timer first so it cannot fire again, then starts the stored download.
		/// Exceptions are only logged, because this runs on a timer thread with no caller to throw
		/// to.
		/// </summary>
		private void OnDelayDownloadDelayedStartTimer(object sender, ElapsedEventArgs e)
		{

			if (m_DelayStartTimer != null)
			{
				m_DelayStartTimer.Stop();
				m_DelayStartTimer.Dispose();
				m_DelayStartTimer = null;

			}

			try
			{
				client.DownloadFileAsync(m_Delayuri, m_DelaylocalLocation);
			}
			catch (Exception ex)
			{
				Log(ex.ToString());
			}
		}
		public bool HttpDownload(string url, string filename, string localLocation, AsyncCompletedEventHandler AsyncCompletedHandler, DownloadProgressChangedEventHandler DownloadProgressChangedEvent)
		{
			bool result = false;
			try
			{
				Log("Call HttpDownload " + url + " file " + filename);
				m_FileName = filename;
				client = new WebClient();

				if (m_ProxyUser == string.Empty && m_ProxyPassword == string.Empty && m_ProxyDomain == string.Empty)
				{
					// The proxy is fully set up on a local object and then assigned to the client.
					IWebProxy proxyObject = WebRequest.GetSystemWebProxy();
					proxyObject.Credentials = CredentialCache.DefaultNetworkCredentials;
					client.Proxy = proxyObject;

					Log("Using default settings for download");
				}
				else
				{
					IWebProxy proxy = WebRequest.GetSystemWebProxy();
					
					if (m_ProxyDomain == string.Empty)
					{
						proxy.Credentials = new NetworkCredential(m_ProxyUser, m_ProxyPassword);
					}
					else
					{
						proxy.Credentials = new NetworkCredential(m_ProxyUser, m_ProxyPassword, m_ProxyDomain);
					}
					client.Proxy = proxy;
					Log("Using Credential [" + m_ProxyUser + "] for download");

				}


				Uri uri = new Uri(url + "/" + filename);

				ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, ssl) =>
				{
					return ssl == SslPolicyErrors.None;
				};

				if (AsyncCompletedHandler != null)
				{
					client.DownloadFileCompleted += AsyncCompletedHandler;
				}
				if (DownloadProgressChangedEvent != null)
				{
					client.DownloadProgressChanged += DownloadProgressChangedEvent;
				}
				client.DownloadFileAsync(uri, localLocation);
				result = false;

			}
			catch (WebException ex)
			{
				Log(ex.Message);
			}
			catch (NotSupportedException ex)
			{
				Log(ex.Message);
			}
			catch (UriFormatException ex)
			{
				Log(ex.Message);
			}
			return result;
		}

		public bool HttpUrlDownload(string url, string localLocation, AsyncCompletedEventHandler AsyncCompletedHandler, DownloadProgressChangedEventHandler DownloadProgressChangedEvent)
		{
			bool result = false;
			try
			{
				Log("Call HttpDownload " + url);
				client = new WebClient();

				Log("Using default settings for download");

				if (m_ProxyUser == string.Empty && m_ProxyPassword == string.Empty && m_ProxyDomain == string.Empty)
				{
					client.Proxy = WebRequest.GetSystemWebProxy();
					client.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
					Log("Using default settings for download");
				}
				else
				{
					client.Proxy = WebRequest.GetSystemWebProxy();
					if (m_ProxyDomain == string.Empty)
					{
						client.Proxy.Credentials = new NetworkCredential(m_ProxyUser, m_ProxyPassword);
					}
					else
					{
						client.Proxy.Credentials = new NetworkCredential(m_ProxyUser, m_ProxyPassword, m_ProxyDomain);
					}
					Log("Using Credential [" + m_ProxyUser + "] for download");

				}

				Uri uri = new Uri(url + "/");

				ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, ssl) =>
				{
					return ssl == SslPolicyErrors.None;
				};

				if (AsyncCompletedHandler != null)
				{
					client.DownloadFileCompleted += AsyncCompletedHandler;
				}
				if (DownloadProgressChangedEvent != null)
				{
					client.DownloadProgressChanged += DownloadProgressChangedEvent;
				}
				client.DownloadFileAsync(uri, localLocation);
				result = false;

			}
			catch (WebException ex)
			{
				Log(ex.Message);
			}
			catch (NotSupportedException ex)
			{
				Log(ex.Message);
			}
			catch (UriFormatException ex)
			{
				Log(ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Uses a local WebClient, not the shared client field, so the client property and the
		/// progress state stay untouched. It blocks until the file is written. Exceptions other
		/// than the three caught types reach the caller.
		/// </summary>
		public bool HttpSyncDownload(string url, string localLocation)
		{
			bool result = false;
			try
			{
				Log("Call HttpDownload " + url);
				WebClient syncClient = new WebClient();

				if (m_ProxyUser == string.Empty && m_ProxyPassword == string.Empty && m_ProxyDomain == string.Empty)
				{
					syncClient.Proxy = WebRequest.GetSystemWebProxy();
					syncClient.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
					Log("Using default settings for download");
				}
				else
				{
					syncClient.Proxy = WebRequest.GetSystemWebProxy();
					if (m_ProxyDomain == string.Empty)
					{
						syncClient.Proxy.Credentials = new NetworkCredential(m_ProxyUser, m_ProxyPassword);
					}
					else
					{
						syncClient.Proxy.Credentials = new NetworkCredential(m_ProxyUser, m_ProxyPassword, m_ProxyDomain);
					}
					Log("Using Credential [" + m_ProxyUser + "] for download");

				}

				Uri uri = new Uri(url);

				ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, ssl) =>
				{
					return ssl == SslPolicyErrors.None;
				};

				syncClient.DownloadFile(uri, localLocation);
				// This is reached only after DownloadFile returns without throwing.
				result = true;

			}
			catch (WebException ex)
			{
				Log(ex.Message);
			}
			catch (NotSupportedException ex)
			{
				Log(ex.Message);
			}
			catch (UriFormatException ex)
			{
				Log(ex.Message);
			}

			return result;
		}

		/// <summary>
		/// Copies the system proxy's address, bypass list and default credentials into
		/// WebRequest.DefaultWebProxy. It does this only when an address is set.
		/// </summary>
		private static void SetProxy()
		{
			WebProxy proxy = (WebProxy)WebRequest.GetSystemWebProxy();
			if (proxy.Address != null)
			{
				proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
				WebRequest.DefaultWebProxy = new WebProxy(proxy.Address, proxy.BypassProxyOnLocal, proxy.BypassList, proxy.Credentials);
			}
		}

		/// <summary>
		/// Messages go to the verbose trace level.
		/// </summary>
		private void Log(string msg)
		{
			DbgTrace.TraceVerbose(msg);
		}
	}
}
