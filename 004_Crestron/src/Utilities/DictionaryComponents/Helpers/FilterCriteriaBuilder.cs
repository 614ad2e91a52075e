/*
 * Builds DictionaryFilterCriteria for the provider. Each criteria matches one cid and a
 * PropertyType equal to the value type's short name. String values are quoted here because
 * ConditionsQuery inserts values verbatim.
 */
using Crestron.Utilities.DictionaryComponents.Filter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Crestron.Utilities.DictionaryComponents.Helpers
{
    public class FilterCriteriaBuilder
    {
        public static DictionaryFilterCriteria BuildForAllDocuments<TValue>(string cid, string dbCollection)
        {
            DictionaryFilterCriteria filters = new DictionaryFilterCriteria();
            filters.DbCollection = dbCollection;
            filters.QueryFields.Add(new QueryField("cid", QuoteLiteral(cid), new OperatorMapping() { Condition = Operator.Equal }));
            filters.QueryFields.Add(new QueryField("PropertyType", $"'{typeof(TValue).Name}'", new OperatorMapping() { Condition = Operator.Equal }));

            return filters;
        }

        public static DictionaryFilterCriteria BuildForAllDocsKeys<TValue>(string cid, string dbCollection)
        {
            DictionaryFilterCriteria filters = BuildForAllDocuments<TValue>(cid, dbCollection);
            // A single select field makes the query use VALUE, so the results are bare keys.
            filters.SelectFields = new List<string>() { "Model.Key" };

            return filters;
        }

        public static DictionaryFilterCriteria Build<Tkey, TValue>(string cid, List<Tkey> keyIds, string dbCollection)
        {
            DictionaryFilterCriteria filters = new DictionaryFilterCriteria();
            filters.DbCollection = dbCollection;
            
            // Keys are converted to strings and quoted, e.g. keys 1 and 2 give ('1','2'); an empty
            // list gives ().
            var formattedKeyIds = $"({string.Join(",", keyIds.Select(k => QuoteLiteral(Convert.ToString(k))))})";

            filters.QueryFields.Add(new QueryField("cid", QuoteLiteral(cid),new OperatorMapping() { Condition = Operator.Equal }));
            filters.QueryFields.Add(new QueryField("Model.Key", formattedKeyIds, new OperatorMapping() { Condition = Operator.In}));
            filters.QueryFields.Add(new QueryField("PropertyType", $"'{typeof(TValue).Name}'", new OperatorMapping() { Condition = Operator.Equal }));

            return filters;
        }

        public static DictionaryFilterCriteria BuildForPendingDeletes<TValue>(string cid)
        {
            // The collection name is fixed here rather than taken from a parameter.
            DictionaryFilterCriteria filters = BuildForAllDocuments<TValue>(cid, "OutstandingEntries");
            filters.QueryFields.Add(new QueryField("IsDeleted", "true", new OperatorMapping() {Condition = Operator.Equal }));

            return filters;
        }

        private static string QuoteLiteral(string value)
        {
            // Backslashes are doubled before quotes are escaped, so the escapes added for quotes
            // are not doubled again. For example, a'b becomes 'a\'b', and null gives an empty
            // quoted literal.
            var escaped = (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            return $"'{escaped}'";
        }

    }
}
