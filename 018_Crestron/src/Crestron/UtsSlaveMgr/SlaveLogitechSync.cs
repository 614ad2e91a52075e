using System;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Threading;
using System.Management.Automation;
using Crestron.UtsSlaveMgr;
using Crestron.Net.Utils;
using Crestron.UtsSlaveMgr.Slaves.LogitechSyncProduct;

using System.Net.WebSockets;
using System.Timers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Google.Protobuf;
using Garlanix.Proto;

namespace Crestron.UtsSlaveMgr
{
    /// <summary>
    /// Overrides Initialize, SendDigital and SendSerial of SlaveServerBase; everything else runs on
    /// the listening thread or on timer callbacks started from those overrides.
    /// </summary>
    class SlaveLogitechSync : SlaveServerBase
    {
        /// <summary>
        /// Non-null while a listening thread exists. StartListeningThread starts a new one only
        /// when this is null, and the thread clears it in its finally block so a restart can
        /// follow.
        /// </summary>
        private Thread m_EventReaderThread;

        /// <summary>
        /// Snapshot of the chosen product. ParseProductResponseData replaces the whole object on
        /// each processed product list, and Initialize sends its default serialization.
        /// </summary>
        LogitechSyncProduct m_Product = new LogitechSyncProduct();
        /// <summary>
        /// Controls the receive loop and whether a finished thread schedules its own restart. It is
        /// false until the enable join arrives, so a thread started before that connects, skips the
        /// loop and ends without restarting.
        /// </summary>
        private bool m_bKeepRunningGarlanixSync = false;
        /// <summary>
        /// Compared with the four characters after vid_ in a product uuid, once they are
        /// lowercased.
        /// </summary>
        private String m_LogitechVID = "046d";
        /// <summary>
        /// EventCase name of the last product event logged; together with m_countSkippedEvents it
        /// lets each run of identical product events be logged once.
        /// </summary>
        private String m_previousProductEvent = "";

        /// <summary>
        /// Last RightSight join received, zero until the first one; SetRightSightJoin uses it to
        /// force the reported state when no product is connected.
        /// </summary>
        private uint m_uiSetRightSightJoin;
        /// <summary>
        /// Pending request for the full product list, sent on a pong and cleared by
        /// RequestCompleteStatus. It starts true so the first pong after the host version is known
        /// fetches products.
        /// </summary>
        private bool m_bRequestCompleteStatus = true;
        /// <summary>
        /// Pending firmware update request, set by the update join, by an UPGRADE serial string or
        /// by the retry timer, and cleared after UpdateAllFirmwareRequest runs.
        /// </summary>
        private bool m_bUpdateAllFirmwareRequest = false;
        /// <summary>
        /// -1 means no pending RightSight change, 0 a pending disable and 1 a pending enable;
        /// SetRightSightConfiguration sets it back to -1 whether or not a request is sent.
        /// </summary>
        private int m_iSetRightSightRequest = -1;
        /// <summary>
        /// Host version from the last ConfigurationResponse. While it is empty, every pong sends a
        /// host information request instead of any other pending request, and a failure of the
        /// listening thread resets it to empty.
        /// </summary>
        private String m_syncVersion = "";
        /// <summary>
        /// Serializes SendSerial calls only; the other handlers and the listening thread do not
        /// take it.
        /// </summary>
        private Object m_serialLock = new Object();
        /// <summary>
        /// Counts repeats of the same product event kind since that kind was last logged.
        /// </summary>
        private int m_countSkippedEvents = 0;

        /// <summary>
        /// One-shot delay before the listening thread is started or restarted; its handler stops it
        /// before starting the thread.
        /// </summary>
        private System.Timers.Timer m_EnableSyncTimer;
        /// <summary>
        /// One-shot delay after a RightSight join before the product's RightSight state is
        /// republished.
        /// </summary>
        private System.Timers.Timer m_RightSightTimer;
        /// <summary>
        /// Periodic check of firmware update progress. It is started by the update join and stopped
        /// on completion, after too many failed attempts, or when no update is available.
        /// </summary>
        private System.Timers.Timer m_UpdateNowTimer;
        /// <summary>
        /// Ticks of m_UpdateNowTimer that found no update running or found an error; with
        /// MAX_UPGRADE_ATTEMPTS at 3, the fourth such tick stops the timer.
        /// </summary>
        private int m_iUpgradeCount = 0;
        private int MAX_UPGRADE_ATTEMPTS = 3;
        /// <summary>
        /// Periodic timer, 300 seconds as StartListeningThread starts it, that only raises
        /// m_bRequestCompleteStatus; it is stopped when the listening thread ends.
        /// </summary>
        private System.Timers.Timer m_RequestCompleteStatusTimer;
        private int m_iRequestCompleteStatusCount = 0;
        /// <summary>
        /// EventCase name of the last firmware event. It stays empty until one arrives and is reset
        /// once completion has been seen.
        /// </summary>
        private String m_FirmwareUpdateStatus = "";
        /// <summary>
        /// JSON of the last product response processed, or the serialized default product; used to
        /// skip responses identical to it.
        /// </summary>
        private String m_prevProductData = "";
        /// <summary>
        /// Set from the active content camera serial join, together with a request for a fresh
        /// product list.
        /// </summary>
        private String m_ContentCameraName = "";
        /// <summary>
        /// Name from the active presenter camera join; isRoomCamera searches it for product names.
        /// </summary>
        private String m_RoomCameraName = "";
        /// <summary>
        /// True when the active camera has changed since the last product report, which forces the
        /// next product response to be processed even if unchanged. It starts true so the first
        /// response is always processed.
        /// </summary>
        private bool m_bCameraSwitched = true;

        public SlaveLogitechSync(IpcServer ipcServer, MainWindow mainWindow, SlaveType type) : base(ipcServer, mainWindow, type)
            {
            }

        /// <summary>
        /// Runs the action and logs any exception with its full text instead of rethrowing, so
        /// Initialize and the join handlers always return normally to their caller.
        /// </summary>
        public void TryCatch(Action action)
        {
            try { action(); }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Garlanix: Exception ERROR: \r\n   {0}", ex);
            }
        }

        public override void Initialize()
        {
            DbgTrace.TraceAlways("Garlanix: SlaveLogitechSync::Initialize IN.");

            TryCatch(() =>
            {
                // Sends the default product values before any Sync data exists and stores them as
                // the comparison baseline, then starts the listening thread. That thread stays in
                // its loop only once the enable join has set m_bKeepRunningGarlanixSync.
                string prodData = m_Product.Serialize_();
                m_prevProductData = prodData;
                this.m_ipcServer.OnSerialSlave(Serial.LOGITECH_SYNC_DATA_TO_XIO, prodData, SlaveType.LogitechSync, null);
                DbgTrace.TraceAlways("Garlanix: SlaveLogitechSync::Initial values of LogitechSync object sent to hydrogen via join 27719");

                StartListeningThread();
            });
            DbgTrace.TraceAlways("Garlanix: SlaveLogitechSync::Initialize OUT.");
        }

