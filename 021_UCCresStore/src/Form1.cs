/*
 * Runs a Windows Forms host that keeps one device-state object in memory, saves it as JSON, and
 * serves it over two loopback NetMQ sockets. The constructor loads the stored object, then starts
 * a request/response thread on port 41900 and a publisher thread on port 41901. Requests arrive as
 * JSON messages. Get returns one serialized section of the store; Set, Status and None go through
 * the update handler, which may replace the USB child device list or the camera devices and then
 * saves the whole store. A USB list update also pushes a full ChildDevices snapshot onto a static
 * queue, which the publisher thread drains and broadcasts. Closing the form saves the store and
 * tells both threads to leave their loops.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using Newtonsoft.Json;
using Crestron.Device.Models;
using NetMQ;
using NetMQ.Sockets;
using Crestron.Utilities.Models;
using Crestron.Utilities.Models.ObjectComponents.ChildDevices;
using Crestron.Utilities.Models.ObjectComponents.UCEngine;
using Crestron.Utilities.Models.ObjectComponents.LogitechSync;
using Crestron.Utilities.Models.ObjectComponents.UcPresentationBox;
using Crestron.Utilities.Models.ObjectComponents.MtrStatus;
using Crestron.Utilities.Models.ObjectComponents.MtrCurrentState;

namespace UCCresStore
{
    /// <summary>
    /// Form that owns the shared store, its file paths and locks, and the two worker threads. The
    /// store, paths, queue and file locks are static so the static thread entry points and handlers
    /// reach the same state as the form instance.
    /// </summary>
    public class Form1 : Form
    {
        static int _RRPort = 41900;
        /// <summary>
        /// Port of the publisher socket, also bound on loopback. Subscribers receive two-frame
        /// messages whose first frame is the topic, for example "ChildDevices".
        /// </summary>
        static int _SPPort = 41901;

        //////////////////////
        // ----- Subscribe publisher interface ---------------
        static MsgQueue CresStoreEventQueue = new MsgQueue("CresStore");   // queue to save all events that need to be processed
        /// <summary>
        /// Guards _bRunPublisher. The UI thread writes the flag in Stop, and the publisher thread
        /// reads it on every loop pass.
        /// </summary>
        static object _RunPublisherLock = new object();
        /// <summary>
        /// Publisher loop flag. It starts true so the loop runs as soon as the thread starts, and
        /// only SetRunPublisherStatus(false) ends it.
        /// </summary>
        bool _bRunPublisher = true;

        /// <summary>
        /// Passed to the request thread as its start argument. The thread's loop checks its
        /// KeepRunning cancellation, and Stop is what cancels it.
        /// </summary>
        private CresStoreManager _RRCommServerMonitor;
        ///////////////////////
        // CresSTore Object settings
        private Thread _RRCommServer;
        /// <summary>
        /// Runs PublisherServerThread with this form as its argument. Like _RRCommServer it is
        /// created as a foreground thread, so it must leave its loop before the process can exit.
        /// </summary>
        private Thread _PublisherServer;
        /// <summary>
        /// Keeps LoadCresStore and SaveCresStore from touching CresStoreObjectFile at the same
        /// time. SaveCresStore is called from the request thread after every update and from Stop
        /// on the UI thread.
        /// </summary>
        private static object _CresStoreFileLock = new object();
        /// <summary>
        /// Held while writing UsbManagerListFile and, in ProcessCameraDevicesList,
        /// CameraDevicesManagerListFile. It also covers the rebuild of the child device list, so
        /// the bodies of the two update handlers never run at the same time.
        /// </summary>
        private static object _UsbManagerListFileLock = new object();

        /// <summary>
        /// Designer container that Dispose releases; InitializeComponent creates it empty.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Property CresStore Object file
        /// </summary>
        public static string CresStoreObjectFile { get; set; }

        /// <summary>
        /// Property USB Manager List file
        /// </summary>
        private static string UsbManagerListFile { get; set; }

        /// <summary>
        /// Property Camera Device List file
        /// </summary>
        private static string CameraDevicesManagerListFile { get; set; }

        /// <summary>
        /// Last USB device list parsed from a request payload. Each update replaces it whole, and
        /// it is used only to rebuild the child device dictionary.
        /// </summary>
        private static List<USBDevice> UsbManagerList = null;
        /// <summary>
        /// The in-memory device store shared by all threads. InitCresStore creates it, Get requests
        /// read it, the update handlers change it and SaveCresStore serializes it.
        /// </summary>
        private static Device _CresStore = null;


        /// <summary>
        /// Form constructor
        /// </summary>
        public Form1()
        {
            // Sets up the designer container and window size before any worker thread starts.
            InitializeComponent();

            // Any exception below is only logged, so the form still opens. The threads that come
            // after the failing step are then not started.
            try
            {

                // Init logger
                TagLogger.Init();
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1]", " Initialize.");

                // Get enviroment variables for setting file
                CresStoreObjectFile = Environment.GetEnvironmentVariable("CRESTRON_INTERNAL_SETTINGS");
                // Each path is the CRESTRON_INTERNAL_SETTINGS directory plus a fixed file name,
                // for example C:\Settings gives C:\Settings\CresStoreObject.json. If the variable
                // is unset, the null value concatenates as empty and the path becomes
                // \CresStoreObject.json, rooted at the current drive.
                CresStoreObjectFile += "\\CresStoreObject.json";

                UsbManagerListFile = Environment.GetEnvironmentVariable("CRESTRON_INTERNAL_SETTINGS");
                // ProcessUsbManagerList writes this file raw on each USB list update; nothing in
                // this form reads it back.
                UsbManagerListFile += "\\UsbManagerList.json";

                CameraDevicesManagerListFile = Environment.GetEnvironmentVariable("CRESTRON_INTERNAL_SETTINGS");
                // ProcessCameraDevicesList writes this file raw; like the USB list file, this form
                // only writes it.
                CameraDevicesManagerListFile += "\\CameraDevicesManagerList.json";


                // Init Svae file
                InitCresStore();

                // Init communication
                _RRCommServer = new Thread(RequestResponseCommInterfaceThread);
                // InitCresStore has already run at this point, so _CresStore exists before the
                // request thread can answer its first Get.
                _RRCommServerMonitor = new CresStoreManager("CommInterface", this);
                // The manager is handed to the thread as its start argument, and
                // RequestResponseCommInterfaceThread casts it back.
                _RRCommServer.Start(_RRCommServerMonitor);
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1]", " Initialize Done.");


                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1]", " Started  Pub/Sub Comm interface.");

                // init event publish 
                _PublisherServer = new Thread(PublisherServerThread);
                // The publisher gets the form itself so that its static entry point can call the
                // instance method RunPublisher, which reads the instance flag _bRunPublisher.
                _PublisherServer.Start(this);
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged here, not the exception message.
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1]", " Exception ex=" + ex.StackTrace.ToString());
            }
        }

        /// <summary>
        /// Override OnClosed Event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e)
        {
            // cleanup the communication
            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][OnClosed]", "Closing down UCCresStore");
            // Blocks the UI thread for half a second, then runs Stop. OnClosing has normally run
            // Stop already, so this second call saves the store again and repeats the stop
            // signals, which change nothing the second time.
            Thread.Sleep(500);
            Stop();

            // OnClosed called
            base.OnClosed(e);
        }

        /// <summary>
        /// Override OnClosing Event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // cleanup the communication
            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][OnClosing]", "Closing down UCCresStore");
            // The same half-second pause as in OnClosed. This handler never sets e.Cancel, so it
            // never holds the window open.
            Thread.Sleep(500);

            // First of the two Stop calls during shutdown; OnClosed makes the second one.
            Stop();

            // OnClosing called
            base.OnClosing(e);
        }


        /// <summary>
        /// Stop communication thread
        /// </summary>
        private void Stop()
        {
            // The order matters. The store is saved first, while the request thread may still be
            // serving, then the request loop is cancelled, then the publisher flag is cleared.
            // Each worker sees its signal on its next loop pass and then closes its socket.
            try
            {
                // say bye bye
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][Stop]", " call to stop ");

                // First save the file
                SaveCresStore();

                // close down communication request response
                _RRCommServerMonitor.KeepRunning.Cancel();

                // close down publisher server
                SetRunPublisherStatus(false);
            }
            catch (Exception ex)
            {
                // Only the message is logged. A failure at any step skips the steps after it.
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][Stop]", "Exception ex=" + ex.Message);
            }
        }

        /// <summary>
        /// Load CresStore from file
        /// </summary>
        /// <returns></returns>
        private string LoadCresStore()
        {
            // Stays empty when the file is missing or reading fails. InitCresStore turns that
            // empty text into a fresh store.
            String res = string.Empty;

            try
            {
                lock (_CresStoreFileLock)
                {
                    // A missing file is expected on first start; it is logged and the empty result
                    // is returned.
                    if (System.IO.File.Exists(CresStoreObjectFile))
                        res = System.IO.File.ReadAllText(CresStoreObjectFile);
                    else
                    {
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][LoadCresStore]", "File not found at " + CresStoreObjectFile);
                    }
                }
            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][LoadCresStore]", "Exception ex=" + ex.Message);
            }

            return res;
        }

        /// <summary>
        /// Save CresSore Object to file
        /// </summary>
        /// <returns></returns>
        static bool SaveCresStore()
        {
            bool res = false;

            try
            {
                string s = string.Empty;

                // Null values are left out of the JSON, so a null section is absent from the file.
                // It comes back null on the next load, and InitCresStore recreates it.
                s = JsonConvert.SerializeObject(_CresStore, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                });

                // Serialization runs outside the lock; only the file write is guarded against a
                // concurrent LoadCresStore or another save.
                lock (_CresStoreFileLock)
                {
                    // WriteAllText replaces the whole file on every save.
                    System.IO.File.WriteAllText(CresStoreObjectFile, s);
                }
            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][SaveCresStore]", "Exception ex=" + ex.Message);
            }

            return res;
        }

        /// <summary>
        /// Init CresStore
        /// </summary>
        /// <returns></returns>
        bool InitCresStore()
        {
            bool res = false;

            try
            {

                // Init the CresStore structure
                _CresStore = new Crestron.Device.Models.Device();

                // With no file, LoadCresStore returns an empty string and Json.NET gives null for
                // it, which the next check turns into a new Device. Malformed JSON throws instead:
                // the catch logs it, _CresStore stays the Device created just above, and none of
                // the section checks below run.
                _CresStore = JsonConvert.DeserializeObject<Crestron.Device.Models.Device>(LoadCresStore());
                if (_CresStore == null)
                    _CresStore = new Crestron.Device.Models.Device();

                // Each section missing from the file is replaced by a default instance, so a Get
                // serializes an empty object rather than finding null. Sections present in the
                // file keep their loaded values.
                if (_CresStore.Ethernet == null)
                    _CresStore.Ethernet = new Crestron.Component.Models.Ethernet();

                if (_CresStore.DeviceInfo == null)
                    _CresStore.DeviceInfo = new Crestron.Component.Models.DeviceInfo();

                if (_CresStore.CloudSettings == null)
                    _CresStore.CloudSettings = new Crestron.Component.Models.CloudSettings();

                if (_CresStore.ThirdPartyApplications == null)
                    _CresStore.ThirdPartyApplications = new Crestron.Component.Models.ThirdPartyApplications();

                if (_CresStore.CameraAccessory == null)
                    _CresStore.CameraAccessory = new Crestron.Utilities.Models.CameraAccessory();

                if (_CresStore.SystemVersions == null)
                    _CresStore.SystemVersions = new Crestron.Component.Models.SystemVersions();

                if (_CresStore.UiUserProject == null)
                    _CresStore.UiUserProject = new Crestron.Component.Models.UiUserProject();

                if (_CresStore.IpTable == null)
                    _CresStore.IpTable = new Crestron.Component.Models.IpTable();

                if (_CresStore.MtrStatus == null)
                    _CresStore.MtrStatus = new MtrStatus();

                if (_CresStore.AutoUpdateMaster == null)
                    _CresStore.AutoUpdateMaster = new Crestron.Component.Models.AutoUpdateMaster();

                if (_CresStore.DeviceCapabilities == null)
                    _CresStore.DeviceCapabilities = new Crestron.Component.Models.DeviceCapabilities();

                if (_CresStore.MtrCurrentState == null)
                    _CresStore.MtrCurrentState = new Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.MtrCurrentState();

                // Populated by USBManager
                if (_CresStore.ChildDevices == null)
                {
                    _CresStore.ChildDevices = new ChildDevices();
                    
                }

                // Populated by CameraAccessior
                if (_CresStore.CameraDevices == null)
                {
                    _CresStore.CameraDevices = new Crestron.Utilities.Models.CameraDevices();
                }

                if (_CresStore.UCEngine == null)
                    _CresStore.UCEngine = new UCEngine();

                if (_CresStore.LogitechSync == null)
                    _CresStore.LogitechSync = new LogitechSync();

                if (_CresStore.UcPresentationBox == null)
                    _CresStore.UcPresentationBox = new UcPresentationBox();
            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][InitCresStore]", "Exception ex=" + ex.Message);

            }

            return res;
        }

        /// <summary>
        /// Process all Response Commnication Interface
        /// </summary>
        /// <param name="arg"></param>
        private static void RequestResponseCommInterfaceThread(object arg)
        {
            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread]", " Started");

            // Grab the CresStore manager
            CresStoreManager CresStoreManager = (CresStoreManager)arg;

            try
            {
                string request = string.Empty;
                string response = string.Empty;

                // A response socket needs strict turns: after each request it receives, it must
                // send exactly one frame before it can receive again. That is why each handled
                // action below ends in SendFrame.
                using (var server = new ResponseSocket())
                {
                    // The socket is created and bound inside this thread, so only this thread ever
                    // uses it, as NetMQ sockets require. If the port is taken, Bind throws, the
                    // outer catch logs it and the thread exits.
                    server.Bind("tcp://127.0.0.1:" + _RRPort.ToString());
                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread]", " Listening for request[RequestResponse] on  tcp://127.0.0.1:" + _RRPort.ToString());

                    // Cancellation is checked between receive attempts. The 1 ms receive timeout
                    // limits how long an idle thread takes to notice that Stop has cancelled it.
                    while (!CresStoreManager.KeepRunning.IsCancellationRequested)
                    {
                        //  Wait for next request from client
                        if (server.TryReceiveFrameString(TimeSpan.FromMilliseconds(1), out request))
                        {
                            try
                            {
                                // parse the incoming message
                                RRMsg incomingMsg = JsonConvert.DeserializeObject<RRMsg>(request);

                                // Builds a multi-line log entry. The placeholders are filled out
                                // of argument order: {4} is the action level, {5} the payload and
                                // {6} the hash code of secureMode.
                                string msg = string.Format("|New| Receive: \nRequest Action=[{0}]  \nRequest Type=[{1}]  \nAction Level=[{4}] \nSub Action=[{2}]  \nSecureMode=[{6}]\nPayload=[{5}]\nTransactionID=[{3}] ", incomingMsg.requestAction, incomingMsg.requestResponseType, incomingMsg.requestSubType, incomingMsg.transactionID, incomingMsg.requestResponseActionLevel.ToString(), incomingMsg.requestPayLoad, incomingMsg.secureMode.GetHashCode().ToString());

                                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread]", msg);

                                // process request depending on requestActionType
                                switch (incomingMsg.requestAction)
                                {
                                    case RRAction.Get:
                                        {
                                            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread]", "Start Process of Action type = Get");

                                            // The Get result is a JSON string of one store
                                            // section. PackRequestResponseMsg then wraps it as the
                                            // payload of a reply that carries the request's object
                                            // type.
                                            response = ProcessGetRequest(incomingMsg, CresStoreManager);

                                            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread]", "Response Str=" + response);
                                            // The section JSON travels as a string inside the JSON
                                            // envelope, so a client deserializes the envelope
                                            // first and then its payload.
                                            server.SendFrame(PackRequestResponseMsg(response, incomingMsg.requestResponseType));

                                            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread]", "Response Sent");

                                            break;
                                        }

                                    case RRAction.Set:
                                        {
                                            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread]", "Start Process of Action type = Set");

                                            // The return value is only logged. The client gets
                                            // "OK" once the handler returns, because the handler
                                            // logs its own failures inside itself.
                                            response = ProcessSetRequest(incomingMsg, CresStoreManager);

                                            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread]", "ResponseStr=" + response);
                                            server.SendFrame(RequestAck("OK"));


                                            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread]", "Sent ACK");

                                            break;
                                        }

                                    case RRAction.Status:
                                        {
                                            // A Status request goes through the same processing as
                                            // Set, including the save to file, before it is
                                            // acknowledged.
                                            response = ProcessSetRequest(incomingMsg, CresStoreManager);
                                            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread]", "Action type = Status");
                                            server.SendFrame(RequestAck("OK"));
                                            break;
                                        }

                                    case RRAction.None:
                                        {
                                            // A None request is still run through
                                            // ProcessSetRequest, with its save to file, before the
                                            // acknowledgement below is sent.
                                            response = ProcessSetRequest(incomingMsg, CresStoreManager);
                                            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread]", "Action type = None");

                                            server.SendFrame(RequestAck("Not process because RRAction =  none"));

                                            break;
                                        }

                                } //switch

                            }
                            catch (Exception ex)
                            {
                                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread]", "Bad incoming reqtest Exception ex=" + ex.Message.ToString());
                            }

                        }

                    }//while

                    // close down server
                    server.Close();

                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread]", "Stop and close comm interface");
                }

            }
            catch (Exception ex)
            {
                // Reached when creating or binding the socket throws; the thread then ends without
                // serving any requests.
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread]", " Exception ex=" + ex.Message.ToString());
            }

            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestResponseCommInterfaceThread]", " Exit");
        }

        /// <summary>
        /// Create the ACK to send to client
        /// </summary>
        /// <returns></returns>
        static string RequestAck(string status)
        {
            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestAck]", "Start");

            string response = string.Empty;

            try
            {
                // The acknowledgement envelope has action Ack, object type None, an empty subtype,
                // target and version, and the given status text as its payload.
                RRMsg responseMsg = new RRMsg();

                responseMsg.requestAction = RRAction.Ack;
                responseMsg.requestResponseType = RRObjectType.None;
                responseMsg.requestSubType = string.Empty;
                responseMsg.requestTarget = string.Empty;
                responseMsg.requestPayLoad = status;
                // Every outgoing message gets a newly generated ID here; the request's own
                // transactionID is not copied into the reply.
                responseMsg.transactionID = GetTransactionID();
                responseMsg.MsgVersion = string.Empty;


                response = JsonConvert.SerializeObject(responseMsg, new JsonSerializerSettings());
            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestAck]", "Exception ex=" + ex.StackTrace.ToString());

            }

            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RequestAck]", "Done!!");

            // Returns an empty string if serialization throws, and the request thread then sends
            // that empty frame.
            return response;
        }

        /// <summary>
        /// Pack the server response
        /// </summary>
        /// <param name="status"></param>
        /// <param name="objectType"></param>
        /// <returns></returns>
        static string PackRequestResponseMsg(string status, RRObjectType objectType)
        {
            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][PackRequestResponseMsg]", "Start");

            string response = string.Empty;

            try
            {
                // Same envelope as RequestAck, but with action Get and the requested object type,
                // so a client can tell a data reply from an acknowledgement by requestAction.
                RRMsg responseMsg = new RRMsg();

                responseMsg.requestAction = RRAction.Get;
                responseMsg.requestResponseType = objectType;
                responseMsg.requestSubType = string.Empty;
                responseMsg.requestTarget = string.Empty;
                // Here status holds the serialized section, for example "{}" when the section is
                // absent.
                responseMsg.requestPayLoad = status;
                responseMsg.transactionID = GetTransactionID();
                responseMsg.MsgVersion = string.Empty;


                response = JsonConvert.SerializeObject(responseMsg, new JsonSerializerSettings());
            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][PackRequestResponseMsg]", "Exception ex=" + ex.StackTrace.ToString());

            }

            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][PackRequestResponseMsg]", "Done");

            return response;
        }

        /// <summary>
        /// Get transaction ID
        /// </summary>
        /// <returns></returns>
        static string GetTransactionID()
        {
            string tid = string.Empty;

            try
            {
                // Guid.NewGuid().ToString() gives the 36-character hyphenated form. If anything
                // throws, the catch leaves tid empty.
                tid = Guid.NewGuid().ToString();
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][GetTransactionID]", "Create new Transaction ID = " + tid);

            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][GetTransactionID]", "Exception , err=" + ex.Message);
            }

            return tid;
        }

        /// <summary>
        /// Set Run Publisher state
        /// </summary>
        /// <param name="s"></param>
        private void SetRunPublisherStatus(bool s)
        {
            // Uses the same lock as RunPublisherStatus, so the UI thread writes the flag under the
            // lock the publisher thread reads it with.
            lock (_RunPublisherLock)
            {
                _bRunPublisher = s;
            }
        }

        /// <summary>
        /// Get Run Publisher state
        /// </summary>
        /// <returns></returns>
        private bool RunPublisherStatus()
        {
            // Copies the flag under the lock and returns the copy. The publisher checks it once
            // per loop pass, so a false set by Stop ends the loop after at most the message being
            // sent.
            bool res = false;
            lock (_RunPublisherLock)
            {
                res = _bRunPublisher;
            }

            return res;
        }

        /// <summary>
        /// Run publisher
        /// </summary>
        private void RunPublisher()
        {
            try
            {
                // The socket is created, used and disposed on the publisher thread only.
                using (PublisherSocket server = new PublisherSocket())
                {
                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RunPublisher]", " Publisher socket binding OK");

                    // A publisher socket drops messages beyond 1000 queued for a slow subscriber
                    // instead of blocking this loop.
                    server.Options.SendHighWatermark = 1000;

                    // Bind throws if port 41901 is in use; the outer catch logs the stack trace
                    // and the thread finishes without publishing anything.
                    server.Bind("tcp://127.0.0.1:" + _SPPort.ToString());

                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RunPublisher]", " Publisher socket binding OK");

                    // Each pass sends one message when the queue has one; otherwise the thread
                    // sleeps for a millisecond and checks again.
                    while (RunPublisherStatus())
                    {

                        // Count and PopMsg are separate calls. Within this form only this thread
                        // pops, so a non-zero count means there is a message to take.
                        if (CresStoreEventQueue.Count() > 0)
                        {
                            // pull a msg
                            object msg = null;

                            // ProcessUsbManagerList pushes SubscribeMsg objects, and they are cast
                            // back to that type below.
                            CresStoreEventQueue.PopMsg(ref msg);


                            // Send Update to client
                            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RunPublisher][SendFrame]", "Have a update for type =" + ((SubscribeMsg)msg).requestType);

                            try
                            {
                                // Null fields are left out of the frame.
                                string frame = JsonConvert.SerializeObject((SubscribeMsg)msg, new JsonSerializerSettings
                                {
                                    NullValueHandling = NullValueHandling.Ignore
                                });

                                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RunPublisher][SendFrame]", ". Frame =" + frame);

                                // Sends a two-frame message. The first frame is requestType, used
                                // as the subscription topic, for example "ChildDevices"; the
                                // second is the JSON of the whole SubscribeMsg. A subscriber
                                // filtering on "ChildDevices" therefore receives every full child
                                // device snapshot.
                                server.SendMoreFrame(((SubscribeMsg)msg).requestType).SendFrame(frame);
                            }
                            catch (Exception ex)
                            {
                                // A failed send is logged and that message is dropped; the loop
                                // carries on with the next one.
                                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RunPublisher]", " Issue trying to send item from queue. Exception ex=" + ex.StackTrace.ToString());
                            }
                        }
                        else
                        {
                            // do some sleeping 
                            Thread.Sleep(1);
                        }

                    }//while

                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RunPublisher]", " Publisher Unbind ");

                    // Unbinding and then closing releases the port before the using block disposes
                    // the socket.
                    server.Unbind("tcp://127.0.0.1:" + _SPPort.ToString());

                    server.Close();

                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RunPublisher]", " Publisher Closed ");
                }

            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][RunPublisher]", " Exception ex=" + ex.StackTrace.ToString());
            }
        }
        #region Process Msg

        /// <summary>
        /// Process Get Request Message
        /// </summary>
        /// <param name="requestMsg"></param>
        /// <param name="CresStoreManager"></param>
        /// <returns></returns>
        private static string ProcessGetRequest(RRMsg requestMsg, CresStoreManager CresStoreManager)
        {
            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][ProcessGetRequest]", "Start");

            // Stays empty for any object type that has no case below.
            string response = string.Empty;
            try
            {
                // Each case serializes one section of _CresStore with default settings, so null
                // fields inside a section appear as null in the JSON. A missing section or store
                // answers "{}".
                switch (requestMsg.requestResponseType)
                {
                    case RRObjectType.ChildDevicesObject:
                        {
                            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][ProcessGetRequest]", "Type =ChildDevicesObject");

                            if (_CresStore != null)
                            {
                                if (_CresStore.ChildDevices != null)
                                {
                                    // The reply is the dictionary keyed ChildDevice1, ChildDevice2
                                    // and so on, as built by ProcessUsbManagerList.
                                    if (_CresStore.ChildDevices.ChildDeviceList != null)
                                        response = JsonConvert.SerializeObject(_CresStore.ChildDevices.ChildDeviceList, new JsonSerializerSettings());
                                    else response = "{}";
                                }
                            }
                            else response = "{}";
                            break;
                        }

                    // DeviceObject returns the same child device dictionary as ChildDevicesObject,
                    // not the whole Device.
                    case RRObjectType.DeviceObject:
                        {
                            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][ProcessGetRequest]", "Type = ChildDevicesObject");

                            if (_CresStore != null)
                            {
                                if (_CresStore.ChildDevices != null)
                                {
                                    if (_CresStore.ChildDevices.ChildDeviceList != null)
                                        response = JsonConvert.SerializeObject(_CresStore.ChildDevices.ChildDeviceList, new JsonSerializerSettings());
                                    else response = "{}";
                                }
                            }
                            else response = "{}";
                            break;
                        }


                    case RRObjectType.EthernetObject:
                        {
                            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][ProcessGetRequest]", "Type = EthernetObject");

                            if (_CresStore != null)
                            {
                                if (_CresStore.Ethernet != null)
                                    response = JsonConvert.SerializeObject(_CresStore.Ethernet, new JsonSerializerSettings());
                                else response = "{}";
                            }
                            else response = "{}";
                            break;
                        }


                    case RRObjectType.UCEngineObject:
                        {
                            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][ProcessGetRequest]", "Type = UCEngineObject");

                            if (_CresStore != null)
                            {
                                if (_CresStore.UCEngine != null)
                                    response = JsonConvert.SerializeObject(_CresStore.UCEngine, new JsonSerializerSettings());
                                else response = "{}";
                            }
                            else response = "{}";
                            break;
                        }
                    case RRObjectType.LogitechSyncObject:
                        {
                            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][ProcessGetRequest]", "Type = LogitechSyncObject");

                            if (_CresStore != null)
                            {
                                if (_CresStore.LogitechSync != null)
                                    response = JsonConvert.SerializeObject(_CresStore.LogitechSync, new JsonSerializerSettings());
                                else response = "{}";
                            }
                            else response = "{}";
                            break;
                        }

                    case RRObjectType.UcPresentationBoxObject:
                        {
                            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][ProcessGetRequest]", "Type = UcPresentationBoxObject");

                            if (_CresStore != null)
                            {
                                if (_CresStore.UcPresentationBox != null)
                                    response = JsonConvert.SerializeObject(_CresStore.UcPresentationBox, new JsonSerializerSettings());
                                else response = "{}";
                            }
                            else response = "{}";
                            break;
                        }
                    case RRObjectType.MtrCurrentStateObject:
                        {
                            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][ProcessGetRequest]", "Type = MtrCurrentStateObject");

                            if (_CresStore != null)
                            {
                                if (_CresStore.MtrCurrentState != null)
                                    response = JsonConvert.SerializeObject(_CresStore.MtrCurrentState, new JsonSerializerSettings());
                                else response = "{}";
                            }
                            else response = "{}";
                            break;
                        }

                    // Returns the camera devices section as last stored by
                    // ProcessCameraDevicesList or loaded from the file.
                    case RRObjectType.CameraDevices:
                        {
                            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][ProcessGetRequest]", "Type = CameraDevices");

                            if (_CresStore != null)
                            {
                                if (_CresStore.CameraDevices != null)
                                    response = JsonConvert.SerializeObject(_CresStore.CameraDevices, new JsonSerializerSettings());
                                else response = "{}";
                            }
                            else response = "{}";
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // If serialization fails, the response stays empty, and the request thread still
                // wraps and sends it.
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][ProcessGetRequest]", " Exception ex=" + ex.StackTrace.ToString());
            }

            return response;
        }

        /// <summary>
        /// Create Child device's list as result from grabbing the obect from CresStore Obejct
        /// </summary>
        /// <returns></returns>
        private string GetChildDevicesObject()
        {

            return string.Empty;
        }

        /// <summary>
        /// Set Request
        /// </summary>
        /// <param name="requestMsg"></param>
        /// <param name="CresStoreManager"></param>
        /// <returns></returns>
        private static string ProcessSetRequest(RRMsg requestMsg, CresStoreManager CresStoreManager)
        {
            string response = string.Empty;

            try
            {
                // Only USB child device lists and camera device lists change the store here.
                // Generic, DeviceObject, EthernetObject, ChildDevicesObject and any other type
                // leave it unchanged, yet the save after the switch runs for every request type.
                switch (requestMsg.requestResponseType)
                {
                    // Update USB Device List 
                    case RRObjectType.USBManagerChildDevicesObject:
                        {
                            ProcessUsbManagerList(requestMsg.requestPayLoad);
                            break;
                        }

                    // Update Small Object  
                    case RRObjectType.CameraDevices:
                        {
                            ProcessCameraDevicesList(requestMsg.requestPayLoad);
                            break;
                        }

                    // Update Generic Object  
                    case RRObjectType.Generic:
                        {
                            break;
                        }

                    // Update Small Object  
                    case RRObjectType.DeviceObject:
                        {
                            break;
                        }

                    // Update small Object  
                    case RRObjectType.EthernetObject:
                        {
                            break;
                        }

                    // Update Small Object  
                    case RRObjectType.ChildDevicesObject:
                        {
                            break;
                        }
                }

                // save CresSTore to file
                SaveCresStore();


            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][ProcessSetRequest]", " Exception ex=" + ex.StackTrace.ToString());
            }

            return response;
        }

        /// <summary>
        /// Process USB Manager List
        /// </summary>
        /// <param name="requestPayLoad"></param>
        private static void ProcessUsbManagerList(string requestPayLoad)
        {
            try
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][ProcessUsbManagerList]", "Start Process");

                // The whole update runs under one lock, so the file write, the parse and the
                // dictionary rebuild of one update cannot interleave with another update.
                lock (_UsbManagerListFileLock)
                {
                    // The raw payload is written before it is parsed, so the file keeps the last
                    // payload received even if that payload is not valid JSON.
                    System.IO.File.WriteAllText(UsbManagerListFile, requestPayLoad);

                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][ProcessUsbManagerList]", "Save last update");

                    if (UsbManagerList == null)
                    {
                        UsbManagerList = new List<USBDevice>();
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][ProcessUsbManagerList]", "Allocate UsbManagerList");
                    }

                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][ProcessUsbManagerList]", "Time to Deserialize  ");
                    // Replaces the list. A payload of "null" gives null and leads to the else
                    // branch below. Invalid JSON throws before the dictionary is cleared, so the
                    // child devices stay as they were.
                    UsbManagerList = JsonConvert.DeserializeObject<List<USBDevice>>(requestPayLoad);
                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][ProcessUsbManagerList]", "Time to Deserialize done ");

                    // first CresStore
                    if (_CresStore == null)
                        _CresStore = new Crestron.Device.Models.Device();

                    if (_CresStore.ChildDevices == null)
                        _CresStore.ChildDevices = new ChildDevices();

                    if (_CresStore.ChildDevices.ChildDeviceList == null)
                        _CresStore.ChildDevices.ChildDeviceList = new Dictionary<string, ChildDeviceList>();

                    // fill the ChildDevices structure
                    _CresStore.ChildDevices.ChildDeviceList.Clear();

                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][ProcessUsbManagerList]", "Time fill in ChildDevices");
                    // start walking the list
                    if (UsbManagerList != null)
                    {
                        // Keys number the devices in list order starting from 1; for example, a
                        // list of three devices gives ChildDevice1, ChildDevice2 and ChildDevice3.
                        // Because the dictionary was just cleared, these keys cannot collide.
                        int i = 1;
                        string gname = "ChildDevice";
                        foreach (USBDevice dev in UsbManagerList)
                        {
                            ChildDeviceList child1 = new ChildDeviceList();

                            // Connected is stored as its ToString text. The other fields are
                            // copied as they are, with DeviceName becoming Model and Firmware
                            // becoming FirmwareVersion.
                            child1.ConnectionStatus = dev.Connected.ToString();
                            child1.Model = dev.DeviceName;
                            child1.IpAddress = dev.IpAddress;
                            child1.Type = dev.Type;
                            child1.Status = dev.Status;
                            child1.FirmwareVersion = dev.Firmware;

                            _CresStore.ChildDevices.ChildDeviceList.Add(gname + i.ToString(), child1);
                            i++;
                        }

                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][ProcessUsbManagerList]", "Time fill in ChildDevices done");

                        // Publishes a FULL snapshot rather than a change, so a subscriber can
                        // replace its whole child device view with each message. An empty device
                        // list still publishes "{}".
                        SubscribeMsg msg = new SubscribeMsg();

                        msg.requestType = "ChildDevices";
                        msg.requestAction = "FULL";
                        msg.requestSubType = "";

                        msg.requestPayLoad = JsonConvert.SerializeObject(_CresStore.ChildDevices.ChildDeviceList, new JsonSerializerSettings
                        {
                            NullValueHandling = NullValueHandling.Ignore,
                            MissingMemberHandling = MissingMemberHandling.Ignore
                        });

                        // and tell the UI? 
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][ProcessUsbManagerList]", "Insert update to outgoing queue");
                        // Pushing onto the static queue hands the snapshot to the publisher
                        // thread, which sends it under the topic "ChildDevices".
                        CresStoreEventQueue.PushMsg(msg);
                    }
                    else
                    {
                        TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][ProcessUsbManagerList]", "UsbManagerList == null. Cannot do anything with payload");

                    }
                }

            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][ProcessUsbManagerList]", " Exception ex=" + ex.Message.ToString());
            }

        }

        /// <summary>
        /// Process Camera Devices List
        /// </summary>
        /// <param name="requestPayLoad"></param>
        private static void ProcessCameraDevicesList(string requestPayLoad)
        {
            try
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][ProcessCameraDevicesList]", "Start Process");

                // Uses the USB list lock, so a camera update and a USB update never run at the
                // same time.
                lock (_UsbManagerListFileLock)
                {
                    // As with the USB list, the raw payload is written to its file before it is
                    // parsed.
                    System.IO.File.WriteAllText(CameraDevicesManagerListFile, requestPayLoad);

                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][ProcessCameraDevicesList]", "Save last update");

                    // The parsed object replaces the whole section, and no subscriber message is
                    // queued. A "null" payload sets the section to null, and a later Get answers
                    // that with "{}".
                    _CresStore.CameraDevices = JsonConvert.DeserializeObject<Crestron.Utilities.Models.CameraDevices>(requestPayLoad);
                }
            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][ProcessCameraDevicesList]", " Exception ex=" + ex.Message.ToString());
            }
        }

        #endregion


        /// <summary>
        ///  Main thread publisher send event on port 41901
        /// </summary>
        private static void PublisherServerThread(object arg)
        {
            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][PublisherServerThread]", " Starting");

            // Grab the form
            Form1 form1 = (Form1)arg;

            try
            {
                // The static thread entry casts its argument back to the form to run the instance
                // loop. RunPublisher returns once its loop ends or after it logs an exception, and
                // the thread then logs that it has finished.
                form1.RunPublisher();
            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][PublisherServerThread]", " Exception ex=" + ex.StackTrace.ToString());
            }

            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "[Form1][PublisherServerThread]", " Finish");
        }

        /// <summary>
        /// Releases the designer component container when disposing, then lets the base form
        /// release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup: an empty component container and an 800 by 450 client area titled
        /// "Form1"; no controls are added.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Text = "Form1";
        }
    } // formUCCresStore
}//nameSpace UCCresStore
