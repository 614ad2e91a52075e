/*
 * Collects everything one search request needs: field conditions, the fields to search and select,
 * free text, sort order, paging and a session id. The three lists start empty.
 */
using System.Collections.Generic;

namespace Crestron.Utilities.SearchService
{
    public class IndexSearchCriteria
    {
        private readonly List<QueryField> _fieldConditions;

        public IndexSearchCriteria()
        {
            _fieldConditions = new List<QueryField>();
            SearchFields = new List<string>();
            SelectFields = new List<string>();
        }

        /// <summary>
        /// FieldConditions is get-only over a readonly list, so callers can add conditions but
        /// cannot replace the list. SearchFields and SelectFields can be replaced, or set to null.
        /// </summary>
        public List<QueryField> FieldConditions { get { return _fieldConditions; } }
        public List<string> SearchFields { get; set; }
        public List<string> SelectFields { get; set; }
        public string SearchText { get; set; }
        public SortCriteria SortCriteria { get; set; }
        public int? PageSize { get; set; }
        public int? PageNo { get; set; }
        public string SessionId { get; set; }
    }
}