        public void StartListeningThread()
        {
            try
            {
                DbgTrace.TraceVerbose("Garlanix: SlaveLogitechSync::StartListeningThread IN.");
                // While a thread still exists, even one blocked in a receive, this call does
                // nothing, so restart timers never create a second reader.
                if (m_EventReaderThread == null)
                {
                    DbgTrace.TraceAlways("Garlanix: Starting ListeningThread.");
                    GarlanixSyncMessage garlanixSyncMsg = new GarlanixSyncMessage();
                    m_EventReaderThread = new Thread(new ThreadStart(this.ListeningThread));
                    m_EventReaderThread.Start();
                    // Asks for the product list on the next usable pong, and again every 300
                    // seconds through the status timer.
                    m_bRequestCompleteStatus = true;
                    StartRequestCompleteStatusTimer(300);
                }
                DbgTrace.TraceVerbose("Garlanix: SlaveLogitechSync::StartListeningThread OUT.");
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Garlanix: Exceptoin StartListeningThread: {0}.", e.Message);
            }
        }

        public void ListeningThread()
        {
            DbgTrace.TraceAlways("Garlanix: SlaveLogitechSync::ListeningThread IN");
            ClientWebSocket ws = new ClientWebSocket();

            try
            {
                // A certificate is accepted when the TLS check reports no errors, or when the
                // callback's sender is an HttpWebRequest whose request URI is a loopback address.
                System.Net.ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) =>
                    sslPolicyErrors == SslPolicyErrors.None || (sender is HttpWebRequest request && request.RequestUri.IsLoopback);
                var url = new Uri("wss://127.0.0.1:9506");

                // Blocks this thread until the connection attempt finishes. A failure surfaces as
                // an exception from Wait and is handled by the catch below, which also resets the
                // reported version.
                ws.ConnectAsync(url, CancellationToken.None).Wait();
                
                if (ws.State != WebSocketState.Open)
                {
                    throw new Exception("Connection with Logitech Sync is not open.");
                }

                GarlanixSyncMessage probeMessage = new GarlanixSyncMessage();
                probeMessage.Request = new Request();
                probeMessage.Request.ProductRequest = new ProductRequest();
                probeMessage.Request.ProductRequest.GetAllProductsRequest = new GetAllProductsRequest();

                byte[] protoMessage = probeMessage.ToByteArray();
                ArraySegment<byte> dataProduct = new ArraySegment<byte>(protoMessage);

                var buffer = new ArraySegment<byte>(new byte[4048]);

                var msgStream = new System.IO.MemoryStream();

                // Counts pongs in a row for the log only; any other message type resets it to
                // zero.
                int iAckCount = 0;
                // The flag is read only between receives, and ReceiveAsync is given no
                // cancellation, so clearing the flag ends the loop only after the next message
                // arrives.
                while (m_bKeepRunningGarlanixSync == true)
                {
                    var resultTask = ws.ReceiveAsync(buffer, CancellationToken.None);
                    resultTask.Wait();

                    var result = resultTask.Result;
                    // The bytes of each receive are collected, and the message is parsed once the
                    // receive that ends it arrives, so messages larger than the buffer are kept
                    // whole.
                    // The buffer is reused across receives, so the message bytes are copied
                    // out before parsing.
                    msgStream.Write(buffer.Array, buffer.Offset, result.Count);
                    // Until the final fragment arrives, the loop only accumulates bytes and goes
                    // back to ReceiveAsync.
                    if (result.EndOfMessage)
                    {
                        byte[] barr = msgStream.ToArray();
                        // Empties the stream so the next message starts clean; ToArray has already
                        // copied the bytes out.
                        msgStream.SetLength(0);
                        // ParseFrom throws on malformed bytes, which leaves the loop through the
                        // catch and, if the service is still enabled, schedules a restart.
                        var responseMessage = Garlanix.Proto.GarlanixSyncMessage.Parser.ParseFrom(barr);

                        switch (responseMessage.MessageCase)
                        {
                        case GarlanixSyncMessage.MessageOneofCase.Pong:
                            DbgTrace.TraceVerbose("Garlanix: Received a pong message. {0}", ++iAckCount);
                            // Each pong is acknowledged, then at most one pending request is sent,
                            // in this priority: host information while the version is unknown,
                            // firmware update, RightSight change, product list. Example: with a
                            // version known, m_bUpdateAllFirmwareRequest false and
                            // m_iSetRightSightRequest at 1, the RightSight change goes out and the
                            // product list waits for a later pong.
                            SendAckMsg(ref ws, ref responseMessage);

                            // Needed by Crestron UI
                            if (m_syncVersion == "")
                                GetHostInformationRequest(ref ws);
                            else if (m_bUpdateAllFirmwareRequest == true)
                                UpdateAllFirmwareRequest(ref ws);
                            else if (m_iSetRightSightRequest >= 0)
                                SetRightSightConfiguration(m_iSetRightSightRequest, ref ws);
                            else if (m_bRequestCompleteStatus == true)
                                RequestCompleteStatus(ref ws);

                            break;

                        case GarlanixSyncMessage.MessageOneofCase.Response:
                            iAckCount = 0;
                            // The response is handled before the ack is sent, so the ack goes out
                            // only after any joins it triggers.
                            HandleResponseMsg(responseMessage);
                            SendAckMsg(ref ws, ref responseMessage);
                            break;

                        case GarlanixSyncMessage.MessageOneofCase.Ack:
                            iAckCount = 0;
                            DbgTrace.TraceAlways("Garlanix: Ack recieved.");
                            break;

                        case GarlanixSyncMessage.MessageOneofCase.Event:
                            iAckCount = 0;
                            // The event is handled and then acknowledged; HandleEvent also raises
                            // the product list request for the next pong.
                            HandleEvent(ref ws, ref responseMessage);
                            SendAckMsg(ref ws, ref responseMessage);
                            break;

                        default:
                            // Unrecognised message kinds are still acknowledged.
                            iAckCount = 0;
                            DbgTrace.TraceAlways("Garlanix: Default message response recieved. {0}", responseMessage.MessageCase);
                            SendAckMsg(ref ws, ref responseMessage);
                            break;
                        }
                        responseMessage = null;
                        barr = null;
                    }
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Garlanix: ERROR connecting to Sync, please try 'Toolbox>LogitechSync True' wait for about 5 minutes");
                DbgTrace.TraceAlways("Garlanix: Exception ListeningThread: Error listening thread: {0}", e.Message);
                // Clearing the version makes the next connection ask for host information first
                // and reports an empty version on the join.
                m_syncVersion = "";
                m_ipcServer.OnSerialSlave(Serial.LOGITECH_SYNC_VERSION, m_syncVersion, SlaveType.LogitechSync, null);
            }
            finally
            {
                DbgTrace.TraceAlways("Garlanix: finally: clean up ");
                if (ws != null)
                    ws.Dispose();

                // Clearing the thread reference lets StartListeningThread create a new reader. The
                // status timer is stopped so it does not keep raising requests while there is no
                // connection.
                m_EventReaderThread = null;

                StopTheTimer(ref m_RequestCompleteStatusTimer);
            }

            DbgTrace.TraceAlways("Garlanix: SlaveLogitechSync::ListeningThread OUT");

            // Only while the service is still enabled does a failed or finished thread schedule
            // another attempt, 60 seconds later, through the same timer the enable join uses.
            if (m_bKeepRunningGarlanixSync == true)
            {
                DbgTrace.TraceAlways("Garlanix: SlaveLogitechSync::ListeningThread, will try to restart this thread in next one minute");
                StartEnableSyncTimer(60);
            }
        }

