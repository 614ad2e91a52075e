/*
 * Runs a CIP client connection from this slave to a cloud FITC server and relays joins between
 * that server and the local firmware. Sixty seconds after Initialize, it fetches the server group
 * list from a registration URL, records it in console.ini and connects to the server at
 * ServerConnectIndex. If the fetch fails, it retries on a timer. A secure-mode mismatch moves to
 * the next server and wraps back to the first, and a redirect replaces the list with one server.
 * m_Client is shared by every path: it is disposed and set to null before each reconnect, and
 * outbound joins are dropped while it is null.
 */
using System;
using System.Text;
using Crestron.Net.Utils;
using Crestron.Net.Socket;
using Crestron.Net.Utils.Http.Client;
using Crestron.Net.Utils.Http.Client.FITC;
using Crestron.Net.Utils.Win32;
using System.Timers;
using Microsoft.Win32;

namespace Crestron.UtsSlaveMgr
{
    class SlaveFITC : SlaveFusion
    {
        
        private CnTcpClientCipServerSocket m_Client = null;
        /// <summary>
        /// The application ID and IP ID sent in the CSI packet when the server reports program
        /// ready.
        /// </summary>
        short m_DefaultAPID = 10;
        short m_DefaultIPID = 2;
        private FITCUtil m_FITCDetails;
        /// <summary>
        /// Index into m_FITCDetails.GroupServers of the server being tried; it is reset to 0 on a
        /// redirect or after the last server fails.
        /// </summary>
        private int ServerConnectIndex = 0;
        private System.Timers.Timer m_RetryTimer;
        private System.Timers.Timer m_DelayStartTimer;
        /// <summary>
        /// Counts failed fetches of the server list, so that only every 20th retry logs its status.
        /// </summary>
        private int FITCDetailsRetryCounter = 0;

        

        public SlaveFITC(IpcServer ipcServer, MainWindow mainWindow, SlaveType type)
            : base(ipcServer, mainWindow, type)
        {
        }    
       
        /// <summary>
        /// Disposes the client and both timers. The catch keeps a failure in one Dispose from
        /// escaping through Disconnect.
        /// </summary>
        protected override void Dispose(bool bDisposing)
        {
            try
            {
                // Client
                if (m_Client != null)
                {
                    m_Client.Dispose();
                    m_Client = null;
                }
                // The delay timer is normally already null here, because OnDelayedStartTimer
                // clears it after it fires once.
                if(m_DelayStartTimer != null)
                {
                    m_DelayStartTimer.Stop();
                    m_DelayStartTimer.Dispose();
                }
                if (m_RetryTimer != null)
                {
                    m_RetryTimer.Stop();
                    m_RetryTimer.Dispose();
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception on SlaveFITC Dispose, err={0}", ex.Message.ToString());
            }
        }

        public override void Disconnect()
        {
            Dispose(true);
        }

        public override void Initialize()
        {
            //We need to delay 60 seconds before loading this slave.
            m_DelayStartTimer = new System.Timers.Timer(60000);
            // AutoReset false makes this a one-shot timer: InitializeDelayed runs once, 60000 ms
            // after Initialize.
            m_DelayStartTimer.AutoReset = false;
            m_DelayStartTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnDelayedStartTimer);
            m_DelayStartTimer.Start();
        }

        private void OnDelayedStartTimer(object sender, ElapsedEventArgs e)
        {
            m_DelayStartTimer.Stop();
            // Runs on a timer thread, not the caller's thread, so the rest of the slave may
            // already receive calls before the join map and client exist.
            InitializeDelayed();
            m_DelayStartTimer.Dispose();
            m_DelayStartTimer = null;
        }

