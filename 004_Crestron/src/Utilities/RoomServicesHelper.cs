/*
 * Decides which rooms and services a request's inputs are entitled to, and hands the filter's
 * stored result back to controller code. GetRoomServices first asks AccountRequestValidation for
 * the account's billing type and authorization. Only for an unauthorized, room-billed account does
 * it look up subscribed rooms, through the validator registered for the first recognized id
 * present in the inputs. IsAuthorizedRoomServices reads and removes the JSON result that
 * RoomServicesFilterAttribute placed in the response header. Initilize fills the static
 * RoomServicesDIResolver with the config, the log, three DocDB stores and the search helper, and
 * must run before any lookup that logs or queries through them.
 */
namespace Crestron.Utilities
{
    using Crestron.Utilities.Models.Account;
    using Crestron.Utilities.XIORoomServices.Helpers;
    using microservice_configManagerLib;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Web;

    public class RoomServicesHelper
    {
        /// <summary>
        /// Maps each recognized lowercase input name to the validator that finds rooms for that
        /// kind of id: device ids, group ids and account ids.
        /// </summary>
        static Dictionary<string, IValidation> _searchPayloadItems = new Dictionary<string, IValidation>
        {
            {"deviceid", new DeviceRequestValidation()},
            {"cid", new DeviceRequestValidation()},
            {"mac", new DeviceRequestValidation()},
            {"parentcid", new DeviceRequestValidation()},
            {"groupid", new GroupRequestValidations()},
            {"parentgroupid", new GroupRequestValidations()},
            {"dragedgroupid", new GroupRequestValidations()},
            {"groupparentid", new GroupRequestValidations()},
            {"accountid", new AccountRequestValidation()},
            {"dealeraccountid", new AccountRequestValidation()},
        };
        /// <summary>
        /// Same names and validator classes as the table above, typed as IAccountType; each entry
        /// is a separate instance from those in _searchPayloadItems.
        /// </summary>
        static readonly Dictionary<string, IAccountType> _payloadItemsForGetAccount = new Dictionary<string, IAccountType>
        {
            {"deviceid", new DeviceRequestValidation()},
            {"cid", new DeviceRequestValidation()},
            {"mac", new DeviceRequestValidation()},
            {"parentcid", new DeviceRequestValidation()},
            {"groupid", new GroupRequestValidations()},
            {"parentgroupid", new GroupRequestValidations()},
            {"dragedgroupid", new GroupRequestValidations()},
            {"groupparentid", new GroupRequestValidations()},
            {"accountid", new AccountRequestValidation()},
            {"dealeraccountid", new AccountRequestValidation()},
        };

        public static Dictionary<string, IValidation> SearchPayloadItems => _searchPayloadItems;
        public static Dictionary<string, IAccountType> PayloadItemsForAccountType => _payloadItemsForGetAccount;
        /// <summary>
        /// Shared instance that GetRoomServices uses to work out billing type and authorization.
        /// </summary>
        static AccountRequestValidation AccountRequestValidation = new AccountRequestValidation();

