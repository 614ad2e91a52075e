/*
 * The settings a search provider is built from. The index name, service and credentials must be
 * supplied by a subclass, and SearchApiUrl is null unless overridden.
 */
namespace Crestron.Utilities.SearchService
{
    public abstract class SearchServiceConfigBase
    {
        public abstract string SearchIndexName { get; }
        public virtual string SearchApiUrl { get; }
        public abstract string SearchService { get; }

        public abstract string SearchCredentials { get; }

        public virtual bool EnableSessionId { get; set; }
    }
}
