/*
 * Tests a device's SSH username and password by opening a connection. Any failure is written to
 * the task's error log, and the method reports whether the connection came up.
 */
using System;
using System.Threading.Tasks;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace FlexInfoTool
{
	public class DeviceCredentialCheck
	{
		private InfoTask TaskInfo;

		public DeviceCredentialCheck()
		{
		}

		public DeviceCredentialCheck(InfoTask InfoTask)
		{
			TaskInfo = InfoTask;
		}

		public async Task<bool> TestCredentials()
		{
			var CredentialValid = false;
			// A blank username is rejected before any network attempt.
			if (string.IsNullOrWhiteSpace(TaskInfo.Username))
			{
				TaskInfo.ErrorLog.Add(new ArgumentException("Username must be specified", "Username"), "Error Connecting", TaskInfo.Device.IpAddress.ToString());
				return false;
			}

			// Uses port 22 unless the task asks for its custom port.
			var client = new SshClient(TaskInfo.Device.IpAddress.ToString(), TaskInfo.UseCustomPort ? TaskInfo.CustomPort : 22, TaskInfo.Username,
				TaskInfo.Password);
			// Connect runs on a worker task so the caller is not blocked; its exceptions are
			// caught inside, so awaiting it does not throw.
			var conn = new Task(() =>
			{
				try
				{
					client.Connect();
				}
				catch (SshAuthenticationException authEx)
				{
					TaskInfo.ErrorLog.Add(new ArgumentException(authEx.Message, "Username/Password"), "Username/Password Invalid", TaskInfo.Device.IpAddress.ToString());
				}
				catch (Exception ex)
				{
					TaskInfo.ErrorLog.Add(new ArgumentException(ex.Message, "Username/Password"), "Username/Password Invalid", TaskInfo.Device.IpAddress.ToString());
				}
			});
			conn.Start();
			await conn;
			if (conn.IsCompleted)
			{
				// The result is whether the client ended up connected; after the await the client
				// is then disconnected and disposed.
				CredentialValid = client.IsConnected;
				client.Disconnect();
				client.Dispose();
			}

			return CredentialValid;
		}
	}
}
