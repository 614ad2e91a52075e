/*
 * Holds the parts of a query: the collection, the fields to select and the conditions. Also
 * defines the pairing of an Operator with its text and a single field condition.
 */
using System.Collections.Generic;

namespace Crestron.Utilities.DictionaryComponents.Filter
{
    public class DictionaryFilterCriteria
    {
        private List<QueryField> _fieldConditons;
        private List<string> _selectFields;
        /// <summary>
        /// Both lists start empty, so new criteria select all fields and have no conditions.
        /// </summary>
        public DictionaryFilterCriteria()
        {
            _fieldConditons = new List<QueryField>();
            _selectFields =   new List<string>();
        }

        public string DbCollection { get; set; }

        public List<string> SelectFields
        {
            get
            {
                return _selectFields;
            }
            set
            {
                _selectFields = value;
            }
        }
        public List<QueryField> QueryFields
        {
            get
            {
               return _fieldConditons;
            }
            set
            {
                _fieldConditons = value;
            }
        }

    }

    /// <summary>
    /// Pairs an Operator with its query text; the builders set only Condition and leave
    /// ConditionString unset.
    /// </summary>
    public class OperatorMapping
    {
        public Operator Condition {get; set;}
        public string ConditionString { get; set; }
    }

    /// <summary>
    /// One condition: a field path, a value already formatted for the query text, and its operator.
    /// All three are fixed once the object is constructed.
    /// </summary>
    public class QueryField
    {
        string _fieldName;
        object _fieldValue;
        OperatorMapping _condition;

        public QueryField(string fieldName, object fieldValue, OperatorMapping condition)
        {
            _fieldName = fieldName;
            _fieldValue = fieldValue;
            _condition = condition;

        }
        public string Field { get { return _fieldName; } }
        public object Value { get { return _fieldValue; } }

        public OperatorMapping Condition { get { return _condition; } }

    }

}
