/*
 * Connects one device to a cloud IoT hub, then carries telemetry out and commands in. It first
 * registers the device with a First Contact HTTPS service, then opens an Azure IoT Hub
 * DeviceClient using the returned key and hub URI. Outgoing payloads are built by the Send...
 * methods and pushed onto message queues. User telemetry passes through a per-minute and then a
 * per-hour throttle queue. Heartbeats, state requests and responses use a separate plain queue,
 * and each queue's dispatch handler passes messages to a sender that serialises them to JSON and
 * sends under a process-wide lock. Incoming cloud calls arrive through the "receive" and "ping"
 * direct methods: device changes are merged into a local model and reported through
 * HydrogenDeviceUpdateEvent, while connection changes start and stop a heartbeat timer and flip
 * the flag that gates sending.
 */
using Net.IOTHUB.Hydrogen.Document;
using Net.IOTHUB.Hydrogen.Enums;
using Net.IOTHUB.Hydrogen.Events;
using Microsoft.Azure.Devices.Client;
using Newtonsoft.Json;
using Crestron.Device.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Crestron.Net.Utils.MessageQueue;
using Crestron.CynolorMessage;
using Crestron.Component.Models;
using Net.IOTHUB.FCS;
using Net.IOTHUB.Hydrogen.Devices;
using Crestron.Net.Utils;
using Message = Crestron.CynolorMessage.Message;
using DeviceRegistrationResponse = Net.IOTHUB.FCS.DeviceRegistrationResponse;

namespace Net.IOTHUB.Hydrogen
{    
    /// <summary>
    /// One instance holds one registration, one DeviceClient and one set of queues at a time. CID,
    /// Key and IoTHubUri are filled in by registration and then read by
    /// MakeHydrogenConnectionString and the payload builders. The expected order is Initialize,
    /// then a RegisterDevice overload, then the Send... methods, and Dispose at the end.
    /// </summary>
    public class HydrogenMgr : IDisposable
    {
        /// <summary>
        /// Join numbers the host raises towards its controller for cloud changes.
        /// </summary>
        public enum Joins
        {
            /// <summary>
            /// Values are used as given. Each member's prefix names its signal kind (digital,
            /// serial or analog); the analog member is written in decimal and the others in hex.
            /// </summary>
            digitalUseDHCP          = 0x443F,
            digitalUseStaticIP      = 0x4440,
            serialIPAddress         = 0x4394,
            serialSubnetMask        = 0x4395,
            serialDefaultGateway    = 0x4396,
            serialMacAddress        = 0x439D,
            serialDnsServer1        = 0x43A4,
            serialDnsServer2        = 0x43A5,
            serialDomainName        = 0x80F9,
            serialHostname          = 0x80FB,
            serialFirmwareVersion2  = 0x8115,
            analogReboot            = 27701,
        }

        /// <summary>
        /// The local device document. ProcessTelemetryDeviceCommand merges each incoming operation
        /// against it, and SendFullPayload sends it as it stands. It starts as an empty Device.
        /// </summary>
        Device                  _ActiveDeviceModel = new Device();
        /// <summary>
        /// First stage of the user telemetry path. SendUserTelemetryToHydrogen and
        /// SendUserTelemetryCustomToHydrogen push here, and its dispatch handler forwards to the
        /// hour queue. It is created in InitializeSendMsgQueue and is null until then.
        /// </summary>
        private ThrottleMsgQueue _MinuteMsgTelemetryHydrogenQueueSend = null;
        /// <summary>
        /// Second throttle stage. Only the minute queue's handler feeds it, and its own handler
        /// starts the actual network sends.
        /// </summary>
        private ThrottleMsgQueue _HourMsgTelemetryHydrogenQueueSend = null;
        /// <summary>
        /// Carries heartbeats, state requests and response payloads. These skip both throttle
        /// stages and are dispatched by ProcessSendQue.
        /// </summary>
        MsgQueue                _msgHydrogenQueueSend = null;
        /// <summary>
        /// Dispatches to ProcessReceiveMsg. ProcessTelemetryDeviceCommand calls that method
        /// directly rather than going through this queue.
        /// </summary>
        MsgQueue                _msgQueueReceive = null;        
        /// <summary>
        /// Rebuilt from the registration details before every First Contact attempt; its Cid
        /// becomes CID.
        /// </summary>
        IncomingDevice          _registerDevice = null;
        HydrogenDetails         _HydrogenRegisterDetails = null;
        /// <summary>
        /// Replaced by each registration call, so CancelFCSRegistration cancels whichever source
        /// was created last. It is null until the first registration call.
        /// </summary>
        CancellationTokenSource _FCSRegisterationCancellationToken = null;
        /// <summary>
        /// Created by ConnectToHydrogen. Every sender returns false while it is null, and Dispose
        /// closes and clears it.
        /// </summary>
        DeviceClient            _AzureDeviceClient = null;
        /// <summary>
        /// Set true on a Connected status change and false on Disconnected or Disabled. While it is
        /// false, the three send-side dispatch handlers push messages back onto their queue instead
        /// of sending.
        /// </summary>
        bool                    _ConnectedToHydrogen = false;
        /// <summary>
        /// Static, so it serialises SendEventAsync across every HydrogenMgr instance in the
        /// process, not just this one. With count 1 and maximum 1 it acts as a mutual-exclusion
        /// lock that can be held across awaits, which a lock statement cannot.
        /// </summary>
        private static SemaphoreSlim _AzureDeviceClientLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Created when a Connected status arrives. It is torn down on Disconnected,
        /// Disconnected_Retrying, Disabled and in Dispose.
        /// </summary>
        private System.Timers.Timer _HeartBeatTimer;
        /// <summary>
        /// Backs HttpsHeartbeatInterval only and starts at 5. The registration code reads and
        /// writes the separate HttpsRegistrationRetryInterval auto property instead.
        /// </summary>
        int                     _HttpsRegistrationRetryInterval = 5;

        /// <summary>
        /// Counts heartbeats enqueued since the last HeartBeatResponse. OnHeartBeatTimer_Elapsed
        /// increments it and ReceiveHydrogenMethodHandler sets it back to 0.
        /// </summary>
        int  m_heartBeatResponseCounter = 0;
        /// <summary>
        /// Set by Dispose and not cleared anywhere in this class. Once set, status changes are
        /// ignored, SendPut and SendLogFilePut refuse to send, and every receive call is answered
        /// with 500.
        /// </summary>
        bool _bForceClose               = false;
        /// <summary>
        /// Cleared at the start of each receive call. An update event handler can set it through
        /// ProcessRequestFailed; that suppresses the merge acknowledgement and turns the reply into
        /// 500.
        /// </summary>
        bool _bprocessRequestFailed     = false;

        /// <summary>
        /// Serialises heartbeat timer creation and teardown in OnConnectionStatusChangeHandler, so
        /// status callbacks on different threads do not interleave their changes to
        /// _HeartBeatTimer.
        /// </summary>
        protected readonly object m_objSync = new Object();

        /// <summary>
        /// Reports each registration outcome. A response from the service passes on its own status
        /// and reason. An empty URL or a thrown exception gives RegistrationFailed with a message.
        /// </summary>
        public event EventHandler<FCSRegisterStatusEvent> FSCRegistrationStatusEvent;
        /// <summary>
        /// Raised for cloud-to-device changes and commands. The MessageType says which part of the
        /// device is affected; Device is null for commands such as Reboot, Refresh and
        /// FullPayloadApplied.
        /// </summary>
        public event EventHandler<HydrogenDeviceUpdateEventArgs> HydrogenDeviceUpdateEvent;
        /// <summary>
        /// Raised on Connected, Disconnect and Disconnected_Retrying status changes, with
        /// UnableToConnect when client setup throws, and with ReRegister when heartbeat responses
        /// stop arriving.
        /// </summary>
        public event EventHandler<HydrogenConnectStatusEventArgs> HydrogenConnectionStatusEvent;

        /// <summary>
        /// Copies nine fields into a new HydrogenDetails, so later changes to hdetails do not reach
        /// this instance. Any field not listed here keeps its default.
        /// </summary>
        public HydrogenMgr(HydrogenDetails hdetails)
        {
            _HydrogenRegisterDetails = new HydrogenDetails();

            _HydrogenRegisterDetails.MacAddress         = hdetails.MacAddress;
            _HydrogenRegisterDetails.Manufacturer       = hdetails.Manufacturer;
            _HydrogenRegisterDetails.Name               = hdetails.Name;
            _HydrogenRegisterDetails.URL                = hdetails.URL;
            _HydrogenRegisterDetails.SerialNumber       = hdetails.SerialNumber;
            _HydrogenRegisterDetails.FirmwareVersion    = hdetails.FirmwareVersion;
            _HydrogenRegisterDetails.Cid                = hdetails.Cid;
            _HydrogenRegisterDetails.Model              = hdetails.Model;
            _HydrogenRegisterDetails.PUFVersion         = hdetails.PUFVersion;
        }

        /// <summary>
        /// Leaves the registration details null. Initialize substitutes an empty HydrogenDetails,
        /// or the caller can set HydrogenRegistrationDetails before registering.
        /// </summary>
        public HydrogenMgr()
        {

        }

        /// <summary>
        /// Stores the caller's object as is, unlike the copying constructor. Changes the caller
        /// makes later are therefore seen by the next registration attempt, which rebuilds its
        /// request from this object.
        /// </summary>
        public HydrogenDetails HydrogenRegistrationDetails
        {
            set
            {
                _HydrogenRegisterDetails = value;
            }
            get
            {
                return _HydrogenRegisterDetails;
            }
        }

        /// <summary>
        /// Set true only after a response with a non-empty key. It is cleared at the start of
        /// RegisterDevice() and on any failure or cancellation.
        /// </summary>
        public bool IsRegistered { get; private set; }

        /// <summary>
        /// Reads and writes the field _HttpsRegistrationRetryInterval, which starts at 5. That
        /// field is separate from the HttpsRegistrationRetryInterval property below.
        /// </summary>
        public int HttpsHeartbeatInterval
        {
            get
            {
                return _HttpsRegistrationRetryInterval;
            }
            set
            {
                _HttpsRegistrationRetryInterval = value;
            }
        }

        /// <summary>
        /// Minutes to wait between First Contact attempts; FCSRetryWaitCancelled waits this long.
        /// RegisterDevice() sets it to 10 before the first try, and any response that carries a
        /// value overwrites it with the server's choice.
        /// </summary>
        public int HttpsRegistrationRetryInterval { get; set; }

        /// <summary>
        /// Minutes between heartbeats. It is taken from a successful registration response and read
        /// when the client reports Connected. RegisterDevice() resets it to 0 first.
        /// </summary>
        public int IoTHeartbeatInterval { get; set; }

        public bool Owned { get; set; }

        /// <summary>
        /// Lets an update event handler mark the incoming request being processed as failed; see
        /// _bprocessRequestFailed for the effect.
        /// </summary>
        public bool ProcessRequestFailed
        {
            set
            {
                _bprocessRequestFailed = value;
            }
            get
            {
                return _bprocessRequestFailed;
            }
        }

        /// <summary>
        /// Device id for the hub connection and the Cid stamped on outgoing payloads. Registration
        /// sets it from the IncomingDevice, and each section sender overwrites it with the cid of
        /// the Device it is given.
        /// </summary>
        public string CID { get; set; }

        public bool EnabledInIoTHub { get; set; }

        /// <summary>
        /// Symmetric key from the First Contact response. MakeHydrogenConnectionString combines it
        /// with CID and IoTHubUri.
        /// </summary>
        public string Key { get; set; }

        public string IoTHubUri { get; set; }

        public bool ConnectedToHydrogen
        {
            get
            {
                return _ConnectedToHydrogen;
            }
        }

