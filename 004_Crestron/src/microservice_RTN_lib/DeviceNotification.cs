/*
 * Pushes device and group status changes to a SignalR hub. The constructor stores the config and
 * the logger in the static RTNDIResolver, reads the DeviceHub, RTNServer and EnableSignalR
 * settings, and builds the hub connection and proxy without starting them. SendRTNNotification
 * lets one caller through at a time. It refreshes the token headers, starts the connection if it
 * is not Connected, then invokes a hub method chosen by the object type, passing the event and the
 * bearer token. Failures are logged and returned as false rather than thrown.
 */
using Hydrogen;
using Hydrogen.Model;
using microservice_authlib_dev;
using microservice_RTN_lib.Helpers;
using microservice_RTN_lib.Models;

using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using ClientProxy;
using microservice_configManagerLib;
using Crestron.Utilities;

namespace microservice_RTN_lib
{
    /// <summary>
    /// This class contains methods for pushing device status changes to UI
    /// </summary>
    public class DeviceNotification
    {
        /// <summary>
        /// The last token fetched. RefreshBearerToken compares each new token with it, so the
        /// connection headers are rewritten only when the token changes. It is also sent as the
        /// second argument of every hub invocation.
        /// </summary>
        private volatile string _bearerToken = "";
        private HubConnection _rtnHubConnection = null;
        private IHubProxy _rtnHubProxy = null;
        /// <summary>
        /// Stays false if the constructor fails before the EnableSignalR line. In that case every
        /// SendRTNNotification call returns false at once.
        /// </summary>
        private readonly bool _invokeSignalR = false;
        private readonly string _deviceHub = String.Empty;
        private readonly string _rtnServer = String.Empty;
        /// <summary>
        /// Count of one, so token refresh, header reset, Start and Invoke from overlapping sends
        /// never interleave on the shared connection.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1);

        #region Constructor

