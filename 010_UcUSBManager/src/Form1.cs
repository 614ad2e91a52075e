/*
 * Runs a window whose constructor starts a worker thread and a USBDeviceWatcher, both given the
 * form. Messages pushed onto RequestResponseQueue (the test button is one source) are taken by the
 * worker, serialized to JSON and sent over a NetMQ request socket to a local endpoint. Any reply
 * is deserialized and logged. The UI thread and the worker share the queue and the BShutdown flag.
 * Setting the flag, which Dispose does through DisposeIPC, is what ends the worker's loop. All
 * logging goes through Log, which writes nothing until initLogger has created the static logger.
 */
using System;
using System.Threading; 
using System.Windows.Forms;
using NetMQ;
using NetMQ.Sockets;
using Newtonsoft.Json;
using System.Collections.Generic;
using UcUSBManager.IPC;




namespace UcUSBManager
{
    public partial class Form1 : Form
    {

        #region members

        /// <summary>
        /// Producers push onto this queue and the worker thread pops from it. The setter swaps the
        /// instance the worker reads on its next pass.
        /// </summary>
        internal MsgQueue RequestResponseQueue
        {
            get
            {
                return _RequestResponseQueue;
            }
            set
            {
                _RequestResponseQueue = value;
            }
        }

        /// <summary>
        /// The worker reads this on every loop pass and the UI thread writes it on dispose, so both
        /// directions take _ShutdownLock.
        /// </summary>
        public bool BShutdown
        {
            get
            {
                bool bBool = false;
                lock (_ShutdownLock)
                {
                    bBool = _bShutdown;
                }
                return bBool;
            }
            set
            {
                lock (_ShutdownLock)
                {
                    _bShutdown = value;
                }
            }
        }

        #endregion

        #region privateMembers
        MsgQueue _RequestResponseQueue = new MsgQueue("RequestResponse");
        private object _ShutdownLock = new object();
        private bool _bShutdown;

        /// <summary>
        /// The lock and logger are static, so every Form1 instance writes through one LocalLogger,
        /// and Log serializes callers on WriteLogger.
        /// </summary>
        private static object WriteLogger = new object();
        private static LocalLogger logger = null;
        /// <summary>
        /// Fixed endpoint for every queued message; a new socket connects to it for each message.
        /// </summary>
        private static string _RRServiceURL = "tcp://localhost:41900";
        private Thread _RequestResponseServerThread;
        #endregion

        public Form1()
        {
            InitializeComponent();
            try
            {
                BShutdown = false;
                // CRESTRON_LOGS names the log folder. If it is unset, the value is null and
                // LocalLogger builds a path that starts with a backslash.
                string loggerPath = System.Environment.GetEnvironmentVariable("CRESTRON_LOGS");
                initLogger(loggerPath);
                Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][Initialize] Started  Request/Response Comm interface.");
                // The thread is not marked IsBackground, so it keeps the process alive until
                // BShutdown is set. The argument passed to Start is never read by the thread
                // method.
                _RequestResponseServerThread = new Thread(new ParameterizedThreadStart(RequestResponseServerThread));// start IPC
                _RequestResponseServerThread.Start(this);

                Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][Initialize] Started  USBDeviceWatcher");