        private void InitializeDelayed()
        {
            try
            {
                DbgTrace.TraceAlways("Starting FITC Slave");
                // The join map is built before the list fetch, so outbound joins can be mapped
                // even while the retries go on.
                InitializeJoinMap();
                if (!InitializeFITCList())
                {
                    // The first failure sets the counter to 1; the retry handler adds one on each
                    // further failure and logs with status when it reaches 20.
                    FITCDetailsRetryCounter++;
                    DbgTrace.TraceAlways("Unable to get FITC Details will try every 5 minutes now. But will only log error every 20 tries to avoid filling the log file.");
                    CreateRetryTimer();
                }
                else
                {
                    InitializeTcpClientCipServer();
                    InitConnect();
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception SlaveFITC Initialize, err={0}", ex.Message);
            }
        }

        private void CreateRetryTimer()
        {
            // 360000 ms is 6 minutes between attempts to fetch the server list.
            m_RetryTimer = new System.Timers.Timer(360000); //Retry every 6 minutes
            m_RetryTimer.AutoReset = true;
            m_RetryTimer.Elapsed += new System.Timers.ElapsedEventHandler(m_RetryTimer_Elapsed);
            m_RetryTimer.Start();
        }

        private void m_RetryTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // AutoReset is true, but the handler stops and disposes the timer on its first tick
            // and builds a new one after a failure, so each timer fires only once.
            m_RetryTimer.Stop();
            m_RetryTimer.Dispose();
            m_RetryTimer.Close();
            m_RetryTimer = null;
            bool fitcRegistered = false;
            // Trace of the counter: it is 1 after the first failure and rises by one per failed
            // retry. On the tick where it equals 20, the fetch logs its error and the counter
            // resets to 0; if that fetch fails too, it becomes 1 again. Status is therefore logged
            // about once every 20 attempts.
            if(FITCDetailsRetryCounter == 20)
            {
                fitcRegistered = InitializeFITCList(true);
                FITCDetailsRetryCounter = 0;
            }
            else
            {
                fitcRegistered = InitializeFITCList(false);
            }
            if (fitcRegistered == false)
            {
                FITCDetailsRetryCounter++;
                CreateRetryTimer();
            }
            else {
                InitializeTcpClientCipServer();
                InitConnect();
            }
        }

        /// <summary>
        /// Builds a client for the server at ServerConnectIndex, plain TCP or auto-negotiated TLS
        /// by its Secure flag. An existing client is kept, so callers null m_Client first to get a
        /// new one for another server. With an empty server list no client is made, and InitConnect
        /// then logs an error and returns.
        /// </summary>
        private void InitializeTcpClientCipServer()
        {
            if(m_FITCDetails.GroupServers.Count > 0)
            {
                DbgTrace.TraceAlways("Initializing connection to FITC Server Index = {0} Host={1} Port={2} SecureMode={3}", ServerConnectIndex, m_FITCDetails.GroupServers[ServerConnectIndex].Host, m_FITCDetails.GroupServers[ServerConnectIndex].Port, m_FITCDetails.GroupServers[ServerConnectIndex].Secure.ToString());
                if (m_FITCDetails.GroupServers[ServerConnectIndex].Secure == CLOUD_FITC_SCEURE.INSECURE) //NON-TLS
                {
                    if (m_Client == null)
                    {
                        m_Client = new CnTcpClientCipServerSocket();
                        // Both handlers are attached only when the client is created, so a kept
                        // client never gets duplicate subscriptions.
                        m_Client.CipSocket.CipEvent += new Action<object, TcpCipEventArgs>(OnCipEvent);
                        m_Client.SocketEvent += new Action<object, SocketEventArgs>(m_client_SocketEvent);
                    }
                }
                else if(m_FITCDetails.GroupServers[ServerConnectIndex].Secure == CLOUD_FITC_SCEURE.SECURE)
                {
                    if(m_Client == null)
                    {
                        m_Client = new CnTcpClientCipServerSocket(SecureMode.SECURE_MODE_AUTO);
                        m_Client.CipSocket.CipEvent += new Action<object, TcpCipEventArgs>(OnCipEvent);
                        m_Client.SocketEvent += new Action<object, SocketEventArgs>(m_client_SocketEvent);
                    }
                }
            }
        }

        private void InitConnect()
        {
            if (m_Client == null)
            {
                DbgTrace.TraceError("Trying to init FITC Connection but client is not Initialized");
                return;
            }
            string strRetryCnt = "";
            strRetryCnt = GetConnectRetryCount();

            // An empty setting gives a retry maximum of 0; any other value is parsed as an
            // integer.
            if (strRetryCnt.Length < 1)
            {
                m_Client.ConnectRetrialCountMax = 0;
            }
            else
            {
                m_Client.ConnectRetrialCountMax = Int32.Parse(strRetryCnt);
            }
          
            // The host and port come from the current server entry, so ServerConnectIndex must be
            // within the list before this is called.
            string strHost = m_FITCDetails.GroupServers[ServerConnectIndex].Host;
            int iPort = Convert.ToInt32(m_FITCDetails.GroupServers[ServerConnectIndex].Port);
            ConnectToFITC(strHost, iPort);
        }

        void m_client_SocketEvent(object arg1, SocketEventArgs arg2)
        {
            switch (arg2.SocketEventType)
            {
                // Only a secure-mode mismatch starts the move to the next server; every other
                // socket event is ignored here.
                case SocketEventType.Connect_Failed_SecureModeMisMatch:
                    OnConnectFailedEvent();
                        break;
                default:
                    break;
            }
        }