        /// <summary>
        /// Constructor for the Device Notification, establishes connection with the SignalR Hub Server
        /// </summary>
        public DeviceNotification(IConfigManager configManager, ILog log)
        {
            // Any failure here is logged and swallowed, so the object exists even when setup
            // failed part way. The readonly fields keep their defaults from the point of failure
            // on.
            try
            {
                // These are static, shared by every instance. Constructing a second
                // DeviceNotification replaces the config and logger the first one uses.
                RTNDIResolver.Config = configManager;
                RTNDIResolver.Log = log;
                if (RTNDIResolver.Config.AppSettings == null)
                    throw new ArgumentNullException("AppSettings");
                _deviceHub = RTNDIResolver.Config.AppSettings["DeviceHub"];
                _rtnServer = RTNDIResolver.Config.AppSettings["RTNServer"];
                // check RTN configuration from AppSettings
                _invokeSignalR = !RTNDIResolver.Config.AppSettings.Keys.Contains("EnableSignalR") || Convert.ToBoolean(RTNDIResolver.Config.AppSettings["EnableSignalR"]);
                // Only builds the connection and proxy. The actual Start happens lazily in
                // SendRTNNotification.
                ConnectToRtnServer();
            }
            catch (Exception ex)
            {
                var errorMessage = $"Error creating DeviceNotification instance, Message:{ex.Message}, InnerException: {ex.InnerException}, StackTrace:{ex.StackTrace}";
                RTNDIResolver.Log.Write(errorMessage, "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Error);
            }
        }

        /// <summary>
        /// Descructor to dispose HubConnection and SemaphoreSlim
        /// </summary>
        ~DeviceNotification()
        {
            // May be null if construction failed before ConnectToRtnServer built the connection.
            if (_rtnHubConnection != null)
            {
                _rtnHubConnection.StateChanged -= rtnHubConnection_StateChanged;
                _rtnHubConnection.Dispose();
            }
            _semaphoreSlim.Dispose();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates the connection to the RTNServer URL and a proxy for the DeviceHub name, once
        /// only. A later call finds the connection set and only logs a warning.
        /// </summary>
        private void ConnectToRtnServer()
        {
            try
            {
                
                RTNDIResolver.Log.Write("Initializing Connection to RTN Server: " + _deviceHub, "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Trace);
                if (_rtnHubConnection == null)
                {
                    // Creating the HubConnection
                    _rtnHubConnection = new HubConnection(_rtnServer);
                    // Configure Client Side Trace
                    _rtnHubConnection.TraceLevel = TraceLevels.All;
                    _rtnHubConnection.TraceWriter = Console.Out;
                    // Subscribed here and unsubscribed in the finalizer before the connection is
                    // disposed.
                    _rtnHubConnection.StateChanged += rtnHubConnection_StateChanged;

                    // Create hub proxy
                    _rtnHubProxy = _rtnHubConnection.CreateHubProxy(_deviceHub);
                }
                else
                {
                    RTNDIResolver.Log.Write("Already Connected to RTN Server: " + _deviceHub, "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Warning);
                }
            }
            catch (Exception ex)
            {
                var errorMessage = $"Error Connecting to {_deviceHub} RTN Server, Message:{ex.Message}, InnerException: {ex.InnerException}, StackTrace:{ex.StackTrace}";
                RTNDIResolver.Log.Write(errorMessage, "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Error);
            }
        }

        /// <summary>
        /// This async send method is called by the caching lib to invoke RTN Server
        /// for the active UI Client listening for device status change... 
        /// </summary>
        /// <param name="eventArgs"></param>
        /// <returns> Returns true when Signal R event is successfult</returns>
        public async Task<bool> SendRTNNotification(IRTNEventArgs eventArgs)
        {
            // The disabled check and the null check both return before the semaphore is taken, so
            // neither path needs a Release.
            if (!_invokeSignalR)
                return false;

            if (eventArgs == null)
            {
                RTNDIResolver.Log.Write<Log.Severity>($"Received empty eventArgs", Log.Severity.Error);
                return false;
            }
            // Waits with no timeout or cancellation. Every path after this point goes through the
            // finally block, so the slot is released exactly once.
            await _semaphoreSlim.WaitAsync();

            var isSucceeded = true;

            try
            {
                // Runs before Start, so a first connection is opened with the current token
                // headers already in place.
                RefreshBearerToken();

                // Start runs whenever the state is anything other than Connected. A dropped
                // connection is therefore restarted on the next send rather than by a separate
                // loop.
                if (_rtnHubConnection.State != ConnectionState.Connected)
                {
                    RTNDIResolver.Log.Write("Establishing connecting to RTN Server: " + _deviceHub + " for the first time", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Trace);
                    await _rtnHubConnection.Start().ConfigureAwait(false);
                    RTNDIResolver.Log.Write("Successfully Connected to RTN Server: " + _deviceHub, "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Trace);
                }

                RTNDIResolver.Log.Write("Invoking RTN Event", eventArgs.AccountId == null ? "Not Known" : eventArgs.AccountId.ToString(), "", "", "", "", "", "", "", "", "", null, Log.Severity.Trace);
                // A null or Guid.Empty account throws inside the try. No hub call is made, the
                // error is logged, and the method returns false.
                if (eventArgs.AccountId == null || eventArgs.AccountId == Guid.Empty)
                {
                    throw new System.Exception("Didn't raise Signal R Event as Account ID is Null");
                }

                // Five object types go to OnDeviceRTNEvent and Group goes to OnGroupRTNEvent. Any
                // other type invokes nothing, yet the method still returns true.
                switch (eventArgs.objectEnum)
                {
                    case ObjectType.Device:
                    case ObjectType.License:
                    case ObjectType.DeliveryStatus:
                    case ObjectType.DeviceFiles:
                    case ObjectType.LogFileUpload:
                        // If the actual object is not a DeviceRTNEventArgs, this cast throws
                        // InvalidCastException. That is caught below and reported as false.
                        eventArgs = (DeviceRTNEventArgs)eventArgs;
                        RTNDIResolver.Log.Write("RTN before invoking OnDeviceRTNEvent, rtnHubProxy value is " + JsonConvert.SerializeObject(_rtnHubProxy) + " and eventArgs value is " + JsonConvert.SerializeObject((DeviceRTNEventArgs)eventArgs), "", "", "", ((DeviceRTNEventArgs)eventArgs).cid != null ? ((DeviceRTNEventArgs)eventArgs).cid.ToString() : "Not Known", "", "", "", "", "", "", null, Log.Severity.Trace);
                        // Awaited inside the try, so a hub or transport failure is caught, logged
                        // and turned into false.
                        await _rtnHubProxy.Invoke("OnDeviceRTNEvent", new object[] { eventArgs, _bearerToken });
                        RTNDIResolver.Log.Write("RTN after invoked OnDeviceRTNEvent", "", "", "", ((DeviceRTNEventArgs)eventArgs).cid != null ? ((DeviceRTNEventArgs)eventArgs).cid.ToString() : "Not Known", "", "", "", "", "", "", null, Log.Severity.Trace);
                        break;
                    case ObjectType.Group:
                        eventArgs = (GroupRTNEventArgs)eventArgs;
                        RTNDIResolver.Log.Write("RTN before invoking OnGroupRTNEvent, rtnHubProxy value is " + JsonConvert.SerializeObject(_rtnHubProxy) + " and eventArgs value is " + JsonConvert.SerializeObject((GroupRTNEventArgs)eventArgs), "", ((GroupRTNEventArgs)eventArgs).GroupID == null ? "Not Known" : ((GroupRTNEventArgs)eventArgs).GroupID.ToString(), "", "", "", "", "", "", "", "", null, Log.Severity.Trace);
                        await _rtnHubProxy.Invoke("OnGroupRTNEvent", new object[] { eventArgs, _bearerToken });
                        RTNDIResolver.Log.Write("RTN after invoked OnGroupRTNEvent", "", ((GroupRTNEventArgs)eventArgs).GroupID == null ? "Not Known" : ((GroupRTNEventArgs)eventArgs).GroupID.ToString(), "", "", "", "", "", "", "", "", null, Log.Severity.Trace);
                        break;
                    default:
                        break;
                }

                RTNDIResolver.Log.Write("Completed RTN Event", eventArgs.AccountId == null ? "Not Known" : eventArgs.AccountId.ToString(), "", "", "", "", "", "", "", "", "", null, Log.Severity.Trace);
            }
            catch (Exception ex)
            {
                isSucceeded = false;
                var errorMessage = $"Error invoking RTN Event. Exception: {ex.GetType()}, Message: {ex.Message}. InnerException: {ex.InnerException} StackTrace: {ex.StackTrace}";
                // eventArgs cannot be null here, because null returned before the try.
                RTNDIResolver.Log.Write(errorMessage, eventArgs.AccountId == null ? "Not Known" : eventArgs.AccountId.ToString(), "", "", "", "", "", "", "", "", "", null, Log.Severity.Error);
            }
            finally
            {
                _semaphoreSlim.Release();
            }

            return isSucceeded;
        }

        /// <summary>
        /// Need to refresh the Be Generated token for each invocation, Hence update the header
        /// </summary>
        private void RefreshBearerToken()
        {
            // Fetches a token on every send. The headers are rewritten only if it differs from the
            // cached one.
            var token = ServicePrincipal.GetS2SAccessTokenForProdMSA(RTNDIResolver.Config);
            if (_bearerToken != token)
            {
                _bearerToken = token;
                ResetHeaders(_bearerToken);
            }
        }

        /// <summary>
        /// Method removes the older token if any and adds new token to the Connection
        /// </summary>
        /// <param name="bearerToken"></param>
        private void ResetHeaders(string bearerToken)
        {
            // Remove first because Add on an IDictionary throws on a duplicate key. Remove of a
            // missing key just returns false.
            _rtnHubConnection.Headers.Remove("token");
            _rtnHubConnection.Headers.Add("token", bearerToken);
            // Makes sure isSource ends up as "True": it is added if absent, replaced if it holds
            // another value, and left alone if it is already "True".
            if (!_rtnHubConnection.Headers.TryGetValue("isSource", out var isSourceValue))
                _rtnHubConnection.Headers.Add("isSource", "True");
            else if (isSourceValue != "True")
            {
                _rtnHubConnection.Headers.Remove("isSource");
                _rtnHubConnection.Headers.Add("isSource", "True");
            }


        }

        /// <summary>
        /// Logs only entries into Connected, Reconnecting or Disconnected from a different state.
        /// Other moves, such as into Connecting, are not logged.
        /// </summary>
        private void rtnHubConnection_StateChanged(StateChange state)
        {

            if (state.NewState == ConnectionState.Connected && state.OldState != ConnectionState.Connected)
                RTNDIResolver.Log.Write($"Now connected to DeviceNotificationHub (RTN Hub). Previous state: {state.OldState}", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Trace);
            else if (state.NewState == ConnectionState.Reconnecting && state.OldState != ConnectionState.Reconnecting)
                RTNDIResolver.Log.Write($"Re-connecting to DeviceNotificationHub (RTN Hub). Previous state: {state.OldState}", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Trace);
            else if (state.NewState == ConnectionState.Disconnected && state.OldState != ConnectionState.Disconnected)
                RTNDIResolver.Log.Write($"Closed Connection to DeviceNotificationHub (SignalR Hub Server). Previous state: {state.OldState}", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Trace);
        }

        #endregion
    }

    internal class Utility
    {
        /// <summary>
        /// Returns a new object with the same fixed values on every call. objectEnum, GroupId,
        /// ParentCid and ShowNotification keep their defaults.
        /// </summary>
        public static DeviceRTNEventArgs GetDemoDevice()
        {
            return new DeviceRTNEventArgs()
            {
                id = Guid.Parse("27cea61f-c443-4ae8-9e27-57450607c8cd"),
                cid = "000000000223",
                AccountId = Guid.Parse("bad7c26f-e2f8-4ce9-aff4-66e72340b2c7"),
                MACAddress = "00-00-00-00-02-23",
                Name = "Host-27",
                UserPrincipalNames = new List<string>() { "demo.user1@company.example", "demo.user2@company.example" },
                Status = "Offline"
            };
        }
    }
}