        /// <summary>
        /// Entry method from the attribute. Evaluates the account billing type, then the subscribed rooms.
        /// </summary>
        /// <param name="inputParameters"></param>
        /// <param name="services"></param>
        /// <returns></returns>
        public static async Task<AuthorizedRoomServices> GetRoomServices(Dictionary<string[], object> inputParameters, string[] services)
        {
            try
            {
               
                // Null inputs or a null service list give null, which the filter treats as no
                // result, so it adds no header.
                if ( inputParameters == null || services == null) return null;
                AuthorizedRoomServices authorizedRoomServices = AccountRequestValidation.AccountBillingTypeValidation(inputParameters);
                
                // Rooms are looked up only when the account check did not already authorize and
                // the billing type is Room; with Device billing, for example, the account result
                // is returned unchanged. If GetSubscribedRooms finds no recognized id, the result
                // becomes null.
                if (!authorizedRoomServices.IsAuthorized && authorizedRoomServices.AccountBillingType == AccountBillingType.Room)
                    authorizedRoomServices = await GetSubscribedRooms(services, inputParameters);
                     
                return authorizedRoomServices;
            }
            catch (Exception exc)
            {
                // Logged and rethrown; the filter's catch block turns the exception into a 403.
                RoomServicesDIResolver.Log.Write("RoomServiceHelper-Exception in GetRoomServices " + exc.Message, "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Error);
                RoomServicesDIResolver.Log.WriteException(exc);
                throw;
            }
        }

        /// <summary>
        /// Gets the rooms refering account, device, groups.
        /// </summary>
        /// <param name="services"></param>
        /// <param name="inputParameters"></param>
        /// <returns></returns>
        private static async Task<AuthorizedRoomServices> GetSubscribedRooms(string[] services, Dictionary<string[], object> inputParameters)
        {
            // The first table entry, in the dictionary's enumeration order, that has a non-empty
            // value in the inputs decides the lookup, and no later key is tried; the method
            // returns null when no entry matches.
            foreach (KeyValuePair<string, IValidation> keyItem in SearchPayloadItems)
            {
                var Value = EvaluatePayload.GetValueByKey(inputParameters, keyItem.Key);
                if (!string.IsNullOrEmpty(Value))
                {
                    // The table keys are already lowercase, so this lookup returns the same entry
                    // that is being iterated.
                    if (SearchPayloadItems.TryGetValue(keyItem.Key.ToLower(), out IValidation validationItem))
                    {
                        if (validationItem != null && !string.IsNullOrEmpty(Value))
                        {
                            // The validator receives the service names, the id value and the input
                            // name that the value came from.
                            return await validationItem.GetRoomsById<string>(services, Value, keyItem.Key);
                        }
                    }
                    validationItem = null;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Reads the room services result that the attribute stored in the response header.
        /// </summary>
        /// <returns></returns>
        public static AuthorizedRoomServices IsAuthorizedRoomServices()
        {

            try
            {
                // The header is present only when the filter's room lookup returned a non-null
                // result.
                if (HttpContext.Current.Response.Headers["RoomServicesResponse"] != null)
                {
                    var jsonResponse = HttpContext.Current.Response.Headers.GetValues("RoomServicesResponse").ToList().FirstOrDefault();
                    if (!string.IsNullOrEmpty(jsonResponse))
                    {
                        // Removing the header keeps this internal result out of the response sent
                        // to the client, and a second call in the same request gets the default
                        // result.
                        HttpContext.Current.Response.Headers.Remove("RoomServicesResponse");
                        return JsonConvert.DeserializeObject<AuthorizedRoomServices>(jsonResponse);
                    }
                    
                }
                else
                {                    
                    RoomServicesDIResolver.Log.Write("RoomServiceHelper-IsAuthorizedRoomServices response is empty");
                }
            }
            catch (Exception exc)
            {
                RoomServicesDIResolver.Log.WriteException(exc);
                RoomServicesDIResolver.Log.Write("RoomServiceHelper-IsAuthorizedRoomServices thrown exception");
                
            }
            // Fallback for a missing, empty or unreadable header: not authorized, not in a grace
            // period, Device billing and no rooms.
            return new AuthorizedRoomServices
            {
                IsAuthorized = false,
                IsAccountInGracePeriod = false,
                AccountBillingType = AccountBillingType.Device,
                Rooms = null
            };
           
        }

        public static void Initilize(IConfigManager Config, ILog Log)
        {
            RoomServicesDIResolver.Config = Config;
            RoomServicesDIResolver.Log = Log;
            // Each DocDB receives the config, the log and a distinct name string, one each for
            // users, accounts and devices.
            RoomServicesDIResolver.UserDB = new DocDB(Config, Log, "AuthorizationUserDBName");
            RoomServicesDIResolver.AccountDB = new DocDB(Config, Log, "AuthorizationAccountDBName");
            RoomServicesDIResolver.DeviceDB = new DocDB(Config, Log, "AuthorizationDeviceDBName");
            RoomServicesDIResolver.SearchServiceHelper = new SearchServiceHelper();
        }
    }
}
