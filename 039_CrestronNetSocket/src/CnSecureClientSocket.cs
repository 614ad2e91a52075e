namespace Crestron.Net.Socket.Sockets.Secure
{
	using System;
	using System.Net.Security;
	using System.Security.Authentication;
	using System.Security.Cryptography.X509Certificates;

	/// <summary>
	/// Client side of the secure socket: wraps the connected stream in TLS and authenticates the
	/// server. Verify needs a certificate the machine trusts; the other modes take the server's
	/// certificate as it comes.
	/// </summary>
	public class CnSecureClientSocket : CnSecureSocket
	{
		public CnSecureClientSocket(CnTcpSocket socket, SecureMode mode)
			: base(socket, mode)
		{
		}

		private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			return m_mode != SecureMode.Verify || errors == SslPolicyErrors.None;
		}

		public override bool SecureValidation()
		{
			try
			{
				m_parent.SecureStream = new SslStream(m_parent.Client.GetStream(), false, ValidateServerCertificate);
				m_parent.SecureStream.AuthenticateAsClient(m_parent.IpHost);
				return true;
			}
			catch (Exception ex)
			{
				CnsDbg.TraceLocal("Failed to AuthenticateAsClient, err={0}", ex.Message);
				if (m_parent.SecureStream != null)
				{
					m_parent.SecureStream.Close();
					m_parent.SecureStream = null;
				}
				return false;
			}
		}
	}
}
