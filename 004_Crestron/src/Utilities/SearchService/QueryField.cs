/*
 * An immutable filter condition made of a field name, a value and a ConditionOperator, all fixed
 * in the constructor. IndexSearchCriteria collects these in its FieldConditions list.
 */
namespace Crestron.Utilities.SearchService
{
    public class QueryField
    {
        private readonly string _fieldName;
        private readonly object _fieldValue;
        private readonly ConditionOperator _condition;

        public QueryField(string fieldName, object fieldValue, ConditionOperator condition)
        {
            _fieldName = fieldName;
            _fieldValue = fieldValue;
            _condition = condition;
        }

        public string FieldName { get { return _fieldName; } }

        public object FieldValue { get { return _fieldValue; } }

        public ConditionOperator Condition { get { return _condition; } }
    }
}
