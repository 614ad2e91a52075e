using System;
using System.Linq;
using System.Threading.Tasks;
using Renci.SshNet;

namespace FlexInfoTool {
    internal class SshConnection : IDisposable, IDeviceConnection {
        private SshClient myClient;
        private string Host;
        private ShellStream myShellStream;
        public bool IsConnected {
            get {
                if (myClient == null) {
                    return false;
                }

                return myClient.IsConnected;
            }
        }

        public event EventHandler<ErrorEventArgs> OnError;

        public event EventHandler<ConnectEventArgs> OnConnection = (a,
            b) => {
            };

        public event EventHandler<DataEventArgs> OnDataReceived = (a,
            b) => {
            };

        public SshConnection(string Host, int Port, string Username,
            string Password) {
            myClient = new SshClient(Host, Port, Username, Password);
            myClient.KeepAliveInterval = new TimeSpan(0, 0, 5);
            myClient.HostKeyReceived += myClient_HostKeyReceived;
            myClient.ErrorOccurred += myClient_ErrorOccurred;
            this.Host = Host;
        }

        ~SshConnection() {
            Dispose();
        }

        private void myClient_ErrorOccurred(object sender,
            Renci.SshNet.Common.ExceptionEventArgs e) {
            OnError?.Invoke(this,
                new ErrorEventArgs(e.Exception, "SSH Error Occurred", Host));
        }

        private void myClient_HostKeyReceived(object sender,
            Renci.SshNet.Common.HostKeyEventArgs e) {
            e.CanTrust = true;
        }

        public async void Connect() {
            var T = new Task(() => {
                try {
                    myClient.Connect();
                } catch (System.Net.Sockets.SocketException e) {
                    OnError?.Invoke(this,
                        new ErrorEventArgs(e,
                            "Unable to connect to this device via SSH.  Please verify address and/or use CTP connection type.",
                            Host));
                    return;
                } catch (Renci.SshNet.Common.SshAuthenticationException e) {
                    OnError?.Invoke(this,
                        new ErrorEventArgs(e, "SSH Authentication Error",
                            Host));
                    return;
                } catch (Exception e) {
                    OnError?.Invoke(this,
                        new ErrorEventArgs(e, "SSH Error", Host));
                    return;
                }
            });

            T.Start();
            await T;

            if (T.IsCompleted) {
                if (myClient.IsConnected) {
                    myShellStream = myClient.CreateShellStream("dumb", 160,
                        24, 800, 600, 1024);
                    myShellStream.DataReceived += myShellStream_DataReceived;
                }

                OnConnection.Invoke(this,
                    new ConnectEventArgs(myClient.IsConnected));
            }
        }

        private void myShellStream_DataReceived(object sender,
            Renci.SshNet.Common.ShellDataEventArgs e) {
            string t = new string(e.Data.Take(e.Data.Length).Select(b =>
                    (char) b)
                .ToArray());


            this.OnDataReceived.Invoke(this,
                new DataEventArgs(t));
        }

        public void Disconnect() {
            try {
                myClient.Disconnect();
                OnConnection.Invoke(this,
                    new ConnectEventArgs(myClient.IsConnected));
            } catch (Exception e) {
                OnError?.Invoke(this,
                    new ErrorEventArgs(e, "SSH Disconnect Error", Host));
            }
        }

        public void SendData(string Data) {
            if (myClient.IsConnected) {
                if (Data.EndsWith("\r\n")) {
                    myShellStream.Write(Data);
                } else {
                    myShellStream.WriteLine(Data);
                }
            }
        }

        public void Dispose() {
            if (myClient != null) {
                if (myClient.IsConnected) {
                    Disconnect();
                }

                try {
                    myClient.Dispose();
                } catch (Exception e) {
                    OnError?.Invoke(this,
                        new ErrorEventArgs(e, "SSH SendData Error", Host));
                }
            }
        }

        private delegate void SshCommandCallback(SshConnection client,
            SshCommand Command);
    }
}