        /// <summary>
        /// Registers on the caller's task and, on success, starts the hub connection. It reports
        /// its outcome through FSCRegistrationStatusEvent rather than through a return value or a
        /// thrown exception.
        /// </summary>
        public async Task RegisterDevice()
        {
            try
            {
                // Before the attempt, this clears the registered flag, both intervals and the hub
                // URI. Key, Owned and EnabledInIoTHub keep their earlier values until a success
                // overwrites them.
                IsRegistered = false;
                HttpsRegistrationRetryInterval = 10;
                IoTHeartbeatInterval = 0;
                IoTHubUri = "";
                // A fresh source for each call, so cancelling affects only this attempt. The wait
                // between tries is its only cancellation point.
                _FCSRegisterationCancellationToken = new CancellationTokenSource();
                DeviceRegistrationResponse FCSResponse = null;

                // Only an empty string is rejected here; a null URL passes this check.
                // DoFCSRegistration checks for null instead.
                if (_HydrogenRegisterDetails.URL == string.Empty)
                {
                    DbgTrace.TraceAlways("Empty FCS url. Unable to try to register device.");
                    FSCRegistrationStatusEvent(this, new FCSRegisterStatusEvent(Net.IOTHUB.FCS.DeviceRegistrationStatus.RegistrationFailed, "Empty FCS url."));

                    return;
                }

                // One client, pointed at the First Contact URL, serves every attempt in this call.
                HydrogenFirstContactClient fcsClient = new HydrogenFirstContactClient(_HydrogenRegisterDetails.URL);

                // The loop repeats only when CreateAsync returns null, after waiting
                // HttpsRegistrationRetryInterval minutes, and stops if CancelFCSRegistration is
                // called. A response without a key ends the call with that response's
                // status. An exception ends it as RegistrationFailed. Neither of these retries
                // here. The retry interval from the response is only stored for the caller to use.
                do
                {
                    try
                    {
                        DbgTrace.TraceAlways("Hydrogen First Contact - URL= " + _HydrogenRegisterDetails.URL);
                        DbgTrace.TraceAlways("Hydrogen First Contact - CID= " + _HydrogenRegisterDetails.Cid);
                        DbgTrace.TraceAlways("Hydrogen First Contact - Model= " + _HydrogenRegisterDetails.Model);
                        DbgTrace.TraceAlways("Hydrogen First Contact - URL= " + _HydrogenRegisterDetails.HydrogenURLString());
                        DbgTrace.TraceAlways("Hydrogen First Contact - SerialNumber= " + _HydrogenRegisterDetails.SerialNumber);
                        DbgTrace.TraceAlways("Hydrogen First Contact - FirmwareVersion=" + _HydrogenRegisterDetails.FirmwareVersion);

                        // Rebuilt on each attempt from _HydrogenRegisterDetails, so details
                        // changed during a wait are used by the next request.
                        _registerDevice = new IncomingDevice(_HydrogenRegisterDetails);
                        CID = _registerDevice.Cid;
                        FCSResponse = await fcsClient.CreateAsync(_registerDevice, _registerDevice.Cid);

                        // A response without a key is a definite answer from the service, so the
                        // method stops without retrying. If that response also lacks a retry
                        // interval, .Value throws, and the catch below reports RegistrationFailed
                        // with the exception's message instead of the service's reason.
                        if (FCSResponse != null && FCSResponse.Key == null)
                        {
                            DbgTrace.TraceAlways("FCS registration failed  reason= " + FCSResponse.Reason);
                            HttpsRegistrationRetryInterval = FCSResponse.HttpsRegistrationRetryInterval.Value;
                            DbgTrace.TraceAlways("Https Registration Retry Interval set to = " + HttpsRegistrationRetryInterval.ToString());
                            FSCRegistrationStatusEvent(this, new FCSRegisterStatusEvent(FCSResponse.Status, FCSResponse.Reason));

                            return;
                        }

                        // A keyed response leaves the loop. A null response falls through to the
                        // timed wait.
                        if (FCSResponse != null && FCSResponse.Key != null)
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        DbgTrace.TraceAlways("Error in calling the First Contact service." + ex.Message);

                        IsRegistered = false;
                        FSCRegistrationStatusEvent(this, new FCSRegisterStatusEvent(Net.IOTHUB.FCS.DeviceRegistrationStatus.RegistrationFailed, ex.Message));
                        return;
                    }

                    // Waits between attempts. It returns true only when CancelFCSRegistration
                    // fired before or during the wait.
                    if (await FCSRetryWaitCancelled(_FCSRegisterationCancellationToken))
                        return;

                } while (FCSResponse == null || FCSResponse.Key == null);

                //FCS registration was successful, try to start the mqtt services.
                if (FCSResponse != null && !string.IsNullOrEmpty(FCSResponse.Key))
                {
                    // Each .Value read below throws if the response omits that field. The outer
                    // catch then clears IsRegistered again and reports RegistrationFailed.
                    DbgTrace.TraceAlways("Register to Hydrogen Status = OK. Hub URL = " + FCSResponse.Uri);
                    DbgTrace.TraceAlways("Https Registration Retry Interval rec value = " + FCSResponse.HttpsRegistrationRetryInterval.Value);

                    //Get values from FCSResponse
                    IsRegistered = true;
                    // These values must be in place before ConnectToHydrogen runs. It builds the
                    // connection string from Key, CID and IoTHubUri, and the status handler later
                    // reads IoTHeartbeatInterval when the client connects.
                    Key = FCSResponse.Key;
                    IoTHubUri           = FCSResponse.Uri;
                    HttpsRegistrationRetryInterval = FCSResponse.HttpsRegistrationRetryInterval.Value;
                    IoTHeartbeatInterval           = FCSResponse.IoTHeartbeatInterval.Value;
                    EnabledInIoTHub     = FCSResponse.Enabled.Value;
                    Owned               = FCSResponse.Owned;

                    // Connect to Hydrogen
                    ConnectToHydrogen();

                    // ConnectToHydrogen is async void and returns to this method at its first
                    // await. This success event can therefore fire before the method handlers are
                    // registered or the hub has connected.
                    FSCRegistrationStatusEvent(this, new FCSRegisterStatusEvent(FCSResponse.Status, FCSResponse.Reason));

                    return;
                }

                // Reached only when the key is non-null but empty. For Key = "", the loop exits
                // because the key is not null, the test above then fails on IsNullOrEmpty, and the
                // failure is reported here with the service's reason.
                FSCRegistrationStatusEvent(this, new FCSRegisterStatusEvent(Net.IOTHUB.FCS.DeviceRegistrationStatus.RegistrationFailed, FCSResponse.Reason));
                IsRegistered = false;
                DbgTrace.TraceAlways("All attempts to register to hydrogen have failed.");

                return;
            }
            catch (Exception ex)
            {
                // Catches failures outside the loop, such as a null _HydrogenRegisterDetails or a
                // missing field in the success response.
                DbgTrace.TraceAlways("Exception in RegisterDevice e= " + ex.Message);
                IsRegistered = false;
                FSCRegistrationStatusEvent(this, new FCSRegisterStatusEvent(Net.IOTHUB.FCS.DeviceRegistrationStatus.RegistrationFailed, ex.Message));
            }
        }

        /// <summary>
        /// Sets the details and runs DoFCSRegistration on the thread pool. Because
        /// DoFCSRegistration is async void, the awaited task completes when that method reaches its
        /// first pending await, not when registration ends. The result arrives only through
        /// FSCRegistrationStatusEvent.
        /// </summary>
        public async Task RegisterDevice(HydrogenDetails hrd)
        {
            try
            {
                HydrogenRegistrationDetails = hrd;
                // Created here, before the worker starts, so CancelFCSRegistration can reach it as
                // soon as this method has been called.
                _FCSRegisterationCancellationToken = new CancellationTokenSource();

                await Task.Run(() => DoFCSRegistration(_FCSRegisterationCancellationToken));

            }
            catch (Exception ex)
            {
                // Only catches failures in assigning the details or starting the worker. Failures
                // inside DoFCSRegistration are handled there.
                DbgTrace.TraceAlways("Exception when calling RegisterDevice e= " + ex.Message);
                IsRegistered = false;
                FSCRegistrationStatusEvent(this, new FCSRegisterStatusEvent(Net.IOTHUB.FCS.DeviceRegistrationStatus.RegistrationFailed, ex.Message));
            }
        }

        /// <summary>
        /// Cancels the wait between attempts of the most recent registration call. An HTTP call
        /// already in flight is not interrupted, because CreateAsync receives no token. Before any
        /// registration call the source is null, and the resulting exception is only logged.
        /// </summary>
        public void CancelFCSRegistration()
        {
            try
            {
                _FCSRegisterationCancellationToken.Cancel();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception when calling CanceFCSRegistration e= " + ex.Message);
            }
        }

        /// <summary>
        /// Must run before any Send... method, because the enqueue helpers silently drop a message
        /// when their queue is still null. Calling it again reuses the existing queues and only
        /// re-initialises them.
        /// </summary>
        public void Initialize()
        {
            try
            {
                // Lets the parameterless constructor be used without leaving a null details object
                // behind.
                if (_HydrogenRegisterDetails == null)
                {
                    _HydrogenRegisterDetails = new HydrogenDetails();
                }
                InitializeSendMsgQueue();
                InitializeReceiveMsgQueue();
            }
            catch (Exception ex)
            {

                DbgTrace.TraceAlways("Exception when calling Initialize e= " + ex.Message);
            }
        }

        /// <summary>
        /// Shuts down in dependency order. It sets force-close first, then stops the heartbeat
        /// timer so no new heartbeat is enqueued, then disposes the queues, and finally closes the
        /// hub client. Exceptions are logged and swallowed.
        /// </summary>
        public void Dispose()
        {
            
            try
            {
                // Set before the client is closed for two reasons. The status change triggered by
                // CloseAsync is then ignored, so it cannot restart heartbeats or raise events.
                // SendPut and SendLogFilePut also stop sending.
                _bForceClose = true;

                if (_HeartBeatTimer != null)
                {
                    // Turning off AutoReset and detaching the handler before Stop keep the timer
                    // from calling OnHeartBeatTimer_Elapsed again.
                    _HeartBeatTimer.AutoReset = false;
                    _HeartBeatTimer.Elapsed -= OnHeartBeatTimer_Elapsed;
                    _HeartBeatTimer.Stop();
                    _HeartBeatTimer.Dispose();
                    _HeartBeatTimer = null;
                }

                if (_msgHydrogenQueueSend != null)
                {
                    _msgHydrogenQueueSend.Dispose();
                    _msgHydrogenQueueSend = null;
                }
                if (_msgQueueReceive != null)
                {
                    _msgQueueReceive.Dispose();
                    _msgQueueReceive = null;
                }

                if (_MinuteMsgTelemetryHydrogenQueueSend != null)
                {
                    // Handlers are detached before disposal, undoing the subscriptions made in
                    // InitializeSendMsgQueue.
                    _MinuteMsgTelemetryHydrogenQueueSend.DispatchMsgEvent -= MinuteMsgQueueSend_DispatchMsgEvent;
                    _MinuteMsgTelemetryHydrogenQueueSend.Dispose();
                    _MinuteMsgTelemetryHydrogenQueueSend = null;
                }

                if (_HourMsgTelemetryHydrogenQueueSend != null)
                {
                    _HourMsgTelemetryHydrogenQueueSend.DispatchMsgEvent -= HourMsgQueueSend_DispatchMsgEvent;
                    _HourMsgTelemetryHydrogenQueueSend.Dispose();
                    _HourMsgTelemetryHydrogenQueueSend = null;
                }

                if (_AzureDeviceClient != null)
                {
                    // Waits at most 2000 ms for the close to finish, then disposes the client
                    // either way.
                    _AzureDeviceClient.CloseAsync().Wait(2000);
                    _AzureDeviceClient.Dispose();
                    _AzureDeviceClient = null;
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception on SlaveHydrogen Dispose, err={0}", ex.Message.ToString());
                // consume the exception
            }
            
        }

        #region "Internal private code"

        /// <summary>
        /// Waits HttpsRegistrationRetryInterval minutes before the next First Contact try. True, with
        /// IsRegistered cleared, when the registration was cancelled meanwhile.
        /// </summary>
        private async Task<bool> FCSRetryWaitCancelled(CancellationTokenSource cancellation)
        {
            // The empty ContinueWith swallows the TaskCanceledException from a cancelled delay, so
            // cancellation shows up only through IsCancellationRequested. Example: an interval of
            // 10 gives a 10-minute wait; cancelling after 3 minutes ends the wait at once and the
            // method returns true.
            await Task.Delay(TimeSpan.FromMinutes(HttpsRegistrationRetryInterval), cancellation.Token).ContinueWith(t => { });
            if (!cancellation.IsCancellationRequested)
                return false;
            DbgTrace.TraceAlways("First Contact registration cancelled.");
            IsRegistered = false;
            return true;
        }

        /// <summary>
        /// Thread-pool counterpart of RegisterDevice(), with the same attempt loop. It checks for a
        /// null URL instead of an empty one and leaves IsRegistered and the intervals as they were
        /// before it started. It waits on the token passed in, and its outer catch only logs
        /// without raising FSCRegistrationStatusEvent.
        /// </summary>
        private async void DoFCSRegistration(CancellationTokenSource cancellationToken)
        {
            try
            {
                DeviceRegistrationResponse FCSResponse = null;

                // Only null is rejected; an empty URL goes on to the First Contact client.
                if (_HydrogenRegisterDetails.URL == null)
                {

                    DbgTrace.TraceAlways("Empty FCS url. Unable to try to register device.");
                    FSCRegistrationStatusEvent(this, new FCSRegisterStatusEvent(Net.IOTHUB.FCS.DeviceRegistrationStatus.RegistrationFailed, "Empty FCS url."));
                    return;
                }

                HydrogenFirstContactClient fcsClient = new HydrogenFirstContactClient(_HydrogenRegisterDetails.URL);

                do
                {
                    try
                    {
                        _registerDevice     = new IncomingDevice(_HydrogenRegisterDetails);
                        CID                 = _registerDevice.Cid;
                        // Each attempt re-reads _HydrogenRegisterDetails, so changes made to
                        // HydrogenRegistrationDetails during a wait reach the next request.
                        FCSResponse         = await fcsClient.CreateAsync(_registerDevice, _registerDevice.Cid);  // make the HTTP call 

                        // Same rule as in RegisterDevice(): a key-less answer ends the call with
                        // the service's status. A missing retry interval turns it into a
                        // RegistrationFailed report through the catch.
                        if (FCSResponse != null && FCSResponse.Key == null)
                        {
                            DbgTrace.TraceAlways("FCS registration failed  reason= " + FCSResponse.Reason);
                            HttpsRegistrationRetryInterval = FCSResponse.HttpsRegistrationRetryInterval.Value;
                            FSCRegistrationStatusEvent(this, new FCSRegisterStatusEvent(FCSResponse.Status, FCSResponse.Reason));

                            return;
                        }

                        if (FCSResponse != null && FCSResponse.Key != null)
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        DbgTrace.TraceAlways("Error in calling the First Contact service." + ex.Message);

                        IsRegistered = false;
                        FSCRegistrationStatusEvent(this, new FCSRegisterStatusEvent(Net.IOTHUB.FCS.DeviceRegistrationStatus.RegistrationFailed, ex.Message));
                        return;
                    }

                    // Same timed wait as in RegisterDevice(), on the source created by
                    // RegisterDevice(hrd).
                    if (await FCSRetryWaitCancelled(cancellationToken))
                        return;
                }
                while (FCSResponse == null || FCSResponse.Key == null);
                
                //FCS registration was successful, try to start the mqtt services.
                if (FCSResponse != null && !string.IsNullOrEmpty(FCSResponse.Key))
                {
                    // As in RegisterDevice(), this branch is skipped only when the key is an empty
                    // string, which is then reported as RegistrationFailed below.
                    DbgTrace.TraceAlways("Register to Hydrogen Status = OK. Hub URL = " + FCSResponse.Uri);

                    //Get values from FCSResponse
                    IsRegistered                    = true;
                    Key                             = FCSResponse.Key;
                    IoTHubUri                       = FCSResponse.Uri;
                    HttpsRegistrationRetryInterval  = FCSResponse.HttpsRegistrationRetryInterval.Value;
                    IoTHeartbeatInterval            = FCSResponse.IoTHeartbeatInterval.Value;
                    EnabledInIoTHub                 = FCSResponse.Enabled.Value;
                    Owned                           = FCSResponse.Owned;

                    // Connect to Hydrogen
                    ConnectToHydrogen();

                    // Raised after ConnectToHydrogen has started, but possibly before its method
                    // handlers are set.
                    FSCRegistrationStatusEvent(this, new FCSRegisterStatusEvent(FCSResponse.Status, FCSResponse.Reason));
                    return;
                }

                FSCRegistrationStatusEvent(this, new FCSRegisterStatusEvent(Net.IOTHUB.FCS.DeviceRegistrationStatus.RegistrationFailed, FCSResponse.Reason));
                IsRegistered = false;
                DbgTrace.TraceAlways("All attempts to register to hydrogen have failed.");

                return;

            }
            catch (Exception ex)
            {
                // Outer failures are only traced here, so a caller of RegisterDevice(hrd) receives
                // no status event for them.
                DbgTrace.TraceAlways("Exception in DoFCSRegistration ex = " + ex.Message);
            }
        }

        /// <summary>
        /// t is in minutes: t = 5 gives 5*60*1000 = 300000 ms. With t = 0, the value
        /// RegisterDevice() leaves until a response sets it, the Timer constructor rejects the
        /// interval and the catch logs it, so no heartbeat runs. A t above 35791 overflows the int
        /// product. AutoReset keeps the timer firing until it is stopped.
        /// </summary>
        private void StartHeartBeats(int t)
        {
            try
            {
                _HeartBeatTimer = new System.Timers.Timer((t)*60*1000);
                _HeartBeatTimer.AutoReset = true;
                _HeartBeatTimer.Elapsed += OnHeartBeatTimer_Elapsed;
                _HeartBeatTimer.Start();
            }
            catch (Exception ex)
            {

                DbgTrace.TraceAlways("Exception in StartHeartBeats ex = " + ex.Message);
            }
        }

        /// <summary>
        /// On each tick while connected, this enqueues one heartbeat and counts it. Only a
        /// HeartBeatResponse resets the count, so unanswered ticks accumulate toward the check
        /// below. Ticks while disconnected do nothing.
        /// </summary>
        private void OnHeartBeatTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (_ConnectedToHydrogen)
                {
                    // Heartbeat payload: Telemetry with subtype HeartBeat and priority 1. It is
                    // queued on the plain send queue, so the telemetry throttles do not hold it
                    // back.
                    var item = new Telemetry()
                    {
                        Cid = this.CID,
                        Pri = 1,
                        Stype = Telemetry.PayloadSubTypeEnum.HeartBeat,
                        TelemetrySchemaVersion = 1,
                        Type = Message.PayloadTypeEnum.Telemetry,
                        Ver = "2.0",
                    };
                    m_heartBeatResponseCounter++;
                    SendHeartBeatToHydrogen(item);

                    // Example: with a 5-minute interval, unanswered heartbeats at 5, 10 and 15
                    // minutes bring the counter to 3. The timer thread then sleeps 30 s before
                    // raising ReRegister. The counter is not reset here, so each later tick
                    // repeats the wait and the event until a response arrives.
                    if(m_heartBeatResponseCounter >= 3)
                    {
                        DbgTrace.TraceAlways("Waiting on XiO Last Heartbeat response");
                        System.Threading.Thread.Sleep(30000);
                        DbgTrace.TraceAlways("Have not receive Heartbeat response from XiO will restart Hydrogen Mgr");
                        HydrogenConnectionStatusEvent(this, new HydrogenConnectStatusEventArgs(HydrogenConnectionStatus.ReRegister));
                    }
                }
            }
            catch (Exception ex)
            {

                DbgTrace.TraceAlways("Exception in OnHeartBeatTimer_Elapsed ex = " + ex.Message);
            }
        }

