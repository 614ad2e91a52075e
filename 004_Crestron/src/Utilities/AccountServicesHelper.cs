/*
 * Turns account service (licence) records into Cosmos DB bulk update items, and turns search-index
 * results into a view model for display. One SearchServiceHelper, created in the constructor,
 * backs both the fetch of indexed records and the count query. BuildAccountServicesModel works on
 * the list that GetAccountServicesFromSearchIndex returns, summarising it two ways: by expiration
 * date and licence type, and by licence type alone.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Azure.CosmosDB.BulkExecutor.BulkUpdate;
using Crestron.Utilities.Models;
using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Models;
using Crestron.Utilities.XIORoomServices.Helpers;
using Crestron.Utilities.SearchService;
using SearchServiceHelper = Crestron.Utilities.XIORoomServices.Helpers.SearchServiceHelper;

namespace Crestron.Utilities
{
    public class AccountServicesHelper
    {
        /// <summary>
        /// Shared by both search-index methods, so every query from this instance goes through the
        /// same helper.
        /// </summary>
        private readonly SearchServiceHelper searchServiceHelper = null;

        public AccountServicesHelper()
        {
            searchServiceHelper = new SearchServiceHelper();
        }

        /// <summary>
        /// Builds one UpdateItem per record, each with the same ten set operations no matter which
        /// properties changed. The bag has no order, so the items need not come out in the order of
        /// updateServices.
        /// </summary>
        public async Task<ConcurrentBag<UpdateItem>> BuildAccountServicesUpdateOperations(List<AccountServices_New> updateServices)
        {
            // A ConcurrentBag lets the ForEachAsync callback add items without a lock if the
            // callbacks overlap.
            ConcurrentBag<UpdateItem> updateItems = new ConcurrentBag<UpdateItem>();
            await updateServices.ForEachAsync(service =>
            {
                var expDate = new SetUpdateOperation<DateTime?>("ExpirationDate", service.ExpirationDate);
                var extDate = new SetUpdateOperation<DateTime?>("ExtendedDate", service.ExtendedDate);
                var isExtended = new SetUpdateOperation<bool?>("IsExtended", service.IsExtended);
                var formattedExpirationDate = new SetUpdateOperation<string>("FormattedExpirationDate", service.FormattedExpirationDate);
                var user = new SetUpdateOperation<string>("User", service.User);
                var modifiedDate = new SetUpdateOperation<DateTime?>("ModifiedDate", service.ModifiedDate);
                var roomId = new SetUpdateOperation<string>("RoomId", service.RoomId);
                var status = new SetUpdateOperation<string>("Status", service.Status.ToString());
                var poNumberUpdate = new SetUpdateOperation<string>("PurchaseOrder", service.PurchaseOrder);
                var processRoomPoliciesUpdate = new SetUpdateOperation<bool?>("ProcessRoomPolicies", service.ProcessRoomPolicies);

                List<UpdateOperation> updateOperations = new List<UpdateOperation>();
                updateOperations.Add(expDate);
                updateOperations.Add(extDate);
                updateOperations.Add(isExtended);
                updateOperations.Add(formattedExpirationDate);
                updateOperations.Add(user);
                updateOperations.Add(modifiedDate);
                updateOperations.Add(roomId);
                updateOperations.Add(status);
                updateOperations.Add(poNumberUpdate);
                updateOperations.Add(processRoomPoliciesUpdate);

                // The document id comes from id.Value, which needs id to hold a value; AccountId
                // is the partition key.
                updateItems.Add(new UpdateItem(service.id.Value.ToString(), service.AccountId.ToString(), updateOperations));
            });

            return updateItems;
        }

        public async Task<List<IndexedAccountServicesInfo>> GetAccountServicesFromSearchIndex(AccountServicesSearch search)
        {
            try
            {
                // Returns only the AccountServices list of the result, which may be null if the
                // search result carries none.
                IndexedAccountServicesData indexAccountServices = await searchServiceHelper.AccountServicesSearchService.GetAccountServices(search);
                List<IndexedAccountServicesInfo> accountServices = indexAccountServices.AccountServices;
                return accountServices;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns null when accountServices is null, so callers must handle a missing model.
        /// Otherwise Services has one row per (ExpirationDate, LicenseType) pair, and
        /// ConsolidatedServices has one row per LicenseType.
        /// </summary>
        public AccountServices_NewViewModel BuildAccountServicesModel(Guid accountId, List<IndexedAccountServicesInfo> accountServices)
        {
            if (accountServices == null)
                return null;

            // In-use means Added with a room; available means Available with no room. For example,
            // three records of one type and date, two Added with rooms and one Available without,
            // give TotalCount 3, InUseCount 2 and AvailableCount 1. The (DateTime) cast throws if
            // a group's ExpirationDate is null. PONumber and ExtendedDate come from the first
            // record in the group, ModifiedBy and ModifiedDate from the most recently modified
            // one.
            var services = accountServices.GroupBy(x => new { x.ExpirationDate, x.LicenseType }).Select(lic => new Services_New
            {
                ExpirationDate = (DateTime)lic.Key.ExpirationDate,  //doing this to avoid null values in the service updates view
                Name = lic.Key.LicenseType,
                TotalCount = lic.Count(),
                InUseCount = lic.Count(e => e.Status == LicenseStatus.Added.ToString() && e.RoomId != null),
                AvailableCount = lic.Count(e => e.Status == LicenseStatus.Available.ToString() && e.RoomId == null),
                PONumber = lic.Select(y => y.PurchaseOrder).FirstOrDefault(),
                ModifiedBy = lic.OrderByDescending(y => y.ModifiedDate).Select(x => x.User).FirstOrDefault(),
                ModifiedDate = lic.OrderByDescending(y => y.ModifiedDate).Select(x => x.ModifiedDate).FirstOrDefault(),
                ExtendedDate = lic.Select(y => y.ExtendedDate).FirstOrDefault(),
            }).ToList();

            // TotalCount and AvailableCount skip records whose expiration date falls before today
            // (UTC), but InUseCount does not. For example, two expired records (one Added with a
            // room) and one Available record expiring tomorrow give Total 1, InUse 1, Available 1.
            var consolidatedServices = accountServices.GroupBy(x => x.LicenseType).Select(lic => new Services_New
            {
                Name = lic.Key,
                TotalCount = lic.Where(e => e.ExpirationDate.Value.Date >= DateTime.UtcNow.Date).Count(),
                InUseCount = lic.Where(e => e.Status == LicenseStatus.Added.ToString() && e.RoomId != null).Count(),
                AvailableCount = lic.Where(e => e.Status == LicenseStatus.Available.ToString() && e.RoomId == null && e.ExpirationDate.Value.Date >= DateTime.UtcNow.Date).Count(),
            }).ToList();

            var accountServicesViewModel = new AccountServices_NewViewModel
            {
                AccountId = accountId,
                Services = services,
                ConsolidatedServices = consolidatedServices
            };
            return accountServicesViewModel;
        }

        /// <summary>
        /// Asks the search service for the count of matching records without fetching them.
        /// </summary>
        public async Task<long> GetAccountServicesCountFromSearchIndex(AccountServicesSearch search)
        {
            long count = await searchServiceHelper.AccountServicesSearchService.GetAccountServicesCount(search);
            return count;
        }
    }
}
