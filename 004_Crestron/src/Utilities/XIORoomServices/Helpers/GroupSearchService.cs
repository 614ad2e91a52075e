/*
 * Queries a search index of groups by turning filter arguments into IndexSearchCriteria and
 * passing them to a GroupIndexProvider. That provider is built from GroupSearchServiceConfig,
 * which reads its settings from the config manager on first use. The account methods filter on
 * AccountId by equality, add GroupType when it is given, and add an In condition on Id for room
 * ids. When a caller gives no page number and size, the method first runs GetGroupsCount with the
 * same filters and uses that count as the page size, so one page returns every match in two index
 * calls.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Crestron.Utilities.SearchService;

namespace Crestron.Utilities.XIORoomServices.Helpers
{
	#region NameSpaces

	using System;

	#endregion NameSpaces

	public class GroupSearchService
	{
		private readonly GroupSearchServiceConfig _groupSearchServiceConfig;
		private readonly ILog _loggerService;
		/// <summary>
		/// The provider is created here rather than injected, so each instance of this service gets
		/// its own GroupIndexProvider over the given config.
		/// </summary>
		private readonly ISerachIndexDataProvider<IndexedGroupsData> _serachIndexDataProvider;

		public GroupSearchService(GroupSearchServiceConfig groupSearchServiceConfig, ILog loggerService)
		{
			_groupSearchServiceConfig = groupSearchServiceConfig;
			_loggerService = loggerService;
			_serachIndexDataProvider = new GroupIndexProvider(_loggerService, groupSearchServiceConfig);
		}

		/// <summary>
		/// key is used as the index field name as given, so any field can be matched; only this one
		/// equality condition is set, with no sort applied here.
		/// </summary>
		public async Task<IndexedGroupsData> GetGroupsById(string key, string value)
		{
			var criteria = new IndexSearchCriteria();
			criteria.FieldConditions.Add(new QueryField(key, value, ConditionOperator.Equal));

			return await _serachIndexDataProvider.QueryIndex(criteria);
		}

		public async Task<IndexedGroupsData> GetGroupsByAccountId(string accountId, string groupType = "", int? pageNo = null, int? pageSize = null)
		{
			try
			{
				var criteria = new IndexSearchCriteria();
				criteria.FieldConditions.Add(new QueryField("AccountId", accountId, ConditionOperator.Equal));
				criteria.SessionId = accountId;
				if (pageNo.HasValue && pageSize.HasValue)
				{
					criteria.PageNo = pageNo.Value;
					criteria.PageSize = pageSize.Value;
				}
				else
				{
					criteria.PageNo = 1;
					// The count uses the same account and group type with an empty room filter,
					// which matches the conditions added here, and the long result is narrowed to
					// int. For example, 37 matching groups gives page 1 with size 37.
					criteria.PageSize = (int)await this.GetGroupsCount(accountId, groupType, "");
				}
				if (!string.IsNullOrEmpty(groupType)) criteria.FieldConditions.Add(new QueryField("GroupType", groupType, ConditionOperator.Equal));
				return await _serachIndexDataProvider.QueryIndex(criteria);
			}
			catch(Exception ex)
			{
				// The failure is logged through the resolver's static logger, then rethrown
				// unchanged so the caller still gets the original exception.
				RoomServicesDIResolver.Log.Write($"RoomServiceHelper - Exception in GetGroupsByAccountId-GroupSearchService {ex.Message}", Log.Severity.Error);
				RoomServicesDIResolver.Log.WriteException(ex);
				 throw;
			}

		}

		public async Task<long> GetGroupsCount(string accountId, string groupType = "", string roomIds = "")
		{
			try
			{
				var criteria = new IndexSearchCriteria();
				criteria.FieldConditions.Add(new QueryField("AccountId", accountId, ConditionOperator.Equal));
				if (!string.IsNullOrEmpty(groupType)) criteria.FieldConditions.Add(new QueryField("GroupType", groupType, ConditionOperator.Equal));
				// The In condition takes the whole roomIds string as its value; a null or empty
				// string adds no Id filter.
				if (!string.IsNullOrEmpty(roomIds)) criteria.FieldConditions.Add(new QueryField("Id", roomIds, ConditionOperator.In));

				return await _serachIndexDataProvider.Count(criteria);
			}
			catch (Exception ex)
			{
				RoomServicesDIResolver.Log.Write($"RoomServiceHelper - Exception in GetGroupsCount-GroupSearchService {ex.Message}", Log.Severity.Error);
				RoomServicesDIResolver.Log.WriteException(ex);
				 throw;
			}
		}

		public async Task<IndexedGroupsData> GetRoomsBySearchCriteria(Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Models.RoomsSearch search, string roomIds = "")
		{
			var criteria = new IndexSearchCriteria();
			criteria.FieldConditions.Add(new QueryField("AccountId", search.AccountId, ConditionOperator.Equal));
			criteria.FieldConditions.Add(new QueryField("GroupType", "Room", ConditionOperator.Equal));
			// GroupType is fixed to Room here, and the count fallback below also passes Room, so
			// the page size matches this filter.
			if (!string.IsNullOrEmpty(roomIds)) criteria.FieldConditions.Add(new QueryField("Id", roomIds, ConditionOperator.In));

			if (search.Page.HasValue && search.PageSize.HasValue)
			{
				criteria.PageNo = search.Page;
				criteria.PageSize = search.PageSize;
			}
			else
			{
				criteria.PageNo = 1;
				criteria.PageSize = (int)await this.GetGroupsCount(search.AccountId, "Room", roomIds);
			}
			// Sorting defaults to GroupName ascending. Enum.Parse is case-sensitive here, so a
			// SortCriteria that is not exactly a SortOperator member name throws ArgumentException
			// before the main query runs.
			criteria.SortCriteria = new SortCriteria()
			{
				FieldName = string.IsNullOrEmpty(search.SortBy) ? "GroupName" : search.SortBy,
				SortDirection = (SortOperator)(Enum.Parse(typeof(SortOperator), string.IsNullOrEmpty(search.SortCriteria) ? "asc" : search.SortCriteria))
			};
			// Free-text search looks only in GroupName, and SearchText is passed on as given, even
			// when it is null or empty.
			criteria.SearchFields = new List<string> { "GroupName" };
			criteria.SearchText = search.SearchCriteria;
			var result = await _serachIndexDataProvider.QueryIndex(criteria);
			return result;
		}

		/// <summary>
		/// Works like GetRoomsBySearchCriteria, but the GroupType filter is optional and no sort
		/// criteria are set.
		/// </summary>
		public async Task<IndexedGroupsData> GetGroupsBySearchCriteria(Crestron.Utilities.XIORoomServices.RoomLicensesHelpers.Models.RoomsSearch search, string groupType = "", string roomIds = "")
		{
			var criteria = new IndexSearchCriteria();
			criteria.FieldConditions.Add(new QueryField("AccountId", search.AccountId, ConditionOperator.Equal));
			if (!string.IsNullOrEmpty(groupType)) criteria.FieldConditions.Add(new QueryField("GroupType", groupType, ConditionOperator.Equal));
			if (!string.IsNullOrEmpty(roomIds)) criteria.FieldConditions.Add(new QueryField("Id", roomIds, ConditionOperator.In));

			if (search.Page.HasValue && search.PageSize.HasValue)
			{
				criteria.PageNo = search.Page;
				criteria.PageSize = search.PageSize;
			}
			else
			{
				criteria.PageNo = 1;
				criteria.PageSize = (int)await this.GetGroupsCount(search.AccountId, groupType, roomIds);
			}
			criteria.SearchFields = new List<string> { "GroupName" };
			criteria.SearchText = search.SearchCriteria;
			var result = await _serachIndexDataProvider.QueryIndex(criteria);
			return result;
		}
	}

	public class GroupSearchServiceConfig : SearchServiceConfigBase
	{
		protected string _searchIndexName;
		protected string _searchService;
		protected string _searchCredentials;
		protected string _searchApiUrl;
		protected readonly microservice_configManagerLib.IConfigManager _configService;
		protected readonly ILog _loggerService;

		public GroupSearchServiceConfig(microservice_configManagerLib.IConfigManager configService, ILog loggerService)
		{
			_configService = configService;
			_loggerService = loggerService;
		}

		public override string SearchIndexName
		{
			// Each setting is read once and kept in its field; if the lookup returns null, the
			// field stays null and the lookup repeats on the next read.
			get => _searchIndexName ?? (_searchIndexName = _configService.AppSettings["GroupSearchServiceIndexName"]);
		}

		public override string SearchService
		{
			get => _searchService ?? (_searchService = _configService.AppSettings["SearchService"]);
		}

		public override string SearchCredentials
		{
			get => _searchCredentials ?? (_searchCredentials = _configService.AppSettings["SearchCredentials"]);
		}

		public override string SearchApiUrl
		{
			get => _searchApiUrl ?? (_searchApiUrl = _configService.AppSettings["SearchApiUrl"]);
		}
	}
}
