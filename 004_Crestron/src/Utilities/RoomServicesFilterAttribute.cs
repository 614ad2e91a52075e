/*
 * Web API action filter that, before a controller action runs, gathers the request's inputs from
 * the query string, the route values and the body, checks them, and asks RoomServicesHelper which
 * rooms and services the caller may use. Query and route values are keyed by their names split on
 * dots, merged with the body into an EvaluatePayload, and reduced to unique input parameters. A
 * non-null result is serialized into the RoomServicesResponse response header, and
 * RoomServicesHelper.IsAuthorizedRoomServices later reads it back from there. An invalid payload,
 * a missing service list or any exception sets a 403 Forbidden response instead. Initialize must
 * run before requests so that the helper's static dependencies exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Crestron.Utilities.Models.Account;

namespace Crestron.Utilities
{
    using Crestron.Utilities.XIORoomServices.Helpers;
    using Microsoft.CSharp.RuntimeBinder;
    using microservice_configManagerLib;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Threading;
    using System.Web;
    using System.Web.Http;
    using System.Web.Http.Controllers;
    using System.Web.Http.Filters;

    public class RoomServicesFilterAttribute : ActionFilterAttribute
    {
        public string[] ServiceNames { get; set; }
        public string ValuesPropertyName { get; set; }
        public RoomServicesHelper roomServicesHelper = null;



        /// <summary>
        /// Parses a comma-separated service list after removing spaces, so "deviceid, cid" becomes
        /// ["deviceid","cid"]; a null or empty list gives null ServiceNames, which sends every
        /// request down a forbidden branch.
        /// </summary>
        public RoomServicesFilterAttribute(string RoomServices, string ValuesPropertyName = "")
        {
            ServiceNames = string.IsNullOrEmpty(RoomServices) ? null : RoomServices.Replace(" ", "").Split(',');
            this.ValuesPropertyName = ValuesPropertyName;
            roomServicesHelper = new RoomServicesHelper();
        }

        /// <summary>
        /// Extracting the inputparameter from different context. Sending it as a key/value collection to another method for evaluating.
        /// </summary>
        /// <param name="actionContext"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public override async Task OnActionExecutingAsync(HttpActionContext actionContext,CancellationToken cancellationToken)
        {
            try
            {
                using (var content = new MemoryStream())
                {
                    // The body is copied into a memory stream for EvaluatePayload, and both the
                    // copy and the underlying input stream are rewound so the body can still be
                    // read from the start afterwards.
                    actionContext.Request.Content.CopyToAsync(content).Wait();
                    content.Seek(0, SeekOrigin.Begin);
                    HttpContext.Current.Request.InputStream.Seek(0, SeekOrigin.Begin);

                    // Query names such as "device.cid" are split into the segments
                    // ["device","cid"], so dotted names are kept as property paths.
                    Dictionary<string[], object> queryParameters = actionContext.Request.GetQueryNameValuePairs()
                                                                          .ToDictionary(x => x.Key.Split('.'), x => (object)x.Value);
                    Dictionary<string[], object> RouteDataValues = new Dictionary<string[], object>();

                    #region RouteData keys

                    if (actionContext.RequestContext.RouteData.Values != null)
                    {
                        foreach (KeyValuePair<string, object> kvp in actionContext.RequestContext.RouteData.Values)
                        {
                            // When ValuesPropertyName is given, a route value named "id" is stored
                            // under that name's segments instead, e.g. "groupid" turns the route
                            // id into the key ["groupid"].
                            var key = (kvp.Key.Equals("id") && !string.IsNullOrEmpty(ValuesPropertyName)) ? ValuesPropertyName.Split('.') : kvp.Key.Split('.');
                            RouteDataValues[key] = kvp.Value;
                           
                        }
                    }
                    #endregion

                    // ParseIdParameters only runs when the query string has at least one value.
                    if (queryParameters.Values.Any())
                    {
                        EvaluatePayload.ParseIdParameters(queryParameters, ValuesPropertyName);
                    }

                    EvaluatePayload payload = new EvaluatePayload(queryParameters, RouteDataValues, content, ValuesPropertyName);
                    CrestronAuthorizeDIResolver.Log.Write("RoomServiceHelper - Evaluated Payload Data " + JsonConvert.SerializeObject(payload._dictIncomingData.ToList()) + ", Services:" + JsonConvert.SerializeObject(ServiceNames));
                    var inputParameters = EvaluatePayload.GetUniqueInputParameters(payload);
                    // In ASP.NET Web API, setting actionContext.Response here stops the action
                    // from running, even though base.OnActionExecutingAsync is still awaited at
                    // the end.
                    if (!payload.IsValid())
                    {
                        CrestronAuthorizeDIResolver.Log.Write("RoomServiceHelper - Payload is InValid- " + JsonConvert.SerializeObject(payload), "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Error);
                        SetUnAuthorizedHeader(actionContext, "Invalid Payload");
                    }
                    else if (ServiceNames != null )
                    {                       
                       // Only a non-null result is stored, but it is stored whole, including when
                       // IsAuthorized is false, so the action and not this filter decides what to
                       // do with an unauthorized result.
                       var response = await RoomServicesHelper.GetRoomServices(inputParameters, ServiceNames);
                        if(response != null)
                        {
                            HttpContext.Current.Response.AddHeader("RoomServicesResponse", JsonConvert.SerializeObject(response));
                            content.Seek(0, SeekOrigin.Begin);
                        }
                    }
                    else
                        SetUnAuthorizedHeader(actionContext, "RoomServices or Inputparameters are inValid");
                }
            }
            catch (Exception exc)
            {
                // Any failure, including an error rethrown by GetRoomServices, becomes a 403 whose
                // body is the exception message.
                CrestronAuthorizeDIResolver.Log.Write("RoomServiceHelper - Exception in OnActionExecuting " + exc.Message, "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Error);
                CrestronAuthorizeDIResolver.Log.WriteException(exc);
                SetUnAuthorizedHeader(actionContext, exc.Message);
            }
            await base.OnActionExecutingAsync(actionContext, cancellationToken);
        }

        /// <summary>
        /// The method to initialize the room check resolver. 
        /// </summary>
        /// <param name="Config">Config manager</param>
        /// <param name="Log">Log Instance</param>
        public static void Initialize(IConfigManager Config, ILog Log)
        {
            RoomServicesHelper.Initilize(Config, Log);
        }

        /// <summary>
        /// Marks the response with AuthenticationStatus NotAuthorized and replaces the action's
        /// result with a 403 that carries the given text.
        /// </summary>
        private static void SetUnAuthorizedHeader(HttpActionContext actionContext,string response)
        {
            HttpContext.Current.Response.AddHeader("AuthenticationStatus", "NotAuthorized");
            actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Forbidden, response);
        }
    }

    /// <summary>
    /// Result model passed from the filter to the action as JSON in the RoomServicesResponse
    /// header.
    /// </summary>
    public class AuthorizedRoomServices
    {
        public bool IsAuthorized { get; set; }
        public bool IsAccountInGracePeriod { get; set; }
        public AccountBillingType AccountBillingType { get; set; }

        public List<Room> Rooms { get; set; }
    }

    public class Room
    {
        public string RoomId { get; set; }
        public List<String> Services { get; set; }
    }

}
