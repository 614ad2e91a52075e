/*
 * Holds the state shared by the search index providers: a logger, the configuration and one
 * SearchIndexClient built from the configuration's service name, index name and credential key.
 * Subclasses read these through protected properties and name their key field through IndexKey.
 */
using Microsoft.Azure.Search;
using Newtonsoft.Json.Linq;
using Microsoft.Azure.Search.Models;

namespace Crestron.Utilities.SearchService
{
    public abstract class SourceSearchIndexProviderBase
    {
        private readonly ISearchIndexClient _searchIndexClient;
        private readonly SearchServiceConfigBase _searchServiceConfig;
        private readonly ILog _log;

        public abstract string IndexKey { get; }

        /// <summary>
        /// When the configuration is null, no client is created and SearchIndexClient stays null.
        /// </summary>
        public  SourceSearchIndexProviderBase(ILog log, SearchServiceConfigBase searchServiceConfig)
        {
            try
            {
                _searchServiceConfig = searchServiceConfig;
                _log = log;
                if (searchServiceConfig!=null)
                {
                _searchIndexClient = new SearchIndexClient(_searchServiceConfig.SearchService, _searchServiceConfig.SearchIndexName, new SearchCredentials(_searchServiceConfig.SearchCredentials));
                // Makes the client send search queries as POST requests instead of GET.
                _searchIndexClient.UseHttpGetForQueries = false;
                }
            }
            catch (System.Exception e)
            {
                // Errors while building the client are logged and swallowed, leaving the provider
                // without a client.
                _log.WriteException(e);
            }
        }
        protected ISearchIndexClient SearchIndexClient
        {
            get { return _searchIndexClient; }
        }

        protected ILog Log
        {
            get { return _log; }
        }
        protected SearchServiceConfigBase SearchServiceConfig
        {
            get { return _searchServiceConfig; }
        }
    }
}
