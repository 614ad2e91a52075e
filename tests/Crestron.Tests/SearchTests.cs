using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Crestron.Utilities.SearchService;
using Crestron.Utilities.XIORoomServices.Helpers;
using Crestron.Utilities.XIORoomServices.RoomLicensesHelpers;
using Microsoft.Azure.Search;
using Microsoft.Azure.Search.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Crestron.Tests
{
    public class SearchTests
    {
        private readonly ListLog log = new ListLog();

        [Fact]
        public async Task GroupIndexProvider_FiltersSearchesSortsPagesAndDeletes()
        {
            var config = new GroupSearchServiceConfig(new DictionaryConfig { AppSettings = { ["GroupSearchServiceIndexName"] = "groups", ["SearchService"] = "search" + Guid.NewGuid().ToString("N"), ["SearchCredentials"] = "key", ["SearchApiUrl"] = "" } }, log);
            var index = new SearchIndexClient(config.SearchService, config.SearchIndexName, new SearchCredentials("key"));
            await index.Documents.IndexAsync(IndexBatch.MergeOrUpload(new[]
            {
                new { Id = "1", AccountId = "a", GroupName = "Lobby East", GroupType = "Room" },
                new { Id = "2", AccountId = "a", GroupName = "Lobby West", GroupType = "Room" },
                new { Id = "3", AccountId = "a", GroupName = "Board room", GroupType = "Room" },
                new { Id = "4", AccountId = "b", GroupName = "Lobby North", GroupType = "Room" }
            }));
            var provider = new GroupIndexProvider(log, config);
            Func<IndexSearchCriteria> criteria = () =>
            {
                var c = new IndexSearchCriteria { SearchText = "lobby", SearchFields = new List<string> { "GroupName" }, SortCriteria = new SortCriteria { FieldName = "GroupName", SortDirection = SortOperator.desc }, PageSize = 1, PageNo = 1 };
                c.FieldConditions.Add(new QueryField("AccountId", "a", ConditionOperator.Equal));
                return c;
            };

            var page = await provider.QueryIndex(criteria());
            Assert.Equal(2, page.TotalGroups);
            Assert.Equal("Lobby West", page.Groups.Single().GroupName);

            Assert.True(await provider.DeleteIndex(new List<string> { "2" }));
            Assert.Equal("Lobby East", (await provider.QueryIndex(criteria())).Groups.Single().GroupName);
        }

        [Fact]
        public async Task GroupIndexProvider_CountsSearchTextMatchesInAnyField()
        {
            var config = new GroupSearchServiceConfig(new DictionaryConfig { AppSettings = { ["GroupSearchServiceIndexName"] = "groups", ["SearchService"] = "search" + Guid.NewGuid().ToString("N"), ["SearchCredentials"] = "key", ["SearchApiUrl"] = "" } }, log);
            var index = new SearchIndexClient(config.SearchService, config.SearchIndexName, new SearchCredentials("key"));
            await index.Documents.IndexAsync(IndexBatch.MergeOrUpload(new[]
            {
                new { Id = "1", AccountId = "a", GroupName = "Lobby East" },
                new { Id = "2", AccountId = "a", GroupName = "Board room" }
            }));

            Assert.Equal(1, await new GroupIndexProvider(log, config).Count(new IndexSearchCriteria { SearchText = "lobby" }));
        }

        [Fact]
        public async Task RoomLicences_CountExpiredPerServiceType()
        {
            var account = Guid.NewGuid();
            var services = new List<IndexedAccountServicesInfo>
            {
                new IndexedAccountServicesInfo { RoomId = "r1", Status = "Added", LicenseType = "EndpointManagement", ExpirationDate = DateTime.UtcNow.Date.AddDays(-1) },
                new IndexedAccountServicesInfo { RoomId = "r2", Status = "Added", LicenseType = "EndpointManagement", ExpirationDate = DateTime.UtcNow.Date.AddDays(30) },
                new IndexedAccountServicesInfo { RoomId = "r3", Status = "Removed", LicenseType = "SupportService", ExpirationDate = DateTime.UtcNow.Date.AddDays(-1) }
            };

            var expired = await RoomLicensesProcessor.CalculateRoomsWithExpiredLicenses(services, account);

            Assert.Equal(1, expired.Single(e => e.Name == "EndpointManagement").TotalCount);
            Assert.Equal(0, expired.Single(e => e.Name == "SupportService").TotalCount);
            Assert.Equal(0, expired.Single(e => e.Name == "WorkplaceAnalytics").TotalCount);
        }
    }
}
