/*
 * Web API authorization filter that decides, for each request, whether the caller may run an
 * action. Initialize must run first: it fills the static resolver with configuration, logging and
 * the user, account and device databases, and reads the service allow-list and the privileged
 * permissions. On each request, a caller named in the allow-list passes at once. Otherwise the
 * body, query string and route values are gathered into an EvaluatePayload and checked by
 * AuthorizationHelper against the attribute's comma-separated permissions. A denial or any
 * exception produces a 403 response with a NotAuthorized header.
 */
using Crestron.Utilities.CustomAuthorization.Helpers;
using microservice_configManagerLib;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace Crestron.Utilities
{
    public class CrestronAuthorizeAttribute : AuthorizationFilterAttribute
    {
        public static string AllowedAccessServices { get; set; }
        public string Permissions { get; set; }
        public string ValuesPropertyName { get; set; }
        /// <summary>
        /// Defaults to an empty array so it is not null before Initialize; a non-empty
        /// PrivilegedPermissions setting replaces it.
        /// </summary>
        public static string[] PrivilegedAccessPermissions { get; set; } = new string[0];

        public CrestronAuthorizeAttribute(string Permissions = "", string ValuesPropertyName = "")
        {
            this.Permissions = Permissions;
            this.ValuesPropertyName = ValuesPropertyName;
        }

        public override void OnAuthorization(HttpActionContext actionContext)
        {
            base.OnAuthorization(actionContext);
            try
            {
                CrestronAuthorizeDIResolver.Log.Write("Executing OnAuthorization of CrestronAuthorizeAttribute class for user:" + actionContext.RequestContext.Principal.Identity.Name, "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Trace);
                if (isAuthenticatedService(actionContext.RequestContext.Principal.Identity.Name))
                    return;

                using (var content = new MemoryStream())
                {
                    // The body is copied into a buffer so it can be inspected here, and the
                    // request input stream is then rewound to its start.
                    actionContext.Request.Content.CopyToAsync(content).Wait();
                    content.Seek(0, SeekOrigin.Begin);
                    HttpContext.Current.Request.InputStream.Seek(0, SeekOrigin.Begin);
                    // Spaces are removed before splitting, so "read, write" becomes
                    // ["read","write"]; an empty Permissions gives a single empty entry.
                    var permissions = Permissions.Replace(" ", "").Split(',');

                    // Keys are dot-split paths such as ["device","cid"]. Array keys compare by
                    // reference, so repeated query names become separate entries instead of
                    // throwing.
                    var queryParameters = actionContext.Request.GetQueryNameValuePairs()
                        .ToDictionary(x => x.Key.Split('.'), x => (object)x.Value);
                    var RouteDataValues = new Dictionary<string[], object>();
                    if (actionContext.RequestContext.RouteData.Values != null)
                    {
                        foreach (var kvp in actionContext.RequestContext.RouteData.Values)
                        {
                            // When ValuesPropertyName is set, the route "id" value is filed under
                            // it, so ValuesPropertyName "device.cid" stores the id at
                            // ["device","cid"].
                            var key = kvp.Key.Equals("id") && !string.IsNullOrEmpty(ValuesPropertyName) ? ValuesPropertyName.Split('.') : kvp.Key.Split('.');
                            RouteDataValues[key] = kvp.Value;
                        }
                    }
                    if (queryParameters.Values.Any())
                    {
                        EvaluatePayload.ParseIdParameters(queryParameters, ValuesPropertyName);
                    }
                    // creating a evaluate object so we will evaluate payldad only once
                    EvaluatePayload payload = new EvaluatePayload(queryParameters, RouteDataValues, content, ValuesPropertyName);
                    CrestronAuthorizeDIResolver.Log.Write("Evaluated Payload Data " + JsonConvert.SerializeObject(payload._dictIncomingData.ToList()) + ", Permissions:" + JsonConvert.SerializeObject(permissions.ToList()), "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Trace);
                    // start authorization call
                    var userName = actionContext.RequestContext.Principal.Identity.Name;
                    // The async check runs on the thread pool and is blocked on, because this
                    // filter method is synchronous. Item1 is the decision and Item2 is the reason
                    // sent back on denial.
                    var isAuthorizedTuple = Task.Run(() => AuthorizationHelper.IsAuthorized(userName, permissions, payload)).GetAwaiter().GetResult();
                    CrestronAuthorizeDIResolver.Log.Write($"IsAuthorized Value: {isAuthorizedTuple.Item1} for user {actionContext.RequestContext.Principal.Identity.Name}", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Trace);
                    if (!isAuthorizedTuple.Item1)
                    {
                        // sending unauthorized when not authorized.
                        SetUnAuthorizedHeader(actionContext, isAuthorizedTuple.Item2);
                        return;
                    }
                    HttpContext.Current.Response.AddHeader("AuthenticationStatus", "Authorized");
                    // Seek the the stream to the beginning to reset the contents.
                    content.Seek(0, SeekOrigin.Begin);
                }
            }
            catch (Exception ex)
            {
                CrestronAuthorizeDIResolver.Log.Write("Exception in OnAuthorization " + ex.Message, "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Error);
                CrestronAuthorizeDIResolver.Log.WriteException(ex);
                // Any failure while gathering data or checking permissions denies the request with
                // the reason "exception".
                SetUnAuthorizedHeader(actionContext, "exception");
                return;
            }
        }


        static void SetUnAuthorizedHeader(HttpActionContext actionContext, string reason)
        {
            HttpContext.Current.Response.AddHeader("AuthenticationStatus", "NotAuthorized");
            // Setting actionContext.Response short-circuits the pipeline, so the action does not
            // run.
            actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Forbidden, reason);
        }

        public static void Initialize(IConfigManager Config, ILog Log)
        {
            CrestronAuthorizeDIResolver.Config = Config;
            CrestronAuthorizeDIResolver.Log = Log;
            // Config and Log are assigned first because the setting reads here go through the
            // resolver's Config.
            AllowedAccessServices = CrestronAuthorizeDIResolver.Config["AllowedAccessServices"];
            var permissions = CrestronAuthorizeDIResolver.Config["PrivilegedPermissions"];
            if (!string.IsNullOrEmpty(permissions))
                PrivilegedAccessPermissions = permissions.Split(',');
            CrestronAuthorizeDIResolver.UserDB = new DocDB(Config, Log, "AuthorizationUserDBName");
            CrestronAuthorizeDIResolver.AccountDB = new DocDB(Config, Log, "AuthorizationAccountDBName");
            CrestronAuthorizeDIResolver.DeviceDB = new DocDB(Config, Log, "AuthorizationDeviceDBName");
        }

        private static bool isAuthenticatedService(string loggedInUser)
        {
            if (!string.IsNullOrEmpty(AllowedAccessServices))
            {
                string[] splitValues = AllowedAccessServices.Split(',');
                // Matching ignores case, but entries are not trimmed. With "svcA,svcB", user
                // "SVCA" passes, while "svcA, svcB" keeps a leading space on the second name.
                return splitValues.ToList().Exists(x => x.ToLower() == loggedInUser.ToLower());
            }
            return false;
        }
    }
}