        private void ConnectToFITC(string strHost, int iPort)
        {
            try
            {
                if (m_Client != null)
                {
                    m_Client.Initialize(strHost, iPort);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception on ConnectToFITC, err={0}", ex.Message);
            }
        }
        
        /// <summary>
        /// Reads FITC/MAXRETRIES from console.ini in the settings folder, which is the
        /// CRESTRON_SETTINGS variable or d:\settings if it is unset. A missing or empty value is
        /// written back as "5" and returned, so the file holds the default after the first call.
        /// </summary>
        public string GetConnectRetryCount()
        {
            string strPath = string.Empty;


            strPath = Environment.GetEnvironmentVariable(@"CRESTRON_SETTINGS");
            if (strPath == null)
            {
                strPath = @"d:\settings";
            }
            strPath += @"\console.ini";
            if (IniReadValue("FITC", "MAXRETRIES", strPath).Length < 1)
            {
                // Default setting 5
                IniWriteValue("FITC", "MAXRETRIES", "5", strPath);
                return "5";
            }
            else
            {
                return IniReadValue("FITC", "MAXRETRIES", strPath);
            }
        }

        /// <summary>
        /// Writes one key into the FITC section of the same console.ini and returns the result of
        /// WritePrivateProfileString.
        /// </summary>
        public bool SetFITCSetting(string key, string value)
        {
            string strPath = string.Empty;

            strPath = Environment.GetEnvironmentVariable(@"CRESTRON_SETTINGS");
            if (strPath == null)
            {
                strPath = @"d:\settings";
            }
            strPath += @"\console.ini";

            return IniWriteValue("FITC", key, value, strPath);
        }

        /// <summary>
        /// Reads into a 255-character buffer with "" as the default, so a missing key or missing
        /// file returns an empty string and longer values are cut short.
        /// </summary>
        public string IniReadValue(string Section, string Key, string path)
        {
            StringBuilder sb = new StringBuilder(255);
            PInvoke.GetPrivateProfileString(Section, Key, "", sb, 255, path);
            return sb.ToString();
        }


        public bool IniWriteValue(string Section, string Key, string value, string path)
        {
            return PInvoke.WritePrivateProfileString(Section, Key, value, path);
        }

        public string FirmwareVersionString()
        {
            string strPath = string.Empty;

            strPath = Environment.GetEnvironmentVariable(@"CRESTRON_FIRMWARE");
            if (strPath == null)
            {
                strPath = @"c:\crestron\bin";
            }
            strPath += @"\UpxTaskMgr.ini";

            string strfw = IniReadValue("version", "PackageVersion", strPath);
            return strfw;
        }

        /// <summary>
        /// The FITCDeviceType registry value is used first. Registry.GetValue returns null when the
        /// key is absent and "" when only the value is absent, and both cases fall back to
        /// upxpanel/FITCDeviceType in UpxTaskMgr.ini.
        /// </summary>
        public string FITCDeviceTypeVersionString()
        {
            string devicetype = GetDeviceTypeRegistry();
            if(devicetype == string.Empty || devicetype == null)
            {
                string strPath = string.Empty;

                strPath = Environment.GetEnvironmentVariable(@"CRESTRON_FIRMWARE");
                if (strPath == null)
                {
                    strPath = @"c:\crestron\bin";
                }
                strPath += @"\UpxTaskMgr.ini";

                string strfw = IniReadValue("upxpanel", "FITCDeviceType", strPath);
                return strfw;
            }
            return devicetype;
        }

        public string GetDeviceTypeRegistry()
        {
            string strdevicetype = string.Empty;
            strdevicetype = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Crestron Electronics Inc.\ImageSettings", "FITCDeviceType", "");
            return strdevicetype;
        }

        /// <summary>
        /// A URL key in the FITC section of fitc.ini overrides the built-in registration address;
        /// an empty or missing key keeps the default.
        /// </summary>
        public string FITCURLString()
        {
            string strPath = string.Empty;
            strPath = Environment.GetEnvironmentVariable(@"CRESTRON_SETTINGS");
            if (strPath == null)
            {
                strPath = @"D:\SETTINGS\";
            }
            strPath += @"\fitc.ini";
            string strURLFITC = "https://api.cloud-registration.example/api/Registration"; // Default
            string strURL = IniReadValue("FITC", "URL", strPath);
            if (strURL.Length > 0)
            {
                return strURL;
            }
            else
            {
                return strURLFITC;
            }
        }

        private bool InitializeFITCList(bool logStatus = true)
        {
            // NUMBERofFITC is reset to "0" before the fetch, so console.ini reports no servers
            // unless this attempt gets a list.
            SetFITCSetting("NUMBERofFITC", "0");
            bool success = false;
            m_FITCDetails = null;
            // A new FITCUtil is made on every attempt, so no servers or errors carry over from an
            // earlier fetch.
            m_FITCDetails = new FITCUtil();
            m_FITCDetails.DeviceTypeVersion = FITCDeviceTypeVersionString();
            m_FITCDetails.FirmwareVersion = FirmwareVersionString();
            string strFITCURL = FITCURLString();
            DbgTrace.TraceAlways("Attempting FITC connection to CloudURL: " + strFITCURL);
            if(!m_FITCDetails.GetFitcDetails(strFITCURL, logStatus))
            {
                return false;
            }
            // Each server is recorded as GroupURLn, counted from 1. For example, two servers give
            // NUMBERofFITC=2, GroupURL1="url: host:port,SECURE" and GroupURL2 for the second one.
            // Entries from an earlier, longer list stay in the file.
            if (m_FITCDetails.GroupServers.Count > 0)
            {
                SetFITCSetting("NUMBERofFITC", m_FITCDetails.GroupServers.Count.ToString());
                string strGroupURL = string.Empty;
                int urlcount = 1;
                for (int i = 0; i < m_FITCDetails.GroupServers.Count; i++)
                {
                    strGroupURL = "url: ";
                    strGroupURL += m_FITCDetails.GroupServers[i].Host;
                    strGroupURL += ":";
                    strGroupURL += m_FITCDetails.GroupServers[i].Port.ToString();
                    strGroupURL += ",";
                    strGroupURL += m_FITCDetails.GroupServers[i].Secure.ToString();
                    SetFITCSetting("GroupURL" + urlcount.ToString(), strGroupURL);
                    urlcount++;
                }
              success = true;
            }
            else if (m_FITCDetails.LastError.Length > 0)
            {
                if (logStatus)
                {
                    DbgTrace.TraceAlways("Unable to get FITC connection details. msg = " + m_FITCDetails.LastError);
                }
                success = false;
            }
            else if (m_FITCDetails.LastStatus.Length > 0)
            {
                if (logStatus)
                {
                    DbgTrace.TraceAlways(m_FITCDetails.LastStatus);
                }
                success = false;
            }

            return success;
        }

        /// <summary>
        /// After a clear-all from the server, it sends clear-all back and queries reserved analog,
        /// serial, digital and array-start joins. It then asks the IPC server to resync this
        /// slave's state with the firmware.
        /// </summary>
        protected override void OnClearAll(TcpCipEventArgs args)
        {
            try
            {
                DbgTrace.TraceAlways("OnClearAll in FITC Slave");
                if (m_Client != null)
                {
                    DbgTrace.TraceAlways("OnClearAll in FITC Slave and Send Clear All");
                    m_Client.CipSocket.SendClearAll();
                    //To get all Reserve signal
                    m_Client.CipSocket.SendReservedJoinQuery(CntCmdType.ANALOG_TO_SERVER, null);
                    m_Client.CipSocket.SendReservedJoinQuery(CntCmdType.SERIAL_TO_SERVER, null);
                    m_Client.CipSocket.SendReservedJoinQuery(CntCmdType.DIGITAL_TO_SERVER, null);
                    m_Client.CipSocket.SendReservedJoinQuery(CntCmdType.ARRAY_START_TO_SERVER, null);
                }
               
                if(m_ipcServer != null)
                {
                    DbgTrace.TraceAlways("FITC Slave Notify firmware to sync with slave");
                    m_ipcServer.OnSlaveUpdateRequest(m_slaveType);
                }
                
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception SlaveServerFITC-OnClearAll, err={0}", ex.Message);
            }
        }
        /// <summary>
        /// Passes the end-of-reserved-join-query marker to the server, then tells the IPC server
        /// that the update for m_iPort is done. The IPC notice is sent even when there is no
        /// client.
        /// </summary>
        protected override void OnEndofReservedJoinQueryReply()
        {
            // Send Reserved Join Query End
            DbgTrace.TraceAlways("OnEndofReservedJoinQueryReply in FITC Slave, port={0}", m_iPort);
            if(m_Client != null)
            {
                DbgTrace.TraceAlways("FITC Slave Notify firmware Send Reserved JoinQuery");
                m_Client.CipSocket.SendReservedJoinQuery(CntCmdType.END_OF_RESERVED_JOIN_QUERY_REPLY, null);
            }
            m_ipcServer.OnEndofUpdateSlave(m_iPort);

        }

        /// <summary>
        /// Drops the connection, and no reconnect is scheduled from here. Outbound joins are
        /// discarded from then on, because m_Client stays null.
        /// </summary>
        protected override void OnFITCNotLic(TcpCipEventArgs args)
        {
            //Close socket
            m_Client.Dispose();
            m_Client = null;
            DbgTrace.TraceAlways("Receive Device not License from FITC Closing down connection");
        }

        /// <summary>
        /// The redirect target in args.CustParam replaces the whole server list, so later connect
        /// failures cycle over that single server.
        /// </summary>
        protected override void OnFITCRedirect(TcpCipEventArgs args)
        {
            m_Client.Dispose();
            m_Client = null;
            ServerConnectIndex = 0;
            m_FITCDetails.GroupServers.Clear();
            m_FITCDetails.GroupServers.Add(args.CustParam as GroupServer);
            DbgTrace.TraceAlways("Receive Fitc Redirect host={0} port={1} secure={2}", m_FITCDetails.GroupServers[0].Host, m_FITCDetails.GroupServers[0].Port, m_FITCDetails.GroupServers[0].Secure.ToString());
            InitializeTcpClientCipServer();
            InitConnect();
        }

        protected override void OnProgramReady(TcpCipEventArgs args)
        {
            DbgTrace.TraceAlways("Receive Program Ready from FITC");
            // Identifies this slave to the server with IP ID 2, app ID 10, the MAC bytes from the
            // fetched details and the machine name.
            m_Client.CipSocket.SendCSI(m_DefaultIPID, m_FITCDetails.MacBytes, m_DefaultAPID, Environment.MachineName);
            DbgTrace.TraceAlways("Sent CSI Packet to FITC");
        }

        private void OnConnectFailedEvent()
        {
            m_Client.Dispose();
            m_Client = null;
            // Failover trace: with 3 servers, a failure on index 0 tries 1, then 2. A failure on 2
            // gives 3, which is not below the count of 3, so the index returns to 0 and the cycle
            // starts again without end.
            ServerConnectIndex++;
            if (ServerConnectIndex < m_FITCDetails.GroupServers.Count)
            {
                InitializeTcpClientCipServer();
                InitConnect();
            }
            else
            {
                DbgTrace.TraceAlways("Unable to connect to any of the FITC servers. Will now reset retries counters and start again.");
                ServerConnectIndex = 0;
                InitializeTcpClientCipServer();
                InitConnect();
            }
        }

        /// <summary>
        /// The firmware join is translated through m_JoinMap, and -1 means it has no mapping.
        /// Unmapped joins, or joins sent while there is no client, are dropped without logging. The
        /// analog and serial sends below follow the same rule.
        /// </summary>
        public override void SendDigital(int iJoinOut, int iValue)
        {
            int iJoinOutMapped = 0;
            if (m_JoinMap != null)
            {
                iJoinOutMapped = m_JoinMap.GetMappedOutboundDigitalJoin(iJoinOut);
                if(iJoinOutMapped != -1)
                {
                    if (m_Client != null)
                    {
                        m_Client.CipSocket.SendDigital(iJoinOutMapped, iValue, null);
                    }
                }
            }
        }

        public override void SendAnalog(int iJoinOut, int iValue)
        {
            int iJoinOutMapped = 0;
            if (m_JoinMap != null)
            {
                iJoinOutMapped = m_JoinMap.GetMappedOutboundAnalogJoin(iJoinOut);
                if (iJoinOutMapped != -1)
                {
                    if (m_Client != null)
                    {
                        m_Client.CipSocket.SendAnalog(iJoinOutMapped, iValue, null);
                    }
                }
            }
        }

        public override void SendSerial(int iJoinOut, string str)
        {
            int iJoinOutMapped = 0;
            if (m_JoinMap != null)
            {
                iJoinOutMapped = m_JoinMap.GetMappedOutboundSerialJoin(iJoinOut);
                if (iJoinOutMapped != -1)
                {
                    if (m_Client != null)
                    {
                        m_Client.CipSocket.SendSerial(iJoinOutMapped, str, null);
                    }
                }
            }
        }

        /// <summary>
        /// Sends a CSI packet with the caller's values. It does nothing while there is no client.
        /// </summary>
        public void SendCSI(short IPID, byte[] MAC, short AppID, string strHost)
        {
            if (m_Client != null)
            {
                m_Client.CipSocket.SendCSI( IPID,  MAC, AppID, strHost);
            }
        }
       
    }
}
