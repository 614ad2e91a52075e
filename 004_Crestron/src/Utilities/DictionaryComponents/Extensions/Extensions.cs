/*
 * Extension helpers that read and set public properties through a per-type cache. They also turn a
 * DictionaryFilterCriteria into the two halves of a query string: the SELECT part and the WHERE
 * part.
 */
using Crestron.Utilities.DictionaryComponents.Filter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Crestron.Utilities.DictionaryComponents.Extensions
{
    public static class Extensions
    {
        public static bool AreAllPropertiesNull<T>(this T obj)
        {
            // True when every cached public property of the static type T reads null; a type with
            // no public properties also gives true.
            return Cache.PropertyCache<T>.PublicProperties.All(propertyInfo => propertyInfo.GetValue(obj) == null);
        }

        public static bool GetProperty<T>(this T obj)
        {
            return Cache.PropertyCache<T>.PublicProperties.All(propertyInfo => propertyInfo.GetValue(obj) == null);
        }

        public static void SetProperty<T>(this T obj, string propertyName, object value)
        {
            // A name that matches no property is silently ignored; the name comparison is
            // case-sensitive.
            var property = Cache.PropertyCache<T>.PublicProperties.Where(x => x.Name == propertyName).FirstOrDefault();

            property?.SetValue(obj, value);
        }


        public static string SelectQuery(this DictionaryFilterCriteria filterCriteria)
        {
            string selectQuery = $"select * from c ";
            var selectFields = filterCriteria.SelectFields;
            var selectFieldsCount = 0;

            if (selectFields != null)
            {
                selectFieldsCount = selectFields.Count();
                if (selectFieldsCount >0)
                {
                    // A single field uses VALUE so each result is the bare value, e.g.
                    // ['Model.Key'] gives 'select VALUE c.Model.Key  from c '.
                    if (selectFieldsCount ==1)
                    {
                        selectQuery = $"select {"VALUE c." +selectFields[0]+ " "} from c ";
                    }
                    else
                    {
                        // Several fields give one object per result, e.g. ['a','b'] gives 'select
                        // c.a,c.b from c '.
                        List<string> selectProperties = new List<string>(selectFieldsCount);
                        selectFields.ForEach(field => selectProperties.Add("c." + field));
                        selectQuery = $"select {string.Join(",", selectProperties)} from c ";
                    }
                }
            }

            return selectQuery;
        }

        public static string ConditionsQuery(this DictionaryFilterCriteria filterCriteria, Dictionary<Operator, OperatorMapping> operators)
        {
            var filtersQuery = string.Empty;
            filterCriteria.QueryFields.ForEach(p =>
            {
                // Fields with no mapping are skipped. Values are written exactly as given, so
                // string values must already be quoted.
                if (p.Condition != null)
                {
                    string condition = $"c.{p.Field}" + $" {operators[p.Condition.Condition].ConditionString} {p.Value} ";
                    // The first condition opens with Where and later ones with and, e.g. cid then
                    // PropertyType gives ' Where c.cid = 'x'  and c.PropertyType = 'T' '.
                    string logicExpression = string.IsNullOrEmpty(filtersQuery) ? " Where " : " and ";
                    filtersQuery = filtersQuery + logicExpression + condition;
                }
            });


            return filtersQuery;
        }


    }
}
