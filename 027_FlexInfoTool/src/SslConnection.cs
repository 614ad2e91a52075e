/*
 * Keeps a TLS client session to a device over TcpClient, logs in by answering text prompts, and
 * hands later received text to subscribers. Connect starts an asynchronous TCP connect, and its
 * callback wraps the socket in an SslStream, runs the TLS handshake, starts a reader thread and
 * sends an empty line to draw a prompt. The reader passes each chunk to ClientRxCallback, which
 * answers login prompts and raises OnConnection at the first '>' prompt; later chunks go to
 * OnDataReceived. A one-second timer polls the socket and calls Disconnect when it is not
 * writable, and Disconnect nulls the client so the next Connect builds a new one.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Linq;
using System.IO;
using System.Security.Authentication;

namespace FlexInfoTool
{
    class SslConnection : IDisposable, IDeviceConnection
    {
        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check. Disconnect raises
        /// it with false, and the first '&gt;' prompt raises it with the socket's connected state.
        /// </summary>
        public event EventHandler<ConnectEventArgs> OnConnection = (a, b) => {};

        /// <summary>
        /// Handles all Data received from the device.
        /// </summary>
        public event EventHandler<DataEventArgs> OnDataReceived = (a, b) => {};

        /// <summary>
        /// Handles all error events that occored from the SslConnection
        /// </summary>
        public event EventHandler<ErrorEventArgs> OnError;

        /// <summary>
        /// Gets whether the device is connected
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (this.SslClient == null) { return false; }

                return this.SslClient.Connected;
            }
        }

        /// <summary>
        /// Created here for the first Connect. Disconnect sets it to null, and that null makes
        /// Connect build a fresh client with NoDelay and a one-second send timeout; this first
        /// instance gets neither setting.
        /// </summary>
        private TcpClient SslClient = new TcpClient();
        private SslStream SslClientStream;
        /// <summary>
        /// Counts the Password prompts answered since the last "Username: " prompt. More than three
        /// ends the session.
        /// </summary>
        private int PasswordAttempts;

        private delegate void TCPClientReceiveCallback(CtpConnection client, int BytesRead);

        private bool Disposed;
        /// <summary>
        /// Set by the first '&gt;' chunk after login, and cleared by Disconnect. Until it is set,
        /// received text is only checked for prompts and is never forwarded.
        /// </summary>
        private bool Authenticated;
        private string IpAddress;
        private int IpPort;
        private string Username;
        private string Password;
        private System.Threading.Timer PollTimer;
        private Thread RxThread;

        public SslConnection(string IpAddress, int Port, string Username, string Password)
        {
            this.IpAddress = IpAddress;
            this.IpPort = Port;
            this.Username = Username;
            this.Password = Password;

            if (PollTimer == null)
            {
                // Fires every second, starting one second after construction, even before Connect.
                // CheckConnection does nothing while the client is null or not connected.
                this.PollTimer = new System.Threading.Timer(this.CheckConnection, null, 1000, 1000);
            }
        }

        //Destructor
        ~SslConnection()
        {
            if (!Disposed)
            {
                //Runs the disconnect method for cleanup
                this.Dispose();
            }
        }

        private void CheckConnection(object O)
        {
            if(this.SslClient != null)
            {
                if (this.SslClient.Connected == true)
                {
                    try
                    {
                        // A timeout of 100000 microseconds waits up to 0.1 s for the socket to
                        // become writable, and false is taken as a dead link. Exceptions, such as
                        // a socket closed between the checks, are swallowed so the timer callback
                        // does not fail.
                        bool s1 = this.SslClient.Client.Poll(100000, System.Net.Sockets.SelectMode.SelectWrite);
                        if(s1 == false)
                        {
                            this.Disconnect();
                        }
                    }catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Connect to device with provided address and port.
        /// </summary>
        public void Connect()
        {
            // A null client means Disconnect ran earlier. A closed TcpClient cannot connect again,
            // so a new one is built here.
            if (this.SslClient == null)
            {
                this.SslClient = new TcpClient();
                this.SslClient.NoDelay = true;
                this.SslClient.SendTimeout = 1000;

            }

            if (this.SslClient.Connected == false)
            {
                // Returns at once; CtpClient_ConnectCallback finishes the TLS setup on a
                // thread-pool thread.
                this.SslClient.BeginConnect(this.IpAddress, this.IpPort, CtpClient_ConnectCallback, null);
            }
        }
        /// <summary>
        /// Disconnect from the device.
        /// </summary>
        public void Disconnect()
        {
            // Cleared so a new session must see a '>' prompt again before any data is forwarded.
            this.Authenticated = false;
            // Checks if there is a client still active to dispose of
            if (this.SslClient != null)
            {
                if (this.SslClient.Connected)
                {
                    
                    this.SslClientStream?.Close();
                    this.SslClient.Close();
                }

                // Nulling the client ends the reader loop's while condition and makes IsConnected
                // false. OnConnection(false) is raised only while a client exists, so a second
                // call raises nothing.
                this.SslClient = null;

               this.OnConnection(this, new ConnectEventArgs(false));

            }
        }

        /// <summary>
        /// Sends data to connected devices.
        /// </summary>
        /// <param name="Data">Data to sent to devices</param>
        public void SendData(string Data)
        {
            //Checks if already connected
            if (this.SslClient == null || this.SslClient.Connected == false) { return; }

            //Padds with a carraige return / line feed to push the data through if it's missing
            byte[] DataBytes;
            // For example "status" is sent as the bytes of "status\r\n", while "\r\n" goes out
            // unchanged. ASCII encoding turns any non-ASCII character into '?'.
            if (Data.EndsWith("\r\n"))
                DataBytes = Encoding.ASCII.GetBytes(Data);
            else
                DataBytes = Encoding.ASCII.GetBytes(string.Format("{0}\r\n", Data));

            //Wraps in a try catch in case send fails
            try
            {
                // Write failures, including a stream that is not set up yet, are reported through
                // OnError instead of being thrown to the caller.
                this.SslClientStream.Write(DataBytes, 0, DataBytes.Length);

            }
            catch (Exception Ex)
            {
                #region OnError Event
                if (this.OnError != null)
                    this.OnError(this, new ErrorEventArgs(Ex, "SSl SendData Error"));
                #endregion
            }
        }

        private void CtpClient_ConnectCallback(IAsyncResult ar)
        {
            if (ar.IsCompleted)
            {
                //Checks if connected
                if (this.SslClient.Connected == false)
                {
                    #region OnError Event
                    // A failed TCP connect is only reported. Disconnect is not called, so the
                    // client object is kept for the next Connect.
                    if (this.OnError != null)
                        this.OnError(this, new ErrorEventArgs(new Exception("SSl Connection Failure"), "SSL Connection Failure"));
                    #endregion
                    return;
                }

                if (this.SslClient.Connected)
                {
                    // The second argument, true, leaves the underlying network stream open when
                    // the SslStream is closed, so Disconnect closes the TcpClient separately.
                    this.SslClientStream = new SslStream(this.SslClient.GetStream(), true, new RemoteCertificateValidationCallback((sender, cert, chain, err) => { return true; }));
                    try
                    {
                        // Runs a synchronous TLS 1.2 handshake that uses the IP address as the
                        // target host name, with no client certificates and no revocation check.
                        // It runs on the callback thread, so the reader thread starts only after
                        // it succeeds.
                        SslClientStream.AuthenticateAsClient(this.IpAddress, null, SslProtocols.Tls12, false);
                    }
                    catch (Exception Ex)
                    {
                        if (this.OnError != null)
                            this.OnError(this, new ErrorEventArgs(Ex, "Error Authenticating as Client"));
                        this.Disconnect();
                        return;
                    }
                    //Starts the RX thread for the client
                    this.RxThread = new Thread(new ThreadStart(() => { this.ClientRead(this.ClientRxCallback); }));
                    this.RxThread.Start();
                    // The empty line makes the device print its first prompt, which the reader
                    // thread then answers.
                    SendData("\r\n");
                    
                }

            }
        }

        /// <summary>
        /// Received callback for the connected device.
        /// </summary>
        /// <param name="RxData">Received data from the device</param>
        private void ClientRxCallback(string RxData)
        {

            // The checks run in a fixed order and the first hit returns, so a chunk holding both a
            // prompt and a trailing '>' is handled only as the prompt. Chunks are raw read
            // results, so a prompt split across two reads is not recognised.
            if (RxData.StartsWith("REDIRECT"))
            {
                OnError?.Invoke(this, new ErrorEventArgs(new Exception("Authentication Enabled"), "Authentication is enabled.  Please use SSH/SSL to Connect."));
                this.Disconnect();
                return;
            }

            if (RxData.Contains("Login:"))
            {
                this.SendData(this.Username);
                return;
            }

            // The trailing space is part of the match. This prompt also resets the password count,
            // while "Login:" does not.
            if (RxData.Contains("Username: "))
            {
                this.SendData(this.Username);
                this.PasswordAttempts = 0;
                return;
            }

            if (RxData.Contains("Password:"))
            {
                this.SendData(this.Password);
                this.PasswordAttempts++;

                // The password is sent before the check, so the fourth prompt still gets it.
                // Prompts one to three give counts 1 to 3, and the fourth makes the count 4, which
                // is over 3 and disconnects.
                if (this.PasswordAttempts > 3)
                {
                    OnError?.Invoke(this, new ErrorEventArgs(new Exception("Invalide username or password"), "Invalid Username or password"));
                    this.Disconnect();
                    this.PasswordAttempts = 0;
                }
                return;
            }

            if (RxData.Contains("Invalid user name or password."))
            {
                OnError?.Invoke(this, new ErrorEventArgs(new Exception("Invalid username or password"), "Invalid Username or password"));
                this.Disconnect();
                return;
            }

            // The first chunk ending in '>' after login marks the session ready. Later chunks,
            // including '>' ones, fall through to OnDataReceived.
            if (RxData.EndsWith(">") && !this.Authenticated)
            {
                this.Authenticated = true;
                OnConnection(this, new ConnectEventArgs(this.SslClient.Connected));
                return;
            }

            if (this.Authenticated)
            {
                OnDataReceived(this, new DataEventArgs(RxData));
            }
        }

        /// <summary>
        /// Reads a TCP Client
        /// </summary>
        /// <param name="Callback">Callback for read success</param>
        private void ClientRead(Action<string> Callback)
        {
            // One 8192-byte buffer is reused for every read. Each Read returns whatever decrypted
            // data is available up to that size, not whole lines, and each byte then becomes one
            // char.
            byte[] ReadLine = new byte[8192];
            while (this.SslClient != null && this.SslClient.Connected)
            {
                try
                {
                    //Reads all available data from device
                    int Data = this.SslClientStream.Read(ReadLine, 0, 8192);
                    // Zero bytes means the remote side closed the stream.
                    if (Data == 0)
                    {
                        this.Disconnect();
                        break;
                    }
                    //Converts read line to string
                    string Output = new string(ReadLine.Take(Data).Select(b => (char)b).ToArray());
                    //Initiates callback for output
                    Callback.Invoke(Output);
                }
                catch
                {
                    // Any exception ends the session, including one thrown by an OnDataReceived
                    // subscriber, because the callback runs inside this try.
                    this.Disconnect();
                    break;
                }
            }
        }

        /// <summary>
        /// Shuts down and cleans resources created by the SslConnection class.
        /// </summary>
        public void Dispose()
        {
            // Closes the stream and socket, but unlike Disconnect it keeps the client reference,
            // leaves Authenticated as it is and raises no OnConnection. The Disposed flag makes a
            // second call, such as from the finalizer, do nothing.
            if (this.Disposed) { return; }

            //Checks if there is a client connection still active to dispose of
            if (this.SslClient != null)
            {
                if (this.SslClient.Connected)
                {
                    this.SslClientStream?.Close();
                    this.SslClient.Close();
                }
            }

            this.Disposed = true;
        }
    }
}
