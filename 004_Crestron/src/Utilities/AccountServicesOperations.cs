/*
 * Creates, updates and co-terminates an account's room-service licenses, stored as one document
 * per license in the AccountServices_New collection. Existing licenses are read through
 * AccountServicesHelper's search index, changed in memory, converted to AccountServices_New by a
 * JSON round trip and written back with DocDB bulk operations. UpdateAccountServices compares each
 * requested service with what the index returns and routes it to CreateAccountServices,
 * UpdateServices or both. After each bulk write, one EndpointManagement license is sent on the
 * event hub from a task that is not awaited. Dependencies live in static fields set by the
 * constructor, so every instance shares the ones assigned last.
 */
#region Imports

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using microservice_configManagerLib;
using static Crestron.Utilities.Log;
using Account = Crestron.Utilities.Models.Account;
using Crestron.Utilities.Models;
using Crestron.Utilities.Models.Account;
using Crestron.Utilities.SearchService;
using Newtonsoft.Json;
using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Models;

#endregion Imports



namespace Crestron.Utilities
{
    /// <summary>
    /// Each public method except GetAccountServicesTypes and GetAccountServiceMaterilaDetails
    /// catches exceptions, logs them and returns an empty, null, false or partly built result
    /// instead of throwing.
    /// </summary>
    public class AccountServicesOperations
    {

        #region Constructors

        /// <summary>
        /// Each construction overwrites the shared static fields, so it also changes the
        /// dependencies used by instances built earlier; the event hub client is built from the
        /// "AccountExpirationEventHubs" configuration section.
        /// </summary>
        public AccountServicesOperations(IConfigManager config, ILog log, IDocDB docDB)
        {
            Config = config;
            Log = log;
            DocDB = docDB;
            accountServicesHelper = new AccountServicesHelper();
            eventHubClient = new EventhubClient(Config, Log, "AccountExpirationEventHubs");
        }

        #endregion Constructors

        #region Class Variables

        /// <summary>
        /// Static, so these are shared by all instances rather than held per object.
        /// </summary>
        static IConfigManager Config;
        static ILog Log;
        static IDocDB DocDB;
        static IDocDB ConfigruationDocDB;
        static AccountServicesHelper accountServicesHelper;
        static IEventHubClient eventHubClient;

        #endregion Class Variables

        #region Functions

        /// <summary>
        /// Expands each requested service into TotalCount separate license documents, each
        /// Available with no room, bulk-imports them all in one call and returns the built list.
        /// For example, two services with counts 3 and 2 produce five documents. If anything
        /// throws, including a null TotalCount on the cast, the error is logged and the list built
        /// so far is returned, whether or not it was imported.
        /// </summary>
        public async Task<List<AccountServices_New>> CreateAccountServices(AccountServices_NewViewModel accountServices)
        {
            List<AccountServices_New> _accountServices = new List<AccountServices_New>();

            try
            {

                foreach (var service in accountServices.Services)
                {
                    // A ConcurrentBag is used because Parallel.For adds from several threads at
                    // once; its order does not follow the loop index.
                    ConcurrentBag<AccountServices_New> licenses = new ConcurrentBag<AccountServices_New>();


                    // Each iteration builds an independent license from the same service values;
                    // the bag is the only thing the iterations share.
                    Parallel.For(0, (int)service.TotalCount.Value, i =>
                    {
                        AccountServices_New license = new AccountServices_New
                        {
                            AccountId = accountServices.AccountId,
                            LicenseType = service.Name,
                            ExpirationDate = service.ExpirationDate,
                            FormattedExpirationDate = service.ExpirationDate.ToString("MMM dd yyyy"),
                            Status = LicenseStatus.Available,
                            PurchaseOrder = service.PONumber,
                            DocumentType = "RoomLicense",
                            User = service.ModifiedBy,
                            CreatedDate = DateTime.UtcNow,
                            ModifiedDate = service.ModifiedDate
                        };

                        licenses.Add(license);
                    });

                    // A count mismatch only writes a trace log; the licenses are kept and imported
                    // anyway.
                    if (service.TotalCount != licenses.Count)
                        Log.Write("License Count is miss match for License Type : " + service.Name, accountServices.AccountId.ToString(), "", "", "", "", "", "", "", "", "", null, Crestron.Utilities.Log.Severity.Trace, MessageDirection.NA);


                    // Appended per service, so the returned list keeps the services in request
                    // order.
                    _accountServices.AddRange(licenses.ToList());

                }


                // Serializing and reading back as List<object> hands BulkImport plain JSON objects
                // with the same property names as AccountServices_New.
                var convertServices = JsonConvert.DeserializeObject<List<object>>(JsonConvert.SerializeObject(_accountServices));

                await DocDB.BulkImport("AccountServices_New", convertServices);

                // Started and not awaited, so the method returns without waiting for the send.
                // Only the first EndpointManagement license is sent, and nothing is sent when no
                // created license is of that type.
                var task = Task.Run(async () =>
                {
                    if (_accountServices.Count > 0)
                    {
                        var licenses = _accountServices.Where(t => t.LicenseType == Account.RoomServices.EndpointManagement.ToString()).ToList().FirstOrDefault();

                        if (licenses != null)
                        {

                            await eventHubClient.Send(accountServices.AccountId.ToString(), licenses as AccountServices_New);
                            Log.Write("Successfully sent the message into Eventhub", accountServices.AccountId.ToString(), "", "", "", "", "", "", "", "", "", null, Crestron.Utilities.Log.Severity.Trace, MessageDirection.NA);
                        }
                    }
                });


            }
            catch (Exception ex)
            {
                Log.Write(ex.Message, "", "", "", "", "", "", "", "", "", "", null, Crestron.Utilities.Log.Severity.Error, MessageDirection.NA);
                Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Crestron.Utilities.Log.Severity.Exception, MessageDirection.NA);
            }

