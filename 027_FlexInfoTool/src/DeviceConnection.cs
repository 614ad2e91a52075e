using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FlexInfoTool
{
    public enum ConnectionType
    {
        UseSsh,
        UseCtp
    }

    /// <summary>
    /// A console session on a device (SSH, CTP or SSL) that InfoTask sends its command list over.
    /// </summary>
    public interface IDeviceConnection
    {
        bool IsConnected { get; }
        event EventHandler<ErrorEventArgs> OnError;
        event EventHandler<ConnectEventArgs> OnConnection;
        event EventHandler<DataEventArgs> OnDataReceived;
        void Connect();
        void Disconnect();
        void SendData(string Data);
    }

    public class ConnectEventArgs : EventArgs
    {
        public bool IsConnected;

        public ConnectEventArgs(bool IsConnected)
        {
            this.IsConnected = IsConnected;
        }
    }

    public class DataEventArgs : EventArgs
    {
        public string Data;

        public DataEventArgs(string Data)
        {
            this.Data = Data;
        }
    }

    public class ErrorEventArgs : EventArgs
    {
        public Exception Exception;
        public string Note;
        public string IpAddress;

        public ErrorEventArgs(Exception Exception, string Note, string IpAddress)
        {
            this.Exception = Exception;
            this.Note = Note;
            this.IpAddress = IpAddress;
        }

        public ErrorEventArgs(Exception Exception, string Note) : this(Exception, Note, string.Empty) { }
    }

    /// <summary>
    /// Plain TCP console (CTP, port 41795). Answers the login prompts with the credentials and
    /// reports the connection once the console prompt (">") arrives; after that every read is
    /// passed on through OnDataReceived.
    /// </summary>
    public class CtpConnection : IDisposable, IDeviceConnection
    {
        public event EventHandler<ConnectEventArgs> OnConnection = (a, b) => { };
        public event EventHandler<DataEventArgs> OnDataReceived = (a, b) => { };
        public event EventHandler<ErrorEventArgs> OnError;

        public bool IsConnected
        {
            get { return CtpClient?.Connected ?? false; }
        }

        private TcpClient CtpClient;
        private NetworkStream CtpStream;
        private Thread RxThread;
        private bool Authenticated;
        private int PasswordAttempts;
        private bool Disposed;
        private readonly string IpAddress;
        private readonly int IpPort;
        private readonly string Username;
        private readonly string Password;

        public CtpConnection(string IpAddress, int Port, string Username, string Password)
        {
            this.IpAddress = IpAddress;
            this.IpPort = Port;
            this.Username = Username;
            this.Password = Password;
        }

        public void Connect()
        {
            if (CtpClient == null)
            {
                CtpClient = new TcpClient();
                CtpClient.NoDelay = true;
                CtpClient.SendTimeout = 1000;
            }

            if (!CtpClient.Connected)
            {
                CtpClient.BeginConnect(IpAddress, IpPort, ConnectCallback, null);
            }
        }

        private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                CtpClient.EndConnect(ar);
            }
            catch (Exception Ex)
            {
                OnError?.Invoke(this, new ErrorEventArgs(Ex, "CTP Connection Failure", IpAddress));
                OnConnection(this, new ConnectEventArgs(false));
                return;
            }

            CtpStream = CtpClient.GetStream();
            RxThread = new Thread(ClientRead) { IsBackground = true };
            RxThread.Start();
            SendData("\r\n");
        }

        public void Disconnect()
        {
            Authenticated = false;
            if (CtpClient != null)
            {
                CtpStream?.Close();
                CtpClient.Close();
                CtpClient = null;
                OnConnection(this, new ConnectEventArgs(false));
            }
        }

        public void SendData(string Data)
        {
            if (CtpClient == null || !CtpClient.Connected) { return; }

            byte[] DataBytes = Encoding.ASCII.GetBytes(Data.EndsWith("\r\n") ? Data : Data + "\r\n");
            try
            {
                CtpStream.Write(DataBytes, 0, DataBytes.Length);
            }
            catch (Exception Ex)
            {
                OnError?.Invoke(this, new ErrorEventArgs(Ex, "CTP SendData Error", IpAddress));
            }
        }

        private void ClientRead()
        {
            byte[] Buffer = new byte[8192];
            while (CtpClient != null && CtpClient.Connected)
            {
                int Read;
                try
                {
                    Read = CtpStream.Read(Buffer, 0, Buffer.Length);
                }
                catch
                {
                    break;
                }
                if (Read <= 0)
                    break;
                ClientRxCallback(new string(Buffer.Take(Read).Select(b => (char)b).ToArray()));
            }
            if (CtpClient != null)
                Disconnect();
        }

        private void ClientRxCallback(string RxData)
        {
            if (Authenticated)
            {
                OnDataReceived(this, new DataEventArgs(RxData));
                return;
            }

            if (RxData.StartsWith("REDIRECT"))
            {
                OnError?.Invoke(this, new ErrorEventArgs(new Exception("Authentication Enabled"), "Authentication is enabled.  Please use SSH to Connect.", IpAddress));
                Disconnect();
                return;
            }

            if (RxData.Contains("Login:") || RxData.Contains("Username:"))
            {
                SendData(Username);
                return;
            }

            if (RxData.Contains("Password:"))
            {
                if (++PasswordAttempts > 3)
                {
                    OnError?.Invoke(this, new ErrorEventArgs(new Exception("Invalid username or password"), "Invalid Username or password", IpAddress));
                    Disconnect();
                    return;
                }
                SendData(Password);
                return;
            }

            if (RxData.TrimEnd().EndsWith(">"))
            {
                Authenticated = true;
                OnConnection(this, new ConnectEventArgs(true));
            }
        }

        public void Dispose()
        {
            if (Disposed) { return; }
            Disconnect();
            Disposed = true;
        }
    }
}
