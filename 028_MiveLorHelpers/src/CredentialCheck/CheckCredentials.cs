/*
 * Tests whether a username and password can open an SSH session to a device, using SSH.NET.
 * TestCredentials builds an SshClient, connects on a background task, and maps each kind of
 * connection failure to an OnError event with its own note. Afterwards, OnConnection reports
 * whether the client ended up connected, and the client is disconnected and disposed. Credentials
 * come only from the three-argument constructor.
 */
using Renci.SshNet;
using Renci.SshNet.Common;
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace MiveLor.Helpers.CredentialCheck
{
    public class DeviceCredentialCheck : IDeviceCredentialCheck
    {
        private SshClient client;
        private string IpAddress { get; set; }
        private string Username { get; set; }
        private string Password { get; set; }
        public event EventHandler<ErrorEventArgs> OnError;
        /// <summary>
        /// Starts with an empty handler, so Invoke can be called without a null check.
        /// </summary>
        public event EventHandler<ConnectEventArgs> OnConnection = delegate { };

        public bool IsConnected
        {
            get
            {
                // False until TestCredentials has created a client.
                if (client == null)
                    return false;

                return client.IsConnected;
            }
        }

        /// <summary>
        /// Leaves the credentials null, so TestCredentials on this instance only raises the
        /// "Username must be specified" error.
        /// </summary>
        public DeviceCredentialCheck()
        {
        }

        public DeviceCredentialCheck(string IpAddress, string Username, string Password)
        {
            this.IpAddress = IpAddress;
            this.Username = Username;
            this.Password = Password;
        }

        /// <summary>
        /// async void, so callers can't await it and learn the outcome only through the events.
        /// Every failure is caught inside the task, so after the await OnConnection fires for every
        /// attempt that passes the username check, with false when login failed.
        /// </summary>
        public async void TestCredentials()
        {
            if (string.IsNullOrWhiteSpace(Username))
            {
                OnError?.Invoke(this, new ErrorEventArgs(new Exception("Username must be specified")));
                return;
            }

            client = new SshClient(IpAddress, Username, Password);
            // Connection attempts give up after 10 seconds.
            client.ConnectionInfo.Timeout = TimeSpan.FromSeconds(10);
            client.ErrorOccurred += Client_ErrorOccurred;
            client.HostKeyReceived += Client_HostKeyReceived;

            // Connect blocks, so it runs on a task, and OnError for these failures fires from that
            // task's thread.
            var conn = new Task(() =>
            {
                try
                {
                    client.Connect();
                }
                catch (SocketException ex)
                {
                    OnError?.Invoke(this, new ErrorEventArgs(ex, "Unable to connect to this device via SSH. Please verify address."));
                }
                catch (SshConnectionException ex)
                {
                    OnError?.Invoke(this, new ErrorEventArgs(ex, "SSH Authentication Error"));
                }
                catch (SshAuthenticationException ex)
                {
                    OnError?.Invoke(this, new ErrorEventArgs(ex, "SSH Authentication Exception"));
                }
                catch (SshOperationTimeoutException ex)
                {
                    OnError?.Invoke(this, new ErrorEventArgs(ex, "SSH Operation Timeout Exception"));
                }
                catch (Exception ex)
                {
                    OnError?.Invoke(this, new ErrorEventArgs(ex, "SSH Error"));
                }
            });

            conn.Start();
            await conn;

            if (conn.IsCompleted)
            {
                OnConnection.Invoke(this, new ConnectEventArgs(client.IsConnected));
                client.Disconnect();
                client.Dispose();
            }
        }

        private void Client_HostKeyReceived(object sender, HostKeyEventArgs e)
        {
            // Accepts whatever host key the device offers, so an unknown key does not stop the
            // attempt.
            e.CanTrust = true;
        }

        private void Client_ErrorOccurred(object sender, ExceptionEventArgs e)
        {
            OnError?.Invoke(this, new ErrorEventArgs(e.Exception, "SSH Error Occurred"));
        }
    }

    public class ConnectEventArgs : EventArgs
    {
        public bool IsConnected;

        public ConnectEventArgs(bool IsConnected)
        {
            this.IsConnected = IsConnected;
        }
    }

    public class ErrorEventArgs : EventArgs
    {
        public Exception Exception;
        public string Note;

        public ErrorEventArgs(Exception Exception, string Note)
        {
            this.Exception = Exception;
            this.Note = Note;
        }

        public ErrorEventArgs(Exception Exception)
            : this(Exception, string.Empty)
        {
        }
    }
}