            return _accountServices;

        }

        /// <summary>
        /// For each requested service, finds existing licenses of that type whose expiration equals
        /// service.ExpirationDate, compares their count with TotalCount and checks whether
        /// ExtendedDate differs from ExpirationDate, then runs at most one of five branches.
        /// Returns the changed and new licenses from every service; on an exception it logs and
        /// returns what was collected before it.
        /// </summary>
        public async Task<List<AccountServices_New>> UpdateAccountServices(AccountServices_NewViewModel accountServices)
        {
            List<AccountServices_New> licenseRecords = new List<AccountServices_New>();

            try
            {

                string accountId = accountServices.AccountId.ToString();
                bool licensesCountIncresed = false;
                bool licensesCountDecresed = false;
                bool expirationDateUpdated = false;



                foreach (var service in accountServices.Services)
                {
                    // Reset for each service so one service's result cannot steer the next.
                    licensesCountIncresed = false;
                    licensesCountDecresed = false;
                    expirationDateUpdated = false;

                    var accountServicesSearch = new AccountServicesSearch()
                    {
                        AccountId = Guid.Parse(accountId),
                        LicenseType = service.Name,
                        ExpirationDate = service.ExpirationDate
                    };
                    // Matching uses the old ExpirationDate, so licenses of the same type with
                    // other dates are not counted here.
                    var exisitngAccountServices = await accountServicesHelper.GetAccountServicesFromSearchIndex(accountServicesSearch);

                    int accountServicesCount = exisitngAccountServices.Count;

                    // Increased and decreased cannot both be true; when the counts match and the
                    // date is unchanged, no branch below runs.
                    if (accountServicesCount < service.TotalCount)
                        licensesCountIncresed = true;

                    if (accountServicesCount > service.TotalCount)
                        licensesCountDecresed = true;


                    // A date change needs ExtendedDate set and different from ExpirationDate; a
                    // null ExtendedDate counts as no change.
                    if (service.ExtendedDate.HasValue && (DateTime.Compare(service.ExpirationDate, service.ExtendedDate.Value) != 0))
                        expirationDateUpdated = true;

                    // Date only: every matched license gets the new date and is written back.
                    if (expirationDateUpdated && !licensesCountIncresed && !licensesCountDecresed)
                    {

                        var updatedAccountServiceUpdates = await PrePareUpdateAccountServices(service, exisitngAccountServices);
                        await UpdateServices(updatedAccountServiceUpdates);
                        licenseRecords.AddRange(updatedAccountServiceUpdates);
                    }


                    // Count up only: with 5 existing and TotalCount 8, 3 new licenses are created,
                    // dated with the same value as the existing ExpirationDate.
                    if (licensesCountIncresed && !licensesCountDecresed && !expirationDateUpdated)
                    {
                        var newLicensesCount = service.TotalCount - accountServicesCount;
                        var createLicensesModel = PrePareCreateAccountServices(accountServices, service, newLicensesCount);
                        var newlyAddedLicenses = await CreateAccountServices(createLicensesModel);
                        licenseRecords.AddRange(newlyAddedLicenses);
                    }

                    if (licensesCountDecresed && !licensesCountIncresed && !expirationDateUpdated)
                    {
                        int decresedLicensesCount = (accountServicesCount - int.Parse(service.TotalCount.ToString()));

                        // Only licenses with no room and Available status are picked. With 5
                        // existing and TotalCount 3, Take(2) selects two, or fewer when fewer
                        // qualify.
                        var licensesToDelete = exisitngAccountServices.Where(a => a.RoomId == null && a.Status == LicenseStatus.Available.ToString()).Take(decresedLicensesCount).ToList();


                        // Removal is a status change to Deleted written through UpdateServices;
                        // the documents stay in the collection.
                        var deleteLicensesModel = await PrePareUpdateAccountServices(service, licensesToDelete, "Delete");
                        await UpdateServices(deleteLicensesModel);
                        licenseRecords.AddRange(deleteLicensesModel);

                    }

                    // Count down with a new date: picks licenses to mark Deleted as above, gives
                    // the remaining ones the new date, and writes both sets in one UpdateServices
                    // call.
                    if (licensesCountDecresed & expirationDateUpdated && !licensesCountIncresed)
                    {
                        int decresedLicensesCount = (accountServicesCount - int.Parse(service.TotalCount.ToString()));

                        var licensesToDelete = exisitngAccountServices.Where(a => a.RoomId == null && a.Status == LicenseStatus.Available.ToString()).Take(decresedLicensesCount).ToList();


                        var deleteLicensesIds = licensesToDelete.Select(e => e.id);
                        var deleteLicensesModel = await  PrePareUpdateAccountServices(service, licensesToDelete, "Delete");


                        // Leaves out the ids already chosen for deletion so no license appears in
                        // both lists.
                        var licensesToUpdate = exisitngAccountServices.Where(e => !deleteLicensesIds.Contains(e.id)).ToList();
                        var updateLicensesModel = await PrePareUpdateAccountServices(service, licensesToUpdate);

                        updateLicensesModel.AddRange(deleteLicensesModel);

                        // update all the records - Expirationdate and License Count
                        await UpdateServices(updateLicensesModel);
                        licenseRecords.AddRange(updateLicensesModel);

                    }

                    // Count up with a new date: existing licenses get the new date first, then the
                    // missing count is created with ExtendedDate as its expiration; 5 existing and
                    // TotalCount 8 adds 3.
                    if (licensesCountIncresed & expirationDateUpdated && !licensesCountDecresed)
                    {
                        var updatedAccountServiceUpdates =  await PrePareUpdateAccountServices(service, exisitngAccountServices);
                        await UpdateServices(updatedAccountServiceUpdates);

                        int incresedLicensesCount = int.Parse(service.TotalCount.ToString()) - accountServicesCount;

                        var createLicensesModel = PrePareCreateAccountServices(accountServices, service, incresedLicensesCount);
                        var newlyAddedLicenses = await CreateAccountServices(createLicensesModel);

                        licenseRecords.AddRange(updatedAccountServiceUpdates);
                        licenseRecords.AddRange(newlyAddedLicenses);
                    }


                }


            }
            catch (Exception ex)
            {
                Log.Write(ex.Message, "", "", "", "", "", "", "", "", "", "", null, Crestron.Utilities.Log.Severity.Error, MessageDirection.NA);
                Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Crestron.Utilities.Log.Severity.Exception, MessageDirection.NA);
            }