        /// <summary>
        /// Creates the three send queues once and initialises them on every call. The null checks
        /// keep repeat calls from attaching the dispatch handlers twice.
        /// </summary>
        private void InitializeSendMsgQueue()
        {
            try
            {
                if (_msgHydrogenQueueSend == null)
                {
                    _msgHydrogenQueueSend = new MsgQueue(0);
                    _msgHydrogenQueueSend.ResetThreadTimerInterval = 1000 * 60; //allow a minute hold between tries
                    _msgHydrogenQueueSend.MaxMsgCountInQueue = 0;               // no maxmimum usage message queue, potentially can use up all the resources if the message
                                                                                // exceeds allocated amount
                    _msgHydrogenQueueSend.DispatchMsgEvent += ProcessSendQue;
                }

                // Initialize runs on every call, for new and existing queues alike.
                _msgHydrogenQueueSend.Initialize();


                if (_MinuteMsgTelemetryHydrogenQueueSend == null)
                {
                    _MinuteMsgTelemetryHydrogenQueueSend = new ThrottleMsgQueue("MinuteQueue");
                    _MinuteMsgTelemetryHydrogenQueueSend.DispatchMsgEvent += MinuteMsgQueueSend_DispatchMsgEvent;
                }
                _MinuteMsgTelemetryHydrogenQueueSend.Initialize(1, 10, true);// send 10 messages at a time

                if (_HourMsgTelemetryHydrogenQueueSend == null)
                {
                    _HourMsgTelemetryHydrogenQueueSend = new ThrottleMsgQueue("HourQueue");
                    _HourMsgTelemetryHydrogenQueueSend.DispatchMsgEvent += HourMsgQueueSend_DispatchMsgEvent;
                }
                _HourMsgTelemetryHydrogenQueueSend.Initialize(60, 200, true);// send 200 messages every hour
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception in calling InitializeSendMsgQueue err=" + ex.Message);
            }
        }

        /// <summary>
        /// Follows the same create-once pattern as the send queues, with ProcessReceiveMsg as the
        /// handler. It has no try/catch of its own, so a failure here reaches the catch in
        /// Initialize.
        /// </summary>
        private void InitializeReceiveMsgQueue()
        {
            if (_msgQueueReceive == null)
            {
                _msgQueueReceive = new MsgQueue(0);
                _msgQueueReceive.ResetThreadTimerInterval = 1000 * 2 * 60; //allow 2 minute hold between tries
                _msgQueueReceive.MaxMsgCountInQueue = 0;                   // no maxmimum usage message queue, potentially can use up all the resources if the message
                                                                           // exceeds allocated amount
                _msgQueueReceive.DispatchMsgEvent += ProcessReceiveMsg;
            }
            _msgQueueReceive.Initialize();
        }

