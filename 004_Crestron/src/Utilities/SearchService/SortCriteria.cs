/*
 * Names the field to sort on and the sort direction.
 */
namespace Crestron.Utilities.SearchService
{
    public class SortCriteria
    {
        public string FieldName{ get; set;}
        
        public SortOperator SortDirection { get; set; }
    }
}