                // Started after the worker thread, so the queue already has a consumer.
                USBDeviceWatcher objUsbDeviceWatcher = new USBDeviceWatcher(this);
                objUsbDeviceWatcher.initialization();



            }
            catch (Exception ex)
            {
                // A failure anywhere above is logged and swallowed, so the form still opens,
                // possibly without the worker or the watcher running.
                Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][Form1] Exception= " + ex.StackTrace.ToString());
            }

        }

        #region SetupMethods
        private void Form1_Load(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Replaces the static logger shared by all Form1 instances; LocalLogger multiplies the
        /// 5120000 size argument by 1024. On failure the previous logger, or null, stays in place,
        /// and when it is null Log writes nothing.
        /// </summary>
        public void initLogger(string logPath)
        {
            try
            {
                logger = new LocalLogger("USBDeviceWatcher.log", logPath, "UcUSBManager", 5120000);
                Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1] Logger Succeeded");
            }
            catch (Exception)
            {
            }

        }
        #endregion
        /// <summary>
        /// Polls the queue about once per millisecond. For each message it opens a fresh request
        /// socket, sends the JSON and waits up to one second for a reply before closing the socket,
        /// so messages go out one at a time.
        /// </summary>
        private void RequestResponseServerThread(object arg)
        {
            // An exception while handling one message is caught inside the loop and logged, so
            // later queued messages are still sent.
            try
            {
                string msgstr = string.Empty;
                Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread] Started Thread and Listening for request!!!");

                Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread] Connected to " + Form1._RRServiceURL);

                while (BShutdown != true)
                {
                    // Count is checked first so PopMsg is called only when something is queued.
                    if (RequestResponseQueue.Count() > 0)
                    {
                        try
                        {
                        using (var socket = new RequestSocket())
                        {
                            Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread] RequestResponseQueue Queue size =  " + RequestResponseQueue.Count());
                            object rrMsg = null;
                            RequestResponseQueue.PopMsg(ref rrMsg);
                            // The cast throws for anything that is not an RRMsg. The inner catch
                            // logs it, and the popped message is not put back.
                            RRMsg outgoRRMsg = (RRMsg)rrMsg;
                            string tempMsg = string.Format("Outgoing MSG: \nRequest Action=[{0}]  \nRequest Type=[{1}]  \nAction Level=[{4}] \nSub Action=[{2}]  \nSecureMode=[{6}]\nPayload=[{5}]\nTransactionID=[{3}] ", outgoRRMsg.requestAction, outgoRRMsg.requestResponseType, outgoRRMsg.requestSubType, outgoRRMsg.transactionID, outgoRRMsg.requestResponseActionLevel.ToString(), outgoRRMsg.requestPayLoad, outgoRRMsg.secureMode.GetHashCode().ToString());
                            Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread]" + tempMsg);
                            // Null members are left out of the JSON, so unset fields do not appear
                            // in what is sent.
                            msgstr = JsonConvert.SerializeObject(outgoRRMsg, new JsonSerializerSettings
                            { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore });
                            Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread] Full outgoing msgStr= " + msgstr);
                            Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread] msgStr Size= " + msgstr.Length);
                            Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread] Try to connect to " + Form1._RRServiceURL);
                            // Connect runs after serialization, so a message that fails to
                            // serialize never opens a connection.
                            socket.Connect(Form1._RRServiceURL);
                            Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread] Connected!!!");
                            Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread] Time to send request");
                            socket.SendFrame(msgstr);
                            Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread] Request sent ");
                            Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread] Sent request");
                            string strIncomingRequest = string.Empty;
                            // Blocks the worker for at most 1000 ms. The return value is not
                            // checked; only the out string is inspected.
                            socket.TryReceiveFrameString(TimeSpan.FromMilliseconds(1000), out strIncomingRequest);


                            if (strIncomingRequest != null)
                            {
                                if (strIncomingRequest != string.Empty)
                                {
                                    Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread] Receive Response back = " + strIncomingRequest);
                                    // The reply is only deserialized and logged; nothing is handed
                                    // back to whoever queued the request.
                                    RRMsg incomingRRMsgMsg = JsonConvert.DeserializeObject<RRMsg>(strIncomingRequest);
                                    Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread] Response for request Action=" + incomingRRMsgMsg.requestAction);
                                    Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread] Response for request SubType=" + incomingRRMsgMsg.requestSubType);
                                    Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread] Response for request ActionLevel=" + incomingRRMsgMsg.requestResponseActionLevel);
                                    Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread] Response for request Target=" + incomingRRMsgMsg.requestTarget);
                                    Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread] Response for request Payload=" + incomingRRMsgMsg.requestPayLoad);
                                    Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread] Response for request TransactionID=" + incomingRRMsgMsg.transactionID);
                                }
                                else
                                {
                                    Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread] Fail to get Response or request timeout");
                                }
                            }

                            // Close and continue skip Thread.Sleep(1), so the next queued message
                            // is handled at once; the using block still disposes the socket.
                            socket.Close();
                            continue;
                        }// using
                        }
                        catch (Exception ex)
                        {
                            // Logs the failure and falls through to the sleep, so the loop carries
                            // on with the next message.
                            Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread]  Exception ex=" + ex.Message);
                        }
                    }// if have any incomingMsg
                    // The short pause when the queue is empty keeps the poll loop from running a
                    // core at full speed.
                    Thread.Sleep(1);
                }//while

            }
            catch (Exception ex)
            {
                // Reached only for failures outside the per-message try. After it the thread ends
                // even though BShutdown may still be false.
                Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread]  Exception ex=" + ex.Message);
                Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread]  Exception ex=" + ex.Source.ToString());

            }
            Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread] Stop and close comm interface");

            Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread] Thread exit");

        }
        #region Logger
        /// <summary>
        /// Drops calls made before initLogger succeeds. The static lock orders writes coming from
        /// the UI and worker threads.
        /// </summary>
        public void Log(string threadID, string msg)
        {
            lock (WriteLogger)
            {
                if (logger == null) return;
                logger.WriteToLog(threadID, msg);
            }
        }
        #endregion
        /// <summary>
        /// Only raises the shutdown flag, which the worker sees on its next loop check. A message
        /// already in flight may still wait up to one second for its reply.
        /// </summary>
        public void DisposeIPC()
        {
            try
            {
                BShutdown = true;
            }
            catch (Exception ex)
            {
                Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][DisposeIPC]Exception on DisposeIPC, err=" + ex.Message);
            }
           
        }
        /// <summary>
        /// Signals the worker to stop on every call, whether or not disposing is true, before the
        /// base form releases its resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), @"[Form1][Dispose]");
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            DisposeIPC();
            base.Dispose(disposing);
        }
        #region test button utilities
        /// <summary>
        /// Builds a fixed test request with a fresh transaction ID and queues it. Sending and
        /// receiving happen later on the worker thread, so this handler never blocks on the
        /// network.
        /// </summary>
        private void SendMsgButton_Click(object sender, EventArgs e)
        {
            Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][SendMsgButton_Click] start");
            try
            {
                RRMsg outgoRRMsg = new RRMsg();
                outgoRRMsg.requestAction = RRAction.Set;
                outgoRRMsg.requestResponseType = RRObjectType.ChildDevicesObject;
                outgoRRMsg.requestTarget = "";
                outgoRRMsg.requestSubType = "FULL";
                outgoRRMsg.transactionID = GetTransactionID();
                outgoRRMsg.requestPayLoad = "Test Message";
                RequestResponseQueue.PushMsg(outgoRRMsg);
            }
            catch (Exception ex)
            {
                Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][SendMsgButton_Click] Exception on call SendMsgButton_Click ex=" + ex.Message);

            }
            Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][SendMsgButton_Click] Finish processing DeviceChange changes.");
        }
        #endregion
        /// <summary>
        /// Returns a new GUID string, or an empty string if creating it throws.
        /// </summary>
        private string GetTransactionID()
        {
            string txid = string.Empty;
            try
            {

                txid = System.Guid.NewGuid().ToString();
                Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][GetTransactionID]  Create new Transaction ID = " + txid);
            }
            catch (Exception ex)
            {
                Log(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), "[USBDeviceWatcher][GetTransactionID] Exception , err=" + ex.Message);
            }

            return txid;
        }

    }


}
