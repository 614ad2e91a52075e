/*
 * Queries a search index of account license ("account services") records, either counting matches
 * or returning a page or the full list of them. Both public query methods turn an
 * AccountServicesSearch into an IndexSearchCriteria through BuildSearchCriteria, so counts and
 * listings apply the same filters; the listing then adds paging, sorting and free-text fields
 * before calling the index provider. The config class supplies index name, service, credentials
 * and API URL from app settings and turns on per-account session ids, which BuildSearchCriteria
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Crestron.Utilities.SearchService;
using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Models;
using Microsoft.ApplicationInsights.DataContracts;

namespace Crestron.Utilities.XIORoomServices.Helpers
{

    /// <summary>
    /// Wraps an AccountServicesIndexProvider built in the constructor from the same config, so both
    /// share the settings and the EnableSessionId flag.
    /// </summary>
    public class AccountServicesSearchService
    {
        private readonly AccountServicesSearchServiceConfig _accountServicesSearchServiceConfig;
        private readonly ISerachIndexDataProvider<IndexedAccountServicesData> _serachIndexDataProvider;
        private readonly ILog _loggerService;

        public AccountServicesSearchService(AccountServicesSearchServiceConfig accountServicesSearchServiceConfig, ILog loggerService)
        {
            _accountServicesSearchServiceConfig = accountServicesSearchServiceConfig;
            _loggerService = loggerService;
            _serachIndexDataProvider = new AccountServicesIndexProvider(_loggerService, accountServicesSearchServiceConfig);
        }

        /// <summary>
        /// Returns how many index records match the filters. Passing true for getExpiredLicenses
        /// adds an "expired before today (UTC)" condition. Errors are written to the static
        /// RoomServicesDIResolver.Log, not the injected logger, and then rethrown.
        /// </summary>
        public async Task<long> GetAccountServicesCount(AccountServicesSearch search, bool? getExpiredLicenses = null)
        {
            try
            {
                IndexSearchCriteria criteria = BuildSearchCriteria(search, getExpiredLicenses);
                var result = await _serachIndexDataProvider.Count(criteria);
                return result;
            }
            catch (Exception exc)
            {
                RoomServicesDIResolver.Log.Write("Exception in AccountServicesSearchService-GetAccountServicesCount: " + exc.Message);
                RoomServicesDIResolver.Log.WriteException(exc);
                throw;
            }
        }

        /// <summary>
        /// Returns matching records with paging, sorting and free text. Errors are logged and
        /// rethrown unchanged.
        /// </summary>
        public async Task<IndexedAccountServicesData> GetAccountServices(AccountServicesSearch search)
        {
            try
            {
                IndexSearchCriteria criteria = BuildSearchCriteria(search);

                //Take all list of license if no paging details provided
                if (search.PageNo.HasValue && search.PageSize.HasValue)
                {
                    criteria.PageNo = search.PageNo.Value;
                    criteria.PageSize = search.PageSize.Value;
                }
                else
                {
                    criteria.PageNo = 1;
                    // Without paging, a preliminary count query using the same filters sets the
                    // page size, so the single page holds every match. For example, 37 matches
                    // give page 1 of size 37.
                    criteria.PageSize = (int)await GetAccountServicesCount(search, null);
                }

                // Defaults are sort by ExpirationDate and "desc". The order text goes through
                // Enum.Parse, which is case-sensitive and throws for a name SortOperator does not
                // define; the catch below then logs and rethrows.
                criteria.SortCriteria = new SortCriteria
                {
                    FieldName = search.SortBy == null ? "ExpirationDate" : search.SortBy,
                    SortDirection = (SortOperator)Enum.Parse(typeof(SortOperator), search.SortOrder == null ? "desc" : search.SortOrder)
                };


                // Free text in SearchCriteria is matched only against these two fields. It is not
                // applied in the count query.
                criteria.SearchFields = new List<string> { "FormattedExpirationDate", "LicenseType" };
                criteria.SearchText = search.SearchCriteria;

                var result = await _serachIndexDataProvider.QueryIndex(criteria);

                return result;
            }
            catch (Exception exc)
            {
                RoomServicesDIResolver.Log.Write("Exception in AccountServicesSearchService-GetAccountServicesByAccountId: " + exc.Message);
                RoomServicesDIResolver.Log.WriteException(exc);
                throw;
            }
        }

        /// <summary>
        /// Translates search filters into field conditions. Every filter that is set adds its own
        /// condition, so several ExpirationDate conditions can stack.
        /// </summary>
        private IndexSearchCriteria BuildSearchCriteria(AccountServicesSearch search, bool? getExpiredLicenses = null)
        {
            var criteria = new IndexSearchCriteria();
            // 'T' and 'Z' are not specifiers in .NET custom formats and are written literally. The
            // date is formatted as given, with no conversion to UTC.
            var dateFormatString = "yyyy-MM-ddTHH:mm:ssZ";
            // The account condition is always present. Every query is limited to a single account.
            criteria.FieldConditions.Add(new QueryField("AccountId", search.AccountId.ToString(), ConditionOperator.Equal));

            if (this._accountServicesSearchServiceConfig.EnableSessionId)
            {
                // With session ids on, the account id is also the session id, so queries for one
                // account share a session value.
                criteria.SessionId = search.AccountId.ToString();
            }

            if (search.ExpirationDate != null)
            {
                // A single day becomes a half-open range. A value on day D at any hour gives D
                // 00:00 inclusive up to D+1 00:00 exclusive, which covers the whole day whatever
                // the time part.
                var fromDate = search.ExpirationDate.Value.Date.ToString(dateFormatString);
                var toDate = search.ExpirationDate.Value.Date.AddDays(1).ToString(dateFormatString);
                criteria.FieldConditions.Add(new QueryField("ExpirationDate", fromDate, ConditionOperator.DateGE));
                criteria.FieldConditions.Add(new QueryField("ExpirationDate", toDate, ConditionOperator.DateLT));
            }

            // Applies only when both bounds are given. DateTime.Parse throws FormatException on
            // unparsable text. The upper bound is pushed to the next midnight, so ToDate's whole
            // day is included.
            if (!String.IsNullOrEmpty(search.FromDate) && !String.IsNullOrEmpty(search.ToDate))
            {
                var fromDate = DateTime.Parse(search.FromDate).Date.ToString(dateFormatString);
                var toDate = DateTime.Parse(search.ToDate).Date.AddDays(1).ToString(dateFormatString);
                criteria.FieldConditions.Add(new QueryField("ExpirationDate", fromDate, ConditionOperator.DateGE));
                criteria.FieldConditions.Add(new QueryField("ExpirationDate", toDate, ConditionOperator.DateLT));
            }

            if (!String.IsNullOrEmpty(search.LicenseType))
                criteria.FieldConditions.Add(new QueryField("LicenseType", search.LicenseType, ConditionOperator.Equal));

            // RoomIds is passed through unchanged as one string for an In condition. Callers build
            // it as a comma-joined list. An empty string adds no room filter at all.
            if (!String.IsNullOrEmpty(search.RoomIds))
                criteria.FieldConditions.Add(new QueryField("RoomId", search.RoomIds, ConditionOperator.In));

            if (!String.IsNullOrEmpty(search.Status))
                criteria.FieldConditions.Add(new QueryField("Status", search.Status, ConditionOperator.Equal));
            else
            {
                //Don't get deleted records by default
                criteria.FieldConditions.Add(new QueryField("Status", "Deleted", ConditionOperator.Ne));
            }

            if (search.GetOnlyActiveLicenses.HasValue && search.GetOnlyActiveLicenses.Value)
            {
                // Active means expiring today or later, compared at UTC midnight.
                var todayDate = DateTime.UtcNow.Date.ToString(dateFormatString);
                criteria.FieldConditions.Add(new QueryField("ExpirationDate", todayDate, ConditionOperator.DateGE));
            }

            if (getExpiredLicenses.HasValue && getExpiredLicenses.Value)
            {
                var todayDate = DateTime.UtcNow.Date.ToString(dateFormatString);
                // Expired means an expiration strictly before today's UTC midnight. If both active
                // and expired flags are set, the two conditions contradict each other.
                criteria.FieldConditions.Add(new QueryField("ExpirationDate", todayDate, ConditionOperator.DateLT));
            }
            return criteria;
        }

        /// <summary>
        /// Fetches records by id, given as one string, for an In condition. It bypasses
        /// BuildSearchCriteria, so no account, status or Deleted filter applies. The session id is
        /// set even when EnableSessionId is false.
        /// </summary>
        public async Task<List<IndexedAccountServicesInfo>> GetUpdatedAccountServicesIndex(string ids, string accountId)
        {
            var criteria = new IndexSearchCriteria();
            criteria.FieldConditions.Add(new QueryField("id", ids, ConditionOperator.In));
            criteria.SearchFields = new List<string> { "id" };
            criteria.SessionId = accountId;
            var result = await _serachIndexDataProvider.QueryIndex(criteria);
            return result.AccountServices;
        }
    }

    /// <summary>
    /// Each setting is read from AppSettings on first access and kept in its field. A missing
    /// (null) setting is looked up again on every access, because ?? finds the field still null.
    /// </summary>
    public class AccountServicesSearchServiceConfig : SearchServiceConfigBase
    {
        protected string _searchIndexName;
        protected string _searchService;
        protected string _searchApiUrl;
        protected string _searchCredentials;
        protected bool _provideSessionId;
        protected readonly microservice_configManagerLib.IConfigManager _configService;
        protected readonly ILog _loggerService;
        public AccountServicesSearchServiceConfig(microservice_configManagerLib.IConfigManager configService, ILog loggerService)
        {
            _configService = configService;
            _loggerService = loggerService;
            // Session ids are switched on for every instance, so BuildSearchCriteria always sets
            // SessionId to the account id.
            this.EnableSessionId = true;
        }
        public override string SearchIndexName => _searchIndexName ?? (_searchIndexName = _configService.AppSettings["AccountServicesSearchServiceIndexName"]);

        public override string SearchService => _searchService ?? (_searchService = _configService.AppSettings["AccountServicesSearchService"]);

        public override string SearchCredentials => _searchCredentials ?? (_searchCredentials = _configService.AppSettings["AccountServicesSearchCredentials"]);

        public override string SearchApiUrl => _searchApiUrl ?? (_searchApiUrl = _configService.AppSettings["AccountServicesSearchApiUrl"]);
    }
}
