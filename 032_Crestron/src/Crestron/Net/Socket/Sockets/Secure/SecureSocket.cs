/*
 * Adds optional TLS to a TCP socket. A CnSecureSocket holds the parent socket and a mode, and its
 * SecureValidation returns true. The server variant wraps the parent's network stream in an
 * SslStream when CSecureConfig enables SSL and a certificate is configured. It then authenticates
 * as a server with that certificate and reports whether authentication succeeded. A failed
 * authentication closes the stream and is only traced.
 */
namespace Crestron.Net.Socket.Sockets.Secure
{
	#region std
	using System;
	using System.Net.Sockets;
	using System.Runtime.Remoting;
	using System.Security.Authentication;
	using System.Security.Cryptography.X509Certificates;
	using System.Net.Security;

	using Crestron.Net.Utils;
	using Crestron.Net.Utils.Win32;
	#endregion

	#region Secure Socket

	/// <summary>
	/// Secure Socket
	/// </summary>
	public class CnSecureSocket
	{
		// attributes
		protected CnTcpSocket m_parent;
		/// <summary>
		/// Stored by the constructor. Nothing else in these classes reads it.
		/// </summary>
		protected SecureMode m_mode;

		// constructor
		/// <summary>
		/// constructor
		/// </summary>
		public CnSecureSocket(CnTcpSocket socket, SecureMode mode)
		{
			m_parent = socket;
			m_mode = mode;
		}

		// operations
		/// <summary>
		/// SslStream initialize
		/// etc...
		/// </summary>
		public virtual bool SecureValidation() { return true; }
	}

	#endregion

	#region Secure Server Socket

	/// <summary>
	/// Secure server socket
	/// </summary>
	public class CnSecureServerSocket : CnSecureSocket
	{
		/// <summary>
		/// constructor
		/// </summary>
		public CnSecureServerSocket(CnTcpSocket socket, SecureMode mode)
			: base(socket, mode)
		{
		}

		/// <summary>
		/// load Server Certifcate
		/// </summary>
		protected virtual void LoadServerCertifcate()
		{
			// A signed certificate takes precedence over a self-signed one. The chosen string is
			// used as the certificate file name for X509Certificate2.
			string strCertificate = "";

			if (CSecureConfig.HaveSignCert)
			{
				strCertificate = CSecureConfig.GetSignCert();
			}
			else if (CSecureConfig.HaveSelfCert)
			{
				strCertificate = CSecureConfig.GetSelfCert();
			}

			try
			{
				// Does not require a client certificate. Allows TLS 1.0, 1.1 and 1.2, and checks
				// certificate revocation. GetCertViewKey supplies the certificate's password.
				m_parent.SecureStream.AuthenticateAsServer(new X509Certificate2(strCertificate, CSecureConfig.GetCertViewKey()), false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, true);
			}
			catch (ObjectDisposedException obEx)
			{
				DbgTrace.TraceError("Failed to AuthenticateAsServer, err={0}", obEx.Message.ToString());
				if (m_parent.SecureStream != null)
				{
					m_parent.SecureStream.Close();
				}
			}
			catch (ArgumentNullException agEx)
			{
				DbgTrace.TraceError("Failed to AuthenticateAsServer, err={0}", agEx.Message.ToString());
				if (m_parent.SecureStream != null)
				{
					m_parent.SecureStream.Close();
				}
			}
			catch (ArgumentException agEx)
			{
				DbgTrace.TraceError("Failed to AuthenticateAsServer, err={0}", agEx.Message.ToString());
				if (m_parent.SecureStream != null)
				{
					m_parent.SecureStream.Close();
				}
			}
			catch (System.Security.Cryptography.CryptographicException cptEx)
			{
				DbgTrace.TraceError("Failed toAuthenticateAsServer, err={0}", cptEx.Message.ToString());
				if (m_parent.SecureStream != null)
				{
					m_parent.SecureStream.Close();
				}
			}
			catch (AuthenticationException autEx)
			{
				DbgTrace.TraceError("Failed to AuthenticateAsServer, err={0}", autEx.Message.ToString());
				if (m_parent.SecureStream != null)
				{
					m_parent.SecureStream.Close();
				}
			}
			catch (InvalidOperationException invEx)
			{
				DbgTrace.TraceError("Failed to AuthenticateAsServer, err={0}", invEx.Message.ToString());
				if (m_parent.SecureStream != null)
				{
					m_parent.SecureStream.Close();
				}
			}
			catch (PlatformNotSupportedException pltEx)
			{
				DbgTrace.TraceError("Failed to AuthenticateAsServer, err={0}", pltEx.Message.ToString());
				if (m_parent.SecureStream != null)
				{
					m_parent.SecureStream.Close();
				}
			}
		}

		/// <summary>
		/// SSL enable?
		/// </summary>
		/// <returns>if use SSLstream</returns>
		protected virtual bool SSLEnable()
		{
			// Requires both the SSL flag in the configuration and a non-empty certificate string,
			// chosen in the same order as in LoadServerCertifcate.
			bool bIsSSLEnable = false;
			string strCertificate = "";

			if (CSecureConfig.GetSSLEnable())
			{
				if (CSecureConfig.HaveSignCert)
				{
					strCertificate = CSecureConfig.GetSignCert();
				}
				else if (CSecureConfig.HaveSelfCert)
				{
					strCertificate = CSecureConfig.GetSelfCert();
				}

				if (strCertificate.Length > 0)
				{
					bIsSSLEnable = true;
				}
			}

			return bIsSSLEnable;
		}

		/// <summary>
		/// SslStream
		/// </summary>
		public override bool SecureValidation()
		{
			// With SSL not enabled, returns true and the connection stays plain TCP.
			if (SSLEnable() == true)
			{
				try
				{
					// Passing false for leaveInnerStreamOpen means that closing the SslStream also
					// closes the client's network stream.
					m_parent.SecureStream = new System.Net.Security.SslStream(m_parent.Client.GetStream(), false);
				}
				catch (ArgumentNullException argEx)
				{
					DbgTrace.TraceAlways("Failed to created SslStream, err={0}", argEx.Message.ToString());
					if (m_parent.SecureStream != null)
					{
						m_parent.SecureStream.Close();
					}

					return false;
				}
				catch (ArgumentException argEx)
				{
					DbgTrace.TraceAlways("Failed to created SslStream, err={0}", argEx.Message.ToString());
					if (m_parent.SecureStream != null)
					{
						m_parent.SecureStream.Close();
					}

					return false;
				}
				
				// LoadServerCertifcate runs only once the SslStream exists, since it authenticates
				// on m_parent.SecureStream.
				LoadServerCertifcate();

				// Returns false when authentication failed or the stream was closed by one of
				// LoadServerCertifcate's handlers.
				if (!m_parent.SecureStream.IsAuthenticated)
				{
					return false;
				}
			}

			return true;
		}
	}

	#endregion
}