        // https://stackoverflow.com/questions/29907452/can-websocket-client-send-data-and-not-wait-for-a-response
        public async void SendData(ArraySegment<byte> data, ClientWebSocket ws)
        {
            try
            {
                // Because the method is async void, the caller resumes at the first await, and
                // exceptions from the send are caught here rather than returned. Every other send
                // in this class blocks with Wait instead.
                await ws.SendAsync(data, WebSocketMessageType.Binary, true, CancellationToken.None);
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Garlanix: Exceptoin SendData: {0}.", e.Message);
            }
        }

        /// <summary>
        /// Requests host information. The ConfigurationResponse it produces sets m_syncVersion
        /// through HandleResponseMsg, which stops these requests on later pongs. A failed send is
        /// only logged, so the next pong tries again.
        /// </summary>
        public void GetHostInformationRequest(ref ClientWebSocket ws)
        {
            try
            {
                DbgTrace.TraceAlways("Garlanix: GetHostInformationRequest.");
                GarlanixSyncMessage message = new GarlanixSyncMessage();
                message.Request = new Request();
                message.Request.ConfigurationRequest = new GarlanixSyncConfigurationRequest();
                message.Request.ConfigurationRequest.GetHostInformationRequest = new GetHostInformationRequest();

                byte[] bytes = message.ToByteArray();                
                ArraySegment<byte> data = new ArraySegment<byte>(bytes);
                ws.SendAsync(data, WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Garlanix: Exceptoin GetHostInformationRequest: {0}.", e.Message);
            }
        }

        /// <summary>
        /// Asks for all products. The flag is cleared only after the send completes, so a failed
        /// send leaves it set and the next pong tries again.
        /// </summary>
        public void RequestCompleteStatus(ref ClientWebSocket ws)
        {
            try
            {
                DbgTrace.TraceAlways("Garlanix: RequestCompleteStatus.");
                GarlanixSyncMessage message = new GarlanixSyncMessage();
                message.Request = new Request();
                message.Request.ProductRequest = new ProductRequest();
                message.Request.ProductRequest.GetAllProductsRequest = new GetAllProductsRequest();

                byte[] bytes = message.ToByteArray();
                ArraySegment<byte> data = new ArraySegment<byte>(bytes);
                ws.SendAsync(data, WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
                m_bRequestCompleteStatus = false;
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Garlanix: Exceptoin RequestCompleteStatus: {0}.", e.Message);
            }
        }

        /// <summary>
        /// Builds a GetLatestFirmwareByProductIdRequest and blocks until it is sent; any failure is
        /// only logged.
        /// </summary>
        public void RequestLatestFwVersion(ref ClientWebSocket ws)
        {
            try
            {
                DbgTrace.TraceAlways("Garlanix: \nRequestLatestFwVersion.");
                GarlanixSyncMessage message = new GarlanixSyncMessage();
                message.Request = new Request();
                message.Request.FirmwareRequest = new FirmwareRequest();
                message.Request.FirmwareRequest.GetLatestFirmwareByProductIdRequest = new GetLatestFirmwareByProductIdRequest();
                message.Request.FirmwareRequest.GetLatestFirmwareByProductIdRequest.ProductUuid = "";

                byte[] bytes = message.ToByteArray();
                ArraySegment<byte> data = new ArraySegment<byte>(bytes);
                ws.SendAsync(data, WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Garlanix: Exceptoin RequestLatestFwVersion: {0}.", e.Message);
            }
        }

        /// <summary>
        /// Sends an update-all request only when the product reports IsFirmwareUpdateAvailable as
        /// exactly "True"; otherwise it stops the update polling timer so no further retries are
        /// raised. The pending flag is cleared in both cases, but a send that throws skips that
        /// step and leaves the flag set for the next pong.
        /// </summary>
        public void UpdateAllFirmwareRequest(ref ClientWebSocket ws)
        {
            try
            {
                DbgTrace.TraceAlways("Garlanix: UpdateAllFirmwareRequest.");
                if (m_Product.IsFirmwareUpdateAvailable == "True")
                {
                    GarlanixSyncMessage message = new GarlanixSyncMessage();
                    message.Request = new Request();
                    message.Request.FirmwareRequest = new FirmwareRequest();
                    message.Request.FirmwareRequest.UpdateAllFirmwareRequest = new UpdateAllFirmwareRequest();
                    byte[] bytes = message.ToByteArray();
                    ArraySegment<byte> data = new ArraySegment<byte>(bytes);
                    ws.SendAsync(data, WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
                    DbgTrace.TraceAlways("Garlanix: update_now, UpdateAllFirmwareRequest, just started updating, will take a few minutes...");
                    DbgTrace.TraceAlways("Garlanix: update_now, RequestCompleteStatusTimer started, 5 minutes");
                }
                else
                {
                    StopTheTimer(ref m_UpdateNowTimer);
                    DbgTrace.TraceAlways("Garlanix: update_now, UpdateAllFirmwareRequest, UpdateNowTimer stopped, will not updatae firmware because: IsFirmwareUpdateAvailable:{0} && FirmwareUpdateStatus:{1}", m_Product.IsFirmwareUpdateAvailable, m_FirmwareUpdateStatus);
                }
                m_bUpdateAllFirmwareRequest = false;
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Garlanix: Exceptoin: {0}.", e.Message);
            }
        }

        /// <summary>
        /// Sends a change only when the current state is exactly "True" or "False" and differs from
        /// the request. Example: current "True" with iEnable 0 gives desired "False" and a disable
        /// request. A lower-case "true", which SetRightSightJoin can store, sends nothing. The
        /// pending request is cleared in every case.
        /// </summary>
        public void SetRightSightConfiguration(int iEnable, ref ClientWebSocket ws)
        {
            try
            {
                string bCurrentRS = m_Product.IsRightSightEnabled;
                string bDesiredRS = (iEnable == 0) ? "False" : "True";
                if ((bCurrentRS == "True" || bCurrentRS == "False") && bCurrentRS != bDesiredRS)
                {
                    SetRightSightConfigurationRequest(m_Product.UUID, (iEnable == 0) ? false : true, ref ws);
                }
                else
                {
                    DbgTrace.TraceAlways("Garlanix: SetRightSightConfiguration will not change because currect {0}, desired {1}", bCurrentRS, bDesiredRS);
                }

                m_iSetRightSightRequest = -1;
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Garlanix: Exceptoin SetRightSightConfiguration: {0}.", e.Message);
            }
        }

        /// <summary>
        /// Maps ProductName, ignoring case, to the model enum; any name other than RALLY, MEETUP or
        /// RALLYCAMERA is sent as Unknown, and a null name throws in ToUpper and is only logged.
        /// The built request is copied into the message with the generated copy constructor and
        /// sent, blocking until done.
        /// </summary>
        public void SetRightSightConfigurationRequest(String uuid, bool bEnable, ref ClientWebSocket ws)
        {
            try
            {
                DbgTrace.TraceAlways("Garlanix: SetRightSightConfigurationRequest {0}", bEnable);
                SetRightSightConfigurationRequest other = new SetRightSightConfigurationRequest();
                other.ProductUuid = uuid;
                if (m_Product.ProductName.ToUpper() == "RALLY")
                {
                    other.ProductModel = Product.Types.Model.Rally;
                }
                else if (m_Product.ProductName.ToUpper() == "MEETUP")
                {
                    other.ProductModel = Product.Types.Model.Meetup;
                }
                else if (m_Product.ProductName.ToUpper() == "RALLYCAMERA")
                {
                    other.ProductModel = Product.Types.Model.RallyCamera;
                }
                else
                {
                    other.ProductModel = Product.Types.Model.Unknown;
                }
                other.Enabled = bEnable;

                // Mode is set to Dynamic only when enabling; a disable request keeps the field's
                // default.
                if (bEnable)
                {
                    other.Mode = RightSightConfiguration.Types.Mode.Dynamic;
                }

                DbgTrace.TraceAlways("Garlanix: SetRightSightConfigurationRequest: other.ProductUuid {0}, other.ProductModel {1}, other.Mode {2}.", other.ProductUuid, other.ProductModel, other.Mode);
                GarlanixSyncMessage message = new GarlanixSyncMessage();
                message.Request = new Request();
                message.Request.VideoSettingsRequest = new VideoSettingsRequest();
                message.Request.VideoSettingsRequest.SetRightSightConfigurationRequest = new SetRightSightConfigurationRequest(other);

                byte[] bytes = message.ToByteArray();
                ArraySegment<byte> data = new ArraySegment<byte>(bytes);
                ws.SendAsync(data, WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Garlanix: Exceptoin SetRightSightConfigurationRequest: {0}.", e.Message);
            }
        }

        /// <summary>
        /// Echoes the received message's header Guid back in an Ack. If a message has no header,
        /// reading the Guid throws; this is only logged and no ack is sent.
        /// </summary>
        public void SendAckMsg(ref ClientWebSocket ws, ref GarlanixSyncMessage responseMessage)
        {
            try
            {
                GarlanixSyncMessage m = new GarlanixSyncMessage();
                m.Ack = new Ack();
                m.Ack.ResponseGuid = responseMessage.Header.Guid;
                byte[] bytes = m.ToByteArray();
                ArraySegment<byte> data = new ArraySegment<byte>(bytes);
                ws.SendAsync(data, WebSocketMessageType.Binary, true, CancellationToken.None).Wait();                
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Garlanix: Exceptoin SendAckMsg: {0}.", e.Message);
            }
        }

        /// <summary>
        /// Always returns false after logging.
        /// </summary>
        public bool HandleAck(GarlanixSyncMessage responseMessage)
        {
            DbgTrace.TraceAlways("Garlanix: HandleAck handled.");
            return false;
        }

        /// <summary>
        /// Logs events by payload kind, then raises m_bRequestCompleteStatus so the next pong
        /// fetches the product list again. An exception while reading the event skips that flag.
        /// Always returns false.
        /// </summary>
        public bool HandleEvent(ref ClientWebSocket ws, ref GarlanixSyncMessage responseMessage)
        {
            try
            {
                DbgTrace.TraceAlways("Garlanix: HandleEvent handled.");
                switch (responseMessage.Event.PayloadCase)
                {
                case Event.PayloadOneofCase.ProductEvent:
                    {
                        {
                            // The key is the EventCase enum name, and the value is a printable
                            // form of that event used only for the verbose log; other kinds keep
                            // "Unknown value".
                            String sTempKey = responseMessage.Event.ProductEvent.EventCase.ToString();
                            String sTempValue = "Unknown value";
                            if (sTempKey == "ProductAvailableEvent")
                                sTempValue = responseMessage.Event.ProductEvent.ProductAvailableEvent.Product.ToString();
                            else if (sTempKey == "ProductConfigurationChangedEvent")
                                sTempValue = responseMessage.Event.ProductEvent.ProductConfigurationChangedEvent.ToString();
                            else if (sTempKey == "ProductErrorEvent")
                                sTempValue = responseMessage.Event.ProductEvent.ProductErrorEvent.ToString();
                            else if (sTempKey == "ProductStateChangedEvent")
                                sTempValue = responseMessage.Event.ProductEvent.ProductStateChangedEvent.ToString();
                            else if (sTempKey == "ProductUnavailableEvent")
                                sTempValue = responseMessage.Event.ProductEvent.ProductUnavailableEvent.ProductUuid.ToString();

                            // Logs a product event only when its kind differs from the previous
                            // one, along with the number of repeats skipped since. Example:
                            // ProductStateChangedEvent three times, then ProductErrorEvent, logs
                            // the first state event, counts 2 skips, then logs the error event
                            // with 2 and resets the count.
                            if (m_previousProductEvent != sTempKey)
                            {
                                DbgTrace.TraceAlways("Garlanix: ProductEvent: {0}, m_countSkippedEvents {1}", sTempKey, m_countSkippedEvents);
                                m_previousProductEvent = sTempKey;
                                m_countSkippedEvents = 0;
                            }
                            else
                                m_countSkippedEvents++;

                            DbgTrace.TraceVerbose("ProductEvent recieved: key {0}, value {1} ", sTempKey, sTempValue);
                        }
                        break;
                    }
                case Event.PayloadOneofCase.ConnectionEvent:
                    {
                        var ConnectionEvent = responseMessage.Event.ConnectionEvent.EventCase.ToString();
                        DbgTrace.TraceAlways("Garlanix: ConnectionEvent recieved: {0}", ConnectionEvent);
                        break;
                    }
                case Event.PayloadOneofCase.ConfigurationEvent:
                    {
                        var ConfigurationEvent = responseMessage.Event.ConfigurationEvent.EventCase.ToString();
                        DbgTrace.TraceAlways("Garlanix: ConfigurationEvent recieved: {0}", ConfigurationEvent);
                        break;
                    }
                case Event.PayloadOneofCase.FirmwareEvent:
                    {
                        var FirmwareEvent = responseMessage.Event.FirmwareEvent.EventCase.ToString();
                        DbgTrace.TraceAlways("Garlanix: FirmwareEvent recieved: {0}", FirmwareEvent);
                        // Stores names such as FirmwareUpdateStartedEvent or
                        // FirmwareUpdateCompletedEvent, which OnUpdateNowTimer matches as strings.
                        m_FirmwareUpdateStatus = FirmwareEvent;
                        break;
                    }
                case Event.PayloadOneofCase.VideoSettingsEvent:
                    {
                        var VideoSettingsEvent = responseMessage.Event.VideoSettingsEvent.EventCase.ToString();
                        DbgTrace.TraceAlways("Garlanix: VideoSettingsEvent recieved: {0}", VideoSettingsEvent);
                        break;
                    }
                default:
                    {
                        DbgTrace.TraceAlways("Garlanix: default: Event recieved: {0}", responseMessage.Event.PayloadCase);
                        break;
                    }
                }
                m_bRequestCompleteStatus = true;
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Garlanix: Exceptoin HandlePongMsg: {0}.", e.Message);
            }
            return false;
        }

        /// <summary>
        /// Always returns false; pongs are handled inline in the receive loop.
        /// </summary>
        public bool HandlePongMsg(GarlanixSyncMessage responseMessage)
        {
            return false;
        }

        /// <summary>
        /// Returns false only for an unrecognised payload; a handled payload returns true, even one
        /// whose parsing threw.
        /// </summary>
        public bool HandleResponseMsg(GarlanixSyncMessage responseMessage)
        {
            bool bRespHandled = true;
            try
            {
                DbgTrace.TraceAlways("Garlanix: Received a response.");

                switch (responseMessage.Response.PayloadCase)
                {
                case Response.PayloadOneofCase.ConfigurationResponse:
                    {
                        {
                        // A non-empty version stops the pong handler from sending more host
                        // information requests, and the version is forwarded on the version join.
                        m_syncVersion = ParseResponses.ParseResponse.ConfigurationResponse(ref responseMessage);
                        m_ipcServer.OnSerialSlave(Serial.LOGITECH_SYNC_VERSION, m_syncVersion, SlaveType.LogitechSync, null);
                        }
                        break;
                    }
                case Response.PayloadOneofCase.ProductResponse:
                        {
                            ParseProductResponseData(ref responseMessage);
                        }
                        break;
                case Response.PayloadOneofCase.VideoSettingsResponse:
                    {
                        {
                            // When the parser returns false, the product's RightSight state is
                            // republished at once. In either case the product list is requested
                            // again so the new setting is read back.
                            if (ParseResponses.ParseResponse.VideoSettingsResponse(ref responseMessage) == false)
                            {
                                SetRightSightJoin();
                            }
                            m_bRequestCompleteStatus = true;
                        }
                        break;
                    }
                case Response.PayloadOneofCase.FirmwareResponse:
                    {
                        {
                            ParseResponses.ParseResponse.FirmwareResponse(ref responseMessage);
                        }
                        break;
                    }
                default:
                    {
                        bRespHandled = false;
                    }
                    break;
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Garlanix: Exceptoin HandleResponseMsg: {0}.", e.Message);
            }
            return bRespHandled;
        }

        /// <summary>
        /// Two uuid forms are accepted. With vid_, the four characters after it are lowercased and
        /// compared with m_LogitechVID. Without it, the lowercased uuid must contain vid=46d or vid
        /// = 46d. Fewer than four characters after vid_ makes Substring throw, and a null uuid
        /// throws at Contains; both are logged and give false.
        /// </summary>
        public bool isLogitechProduct(String uuid)
        {
            try
            {
                if (uuid.Contains("vid_"))
                {
                    int vid_id = uuid.IndexOf("vid_");
                    if (uuid.Substring(vid_id + 4, 4).ToLower() == this.m_LogitechVID)
                    {
                        return true;
                    }
                }
                else
                {
                    uuid = uuid.ToLower();
                    int id = uuid.IndexOf("vid=46d");
                    if (id < 0)
                        id = uuid.IndexOf("vid = 46d");
                    if (id >= 0)
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Garlanix: Exceptoin isLogitechProduct: {0}.", e.Message);
            }

            return false;
        }

        /// <summary>
        /// Tests whether the presenter camera name contains the given name, ignoring case, not the
        /// other way round. Example: m_RoomCameraName "Room Cam A" and name "room cam" give true.
        /// An empty name always matches because IndexOf returns 0, and a null name throws.
        /// </summary>
        public bool isRoomCamera(String name)
        {
            bool bRoomCamera = false;
            if (m_RoomCameraName.IndexOf(name, StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                bRoomCamera = true;
            }

            return bRoomCamera;
        }

        /// <summary>
        /// Index of the first product whose name is found in the presenter camera name, or -1 when
        /// none match or reading the list throws. Before any presenter camera join m_RoomCameraName
        /// is empty, so only a product with an empty name could match.
        /// </summary>
        private int LogitechProductIsRoomCamera(ref AllProducts.ProductsObject products)
        {
            try
            {
                int count = products.getAllProductsResponse.products.Count();
                for (int i = 0; i < count; i++)
                {
                    if (isRoomCamera(products.getAllProductsResponse.products[i].name) == true)
                    {
                        return i;
                    }
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Garlanix: Exceptoin LogitechProductIsRoomCamera: {0}.", e.Message);
            }

            return -1;
        }
        /// <summary>
        /// Index of the first product that passes isLogitechProduct and reports connectionState
        /// SYNC_CONNECTION_STATE_ONLINE, or -1.
        /// </summary>
        private int FirstLogitechOnlineProduct(ref AllProducts.ProductsObject products)
        {
            try
            {
                int count = products.getAllProductsResponse.products.Count();
                for (int i = 0; i < count; i++)
                {
                    if (isLogitechProduct(products.getAllProductsResponse.products[i].uuid) == true && products.getAllProductsResponse.products[i].connectionState == "SYNC_CONNECTION_STATE_ONLINE")
                    {
                        return i;
                    }
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Garlanix: Exceptoin FirstLogitechOnlineProduct: {0}.", e.Message);
            }

            return -1;
        }

        /// <summary>
        /// Index of the first product that passes isLogitechProduct, whatever its connection state,
        /// or -1.
        /// </summary>
        private int FirstLogitechOfflineProduct(ref AllProducts.ProductsObject products)
        {
            try
            {
                int count = products.getAllProductsResponse.products.Count();
                for (int i = 0; i < count; i++)
                {
                    if (isLogitechProduct(products.getAllProductsResponse.products[i].uuid) == true)
                    {
                        return i;
                    }
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Garlanix: Exceptoin FirstLogitechOfflineProduct: {0}.", e.Message);
            }

            return -1;
        }

        /// <summary>
        /// Scans from the end, so it returns the last product that passes isLogitechProduct,
        /// whatever its state. An empty list starts at -1, skips the loop and returns -1.
        /// </summary>
        private int LastLogitechOfflineProduct(ref AllProducts.ProductsObject products)
        {
            try
            {
                int count = products.getAllProductsResponse.products.Count() - 1;
                for (int i = count; i > -1; i--)
                {
                    if (isLogitechProduct(products.getAllProductsResponse.products[i].uuid) == true)
                    {
                        return i;
                    }
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Garlanix: Exceptoin LastLogitechOfflineProduct: {0}.", e);
            }

            return -1;
        }

        /// <summary>
        /// Turns a product list response into the single product reported on the data join. The
        /// candidate is picked in this order: the product named in the presenter camera, else the
        /// first online product matching the vendor id, else the last product matching it in any
        /// state. When there is none, nothing is sent.
        /// </summary>
        private void ParseProductResponseData(ref GarlanixSyncMessage responseMessage)
        {
            try
            {
                String responseData = responseMessage.Response.ProductResponse.ToString();
                // Google.Protobuf formats a message's ToString as JSON, so the response is
                // compared as JSON with the last one processed. An identical list skips all
                // reporting unless the active camera has changed.
                var prevObj = JToken.Parse(m_prevProductData);
                var newObj = JToken.Parse(responseData);
                if (!m_bCameraSwitched && JToken.DeepEquals(prevObj, newObj))
                {
                    DbgTrace.TraceAlways("Garlanix: ParseProductResponseData, new response is same as old response, will not parse.", responseData);
                    return;
                }
                // Stored before the key rewrite and before a product is chosen, so a response with
                // no usable product is also skipped next time unless the camera changes.
                m_prevProductData = responseData;

                // The JSON was breaking because 1 and 2 are not allowed as the start(?) to define a property
                responseData= responseData.Replace("\"1\":", "\"_1\":");
                responseData= responseData.Replace("\"2\":", "\"_2\":");

                DbgTrace.TraceVerbose("Garlanix: ParseProductResponseData. Host = {0}", responseData);
                // A null products list leads to the else branch, which resends the current
                // product. A null getAllProductsResponse throws here and is only logged.
                var products = JsonConvert.DeserializeObject<AllProducts.ProductsObject>(responseData);
                if (products.getAllProductsResponse.products != null)
                {
                    // The version join is resent with every processed list.
                    m_ipcServer.OnSerialSlave(Serial.LOGITECH_SYNC_VERSION, m_syncVersion, SlaveType.LogitechSync, null);

                    int lp = -1;
                    if ((lp = LogitechProductIsRoomCamera(ref products)) < 0)
                    {
                        if ((lp = FirstLogitechOnlineProduct(ref products)) < 0)
                        {
                            if ((lp = LastLogitechOfflineProduct(ref products)) < 0)
                            {
                                DbgTrace.TraceError("Garlanix: No Logitech product found in this response, will not process.");
                                return;
                            }
                        }
                    }
 
                    DbgTrace.TraceVerbose("Garlanix: Detected the Logitech product vid {0}", m_LogitechVID);

                    String results = "";
                    int iCountDevices = 0;

                    // A fresh object is filled from the chosen product and becomes m_Product
                    // before its devices are added, so nothing from an earlier product carries
                    // over.
                    m_Product.init(true);
                    LogitechSyncProduct tempProduct = new LogitechSyncProduct();
                    tempProduct.init(true);
                    int iTotalProducts = products.getAllProductsResponse.products.Count();
                    AllProducts.Product prod = products.getAllProductsResponse.products[lp];
                    tempProduct.FillProductInfo(ref prod);
                    m_Product = tempProduct;
                    m_Product.SyncSoftwareVersion = m_syncVersion;

                    // Devices are named Device0, Device1 and so on, in list order. After each
                    // device is filled, a non-empty CameraName is sent along with the camera
                    // firmware version, so those joins can be sent more than once per list.
                    foreach (AllProducts.Device d in products.getAllProductsResponse.products[lp].devices)
                    {
                        String id = $"Device{iCountDevices++}";
                        m_Product.FillDeviceInfo(d, id, ref tempProduct);
                        if (m_Product.CameraName.Length > 0)
                        {
                            m_ipcServer.OnSerialSlave(Serial.UCENGINE_CAMERA_NAME, m_Product.CameraName, SlaveType.LogitechSync);
                            m_ipcServer.OnSerialSlave(Serial.UCENGINE_CAMERA_FW_VERSION, m_Product.CameraFw, SlaveType.LogitechSync);
                        }
                    }

                    // Serialized only after every device has been filled.
                    results = m_Product.Serialize_();

                    // Publishes the RightSight join from the new product state before the data
                    // join is sent.
                    SetRightSightJoin();

                    DbgTrace.TraceAlways("Garlanix: Logitech to Hydrogen: string Length:{0}", results.Length);

                    m_ipcServer.OnSerialSlave(Serial.LOGITECH_SYNC_DATA_TO_XIO, results, SlaveType.LogitechSync);
                    // Clearing the switch flag lets the next identical response be skipped.
                    m_bCameraSwitched = false;
                }
                else
                {
                    // Resends the current product object and makes its serialization the baseline
                    // for the next comparison.
                    DbgTrace.TraceAlways("Garlanix: ERROR: LogitechSync has not detected any Room or Rally product");
                    string prodData = m_Product.Serialize_();
                    m_prevProductData = prodData;
                    this.m_ipcServer.OnSerialSlave(Serial.LOGITECH_SYNC_DATA_TO_XIO, prodData, SlaveType.LogitechSync, null);
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Garlanix: Exceptoin ParseProductResponseData: {0}.", e.Message);
            }
        }

        // Process a command from MUX->Hydrogen as a digital value
        public override void SendDigital(Int32 iJoin, int iValue)
        {
            // Only the value 1 acts; zero returns before any join is examined.
            if (iValue == 0)
                return;

            TryCatch(() =>
            {
                // Join 27738 arms a 20 second start of the listening thread and sets the run flag,
                // which is in place long before the timer fires. Join 27739 clears the flag, and a
                // running loop stops after its next received message.
                if (iValue == 1 && iJoin == 27738)
                {
                    DbgTrace.TraceAlways("Garlanix: ++++++++++++++++++++++++++");
                    DbgTrace.TraceAlways("Garlanix: Received LOGITECH_SYNC_ENABLED iJoin {0} iValue {1}", 27738, iValue);

                    // It was reported if Collab gets disconneted, Garlanix is keep getting the Pong event, so Garlanix didn't detected lack of Ack from Crestron
                    // After some time Garlanix is resolved the problem, but for a few seconds UI will not reflect the actual state of the Product, so will wait until later to try to session Pong messages
                    StartEnableSyncTimer(20);
                    m_bKeepRunningGarlanixSync = true;
                }
                else if (iValue == 1 && iJoin == 27739)
                {
                    DbgTrace.TraceAlways("Garlanix: --------------------------");
                    DbgTrace.TraceAlways("Garlanix: Received LOGITECH_SYNC_DISABLED iJoin {0} iValue {1}", 27739, iValue);
                    m_bKeepRunningGarlanixSync = false;
                }

                // A RightSight join records the wanted state for the next pong and remembers the
                // join. The 20 second timer then republishes the product's RightSight state as
                // known when it fires.
                if (iValue == 1 && iJoin == (int)Digital.LOGITECH_RIGHTSIGHT_ENABLED)
                {
                    DbgTrace.TraceAlways("Garlanix: Received LOGITECH_RIGHTSIGHT_ENABLED iJoin {0} iValue {1}", (int)Digital.LOGITECH_RIGHTSIGHT_ENABLED, iValue);
                    m_iSetRightSightRequest = 1;
                    m_uiSetRightSightJoin = (uint)Digital.LOGITECH_RIGHTSIGHT_ENABLED;
                    StartRightSightTimer(20, iJoin);
                }
                else if (iValue == 1 && iJoin == (int)Digital.LOGITECH_RIGHTSIGHT_DISABLED)
                {
                    DbgTrace.TraceAlways("Garlanix: Received LOGITECH_RIGHTSIGHT_DISABLED iJoin {0} iValue {1}", (int)Digital.LOGITECH_RIGHTSIGHT_DISABLED, iValue);
                    m_iSetRightSightRequest = 0;
                    m_uiSetRightSightJoin = (uint)Digital.LOGITECH_RIGHTSIGHT_DISABLED;
                    StartRightSightTimer(20, iJoin);
                }
                // Update now raises the firmware request for the next pong and checks progress
                // every 60 seconds, retrying through OnUpdateNowTimer.
                if (iValue == 1 && iJoin == (int)Digital.LOGITECH_UPDATE_NOW)
                {
                    DbgTrace.TraceAlways("Garlanix: Received LOGITECH_UPDATE_NOW iJoin {0} iValue {1}", (int)Digital.LOGITECH_UPDATE_NOW, iValue);
                    m_bUpdateAllFirmwareRequest = true;
                    StartUpdateNowTimer(60);
                }
            });
        }

        public override void SendSerial(Int32 iJoinOut, String strValue)
        {
            TryCatch(() =>
            {
                lock (m_serialLock)
                {
                    if (iJoinOut == (int)Serial.LOGITECH_SYNC_DATA_FROM_XIO)
                    {
                        DbgTrace.TraceAlways("Garlanix: Received message join {0} value {1}", Serial.LOGITECH_SYNC_DATA_FROM_XIO, strValue);
                        // A data string containing UPGRADE, in any case, raises the firmware
                        // update request; unlike the update join, this path starts no polling
                        // timer.
                        if (strValue.ToUpper().Contains("UPGRADE"))
                        {
                            m_bUpdateAllFirmwareRequest = true;
                        }
                    }
                    else if (iJoinOut == (int)Serial.UCENGINE_ACTIVE_CONTENT_CAMERA)
                    {
                        // A camera change forces the next product response to be processed even if
                        // unchanged and asks for a fresh list, so the room camera choice in
                        // ParseProductResponseData can follow the new name.
                        m_bCameraSwitched = true;
                        m_ContentCameraName = strValue;
                        m_bRequestCompleteStatus = true;
                    }
                    else if (iJoinOut == (int)Serial.UCENGINE_ACTIVE_PRESENTER_CAMERA)
                    {
                        m_bCameraSwitched = true;
                        m_RoomCameraName = strValue;
                        m_bRequestCompleteStatus = true;
                    }
                }
            });
        }

        /// <summary>
        /// Takes the field by ref so the field itself is set to null after Stop and Dispose; a null
        /// timer is ignored.
        /// </summary>
        private void StopTheTimer(ref System.Timers.Timer tm)
        {
            if (tm != null)
            {
                tm.Stop();
                tm.Dispose();
                tm = null;
            }
        }

        /// <summary>
        /// Replaces any pending start timer so only one start is queued. Seconds are converted to
        /// milliseconds, so 20 gives 20000.
        /// </summary>
        public void StartEnableSyncTimer(int seconds)
        {
            try
            {
                StopTheTimer(ref m_EnableSyncTimer);

                m_EnableSyncTimer = new System.Timers.Timer(seconds * 1000);
                m_EnableSyncTimer.AutoReset = true;
                m_EnableSyncTimer.Elapsed += OnEnableSyncTimer;
                m_EnableSyncTimer.Start();
                DbgTrace.TraceAlways("Garlanix: ...StartEnableSyncTimer: {0}", DateTime.Now);
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Garlanix: Exceptoin StartEnableSyncTimer: {0}.", e.Message);
            }
        }


        /// <summary>
        /// The timer repeats, so it is stopped first to make it act once. StartListeningThread then
        /// does nothing if a reader thread still exists.
        /// </summary>
        private void OnEnableSyncTimer(Object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                StopTheTimer(ref m_EnableSyncTimer);
                DbgTrace.TraceAlways("Garlanix: Now started: {0}", DateTime.Now);

                StartListeningThread();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Garlanix: Exceptoin OnDelayEnableTimer: {0}.", ex.Message);
            }
        }

        public void StartRightSightTimer(int seconds, int iJoin)
        {
            try
            {
                // Starts the delay only when the join asks for the opposite of the product's
                // current state; && binds tighter than ||, so the two state-and-join pairs are
                // alternatives. Example: state "True" with the disabled join starts the timer,
                // while state "True" with the enabled join does not.
                if (m_Product.IsRightSightEnabled.ToLower() == "true" && iJoin == (int)Digital.LOGITECH_RIGHTSIGHT_DISABLED ||
                    m_Product.IsRightSightEnabled.ToLower() == "false" && iJoin == (int)Digital.LOGITECH_RIGHTSIGHT_ENABLED)
                {
                    StopTheTimer(ref m_RightSightTimer);

                    m_RightSightTimer = new System.Timers.Timer(seconds * 1000);
                    m_RightSightTimer.AutoReset = true;
                    m_RightSightTimer.Elapsed += OnRightSightTimer;
                    m_RightSightTimer.Start();
                    DbgTrace.TraceAlways("Garlanix: ...StartRightSightTimer: {0}", DateTime.Now);
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Garlanix: Exceptoin StartRightSightTimer: {0}.", e.Message);
            }
        }
        private void OnRightSightTimer(Object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // Acts once: it stops its own timer, then republishes the RightSight join from the
                // product state.
                StopTheTimer(ref m_RightSightTimer);
                SetRightSightJoin();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Garlanix: Exceptoin OnDelayEnableTimer: {0}.", ex.Message);
            }
        }

        /// <summary>
        /// Pulses one of the two RightSight joins with value 1, chosen from IsRightSightEnabled
        /// compared without regard to case, and cancels any pending RightSight timer.
        /// </summary>
        private void SetRightSightJoin()
        {
            try
            {
                StopTheTimer(ref m_RightSightTimer);
                Digital iTempVal;
                if (m_Product.IsRightSightEnabled.ToLower() == "true")
                {
                    iTempVal = Digital.LOGITECH_RIGHTSIGHT_ENABLED;
                    DbgTrace.TraceVerbose("Garlanix: RightSight iJoin is Enabled.");
                }
                else
                {
                    iTempVal = Digital.LOGITECH_RIGHTSIGHT_DISABLED;
                    DbgTrace.TraceVerbose("Garlanix: RightSight iJoin is Disabled.");
                }

                // With a RightSight join received and no product connected, shown by model "Not
                // Connected" and an empty name, the last join decides. 27741 stores "true" and
                // pulses enabled; 27742 stores "false" and pulses disabled. The requested state is
                // thus echoed back.
                if (m_uiSetRightSightJoin > 0 && m_Product.ProductModel == "Not Connected" && m_Product.ProductName == "")
                {
                    if (m_uiSetRightSightJoin == 27741)
                    {
                        m_Product.IsRightSightEnabled = "true";
                        iTempVal = Digital.LOGITECH_RIGHTSIGHT_ENABLED;
                    }
                    else if (m_uiSetRightSightJoin == 27742)
                    {
                        m_Product.IsRightSightEnabled = "false";
                        iTempVal = Digital.LOGITECH_RIGHTSIGHT_DISABLED;
                    }
                }

                m_ipcServer.OnDigitalSlave(iTempVal, 1, SlaveType.LogitechSync);
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("Garlanix: Exceptoin SetRightSightJoin: {0}.", e.Message);
            }
        }

        private void StartUpdateNowTimer(int seconds)
        {
            DbgTrace.TraceAlways("Garlanix: update_now timer started, check update status every {0} seconds.", seconds);

            // Replaces any running poll timer; the new one repeats until OnUpdateNowTimer or
            // UpdateAllFirmwareRequest stops it.
            StopTheTimer(ref m_UpdateNowTimer);

            m_UpdateNowTimer = new System.Timers.Timer(seconds * 1000);
            m_UpdateNowTimer.AutoReset = true;
            m_UpdateNowTimer.Elapsed += OnUpdateNowTimer;
            m_UpdateNowTimer.Start();
        }

        private void OnUpdateNowTimer(Object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                DbgTrace.TraceAlways("Garlanix: OnUpdateNowTimer is called.");
                // No firmware event yet, or an error, counts as a failed attempt. With
                // MAX_UPGRADE_ATTEMPTS at 3, ticks one to three raise the request again and the
                // fourth tick stops the timer and resets the count, so at most three retries
                // follow the first request.
                if (m_FirmwareUpdateStatus == "" || m_FirmwareUpdateStatus == "FirmwareUpdateErrorEvent")
                {
                    m_iUpgradeCount++;
                    if (m_iUpgradeCount > MAX_UPGRADE_ATTEMPTS)
                    {
                        StopTheTimer(ref m_UpdateNowTimer);
                        DbgTrace.TraceAlways("Garlanix: update_now reached max attempt {0}/{1}.", m_iUpgradeCount, MAX_UPGRADE_ATTEMPTS);
                        m_iUpgradeCount = 0;
                    }
                    else
                    {
                        m_bUpdateAllFirmwareRequest = true;
                        DbgTrace.TraceAlways("Garlanix: update_now attempt {0}/{1}.", m_iUpgradeCount, MAX_UPGRADE_ATTEMPTS);
                    }
                }
                else if (m_FirmwareUpdateStatus == "FirmwareUpdateCompletedEvent")
                {
                    // Completion stops polling and clears both the count and the status, so a
                    // later update starts from a clean state.
                    DbgTrace.TraceAlways("Garlanix: update_now completed after trying {0}/{1}.", m_iUpgradeCount, MAX_UPGRADE_ATTEMPTS);
                    StopTheTimer(ref m_UpdateNowTimer);
                    m_iUpgradeCount = 0;
                    m_FirmwareUpdateStatus = "";
                }
                else if (m_FirmwareUpdateStatus == "FirmwareUpdateStartedEvent")
                {
                }
                else if (m_FirmwareUpdateStatus == "FirmwareUpdateProgressEvent")
                {
                }

            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Garlanix: Exceptoin OnUpdateNowTimer: {0}.", ex.Message);
            }
        }

        private void StartRequestCompleteStatusTimer(int seconds)
        {
            DbgTrace.TraceAlways("Garlanix: StartRequestCompleteStatusTimer, every {0} seconds.", seconds);

            // Replaces any existing status timer with one that repeats at the given interval until
            // the listening thread stops it.
            StopTheTimer(ref m_RequestCompleteStatusTimer);

            m_RequestCompleteStatusTimer = new System.Timers.Timer(seconds * 1000);
            m_RequestCompleteStatusTimer.AutoReset = true;
            m_RequestCompleteStatusTimer.Elapsed += OnRequestCompleteStatusTimer;
            m_RequestCompleteStatusTimer.Start();
        }

        // every 5 min by default 
        private void OnRequestCompleteStatusTimer(Object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                DbgTrace.TraceAlways("Garlanix: OnRequestCompleteStatusTimer called");
                // Only raises the flag; the request itself is sent by the listening thread on its
                // next pong.
                m_bRequestCompleteStatus = true;
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Garlanix: Exceptoin OnRequestCompleteStatusTimer: {0}.", ex.Message);
            }
        }
    }
}