        //This is to allow burst messages to go out that will not exceed throttle rates of 1st and 3rd party cloud services
        internal bool MinuteMsgQueueSend_DispatchMsgEvent(object sender, object msg)
        {
            // While disconnected, the message goes back to the head of this queue, keeping its
            // place ahead of newer messages, and the handler returns true.
            if (!_ConnectedToHydrogen)
            {
                _MinuteMsgTelemetryHydrogenQueueSend.PushMsgHead(msg);
                return true;
            }

            try
            {
                // When connected, Telemetry and TelemetryCustom messages move on to the hour
                // queue. Any other request type matches no case and is dropped. The handler
                // returns false after forwarding.
                DbgTrace.TraceVerbose("Going to push to Hour ThrottleMsgQueue msg= " + msg.ToString());
                // msg is cast with as, so an object that is not a HydrogenRequestMsg gives null
                // here and ends in the catch.
                switch ((msg as HydrogenRequestMsg).Type)
                {
                    case HydrogenRequestType.Telemetry:
                        DbgTrace.TraceVerbose("Going to push hydrogen Telemetry to Hour ThrottleMsgQueue ");
                        if (_HourMsgTelemetryHydrogenQueueSend != null)
                            _HourMsgTelemetryHydrogenQueueSend.PushMsg(msg);
                        break;
                    case HydrogenRequestType.TelemetryCustom:
                        DbgTrace.TraceVerbose("Going to push hydrogen Telemetry Custom to Hour ThrottleMsgQueue ");
                        if (_HourMsgTelemetryHydrogenQueueSend != null)
                            _HourMsgTelemetryHydrogenQueueSend.PushMsg(msg);
                        break;
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to push msg to Hour ThrottleMsgQueue, err= " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Last stage of the user telemetry path. While disconnected it pushes the message back to
        /// the head of its queue; otherwise it starts the network send. It returns true on both
        /// paths.
        /// </summary>
        internal bool HourMsgQueueSend_DispatchMsgEvent(object sender, object obj)
        {
            if (!_ConnectedToHydrogen)
            {
                _HourMsgTelemetryHydrogenQueueSend.PushMsgHead(obj);
                return true;
            }

            try
            {
                DbgTrace.TraceVerbose("Going to send to hydrogen msg= " + obj.ToString());
                HydrogenRequestMsg item = (obj as HydrogenRequestMsg);
                switch (item.Type)
                {
                    case HydrogenRequestType.Telemetry:
                        DbgTrace.TraceVerbose("Going to send to hydrogen Telemetry");
                        // StartNew is not awaited, so dispatch moves on before the send finishes.
                        // A failed send is only traced inside SendPut, and its bool result is
                        // discarded.
                        Task.Factory.StartNew(() => SendPut((Net.IOTHUB.Hydrogen.Devices.TelemetryDevice)item.Msg));
                        DbgTrace.TraceVerbose("Sent to hydrogen Telemetry");
                        break;
                    case HydrogenRequestType.TelemetryCustom:
                        DbgTrace.TraceVerbose("Going to send to hydrogen Custom Telemetry");
                        // Custom telemetry goes to SendLogFilePut, which tags the hub message with
                        // SType LogFileUpload instead of Device.
                        Task.Factory.StartNew(() => SendLogFilePut((Net.IOTHUB.Hydrogen.Devices.TelemetryCustomDevice)item.Msg));
                        DbgTrace.TraceVerbose("Sent to hydrogen Custom Telemetry");
                        break;
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to send  request to hydrogen, err= " + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Dispatch handler of the plain send queue. It applies the same push-back-to-head rule
        /// while disconnected. Each request type maps to its own sender, and each sender sets its
        /// own hub message properties.
        /// </summary>
        internal bool ProcessSendQue(object sender, object obj)
        {
            if (!_ConnectedToHydrogen)
            {
                _msgHydrogenQueueSend.PushMsgHead(obj);
                return true;
            }

            try
            {
                DbgTrace.TraceVerbose("Going to send to hydrogen msg= " + obj.ToString());
                HydrogenRequestMsg item = (obj as HydrogenRequestMsg);
                switch (item.Type)
                {
                    // GetState requests go out as Type Get with SType DeviceState.
                    case HydrogenRequestType.GetState:
                        DbgTrace.TraceVerbose("Going to send to hydrogen GetState");
                        Task.Factory.StartNew(() => SendGet((Crestron.CynolorMessage.RequestResponse)item.Msg));
                        DbgTrace.TraceVerbose("Sent to hydrogen GetState");
                        break;
                    // Telemetry arriving here comes from SendTelemetryToHydrogen, which
                    // SendResponsePayload uses, so it skips the throttle queues.
                    case HydrogenRequestType.Telemetry:
                        DbgTrace.TraceVerbose("Going to send to hydrogen Telemetry");
                        Task.Factory.StartNew(() => SendPut((Net.IOTHUB.Hydrogen.Devices.TelemetryDevice)item.Msg));
                        DbgTrace.TraceVerbose("Sent to hydrogen Telemetry");
                        break;
                    // Heartbeats queued by OnHeartBeatTimer_Elapsed. SendHeartBeat does not check
                    // _bForceClose.
                    case HydrogenRequestType.HeartBeat:
                        DbgTrace.TraceVerbose("Going to send to hydrogen HeartBeat");
                        Task.Factory.StartNew(() => SendHeartBeat((Crestron.CynolorMessage.Telemetry)item.Msg));
                        DbgTrace.TraceVerbose("Sent to hydrogen HeartBeat");
                        break;
                    case HydrogenRequestType.Notification:
                        DbgTrace.TraceVerbose("Going to send to hydrogen Notification");
                        Task.Factory.StartNew(() => SendNotification((Crestron.CynolorMessage.Telemetry)item.Msg));
                        DbgTrace.TraceVerbose("Sent to hydrogen Notification");
                        break;
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to send  request to hydrogen, err= " + ex.Message);
            }
            // Returns false after handing off, as the minute handler does.
            return false;
        }

        /// <summary>
        /// Maps the first operation's target name to a MessageType and raises
        /// HydrogenDeviceUpdateEvent with the payload's Device; a name outside the list raises
        /// nothing. It returns true in every case that gets past the switch. A subscriber may set
        /// ProcessRequestFailed, and ProcessTelemetryDeviceCommand checks that flag right after
        /// this call.
        /// </summary>
        internal bool ProcessReceiveMsg(object sender, object obj)
        {
            Net.IOTHUB.Hydrogen.Devices.TelemetryDevice item = (obj as Net.IOTHUB.Hydrogen.Devices.TelemetryDevice);

            // Only Operations[0] is read. ProcessTelemetryDeviceCommand builds a single-operation
            // action for each call, so that entry is the operation just merged.
            switch (item.Action.Operations[0].TargetObject)
            {
                case "Ethernet":
                    //Call the event, setting the type of info coming in. Then from within the event,
                    //query the class element for the current values
                    HydrogenDeviceUpdateEvent(this, new HydrogenDeviceUpdateEventArgs(MessageType.NetworkChange, item.Device));
                    break;
                case "CloudSettings":
                    HydrogenDeviceUpdateEvent(this, new HydrogenDeviceUpdateEventArgs(MessageType.CloudSettings, item.Device));
                    break;
                case "ThirdPartyApplications":
                    HydrogenDeviceUpdateEvent(this, new HydrogenDeviceUpdateEventArgs(MessageType.ThirdPartyApplications, item.Device));
                    break;
                case "CameraAccessory":
                    HydrogenDeviceUpdateEvent(this, new HydrogenDeviceUpdateEventArgs(MessageType.CameraAccessory, item.Device));
                    break;
                case "AutoUpdateMaster":
                    HydrogenDeviceUpdateEvent(this, new HydrogenDeviceUpdateEventArgs(MessageType.AutoUpdateMaster, item.Device));
                    break;
                case "IpTable":
                    HydrogenDeviceUpdateEvent(this, new HydrogenDeviceUpdateEventArgs(MessageType.IpTable, item.Device));
                    break;
                case "UCEngine":
                    HydrogenDeviceUpdateEvent(this, new HydrogenDeviceUpdateEventArgs(MessageType.UCEngineSettings, item.Device));
                    break;
                case "LogitechSync":
                    HydrogenDeviceUpdateEvent(this, new HydrogenDeviceUpdateEventArgs(MessageType.LogitechSync, item.Device));
                    break;
                case "Device":
                    HydrogenDeviceUpdateEvent(this, new HydrogenDeviceUpdateEventArgs(MessageType.LogitechSync, item.Device));
                    break;
                case "MtrCurrentState":
                    HydrogenDeviceUpdateEvent(this, new HydrogenDeviceUpdateEventArgs(MessageType.MtrCurrentState, item.Device));
                    break;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Uses CID as the device id, Key as the symmetric key and IoTHubUri as the host name. A
        /// successful registration sets all three, so this must run after one.
        /// </summary>
        private string MakeHydrogenConnectionString()
        {
            string DeviceKey         = Key;
            string DeviceID          = CID;
            string hostname          = IoTHubUri;
            DeviceAuthenticationWithRegistrySymmetricKey authentication = new DeviceAuthenticationWithRegistrySymmetricKey(DeviceID, DeviceKey);
            string connectionString  = IotHubConnectionStringBuilder.Create(hostname, authentication).ToString();

            return connectionString;
        }

        /// <summary>
        /// async void: the caller continues at the first await. Failures are reported only through
        /// the UnableToConnect event raised in the catch, never thrown to the caller.
        /// </summary>
        public async void ConnectToHydrogen()
        {
            try
            {
                // AMQP over WebSocket only, with a connection pool of size one.
                AmqpTransportSettings amqpTransportSettings = new AmqpTransportSettings(TransportType.Amqp_WebSocket_Only);
                amqpTransportSettings.AmqpConnectionPoolSettings = new AmqpConnectionPoolSettings()
                {
                    Pooling = true,
                    MaxPoolSize = 1
                };

                string cs = MakeHydrogenConnectionString();
                DbgTrace.TraceAlways("Now will try to connect to Hydrogen.");
                _AzureDeviceClient = DeviceClient.CreateFromConnectionString(cs, new ITransportSettings[] { amqpTransportSettings }); 

                // Now try to 
                //      SetConnectionStatusChangesHandler for Publish Telemetry Device
                //      Setup receive message handler, will call "ReceiveHydrogenMethodHandler" Delegate
                //      Setup "ping" method handler for a round trip Azure Message test
                _AzureDeviceClient.SetConnectionStatusChangesHandler(OnConnectionStatusChangeHandler);
                // The names must match the direct methods the cloud invokes: "receive" carries
                // every cloud-to-device message handled here, and "ping" is the round-trip test.
                await _AzureDeviceClient.SetMethodHandlerAsync("receive", this.ReceiveHydrogenMethodHandler, null);
                await _AzureDeviceClient.SetMethodHandlerAsync("ping",    this.PingMethodHandler,    null);
            }
            catch (Exception ex)
            {
                HydrogenConnectionStatusEvent(this, new HydrogenConnectStatusEventArgs(HydrogenConnectionStatus.UnableToConnect));
                DbgTrace.TraceError("Exception on ConnectToHydrogen, err= " + ex.Message);
            }
        }

        /// <summary>
        /// Builds a full-state payload: a fresh Device carrying the CID, with each non-null section
        /// of _HDevice attached and stamped with its schema version, cid and PropertyType. Sections
        /// are attached by reference, so these stamps also change the caller's objects. The payload
        /// enters the throttled user telemetry path.
        /// </summary>
        public void SendDetails(Device _HDevice)
        {
            try
            {
                // Overwrites the shared CID, which heartbeats, ping replies and later payloads
                // also use.
                CID = _HDevice.cid;
                var item = new Net.IOTHUB.Hydrogen.Devices.TelemetryDevice()
                {
                    Cid = CID,
                    Type = Message.PayloadTypeEnum.Telemetry,
                    Pri = 1,
                    Ver = "2.0.0",
                    Device = null,
                    Stype = Telemetry.PayloadSubTypeEnum.Full,
                };

                item.Device = new Device()
                {
                    // must have cid within the Device model also
                    cid = CID
                };

                if (_HDevice != null)
                {
                    if (_HDevice.Ethernet != null)
                    {
                        item.Device.Ethernet = _HDevice.Ethernet;
                        // Ethernet and DeviceInfo get only a schema version; every later section
                        // also gets a cid and a PropertyType.
                        item.Device.Ethernet.Version = "2.0.0";

                    }

                    if (_HDevice.DeviceInfo != null)
                    {
                        item.Device.DeviceInfo = _HDevice.DeviceInfo;
                        item.Device.DeviceInfo.Version = "2.1.0";
                    }

                    if (_HDevice.CloudSettings != null)
                    {
                        item.Device.CloudSettings = _HDevice.CloudSettings;
                        item.Device.CloudSettings.Version = "2.0.0";
                        item.Device.CloudSettings.cid = CID;
                        item.Device.CloudSettings.PropertyType = "CloudSettings";
                    }

                    if (_HDevice.ThirdPartyApplications != null)
                    {
                        item.Device.ThirdPartyApplications = _HDevice.ThirdPartyApplications;
                        item.Device.ThirdPartyApplications.Version = "2.2.0";
                        item.Device.ThirdPartyApplications.cid = CID;
                        item.Device.ThirdPartyApplications.PropertyType = "ThirdPartyApplications";
                    }

                    if (_HDevice.CameraAccessory != null)
                    {
                        item.Device.CameraAccessory = _HDevice.CameraAccessory;
                        item.Device.CameraAccessory.Version = "2.0.3";
                        item.Device.CameraAccessory.cid = CID;
                        item.Device.CameraAccessory.PropertyType = "CameraAccessory";
                    }

                    if (_HDevice.SystemVersions != null)
                    {
                        item.Device.SystemVersions = _HDevice.SystemVersions;
                        item.Device.SystemVersions.Version = "2.0.0";
                        item.Device.SystemVersions.cid = CID;
                        item.Device.SystemVersions.PropertyType = "SystemVersions";
                    }

                    if (_HDevice.UiUserProject != null)
                    {
                        item.Device.UiUserProject = _HDevice.UiUserProject;
                        item.Device.UiUserProject.Version = "2.0.0";
                        item.Device.UiUserProject.cid = CID;
                        item.Device.UiUserProject.PropertyType = "UiUserProject";
                    }

                    if (_HDevice.IpTable != null)
                    {
                        item.Device.IpTable = _HDevice.IpTable;
                        item.Device.IpTable.Version = "2.3.0";
                        item.Device.IpTable.cid = CID;
                        item.Device.IpTable.PropertyType = "IpTable";
                    }

                    if (_HDevice.MtrStatus != null)
                    {
                        item.Device.MtrStatus = _HDevice.MtrStatus;
                        item.Device.MtrStatus.Version = "2.0.0";
                        item.Device.MtrStatus.cid = CID;
                        item.Device.MtrStatus.PropertyType = "MtrStatus";
                    }

                    if (_HDevice.UCEngine != null)
                    {
                        item.Device.UCEngine = _HDevice.UCEngine;
                        item.Device.UCEngine.Version = "2.2.1";
                        item.Device.UCEngine.cid = CID;
                        item.Device.UCEngine.PropertyType = "UCEngine";
                    }

                    if (_HDevice.LogitechSync != null)
                    {
                        item.Device.LogitechSync = _HDevice.LogitechSync;
                        item.Device.LogitechSync.Version = "2.0.0";
                        item.Device.LogitechSync.cid = CID;
                        item.Device.LogitechSync.PropertyType = "LogitechSync";
                    }

                    if (_HDevice.AutoUpdateMaster != null)
                    {
                        item.Device.AutoUpdateMaster = _HDevice.AutoUpdateMaster;
                        item.Device.AutoUpdateMaster.Version = "2.0.0";
                        item.Device.AutoUpdateMaster.cid = CID;
                        item.Device.AutoUpdateMaster.PropertyType = "AutoUpdateMaster";
                    }

                    if (_HDevice.UcPresentationBox != null)
                    {
                        item.Device.UcPresentationBox = _HDevice.UcPresentationBox;
                        item.Device.UcPresentationBox.Version = "2.0.2";
                        item.Device.UcPresentationBox.cid = CID;
                        item.Device.UcPresentationBox.PropertyType = "UcPresentationBox";
                    }
                    if (_HDevice.DeviceCapabilities != null)
                    {
                        item.Device.DeviceCapabilities = _HDevice.DeviceCapabilities;
                        item.Device.DeviceCapabilities.Version = "2.1.0";
                        item.Device.DeviceCapabilities.cid = CID;
                        item.Device.DeviceCapabilities.PropertyType = "DeviceCapabilities";
                    }
                    if (_HDevice.MtrCurrentState != null)
                    {
                        item.Device.MtrCurrentState = _HDevice.MtrCurrentState;
                        item.Device.MtrCurrentState.Version = "2.0.1";
                        item.Device.MtrCurrentState.cid = CID;
                        item.Device.MtrCurrentState.PropertyType = "MtrCurrentState";
                    }
                    if (_HDevice.ChildDevices != null)
                    {
                        item.Device.ChildDevices = _HDevice.ChildDevices;
                        item.Device.ChildDevices.Version = "2.0.0";
                        item.Device.ChildDevices.cid = CID;
                        item.Device.ChildDevices.PropertyType = "ChildDevices";
                    }
                    item.Device.Version = "2.0.0";
                    item.Device.PropertyType = "Device";
                }

                // A single Set operation with an empty TargetObject. The single-section senders
                // instead name the section they carry.
                item.Action = new MergeAction()
                {
                    Version = "2.0.0",
                    Operations = new List<DeviceOperation>()
                    {
                        new DeviceOperation()
                        {
                            TargetObject = String.Empty,
                            Operation = DeviceOperation.OperationEnum.Set,
                            DeliveryState = DeliveryStateEnum.Requested
                        }
                    }
                };

                SendUserTelemetryToHydrogen(item);
            }
            catch (Exception ex)
            {

                DbgTrace.TraceAlways("Exception in calling SendDetails err=" + ex.Message);
            }
        }

        /// <summary>
        /// Builds a Notification telemetry with no Device and no Action; Severity is the enum
        /// member's name and ContentId is fixed at 1. It goes through the throttled user telemetry
        /// path, so HourMsgQueueSend_DispatchMsgEvent sends it with SendPut and it leaves tagged
        /// SType Device, not through SendNotification&lt;T&gt;.
        /// </summary>
        public void SendNotification(NotificationType s, string content)
        {
            try
            {
                var item = new Net.IOTHUB.Hydrogen.Devices.TelemetryDevice()
                {
                    Cid = CID,
                    Type = Message.PayloadTypeEnum.Telemetry,
                    Pri = 1,
                    Ver = "2.0.0",
                    Device = null,
                    Stype = Telemetry.PayloadSubTypeEnum.Notification,
                };

                item.Device = null;

                item.Action = null;
                item.Notification = new Net.IOTHUB.Hydrogen.Devices.Notification();
                item.Notification.Content = content;
                item.Notification.Severity = s.ToString();
                item.Notification.ContentId = 1;
                // The notification's version copies the envelope's Ver, "2.0.0".
                item.Notification.Version = item.Ver;
                item.Notification.Time = System.DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ssZ");

                SendUserTelemetryToHydrogen(item);
            }
            catch (Exception ex) 
            {
                DbgTrace.TraceAlways("Exception in calling SendNotification err=" + ex.Message);
            }
        }

        /// <summary>
        /// Sends only the Ethernet section of a DeviceList, as a SetPartial on "Ethernet". As in
        /// SendDetails, Ethernet gets a version but no cid or PropertyType.
        /// </summary>
        public void SendNetworkUpdateToHydrogen(DeviceList _HDevice)
        {
            try
            {
                CID = _HDevice.cid;
                var item = new Net.IOTHUB.Hydrogen.Devices.TelemetryDevice()
                {
                    Cid = CID,
                    Type = Message.PayloadTypeEnum.Telemetry,
                    Pri = 1,
                    Ver = "2.0.0",
                    Device = null,
                    Stype = Telemetry.PayloadSubTypeEnum.Full,
                };

                item.Device = new Device()
                {
                    // must have cid within the Device model also
                    cid = CID
                };

                if (_HDevice != null && _HDevice.Ethernet != null)
                {
                    item.Device.Ethernet = _HDevice.Ethernet;
                    item.Device.Ethernet.Version = "2.0.0";
                }

                item.Action = new MergeAction()
                {
                    Version = "2.0.0",
                    Operations = new List<DeviceOperation>()
                    {
                        new DeviceOperation()
                        {
                            TargetObject = "Ethernet",
                            Operation = DeviceOperation.OperationEnum.SetPartial,
                            DeliveryState = DeliveryStateEnum.Requested
                        }
                    }
                };

                SendUserTelemetryToHydrogen(item);
            }
            catch (Exception ex)
            {

                DbgTrace.TraceAlways("Exception in calling SendNetworkUpdateToHydrogen err= " + ex.Message);
            }
        }

        /// <summary>
        /// The section senders from here on share one shape. Each takes the cid, builds an empty
        /// Device carrying it, attaches one section with its version, cid and PropertyType, and
        /// sends one operation naming that section. They differ only in the section, its schema
        /// version and Set versus SetPartial; this one sends CameraAccessory with SetPartial.
        /// </summary>
        public void SendCameraUpdateToHydrogen(Device _HDevice)
        {
            try
            {
                CID = _HDevice.cid;
                var item = new Net.IOTHUB.Hydrogen.Devices.TelemetryDevice()
                {
                    Cid = CID,
                    Type = Message.PayloadTypeEnum.Telemetry,
                    Pri = 1,
                    Ver = "2.0.0",
                    Device = null,
                    Stype = Telemetry.PayloadSubTypeEnum.Full,
                };

                item.Device = new Device()
                {
                    // must have cid within the Device model also
                    cid = CID
                };

                // If the section is null, an empty Device with only a cid is still sent with the
                // operation.
                if (_HDevice != null && _HDevice.CameraAccessory != null)
                {
                    item.Device.CameraAccessory = _HDevice.CameraAccessory;
                    item.Device.CameraAccessory.Version = "2.0.3";
                    item.Device.CameraAccessory.cid = CID;
                    item.Device.CameraAccessory.PropertyType = "CameraAccessory";
                }

                item.Action = new MergeAction()
                {
                    Version = "2.0.0",
                    Operations = new List<DeviceOperation>()
                    {
                        new DeviceOperation()
                        {
                            TargetObject = "CameraAccessory",
                            Operation = DeviceOperation.OperationEnum.SetPartial,
                            DeliveryState = DeliveryStateEnum.Requested

                        }
                    }
                };

                SendUserTelemetryToHydrogen(item);
            }
            catch (Exception ex)
            {

                DbgTrace.TraceAlways("Exception in calling SendCameraUpdateToHydrogen err= " + ex.Message);
            }
        }

        /// <summary>
        /// IpTable with schema 2.3.0, sent as SetPartial; this matches the version SendDetails
        /// stamps.
        /// </summary>
        public void SendIPTableToHydrogen(Device _HDevice)
        {
            try
            {
                CID = _HDevice.cid;
                var item = new Net.IOTHUB.Hydrogen.Devices.TelemetryDevice()
                {
                    Cid = CID,
                    Type = Message.PayloadTypeEnum.Telemetry,
                    Pri = 1,
                    Ver = "2.0.0",
                    Device = null,
                    Stype = Telemetry.PayloadSubTypeEnum.Full,
                };

                item.Device = new Device()
                {
                    // must have cid within the Device model also
                    cid = CID
                };

                if (_HDevice != null && _HDevice.IpTable != null)
                {
                    item.Device.IpTable = _HDevice.IpTable;
                    item.Device.IpTable.Version = "2.3.0";
                    item.Device.IpTable.cid = CID;
                    item.Device.IpTable.PropertyType = "IpTable";
                }

                item.Action = new MergeAction()
                {
                    Version = "2.0.0",
                    Operations = new List<DeviceOperation>()
                    {
                        new DeviceOperation()
                        {
                            TargetObject = "IpTable",
                            Operation = DeviceOperation.OperationEnum.SetPartial,
                            DeliveryState = DeliveryStateEnum.Requested

                        }
                    }
                };

                SendUserTelemetryToHydrogen(item);
            }
            catch (Exception ex)
            {

                DbgTrace.TraceAlways("Exception in calling SendIPTableToHydrogen err= " + ex.Message);
            }
        }

        /// <summary>
        /// UCEngine with schema 2.2.1, sent as SetPartial.
        /// </summary>
        public void SendUCEngineSettingsToHydrogen(Device _HDevice)
        {
            try
            {
                CID = _HDevice.cid;
                var item = new Net.IOTHUB.Hydrogen.Devices.TelemetryDevice()
                {
                    Cid = CID,
                    Type = Message.PayloadTypeEnum.Telemetry,
                    Pri = 1,
                    Ver = "2.0.0",
                    Device = null,
                    Stype = Telemetry.PayloadSubTypeEnum.Full,
                };

                item.Device = new Device()
                {
                    // must have cid within the Device model also
                    cid = CID
                };

                if (_HDevice != null && _HDevice.UCEngine != null)
                {
                    item.Device.UCEngine = _HDevice.UCEngine;
                    item.Device.UCEngine.Version = "2.2.1";
                    item.Device.UCEngine.cid = CID;
                    item.Device.UCEngine.PropertyType = "UCEngine";
                }

                item.Action = new MergeAction()
                {
                    Version = "2.0.0",
                    Operations = new List<DeviceOperation>()
                    {
                        new DeviceOperation()
                        {
                            TargetObject = "UCEngine",
                            Operation = DeviceOperation.OperationEnum.SetPartial,
                            DeliveryState = DeliveryStateEnum.Requested

                        }
                    }
                };

                SendUserTelemetryToHydrogen(item);
            }
            catch (Exception ex)
            {

                DbgTrace.TraceAlways("Exception in calling SendUCEngineSettingsToHydrogen err= " + ex.Message);
            }
        }

        /// <summary>
        /// MtrStatus with schema 2.0.0, sent as SetPartial.
        /// </summary>
        public void SendMTRStatusToHydrogen(Device _HDevice)
        {
            try
            {
                CID = _HDevice.cid;
                var item = new Net.IOTHUB.Hydrogen.Devices.TelemetryDevice()
                {
                    Cid = CID,
                    Type = Message.PayloadTypeEnum.Telemetry,
                    Pri = 1,
                    Ver = "2.0.0",
                    Device = null,
                    Stype = Telemetry.PayloadSubTypeEnum.Full,
                };

                item.Device = new Device()
                {
                    // must have cid within the Device model also
                    cid = CID
                };

                if (_HDevice != null && _HDevice.MtrStatus != null)
                {
                    item.Device.MtrStatus = _HDevice.MtrStatus;
                    item.Device.MtrStatus.Version = "2.0.0";
                    item.Device.MtrStatus.cid = CID;
                    item.Device.MtrStatus.PropertyType = "MtrStatus";
                }

                item.Action = new MergeAction()
                {
                    Version = "2.0.0",
                    Operations = new List<DeviceOperation>()
                    {
                        new DeviceOperation()
                        {
                            TargetObject = "MtrStatus",
                            Operation = DeviceOperation.OperationEnum.SetPartial,
                            DeliveryState = DeliveryStateEnum.Requested

                        }
                    }
                };

                SendUserTelemetryToHydrogen(item);
            }
            catch (Exception ex)
            {

                DbgTrace.TraceAlways("Exception in calling SendMTRStatusToHydrogen err= " + ex.Message);
            }
        }

        /// <summary>
        /// LogitechSync is sent with Set rather than SetPartial.
        /// </summary>
        public void SendLogitechSyncToHydrogen(Device _HDevice)
        {
            try
            {
                CID = _HDevice.cid;
                var item = new Net.IOTHUB.Hydrogen.Devices.TelemetryDevice()
                {
                    Cid = CID,
                    Type = Message.PayloadTypeEnum.Telemetry,
                    Pri = 1,
                    Ver = "2.0.0",
                    Device = null,
                    Stype = Telemetry.PayloadSubTypeEnum.Full,
                };

                item.Device = new Device()
                {
                    // must have cid within the Device model also
                    cid = CID
                };

                if (_HDevice != null && _HDevice.LogitechSync != null)
                {
                    item.Device.LogitechSync = _HDevice.LogitechSync;
                    item.Device.LogitechSync.Version = "2.0.0";
                    item.Device.LogitechSync.cid = CID;
                    item.Device.LogitechSync.PropertyType = "LogitechSync";
                }

                item.Action = new MergeAction()
                {
                    Version = "2.0.0",
                    Operations = new List<DeviceOperation>()
                    {
                        new DeviceOperation()
                        {
                            TargetObject = "LogitechSync",
                            Operation = DeviceOperation.OperationEnum.Set,
                            DeliveryState = DeliveryStateEnum.Requested

                        }
                    }
                };

                SendUserTelemetryToHydrogen(item);
            }
            catch (Exception ex)
            {

                DbgTrace.TraceAlways("Exception in calling SendLogitechSyncoHydrogen err= " + ex.Message);
            }
        }

        /// <summary>
        /// Carries the same section as SendSystemVersionsUpdateToHydrogen. The only difference is
        /// that this one uses Set and that one uses SetPartial.
        /// </summary>
        public void SendSystemVersionsToHydrogen(Device _HDevice)
        {
            try
            {
                CID = _HDevice.cid;
                var item = new Net.IOTHUB.Hydrogen.Devices.TelemetryDevice()
                {
                    Cid = CID,
                    Type = Message.PayloadTypeEnum.Telemetry,
                    Pri = 1,
                    Ver = "2.0.0",
                    Device = null,
                    Stype = Telemetry.PayloadSubTypeEnum.Full,
                };

                item.Device = new Device()
                {
                    // must have cid within the Device model also
                    cid = CID
                };

                if (_HDevice != null && _HDevice.SystemVersions != null)
                {
                    item.Device.SystemVersions = _HDevice.SystemVersions;
                    item.Device.SystemVersions.Version = "2.0.0";
                    item.Device.SystemVersions.cid = CID;
                    item.Device.SystemVersions.PropertyType = "SystemVersions";
                }

                item.Action = new MergeAction()
                {
                    Version = "2.0.0",
                    Operations = new List<DeviceOperation>()
                    {
                        new DeviceOperation()
                        {
                            TargetObject = "SystemVersions",
                            Operation = DeviceOperation.OperationEnum.Set,
                            DeliveryState = DeliveryStateEnum.Requested

                        }
                    }
                };

                SendUserTelemetryToHydrogen(item);
            }
            catch (Exception ex)
            {

                DbgTrace.TraceAlways("Exception in calling SendSystemVersionsToHydrogen err= " + ex.Message);
            }
        }

        /// <summary>
        /// UcPresentationBox with schema 2.0.2, sent as SetPartial.
        /// </summary>
        public void SendUCPCToHydrogen(Device _HDevice)
        {
            try
            {
                CID = _HDevice.cid;
                var item = new Net.IOTHUB.Hydrogen.Devices.TelemetryDevice()
                {
                    Cid = CID,
                    Type = Message.PayloadTypeEnum.Telemetry,
                    Pri = 1,
                    Ver = "2.0.0",
                    Device = null,
                    Stype = Telemetry.PayloadSubTypeEnum.Full,
                };

                item.Device = new Device()
                {
                    // must have cid within the Device model also
                    cid = CID
                };

                if (_HDevice != null && _HDevice.UcPresentationBox != null)
                {
                    item.Device.UcPresentationBox = _HDevice.UcPresentationBox;
                    item.Device.UcPresentationBox.Version = "2.0.2";
                    item.Device.UcPresentationBox.cid = CID;
                    item.Device.UcPresentationBox.PropertyType = "UcPresentationBox";
                }

                item.Action = new MergeAction()
                {
                    Version = "2.0.0",
                    Operations = new List<DeviceOperation>()
                    {
                        new DeviceOperation()
                        {
                            TargetObject = "UcPresentationBox",
                            Operation = DeviceOperation.OperationEnum.SetPartial,
                            DeliveryState = DeliveryStateEnum.Requested

                        }
                    }
                };

                SendUserTelemetryToHydrogen(item);
            }
            catch (Exception ex)
            {

                DbgTrace.TraceAlways("Exception in calling SendUCPCToHydrogen err= " + ex.Message);
            }
        }

        /// <summary>
        /// Reports a finished log upload: a TelemetryCustomDevice with subtype LogFile, whose
        /// action carries one Result with StatusId 0 for the LogFile section. It takes the custom
        /// branch of the throttle queues and is sent by SendLogFilePut with SType LogFileUpload.
        /// </summary>
        public void SendUploadedLogsResponseToHydrogen(DeviceCustom _HDevice)
        {
            try
            {
                CID = _HDevice.cid;

                Net.IOTHUB.Hydrogen.Devices.TelemetryCustomDevice item = new Net.IOTHUB.Hydrogen.Devices.TelemetryCustomDevice()
                {
                    Cid = CID,
                    Type = Message.PayloadTypeEnum.Telemetry,
                    Pri = 1,
                    Ver = "2.0.0",
                    Device = null,
                    Stype = Telemetry.PayloadSubTypeEnum.LogFile
                };

                item.Device = new DeviceCustom()
                {
                    // must have cid within the Device model also
                    cid = CID
                };

                if (_HDevice != null && _HDevice.LogFile != null)
                {
                    item.Device.LogFile = _HDevice.LogFile;
                    item.Device.LogFile.Version = "2.0.0";
                    item.Device.LogFile.cid = CID;
                    item.Device.LogFile.PropertyType = "LogFile";
                }

                // Unlike the MergeAction payloads, MergeActionCustom is given no Version and its
                // operation has no DeliveryState.
                item.Action = new Net.IOTHUB.Hydrogen.Devices.MergeActionCustom()
                {
                    Operations = new List<Net.IOTHUB.Hydrogen.Devices.DeviceOperationCustom>()
                    {
                        new Net.IOTHUB.Hydrogen.Devices.DeviceOperationCustom()
                        {
                            TargetObject = "LogFile",
                            Operation = Net.IOTHUB.Hydrogen.Devices.DeviceOperationCustom.OperationEnumCustom.SetPartial,
                            Results = new List<Result>()
                            {
                                new Result()
                                {
                                    Property = "LogFileName",
                                    Path = "Device.LogFile",
                                    StatusId = 0,
                                    StatusInfo = "File upload suceeded"
                                }
                            }
                        }
                    }
                };

                SendUserTelemetryCustomToHydrogen(item);
            }
            catch (Exception ex)
            {

                DbgTrace.TraceAlways("Exception in calling SendUCPCToHydrogen err= " + ex.Message);
            }
        }

        /// <summary>
        /// SetPartial counterpart of SendSystemVersionsToHydrogen, with the same section and schema
        /// version.
        /// </summary>
        public void SendSystemVersionsUpdateToHydrogen(Device _HDevice)
        {
            try
            {
                CID = _HDevice.cid;
                var item = new Net.IOTHUB.Hydrogen.Devices.TelemetryDevice()
                {
                    Cid = CID,
                    Type = Message.PayloadTypeEnum.Telemetry,
                    Pri = 1,
                    Ver = "2.0.0",
                    Device = null,
                    Stype = Telemetry.PayloadSubTypeEnum.Full,
                };

                item.Device = new Device()
                {
                    // must have cid within the Device model also
                    cid = CID
                };

                if (_HDevice != null && _HDevice.SystemVersions != null)
                {
                    item.Device.SystemVersions = _HDevice.SystemVersions;
                    item.Device.SystemVersions.Version = "2.0.0";
                    item.Device.SystemVersions.cid = CID;
                    item.Device.SystemVersions.PropertyType = "SystemVersions";
                }

                item.Action = new MergeAction()
                {
                    Version = "2.0.0",
                    Operations = new List<DeviceOperation>()
                    {
                        new DeviceOperation()
                        {
                            TargetObject = "SystemVersions",
                            Operation = DeviceOperation.OperationEnum.SetPartial,
                            DeliveryState = DeliveryStateEnum.Requested

                        }
                    }
                };

                SendUserTelemetryToHydrogen(item);
            }
            catch (Exception ex)
            {

                DbgTrace.TraceAlways("Exception in calling SendSystemVersionsUpdateToHydrogen err= " + ex.Message);
            }
        }

        /// <summary>
        /// UiUserProject with schema 2.0.0, sent as SetPartial.
        /// </summary>
        public void SendUiUserProjectUpdateToHydrogen(Device _HDevice)
        {
            try
            {
                CID = _HDevice.cid;
                var item = new Net.IOTHUB.Hydrogen.Devices.TelemetryDevice()
                {
                    Cid = CID,
                    Type = Message.PayloadTypeEnum.Telemetry,
                    Pri = 1,
                    Ver = "2.0.0",
                    Device = null,
                    Stype = Telemetry.PayloadSubTypeEnum.Full,
                };

                item.Device = new Device()
                {
                    // must have cid within the Device model also
                    cid = CID
                };

                if (_HDevice != null && _HDevice.UiUserProject != null)
                {
                    item.Device.UiUserProject = _HDevice.UiUserProject;
                    item.Device.UiUserProject.Version = "2.0.0";
                    item.Device.UiUserProject.cid = CID;
                    item.Device.UiUserProject.PropertyType = "UiUserProject";
                }

                item.Action = new MergeAction()
                {
                    Version = "2.0.0",
                    Operations = new List<DeviceOperation>()
                    {
                        new DeviceOperation()
                        {
                            TargetObject = "UiUserProject",
                            Operation = DeviceOperation.OperationEnum.SetPartial,
                            DeliveryState = DeliveryStateEnum.Requested

                        }
                    }
                };

                SendUserTelemetryToHydrogen(item);
            }
            catch (Exception ex)
            {

                DbgTrace.TraceAlways("Exception in calling SendUiUserProjectUpdateToHydrogen err= " + ex.Message);
            }
        }

        /// <summary>
        /// MtrCurrentState with schema 2.0.1, sent with Set.
        /// </summary>
        public void SendTeamsAgentCurrentStateToHydrogen(Device _HDevice)
        {
            try
            {
                CID = _HDevice.cid;
                var item = new Net.IOTHUB.Hydrogen.Devices.TelemetryDevice()
                {
                    Cid = CID,
                    Type = Message.PayloadTypeEnum.Telemetry,
                    Pri = 1,
                    Ver = "2.0.0",
                    Device = null,
                    Stype = Telemetry.PayloadSubTypeEnum.Full,
                };

                item.Device = new Device()
                {
                    // must have cid within the Device model also
                    cid = CID
                };

                if (_HDevice != null && _HDevice.MtrCurrentState != null)
                {
                    item.Device.MtrCurrentState = _HDevice.MtrCurrentState;
                    item.Device.MtrCurrentState.Version = "2.0.1";
                    item.Device.MtrCurrentState.cid = CID;
                    item.Device.MtrCurrentState.PropertyType = "MtrCurrentState";
                }

                item.Action = new MergeAction()
                {
                    Version = "2.0.0",
                    Operations = new List<DeviceOperation>()
                    {
                        new DeviceOperation()
                        {
                            TargetObject = "MtrCurrentState",
                            Operation = DeviceOperation.OperationEnum.Set,
                            DeliveryState = DeliveryStateEnum.Requested

                        }
                    }
                };

                SendUserTelemetryToHydrogen(item);
            }
            catch (Exception ex)
            {

                DbgTrace.TraceAlways("Exception in calling SendTeamsAgentCurrentStateToHydrogen err= " + ex.Message);
            }
        }

        /// <summary>
        /// ChildDevices with schema 2.0.0, sent with Set.
        /// </summary>
        public void SendChildListToHydrogen(Device _HDevice)
        {
            try
            {
                CID = _HDevice.cid;
                var item = new Net.IOTHUB.Hydrogen.Devices.TelemetryDevice()
                {
                    Cid = CID,
                    Type = Message.PayloadTypeEnum.Telemetry,
                    Pri = 1,
                    Ver = "2.0.0",
                    Device = null,
                    Stype = Telemetry.PayloadSubTypeEnum.Full,
                };

                item.Device = new Device()
                {
                    // must have cid within the Device model also
                    cid = CID
                };

                if (_HDevice != null && _HDevice.ChildDevices != null)
                {
                    item.Device.ChildDevices = _HDevice.ChildDevices;
                    item.Device.ChildDevices.Version = "2.0.0";
                    item.Device.ChildDevices.cid = CID;
                    item.Device.ChildDevices.PropertyType = "ChildDevices";
                }

                item.Action = new MergeAction()
                {
                    Version = "2.0.0",
                    Operations = new List<DeviceOperation>()
                    {
                        new DeviceOperation()
                        {
                            TargetObject = "ChildDevices",
                            Operation = DeviceOperation.OperationEnum.Set,
                            DeliveryState = DeliveryStateEnum.Requested

                        }
                    }
                };

                SendUserTelemetryToHydrogen(item);
            }
            catch (Exception ex)
            {

                DbgTrace.TraceAlways("Exception in calling SendChildListToHydrogen err= " + ex.Message);
            }
        }

        /// <summary>
        /// The enqueue helpers below differ only in request type and target queue. The two user
        /// helpers feed the minute throttle queue, and the other three feed the plain send queue.
        /// Each drops the message when Initialize has not yet created its queue.
        /// </summary>
        private void SendUserTelemetryCustomToHydrogen(Telemetry deviceItem)
        {
            try
            {
                HydrogenRequestMsg item = new HydrogenRequestMsg();
                // The TelemetryCustom type is what routes the message to SendLogFilePut at the end
                // of the throttle path.
                item.Type = HydrogenRequestType.TelemetryCustom;
                item.Msg = deviceItem;

                if (_MinuteMsgTelemetryHydrogenQueueSend != null)
                    _MinuteMsgTelemetryHydrogenQueueSend.PushMsg(item);
            }
            catch (Exception ex)
            {

                DbgTrace.TraceAlways("Exception in calling SendUserTelemetryCustomToHydrogen err= " + ex.Message);
            }
        }

        private void SendUserTelemetryToHydrogen(Telemetry deviceItem)
        {            
            try
            {
                HydrogenRequestMsg item = new HydrogenRequestMsg();
                item.Type = HydrogenRequestType.Telemetry;
                item.Msg = deviceItem;

                if( _MinuteMsgTelemetryHydrogenQueueSend != null)
                    _MinuteMsgTelemetryHydrogenQueueSend.PushMsg(item);
            }
            catch (Exception ex)
            {

                DbgTrace.TraceAlways("Exception in calling SendUserTelemetryToHydrogen err= " + ex.Message);
            }
        }

        /// <summary>
        /// Plain-queue telemetry used by SendResponsePayload; ProcessSendQue sends it with SendPut.
        /// </summary>
        private void SendTelemetryToHydrogen(Telemetry deviceItem)
        {
            try
            {
                HydrogenRequestMsg item = new HydrogenRequestMsg();
                item.Type = HydrogenRequestType.Telemetry;
                item.Msg = deviceItem;
                if (_msgHydrogenQueueSend != null)
                    _msgHydrogenQueueSend.PushMsg(item);
            }
            catch (Exception ex)
            {

                DbgTrace.TraceAlways("Exception in calling SendTelemetryToHydrogen err= " + ex.Message);
            }
        }

        private void SendHeartBeatToHydrogen(Telemetry deviceItem)
        {
            try
            {
                HydrogenRequestMsg item = new HydrogenRequestMsg();
                item.Type = HydrogenRequestType.HeartBeat;
                item.Msg = deviceItem;
                if (_msgHydrogenQueueSend != null)
                    _msgHydrogenQueueSend.PushMsg(item);
            }
            catch (Exception ex)
            {

                DbgTrace.TraceAlways("Exception in calling SendHeartBeatToHydrogen err= " + ex.Message);
            }
        }

        /// <summary>
        /// Enqueues a state request under the GetState type, which ProcessSendQue sends with
        /// SendGet.
        /// </summary>
        private void SendResponseToHydrogen(Crestron.CynolorMessage.RequestResponse deviceItem)
        {
            try
            {
                HydrogenRequestMsg item = new HydrogenRequestMsg();
                item.Type = HydrogenRequestType.GetState;
                item.Msg = deviceItem;
                if (_msgHydrogenQueueSend != null)
                    _msgHydrogenQueueSend.PushMsg(item);
            }
            catch (Exception ex)
            {

                DbgTrace.TraceAlways("Exception in calling SendHeartBeatToHydrogen err= " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on the client's callback thread for each connection change. Connected starts the
        /// heartbeat and enables sending. Disconnected and Disabled stop the heartbeat and clear
        /// the connected flag, and Disconnected_Retrying stops the heartbeat. Nothing is done once
        /// Dispose has begun.
        /// </summary>
        private void OnConnectionStatusChangeHandler(ConnectionStatus status, ConnectionStatusChangeReason reason)
        {
            DbgTrace.TraceAlways("Hydrogen Connection Status Changed to {0}.", status); // let user know all is well or will soon be well
            DbgTrace.TraceAlways("Hydrogen Connection Status Changed Reason is {0}.", reason); // let user know all is well or will soon be well

            try
            {
                // Dispose sets this flag before closing the client, so the status change triggered
                // by the close ends here.
                if (_bForceClose)
                {
                    DbgTrace.TraceAlways("In ForceClose state. Will not process the Status Change event");
                    return;
                }

                if (status == ConnectionStatus.Connected)
                {
                    // Send the Notification to the cloud service, the service will keep track of already connected mac addresses - to prevent reregistering
                    // NULL clients or closing the client. 

                    lock (m_objSync)
                    {
                        _ConnectedToHydrogen = true;
                        // Uses the minutes value stored by registration. The timer is created
                        // under the same lock that the teardown branches use.
                        StartHeartBeats(IoTHeartbeatInterval);
                        DbgTrace.TraceAlways("Started heartbeat.");

                        // Raised while m_objSync is held, so subscribers run under that lock.
                        HydrogenConnectionStatusEvent(this, new HydrogenConnectStatusEventArgs(HydrogenConnectionStatus.Connected));
                    }
                }
                else if (status == ConnectionStatus.Disconnected_Retrying)
                {
                    // In the case of retrying we need to stop all connection events because we will reregister and will need to get new keys
                    _ConnectedToHydrogen = true;
                    lock (m_objSync)
                    {
                        // The timer is stopped, unhooked and disposed, so no further heartbeats
                        // are queued while the client retries.
                        if (_HeartBeatTimer != null)
                        {
                            _HeartBeatTimer.Stop();

                            _HeartBeatTimer.Elapsed -= OnHeartBeatTimer_Elapsed;
                            _HeartBeatTimer.Dispose();
                            _HeartBeatTimer = null;
                            DbgTrace.TraceAlways("Stopped heartbeat.");
                        }

                        HydrogenConnectionStatusEvent(this, new HydrogenConnectStatusEventArgs(HydrogenConnectionStatus.Disconnected_Retrying));
                    }
                }
                else if (status == ConnectionStatus.Disconnected)
                {
                    lock (m_objSync)
                    {
                        try
                        {
                            DbgTrace.TraceAlways("Checking to see if heartbeat need to be stop");
                            _ConnectedToHydrogen = false;
                            if (_HeartBeatTimer != null)
                            {
                                _HeartBeatTimer.Stop();

                                _HeartBeatTimer.Elapsed -= OnHeartBeatTimer_Elapsed;
                                _HeartBeatTimer.Dispose();
                                _HeartBeatTimer = null;
                                DbgTrace.TraceAlways("Stopped heartbeat .");
                            }
                            // Raised inside the inner try, so an exception thrown by a subscriber
                            // is caught and logged here.
                            HydrogenConnectionStatusEvent(this, new HydrogenConnectStatusEventArgs(HydrogenConnectionStatus.Disconnect));
                        }
                        catch (Exception ex)
                        {
                            DbgTrace.TraceAlways("Exception in  Stoping HeartBeats- Exception.message ={0}", ex.Message);
                        }
                    }
                }
                else if (status == ConnectionStatus.Disabled)
                {
                    // Stops the heartbeat like the Disconnected branch, but raises no
                    // HydrogenConnectionStatusEvent.
                    lock (m_objSync)
                    {
                        try
                        {
                            DbgTrace.TraceAlways("Checking to see if heartbeat need to be stop");
                            _ConnectedToHydrogen = false;
                            if (_HeartBeatTimer != null)
                            {
                                _HeartBeatTimer.Stop();
                                _HeartBeatTimer.Dispose();
                                _HeartBeatTimer = null;
                                DbgTrace.TraceAlways("Stopped heartbeat .");
                            }
                        }
                        catch (Exception ex)
                        {
                            DbgTrace.TraceAlways("Exception in  Stoping HeartBeats- Exception.message ={0}", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception in OnConnectionStatusChangeHandler -  Exception.message ={0}", ex.Message);
            }

        }

        //Error message function
        private string GetErrorString(string errorMessage)
        {
            // Wraps the text as a one-field JSON object. For example, "ping method request
            // contains empty json data" becomes {"error":"ping method request contains empty json
            // data"}.
            return "{\"error\":\"" + errorMessage + "\"}";
        }

        // implement the task proxies to relay information in a manner that apply to Xio
        public void GetDeviceState()
        {
            // Asks the cloud for its stored device state with a DeviceState request and Sid fixed
            // at 1, sent through the plain send queue and SendGet.
            var item = new Crestron.CynolorMessage.RequestResponse()
            {
                Cid = CID,
                Pri = 1,
                Sid = 1,
                Stype = Crestron.CynolorMessage.RequestResponse.PayloadSubTypeEnum.DeviceState,
                Ver = "2.0.0",
            };

            SendResponseToHydrogen(item);
        }

        /// <summary>
        /// Builds the acknowledgement for one applied operation: the merged Device, the operation,
        /// and a single OK Result whose Property and Path are both the target name. It goes through
        /// the plain send queue, so it is not throttled.
        /// </summary>
        public void SendResponsePayload(Device d, string targetObject, DeviceOperation.OperationEnum o, string Property)
        {
            try
            {
                var item = new Net.IOTHUB.Hydrogen.Devices.TelemetryDevice()
                {
                    Cid = CID,
                    Type = Message.PayloadTypeEnum.Telemetry,
                    Pri = 1,
                    Ver = "2.0.0",
                    Device = null
                };

                item.Device = d;
                item.Stype = Telemetry.PayloadSubTypeEnum.Full;
                item.Action = new MergeAction()
                {
                    Version = "2.0.0",
                    Operations = new List<DeviceOperation>()
                    {
                        new DeviceOperation()
                        {
                            TargetObject = targetObject,
                            Operation = o,
                            Results = new List<Result>()
                            {
                                new Result()
                                {
                                    Property = targetObject,
                                    Path = targetObject,
                                    StatusId = 0,
                                    StatusInfo = "OK"
                                }
                            }
                        }
                    }
                };
                SendTelemetryToHydrogen(item);
            }
            catch (Exception ex)
            {

                DbgTrace.TraceAlways("Exception in calling SendResponsePayload err= " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the same payload as SendResponsePayload, but queues it on the throttled user
        /// telemetry path instead.
        /// </summary>
        public void SendPut(Device d, string targetObject, DeviceOperation.OperationEnum o, string Property)
        {
            try
            {
                var item = new Net.IOTHUB.Hydrogen.Devices.TelemetryDevice()
                {
                    Cid = CID,
                    Type = Message.PayloadTypeEnum.Telemetry,
                    Pri = 1,
                    Ver = "2.0.0",
                    Device = null
                };

                item.Device = d;
                item.Stype = Telemetry.PayloadSubTypeEnum.Full;
                item.Action = new MergeAction()
                {
                    Version = "2.0.0",
                    Operations = new List<DeviceOperation>()
                    {
                        new DeviceOperation()
                        {
                            TargetObject = targetObject,
                            Operation = o,
                            Results = new List<Result>()
                            {
                                new Result()
                                {
                                    Property = targetObject,
                                    Path = targetObject,
                                    StatusId = 0,
                                    StatusInfo = "OK"
                                }
                            }
                        }
                    }
                };

                SendUserTelemetryToHydrogen(item);
            }
            catch (Exception ex)
            {

                DbgTrace.TraceAlways("Exception in calling SendResponsePayload err= " + ex.Message);
            }
        }

        public async Task SendFullPayload()
        {
            try
            {
                // Sends _ActiveDeviceModel straight to the hub as a Set on an empty target. It
                // bypasses all queues and the connected flag; only a null client or force-close,
                // checked inside SendPut<T>, stops it.
                Net.IOTHUB.Hydrogen.Devices.TelemetryDevice item = new Net.IOTHUB.Hydrogen.Devices.TelemetryDevice()
                {
                    Cid = CID,
                    Pri = 1,
                    Sid = 1,

                    Device = _ActiveDeviceModel,

                    Action = new MergeAction()
                    {
                        Version = "2.0.0",
                        Operations = new List<DeviceOperation>()
                        {
                            new DeviceOperation()
                            {
                                TargetObject    = String.Empty,
                                Operation       = DeviceOperation.OperationEnum.Set,
                                DeliveryState   = DeliveryStateEnum.Requested
                            }
                        }
                    }
                };

                // Awaited directly, so the caller waits for the hub send itself.
                await this.SendPut<Devices.TelemetryDevice>(item);
                
            }
            catch (Exception ex)
            {

                DbgTrace.TraceAlways("Exception in calling SendFullPayload err=" + ex.Message);
            }
        }

        /// <summary>
        /// All five senders follow the same pattern: stop when there is no client, serialise to
        /// JSON, tag the hub message with SType and Type properties, and send under the static
        /// lock. Only this one omits null members from the JSON. It returns false only for a
        /// missing client or after Dispose; a failed send is traced and still returns true.
        /// </summary>
        public async Task<bool> SendPut<T>(T item)
        {
            try
            {
                if (_AzureDeviceClient == null)
                {
                    DbgTrace.TraceAlways("Hydrogen Send Call Client == NULL");
                    return false;
                }

                if (_bForceClose)
                {
                    DbgTrace.TraceVerbose("In Azure Client force close Mode will not send Msq");
                    return false;
                }

                string messagestring2 = JsonConvert.SerializeObject(item, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                });

                DbgTrace.TraceAlwaysJson("Json sent to Xio(Device-Put) =  " + messagestring2);

                Microsoft.Azure.Devices.Client.Message msg = new Microsoft.Azure.Devices.Client.Message(Encoding.UTF8.GetBytes(messagestring2));

                // These two properties mark the message kind outside the JSON body. The other
                // senders use the same keys with their own values.
                msg.Properties.Add("SType", "Device");
                msg.Properties.Add("Type", "Put");

                // The lock is taken after serialising, so only the network call is serialised. The
                // finally releases it even when SendEventAsync throws; without that, every later
                // send would wait forever.
                await _AzureDeviceClientLock.WaitAsync();
                try
                {
                    await _AzureDeviceClient.SendEventAsync(msg);
                }
                catch (Exception ex)
                {
                    DbgTrace.TraceAlways("Exception in calling Hydrogen SendPut err= " + ex.Message);
                }
                finally
                {
                    _AzureDeviceClientLock.Release();
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception in calling Hydrogen SendPut err= " + ex.Message);
            }

            return true;
        }

         /// <summary>
         /// Works like SendPut&lt;T&gt;, but serialises with default settings, so null members are
         /// written out, and tags the message SType LogFileUpload.
         /// </summary>
         public async Task<bool> SendLogFilePut<T>(T item)
        {
            try
            {
                if (_AzureDeviceClient == null)
                {
                    DbgTrace.TraceAlways("Hydrogen Send Call Client == NULL");
                    return false;
                }

                if (_bForceClose)
                {
                    DbgTrace.TraceVerbose("In Azure Client force close Mode will not send Msq");
                    return false;
                }

                string messagestring2 = JsonConvert.SerializeObject(item);

                DbgTrace.TraceAlwaysJson("Json sent to Xio(Device-Put) =  " + messagestring2);

                Microsoft.Azure.Devices.Client.Message msg = new Microsoft.Azure.Devices.Client.Message(Encoding.UTF8.GetBytes(messagestring2));

                msg.Properties.Add("SType", "LogFileUpload");
                msg.Properties.Add("Type", "Put");

                await _AzureDeviceClientLock.WaitAsync();
                try
                {
                    await _AzureDeviceClient.SendEventAsync(msg);
                }
                catch (Exception ex)
                {
                    DbgTrace.TraceAlways("Exception in calling Hydrogen SendPut err= " + ex.Message);
                }
                finally
                {
                    _AzureDeviceClientLock.Release();
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception in calling Hydrogen SendPut err= " + ex.Message);
            }

            return true;
        }

         /// <summary>
         /// Heartbeat sender. Unlike SendPut&lt;T&gt;, it has no _bForceClose check; only a null
         /// client stops it.
         /// </summary>
         public async Task<bool> SendHeartBeat<T>(T item)
        {
            try
            {
                if (_AzureDeviceClient == null)
                {
                    DbgTrace.TraceAlways("Hydrogen SendHeartBeat Call Client == NULL");
                    return false;
                }

                string messagestring2 = JsonConvert.SerializeObject(item);

                DbgTrace.TraceAlwaysJson("Json sent to Xio(HeartBeat-Put) =  " + messagestring2);

                Microsoft.Azure.Devices.Client.Message msg = new Microsoft.Azure.Devices.Client.Message(Encoding.UTF8.GetBytes(messagestring2));

                msg.Properties.Add("SType", "HeartBeat");
                msg.Properties.Add("Type", "Put");

                await _AzureDeviceClientLock.WaitAsync();
                try
                {
                    await _AzureDeviceClient.SendEventAsync(msg);
                }
                catch (Exception ex)
                {
                    DbgTrace.TraceAlways("Exception in calling Hydrogen SendHeartBeat err= " + ex.Message);
                }
                finally
                {
                    _AzureDeviceClientLock.Release();
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception in calling Hydrogen SendHeartBeat err= " + ex.Message);
            }

            return true;
        }

         /// <summary>
         /// Sends a payload tagged SType Notification; it is reached from ProcessSendQue's
         /// Notification case.
         /// </summary>
         public async Task<bool> SendNotification<T>(T item)
        {
            try
            {
                if (_AzureDeviceClient == null)
                {
                    DbgTrace.TraceAlways("Hydrogen SendNotification Call Client == NULL");
                    return false;
                }

                string messagestring2 = JsonConvert.SerializeObject(item);

                DbgTrace.TraceAlwaysJson("Json sent to Xio(Notification-Put) =  " + messagestring2);

                Microsoft.Azure.Devices.Client.Message msg = new Microsoft.Azure.Devices.Client.Message(Encoding.UTF8.GetBytes(messagestring2));

                msg.Properties.Add("SType", "Notification");
                msg.Properties.Add("Type", "Put");

                await _AzureDeviceClientLock.WaitAsync();
                try
                {
                    await _AzureDeviceClient.SendEventAsync(msg);
                }
                catch (Exception ex)
                {
                    DbgTrace.TraceAlways("Exception in calling Hydrogen SendNotification err= " + ex.Message);
                }
                finally
                {
                    _AzureDeviceClientLock.Release();
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception in calling Hydrogen SendNotification err= " + ex.Message);
            }

            return true;
        }

        /// <summary>
        /// The only sender that uses Type Get; it serves the DeviceState requests from
        /// GetDeviceState.
        /// </summary>
        public async Task<bool> SendGet<T>(T item)
        {
            try
            {
                if (_AzureDeviceClient == null)
                {
                    DbgTrace.TraceAlways("Hydrogen SendGet Call Client == NULL");
                    return false;
                }

                string messagestring2 = JsonConvert.SerializeObject(item);

                DbgTrace.TraceAlwaysJson("Json sent to Xio(DeviceState-Get) =  " + messagestring2);

                Microsoft.Azure.Devices.Client.Message msg = new Microsoft.Azure.Devices.Client.Message(Encoding.UTF8.GetBytes(messagestring2));

                msg.Properties.Add("SType", "DeviceState");
                msg.Properties.Add("Type", "Get");

                await _AzureDeviceClientLock.WaitAsync();
                try
                {
                    await _AzureDeviceClient.SendEventAsync(msg);
                }
                catch (Exception ex)
                {
                    DbgTrace.TraceAlways("Exception in calling Hydrogen SendGet err= " + ex.Message);
                }
                finally
                {
                    _AzureDeviceClientLock.Release();
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception in calling Hydrogen SendGet err= " + ex.Message);
            }

            return true;
        }


        /// <summary>
        ///    Sets up a ping handler for performing a round trip Azure Message test. The response carries
        ///    the device id of this HydrogenMgr.
        /// </summary>
        /// <param name="methodRequest"></param>
        /// <param name="userContext"></param>
        /// <returns></returns>
        public Task<MethodResponse> PingMethodHandler(MethodRequest methodRequest, object userContext)
        {
            // This local flag is fixed at true, so the start of each ping is always traced, at
            // error level.
            bool b_PingTrace = true;
            MethodResponse deviceMethodResponse = null;
            try
            {
                if (b_PingTrace)
                {
                    DbgTrace.TraceError("Device 'ping' handler started processing the message");
                }

                // Only checks that some JSON arrived; the content is not read. The 200 reply is a
                // PingMessage carrying CID, which identifies the answering device.
                if (methodRequest != null
                    && !string.IsNullOrEmpty(methodRequest.DataAsJson))
                {
                    DbgTrace.TraceVerbose("Device 'ping' handler processed the messaged successfully.");
                    // Setup a ping message

                    string responseMessage = JsonConvert.SerializeObject(new Devices.PingMessage() { DeviceId = this.CID });
                    deviceMethodResponse = new MethodResponse(Encoding.UTF8.GetBytes(responseMessage), 200);
                    DbgTrace.TraceVerbose("Device 'ping' handler ready to send the response back to cloud.");
                }
                else
                {
                    // received json of the data type that is not supported.
                    string errorMessage = "ping method request contains empty json data";
                    deviceMethodResponse = new MethodResponse(Encoding.UTF8.GetBytes(GetErrorString(errorMessage)), 500);
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "error in the 'ping' message handler";
                DbgTrace.TraceError("Execpetion in PingMethodHandler err= " + ex.Message);
                deviceMethodResponse = new MethodResponse(Encoding.UTF8.GetBytes(GetErrorString(errorMessage)), 500);
            }

            return Task.FromResult(deviceMethodResponse);
        }

        ///<summary>
        ///  This receives Cloud to Device Messages from Hydrogen IoT Hub
        ///</summary>
        public Task<MethodResponse> ReceiveHydrogenMethodHandler(MethodRequest methodRequest, object userContext)
        {
            // Entry point for every cloud-to-device message. It deserialises once to the base
            // Message to read Type, then again into the concrete type, hands it to the matching
            // Process method and builds the reply status. Afterwards, force-close or a failure
            // flagged by an update handler overrides the reply with 500.
            MethodResponse deviceMethodResponse = null;
            try
            {
                // Reset for each call before any handler runs, so a failure flagged for an earlier
                // message does not affect this reply.
                _bprocessRequestFailed = false;
                DbgTrace.TraceAlways("HydrogenMgr received  msg, handler started processing the message");
                if (methodRequest != null
                        && !string.IsNullOrEmpty(methodRequest.DataAsJson))
                {
                    // Deserializing to base object
                    // handle the Json messages for Device, GetState or other Message types for communications with 
                    // the XiO cloud service.
                    // 
                    // Then handle the XiO cloud message for SubType action that are handled by the application
                    Crestron.CynolorMessage.Message _ReceivedMessage;
                    DbgTrace.TraceAlwaysJson("HydrogenMgr received msg json= " + methodRequest.DataAsJson);
                    _ReceivedMessage = JsonConvert.DeserializeObject<Crestron.CynolorMessage.Message>(methodRequest.DataAsJson);

                    // For GetState, the 200 status is set after ProcessGet has raised its Refresh
                    // event.
                    if (_ReceivedMessage.Type == Crestron.CynolorMessage.Message.PayloadTypeEnum.GetState)
                    {
                        DbgTrace.TraceVerbose("HydrogenMgr Received a get request from Hydrogen.");
                        ProcessGet(JsonConvert.DeserializeObject<Net.IOTHUB.Hydrogen.Devices.GetMessage>(methodRequest.DataAsJson));
                        deviceMethodResponse = new MethodResponse(200);
                    }
                    // Handle Device type messages.  
                    else if (_ReceivedMessage.Type == Crestron.CynolorMessage.Message.PayloadTypeEnum.Telemetry)
                    {
                        Net.IOTHUB.Hydrogen.Devices.TelemetryDevice dItem = JsonConvert.DeserializeObject<Net.IOTHUB.Hydrogen.Devices.TelemetryDevice>(methodRequest.DataAsJson);
                        DbgTrace.TraceVerbose("HydrogenMgr received the action message type: " + dItem.ToString());
                        // For Full, the reply (a minimal payload with a random Sid) is built
                        // before the operations are merged, and the final check below replaces it
                        // with 500 if processing flagged a failure. The subtype checks are
                        // separate ifs, but a message has only one subtype, so at most one of them
                        // runs.
                        if (dItem != null && dItem.Stype == Crestron.CynolorMessage.Telemetry.PayloadSubTypeEnum.Full)
                        {
                            var item = new Net.IOTHUB.Hydrogen.Devices.TelemetryDevice()
                            {
                                Cid = CID,
                                Sid = new Random().Next(),
                                Device = null,
                                Type = Crestron.CynolorMessage.Message.PayloadTypeEnum.Telemetry,
                                Pri = 1,
                                Ver = "2.0",
                                TelemetrySchemaVersion = 1,
                                Stype = Crestron.CynolorMessage.Telemetry.PayloadSubTypeEnum.Full
                            };

                            string responseMessage = JsonConvert.SerializeObject(new Net.IOTHUB.Hydrogen.Devices.DeviceMessage() { TelemetryPayLoad = item }.TelemetryPayLoad);
                            deviceMethodResponse = new MethodResponse(Encoding.UTF8.GetBytes(responseMessage), 200);

                            ProcessTelemetryDeviceCommand(dItem);
                        }
                        if (dItem != null && dItem.Stype == Crestron.CynolorMessage.Telemetry.PayloadSubTypeEnum.Log)
                        {
                            deviceMethodResponse = new MethodResponse(200);
                            ProcessCommand(methodRequest.DataAsJson);
                        }
                        // A HeartBeatResponse clears the unanswered-heartbeat count, so the next
                        // timer tick counts from 1 again.
                        if (dItem != null && dItem.Stype == Crestron.CynolorMessage.Telemetry.PayloadSubTypeEnum.HeartBeatResponse)
                        {
                            DbgTrace.TraceVerbose("HydrogenMgr received the action message type: " + dItem.ToString());
                            m_heartBeatResponseCounter = 0;
                            deviceMethodResponse = new MethodResponse(200);
                        }
                        if (dItem != null && dItem.Stype == Crestron.CynolorMessage.Telemetry.PayloadSubTypeEnum.Notification)
                        {
                            DbgTrace.TraceVerbose("HydrogenMgr received the action message type: " + dItem.ToString());
                            deviceMethodResponse = new MethodResponse(200);
                            // Send up notification.  Should be nothing to process
                            ProcessNotification(dItem);
                        }
                    }
                    else if (_ReceivedMessage.Type == Crestron.CynolorMessage.Message.PayloadTypeEnum.Msg)
                    {
                        // The JSON is parsed again inside ProcessActionCommand, this time as a
                        // CustomCommandDevice.
                        deviceMethodResponse = new MethodResponse(200);
                        ProcessActionCommand(methodRequest.DataAsJson);
                    }
                }
                else
                {
                    // received json of the data type that is not supported.
                    string errorMessage = "method request contains empty json data";
                    DbgTrace.TraceAlways("ReceiveHydrogenMethodHandler error = " + errorMessage);
                    deviceMethodResponse = new MethodResponse(Encoding.UTF8.GetBytes(GetErrorString(errorMessage)), 500);
                }
            }
            catch (Exception ex)
            {
                // The exception text becomes the error body through GetErrorString.
                deviceMethodResponse = new MethodResponse(Encoding.UTF8.GetBytes(GetErrorString(ex.Message)), 500);
                DbgTrace.TraceAlways("Setting Hydrogen ACK Response [500][ Communication_Error]");
                DbgTrace.TraceAlways("ReceiveHydrogenMethodHandler Exception error = " + ex.Message);
            }

            try
            {
                // Checked after processing, so the reply reflects both shutdown and handler
                // failures. Force-close takes precedence when both are set.
                if (_bForceClose)
                {
                    deviceMethodResponse = new MethodResponse(Encoding.UTF8.GetBytes(GetErrorString("error in the receive Communication_Error ")), 500);
                    DbgTrace.TraceAlways("Setting Hydrogen ACK Response [500][ Communication_Error]");
                }
                else if (_bprocessRequestFailed)
                {
                    deviceMethodResponse = new MethodResponse(Encoding.UTF8.GetBytes(GetErrorString("error in the receive process Request Failed")), 500);
                    DbgTrace.TraceAlways("Setting Hydrogen ACK Response [500][ process Request Failed]");
                }
                DbgTrace.TraceAlways("Sending Hydrogen ACK Response [" + deviceMethodResponse.Status + "]");
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("ReceiveHydrogenMethodHandler 2 Exception error = " + ex.Message);
            }

            return Task.FromResult(deviceMethodResponse);
        }

        /// <summary>
        ///  Path from Device message received to Application
        /// </summary>
        public bool ProcessTelemetryDeviceCommand(object CommandPayLoad)
        {
            // Merges each operation of an incoming Full message into _ActiveDeviceModel, announces
            // the result through ProcessReceiveMsg, and acknowledges it with SendResponsePayload
            // unless an event handler set ProcessRequestFailed. It returns true when at least one
            // operation was present. It returns false when there were none, when the Device or
            // Action was missing, or when something threw.
            if (CommandPayLoad == null) return false;
            try
            {
                Net.IOTHUB.Hydrogen.Devices.TelemetryDevice receivedTelemetryA = CommandPayLoad as Net.IOTHUB.Hydrogen.Devices.TelemetryDevice;

                if(receivedTelemetryA != null)
                {
                    if (receivedTelemetryA.Device != null && receivedTelemetryA.Action != null)
                    {
                        MergeAction a = receivedTelemetryA.Action;

                        if (a.Operations != null && a.Operations.Any())
                        {
                            DbgTrace.TraceVerbose("Found some operations in the 'TelemetryStatus' message to apply.");

                            foreach (DeviceOperation o in a.Operations)
                            {
                                // A copy of the loop variable is needed because a foreach variable
                                // cannot be passed by ref. Merge receives the copy by ref, and the
                                // announced action carries whatever it holds afterwards.
                                DeviceOperation o2 = o;
                                // The target name and operation value come from the original o.
                                // .Value throws if the operation has none, which ends the whole
                                // loop in the catch.
                                Device _MergedDevice = DocumentMerge.Merge<Device>(_ActiveDeviceModel, receivedTelemetryA.Device, o.TargetObject, o.Operation.Value, ref o2);

                                if (_MergedDevice != null)
                                {
                                    var xxx = new Net.IOTHUB.Hydrogen.Devices.TelemetryDevice()
                                    {
                                        Cid     = CID,
                                        Pri     = 1,
                                        Sid     = 1,
                                        Device  = _MergedDevice,
                                        Action  = new MergeAction()
                                        {
                                            Version    = a.Version,
                                            Operations = new List<DeviceOperation>() { o2 }
                                        }
                                    };

                                    // Called directly rather than through _msgQueueReceive, so
                                    // update handlers have already run when the acknowledgement
                                    // decision below is made.
                                    ProcessReceiveMsg(null, xxx);

                                    // Once one operation fails, the flag stays set for the rest of
                                    // this message, so later operations are still announced but
                                    // not acknowledged.
                                    if (!_bprocessRequestFailed)
                                    {
                                        SendResponsePayload(_MergedDevice, o.TargetObject, o.Operation.Value, "");
                                    }
                                        
                                }
                                else
                                {
                                    DbgTrace.TraceAlways("Merged model is null.");
                                }
                            }

                            return true;
                        }
                    }
                    else
                    {
                        DbgTrace.TraceAlways("Received a 'TelemetryStatus' message with NO actions.");
                    }
                }
 
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception in ProcessTelemetryDeviceCommand err=" + ex.Message);
            }

            return false;
        }


        //<summary>
        //  Path from Notification message received to Application
        //</summary>
        public bool ProcessNotification(object CommandPayLoad)
        {
            try
            {
                // Only two exact Content strings raise events; any other content is only traced.
                // The method returns false on every path.
                Net.IOTHUB.Hydrogen.Devices.TelemetryDevice item = CommandPayLoad as Net.IOTHUB.Hydrogen.Devices.TelemetryDevice;
                if (item != null && item.Notification != null)
                {
                    if (item.Notification.Content == "Full Payload Applied")
                    {
                        HydrogenDeviceUpdateEvent(this, new HydrogenDeviceUpdateEventArgs(MessageType.FullPayloadApplied, null));
                    }
                    else if (item.Notification.Content == "Reboot")
                    {
                        HydrogenDeviceUpdateEvent(this, new HydrogenDeviceUpdateEventArgs(MessageType.Reboot, null));
                    }
                    else
                        DbgTrace.TraceAlways(item.Notification.Content);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception in ProcessNotification err=" + ex.Message);
            }

            return false;
        }

        //<summary>
        //  Path from Device message received to Application
        //</summary>
        public bool ProcessCommand(string CommandPayLoad)
        {
            try
            {
                // Log-subtype messages are read as CommandDevice. The two flags are checked
                // independently, so a message with both set raises Reboot and then
                // UpdateLogitechFirmware.
                Net.IOTHUB.Hydrogen.Devices.CommandDevice item = JsonConvert.DeserializeObject<Net.IOTHUB.Hydrogen.Devices.CommandDevice>(CommandPayLoad);
                if (item.Device != null && item.Device.DeviceOperations != null)
                {
                    if (item.Device.DeviceOperations.Reboot == true)
                    {
                        HydrogenDeviceUpdateEvent(this, new HydrogenDeviceUpdateEventArgs(MessageType.Reboot, null));
                    }
                    if (item.Device.DeviceOperations.UpdateLogitechFirmware == true)
                    {
                        HydrogenDeviceUpdateEvent(this, new HydrogenDeviceUpdateEventArgs(MessageType.UpdateLogitechFirmware, null));
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception in ProcessCommand err=" + ex.Message);
            }

            return false;
        }

        //<summary>
        //  Path from Device message received to Application
        //</summary>
        public bool ProcessActionCommand(string CommandPayLoad)
        {
            try
            {
                // Only the LogFile subtype leads to an event, which hands the parsed custom device
                // to the host for the upload.
                Net.IOTHUB.Hydrogen.Devices.CustomCommandDevice item = JsonConvert.DeserializeObject<Net.IOTHUB.Hydrogen.Devices.CustomCommandDevice>(CommandPayLoad);
                if (item.Device != null)
                {
                    if (item.Stype == Telemetry.PayloadSubTypeEnum.LogFile)
                        HydrogenDeviceUpdateEvent(this, new HydrogenDeviceUpdateEventArgs(MessageType.LogFileUpload, item.Device));
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception in ProcessActionCommand err=" + ex.Message);
            }

            return false;
        }

        //<summary>
        //  Path from Device message received to Application
        //</summary>
        public bool ProcessGet(object CommandPayLoad)
        {
            try
            {
                // Only Stype "DeviceState" is recognised; it raises Refresh with no Device. The
                // method returns false on every path.
                Net.IOTHUB.Hydrogen.Devices.GetMessage item = CommandPayLoad as Net.IOTHUB.Hydrogen.Devices.GetMessage;
                if (item != null && item.Stype != null && item.Stype == "DeviceState")
                {
                    HydrogenDeviceUpdateEvent(this, new HydrogenDeviceUpdateEventArgs(MessageType.Refresh, null));
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception in ProcessGet err=" + ex.Message);
            }

            return false;
        }

    }
}