            return licenseRecords;
        }

        /// <summary>
        /// Builds a one-service request for CreateAccountServices from copies made by a JSON round
        /// trip, so the caller's model and service stay unchanged. The copy gets licensesCount as
        /// TotalCount, ExtendedDate as its ExpirationDate when set (else the original
        /// ExpirationDate), and a cleared ExtendedDate.
        /// </summary>
        private static AccountServices_NewViewModel PrePareCreateAccountServices(AccountServices_NewViewModel accountServices, Services_New service, long? licensesCount)
        {
            var createLicensesModel = JsonConvert.DeserializeObject<AccountServices_NewViewModel>(JsonConvert.SerializeObject(accountServices));
            var incresedLicenses = JsonConvert.DeserializeObject<Services_New>(JsonConvert.SerializeObject(service));
            incresedLicenses.TotalCount = licensesCount;
            incresedLicenses.ExpirationDate = service.ExtendedDate == null ? service.ExpirationDate : (DateTime)service.ExtendedDate;
            incresedLicenses.ExtendedDate = null;
            createLicensesModel.Services.Clear();
            createLicensesModel.Services.Add(incresedLicenses);
            return createLicensesModel;
        }

        /// <summary>
        /// Stamps each given license with ExtendedDate as both its expiration and extended date,
        /// plus the modifier and modified time; status becomes Deleted when operationType is
        /// "Delete" and is kept otherwise. The list is then converted to AccountServices_New by a
        /// JSON round trip.
        /// </summary>
        private static async Task<List<AccountServices_New>> PrePareUpdateAccountServices(Services_New service, List<IndexedAccountServicesInfo> exisitngAccountServices, string operationType = null)
        {

            await EnumerableAsyncTasks.ForEachAsync(exisitngAccountServices, x =>
            {
                x.ExpirationDate = service.ExtendedDate;
                x.ExtendedDate = service.ExtendedDate;
                x.IsExtended = true;
                x.FormattedExpirationDate = ((DateTime)service.ExtendedDate).ToString("MMM dd yyyy");
                x.User = service.ModifiedBy;
                x.ModifiedDate = service.ModifiedDate;
                x.Status = operationType == "Delete" ? LicenseStatus.Deleted.ToString() : x.Status;
            });

            var updatedAccountServiceUpdates = JsonConvert.DeserializeObject<List<AccountServices_New>>(JsonConvert.SerializeObject(exisitngAccountServices));

            // The ProcessRoomPolicies flag is set only for EndpointManagement updates that are not
            // deletions.
            if (operationType != "Delete" && service.Name == Account.RoomServices.EndpointManagement.ToString())
            {

                // True only when the date really changes and the old ExpirationDate is before
                // today in UTC, so licenses that had already expired and are now extended get the
                // flag; licenses without a RoomId are left alone in both branches.
                if (service.ExtendedDate != null && DateTime.Compare(service.ExpirationDate, ((DateTime)service.ExtendedDate)) != 0 && service.ExpirationDate.Date < DateTime.UtcNow.Date) // date is extended and expired
                {
                    await updatedAccountServiceUpdates.ForEachAsync(license =>
                    {
                        if (license.RoomId != null)
                            license.ProcessRoomPolicies = true;

                    });
                }
                else
                {
                    await updatedAccountServiceUpdates.ForEachAsync(license =>
                    {
                        if (license.RoomId != null)
                            license.ProcessRoomPolicies = false;
                    });
                }


            }


            return updatedAccountServiceUpdates;
        }


        /// <summary>
        /// Runs the search as given and lets the helper shape the results into a view model for
        /// search.AccountId; returns null if either step throws.
        /// </summary>
        public async Task<AccountServices_NewViewModel> GetAccountServices(AccountServicesSearch search)
        {
            AccountServices_NewViewModel accountServices_NewViewModel = null;

            try
            {

                Guid accountId = search.AccountId;

                List<IndexedAccountServicesInfo> accountServices = await accountServicesHelper.GetAccountServicesFromSearchIndex(search);

                accountServices_NewViewModel = accountServicesHelper.BuildAccountServicesModel(accountId, accountServices);


            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Crestron.Utilities.Log.Severity.Exception, MessageDirection.NA);
            }

            return accountServices_NewViewModel;
        }


        /// <summary>
        /// Moves every active license of the account to the latest expiration date among them and
        /// returns the updated licenses with a copy of their prior state. For example, licenses
        /// ending on three different dates all end on the latest of the three afterwards.
        /// </summary>
        public async Task<Tuple<List<AccountServices_New>, List<AccountServices_New>>> CoTerminateAccount(Guid accountId)
        {
            List<AccountServices_New> updatedLicenses = new List<AccountServices_New>();
            List<AccountServices_New> oldLicenses = new List<AccountServices_New>();
            try
            {

                AccountServicesSearch accountServicesSearch = new AccountServicesSearch()
                {
                    AccountId = accountId,
                    GetOnlyActiveLicenses = true
                };

                var allAccountServices = await accountServicesHelper.GetAccountServicesFromSearchIndex(accountServicesSearch);

                // Taken before the edits below; the JSON round trip builds new objects, so those
                // edits do not reach this snapshot.
                oldLicenses = JsonConvert.DeserializeObject<List<AccountServices_New>>(JsonConvert.SerializeObject(allAccountServices));

                // Max skips null dates; with no active licenses it yields null, the DateTime cast
                // below throws, and the catch returns both lists empty.
                DateTime? maxExpirationDate = allAccountServices.Max(e => e.ExpirationDate);

                await allAccountServices.ForEachAsync(x =>
                {
                    x.ExpirationDate = maxExpirationDate;
                    x.ExtendedDate = maxExpirationDate;
                    x.IsExtended = true;
                    x.FormattedExpirationDate = ((DateTime)maxExpirationDate).ToString("MMM dd yyyy");
                    x.ModifiedDate = DateTime.UtcNow;
                });

                // Converted after the edits so UpdateServices receives the new dates.
                var updatedAccountServiceUpdates = JsonConvert.DeserializeObject<List<AccountServices_New>>(JsonConvert.SerializeObject(allAccountServices));
                await UpdateServices(updatedAccountServiceUpdates);
                updatedLicenses.AddRange(updatedAccountServiceUpdates);

            }
            catch (Exception ex)
            {
                Log.Write(ex.Message, "", "", "", "", "", "", "", "", "", "", null, Crestron.Utilities.Log.Severity.Error, MessageDirection.NA);
                Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Crestron.Utilities.Log.Severity.Exception, MessageDirection.NA);
            }

            return Tuple.Create(updatedLicenses, oldLicenses);
        }

        /// <summary>
        /// Returns the same three service names for any accountId; the argument is not read.
        /// </summary>
        public List<string> GetAccountServicesTypes(Guid accountId)
        {
            var services = new List<string>() { Account.RoomServices.EndpointManagement.ToString(), Account.RoomServices.SupportService.ToString(), Account.RoomServices.WorkplaceAnalytics.ToString() };
            return services;
        }

        #region Private Methods

        /// <summary>
        /// Turns the licenses into bulk update items through the helper, applies them to
        /// AccountServices_New, and returns true once that finishes; any exception is logged and
        /// gives false.
        /// </summary>
        public async Task<bool> UpdateServices(List<AccountServices_New> updateServices)
        {
            try
            {

                ConcurrentBag<Microsoft.Azure.CosmosDB.BulkExecutor.BulkUpdate.UpdateItem> updateItems = await accountServicesHelper.BuildAccountServicesUpdateOperations(updateServices);
                await DocDB.BulkUpdate("AccountServices_New", updateItems.ToList());


                // Not awaited, so true is returned before the send completes; only the first
                // EndpointManagement license in the list is sent, keyed by its own AccountId.
                var task = Task.Run(async () =>
                {
                    if (updateServices.Count > 0)
                    {
                        var licenses = updateServices.Where(t => t.LicenseType == Account.RoomServices.EndpointManagement.ToString()).ToList().FirstOrDefault();

                        if (licenses != null)
                        {
                            await eventHubClient.Send(licenses.AccountId.ToString(), licenses as AccountServices_New);
                            Log.Write("Successfully sent the message into Eventhub", licenses.AccountId.ToString(), "", "", "", "", "", "", "", "", "", null, Crestron.Utilities.Log.Severity.Trace, MessageDirection.NA);
                        }
                    }
                });


                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex.Message, "", "", "", "", "", "", "", "", "", "", null, Crestron.Utilities.Log.Severity.Error, MessageDirection.NA);
                Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Crestron.Utilities.Log.Severity.Exception, MessageDirection.NA);
            }

            return false;

        }

        /// <summary>
        /// Returns the latest expiration among active licenses formatted "MMM dd yyyy", or an empty
        /// string when there are none (the null cast throws and is caught) or when the search
        /// fails.
        /// </summary>
        public async Task<string> GetAccountServicesLastExpirationDate(Guid accountId)
        {
            string accountServicesLastExpirationDate = string.Empty;

            try
            {

                AccountServicesSearch accountServicesSearch = new AccountServicesSearch()
                {
                    AccountId = accountId,
                    GetOnlyActiveLicenses = true

                };

                var allAccountServices = await accountServicesHelper.GetAccountServicesFromSearchIndex(accountServicesSearch);

                DateTime? maxExpirationDate = allAccountServices.Max(e => e.ExpirationDate);

                accountServicesLastExpirationDate = ((DateTime)maxExpirationDate).ToString("MMM dd yyyy");


            }
            catch (Exception ex)
            {
                Log.Write(ex.Message, "", "", "", "", "", "", "", "", "", "", null, Crestron.Utilities.Log.Severity.Error, MessageDirection.NA);
                Log.WriteException(ex, "", "", "", "", "", "", "", "", "", "", "", null, Crestron.Utilities.Log.Severity.Exception, MessageDirection.NA);
            }

            return accountServicesLastExpirationDate;


        }

        // get Account Services Materila Details
        public async Task<ServiceMaterialDetails> GetAccountServiceMaterilaDetails()
        {
            ServiceMaterialDetails accountServicesObj = await Task.Run(() =>

           DocDB.Get<ServiceMaterialDetails>("ReferenceData", "select * from ReferenceData a where a.id='AccountServicesMaterialDetails'").ToList().FirstOrDefault());

            return accountServicesObj;
        }

        #endregion Functions

        #endregion
    }
}
