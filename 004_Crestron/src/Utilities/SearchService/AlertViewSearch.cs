/*
 * Carries the parameters of an alert view search: the account, the object ids and type, the search
 * text, the sort order and optional paging. Every value is kept as a plain string or a nullable
 * int.
 */
namespace Crestron.Utilities.SearchService
{
    public class AlertViewSearch
    {
        public string AccountId { get; set; }
        public string ObjectIds { get; set; }
        public string ObjectType { get; set; }
        public string SearchCriteria { get; set; }

        public string SortCriteria { get; set; }

        public string SortDirection { get; set; }
        public int? Page { get; set; }
        public int? PageSize { get; set; }
    }

}
