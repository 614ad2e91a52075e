/*
 * Pairs caller search criteria with Skip and Top values. These values are stored apart from
 * PageSize and PageNo and are not derived from them here.
 */
namespace Crestron.Utilities.SearchService
{
    internal class InternalIndexSearchCriteria
    {
        private readonly IndexSearchCriteria _indexSearchCriteria;

        internal InternalIndexSearchCriteria(IndexSearchCriteria indexSearchCriteria)
        {
            _indexSearchCriteria = indexSearchCriteria;
        }

        public IndexSearchCriteria IndexSearchCriteria { get { return _indexSearchCriteria; } }

        public int? Skip { get; set; }
        public int? Top { get; set; }
    }
}
