/*
 * Compares two JSON objects key by key, recursing into nested objects and arrays, and builds a
 * sparse JObject that holds only what changed. Diff and DiffField report the target's new values.
 * GetSourceFields and DiffSourceFields walk the same way but report the source's old values for
 * changed scalars. GetSourceObject and GetSourceValue replace every non-null leaf of one object
 * with a placeholder chosen by its type. Each public method calls its private helper for each
 * property, and each helper calls back into the public method for nested objects, so every pair
 * recurses together.
 */
using Newtonsoft.Json.Linq;
using Crestron.Utilities.Helpers;

namespace Crestron.Utilities
{
    /// <summary>
    /// Used for interactive with JSON
    /// </summary>
    public static class JsonDiff
    {
        /// <summary>
        /// API call to get the difference between two JSON objects
        /// </summary>
        /// <param name="source">Source JObject</param>
        /// <param name="target">Target JObject</param>
        /// <returns>List of differences between the objects</returns>
        public static JObject Diff(JObject source, JObject target, JTokenComparer comparer = null, string FieldName = "")
        {

            var diffObject = new JObject();

            // A null target yields null even when source has keys. Only keys present in target are
            // ever visited, so keys deleted from source never appear in the result.
            if (target == null) return null;

            JToken targetValue;
            foreach (var property in target)
            {

                // Despite its name, targetValue receives the value stored in source under the same
                // key. A key that is new in target, or any key when source is null, is copied
                // whole into the result.
                if (source == null || !source.TryGetValue(property.Key, out targetValue))
                {
                    //value doesn't exist in the old object
                    diffObject.Add(property.Key, property.Value);
                    continue;
                }

                // Nested differences stay under the same key. For example, source
                // {"a":{"b":1,"c":2}} and target {"a":{"b":1,"c":3}} give {"a":{"c":3}}.
                var diffValue = DiffField(targetValue, property.Value, property.Key, comparer);
                if (diffValue != null)
                    diffObject.Add(property.Key, diffValue);
            }

            // Callers test for null, not for an empty object, to learn that nothing changed.
            return diffObject.Count > 0 ? diffObject : null;
        }

        /// <summary>
        /// Internal function call to get the difference of a single field between two JSON objects. This is called recursively for objects and arrays.
        /// </summary>
        /// <param name="source">Source JToken</param>
        /// <param name="target">Target JToken</param>
        /// <returns>Difference between the objects</returns>
        private static JToken DiffField(JToken source, JToken target, string FieldName , JTokenComparer comparer) 
        {

            // Equal tokens end the recursion early. A custom comparer decides equality from the
            // two tokens and the key name, and that name is passed unchanged to every array
            // element below the key.
            if (comparer == null ? JToken.DeepEquals(source, target) : comparer.Compare(source, target, FieldName) == 0) return null;
            if (target.Type == JTokenType.Object)
            {
                // If source is not an object, sourceObj is null and Diff treats every target
                // property as new. The whole target object is then returned, unless it is empty,
                // in which case no change is reported.
                JObject sourceObj = source as JObject;
                JObject targetObj = target as JObject;
                var result = Diff(sourceObj, targetObj, comparer, FieldName);
                if (result != null && result.Count > 0) return result;
                return null;
            }

            // Elements are compared one by one only when both sides are arrays. An array that
            // replaces a scalar falls through and is returned whole.
            if (target.Type == JTokenType.Array && source is JArray a && target is JArray b)
            {

                var length = System.Math.Min(a.Count, b.Count);
                var array = new JArray();
                var identical = false;

                // Indices run up to the longer length. Positions that exist only in source produce
                // nothing, so elements removed from the end are not reported.
                for (var i = 0; i < System.Math.Max(a.Count, b.Count); i++)
                {
                    if (i < length)
                    {
                        var arrayValue = DiffField(a[i], b[i], FieldName, comparer);
                        if (arrayValue != null)
                        {
                            array.Add(arrayValue);
                            identical = true;
                        }
                        else
                        {
                            // A null entry keeps later changes at their original index. For
                            // example, source [1,2] and target [1,3,4] give [null,3,4].
                            array.Add(null);
                        }
                    }
                    else if (i < b.Count)
                    {
                        if (i < a.Count)
                        {
                            JObject sourceObj = a[i] as JObject;
                            JObject targetObj = b[i] as JObject;
                            var arrayValue = DiffField(a[i], b[i], FieldName, comparer);
                            if (arrayValue != null)
                            {
                                array.Add(arrayValue);
                                identical = true;
                            }
                            else
                            {
                                array.Add(null);
                            }
                        } else
                        {
                            //New value added
                            array.Add(b[i]);
                            //It is not required to mark as modified when the source was empty or when the source was null
                            if (b[i].Type != JTokenType.Null)
                                identical = true;
                        }
                    }
                }

                // The identical flag is set once any element changed or a non-null element was
                // appended. An array with neither is reported as unchanged.
                return identical ? array : null;
            }

            //Property was changed.

            if ((comparer == null || comparer.Compare(source, target, FieldName) != 0) && target.Type != JTokenType.Null)
            {
                return target;
            }
            // Reached when target is JSON null, so a property that changed to null is left out of
            // the diff.
            return null;

        }

        /// <summary>
        /// Mirrors Diff but reports old values. For example, source {"x":1,"y":2} with target
        /// {"x":5,"y":2} gives {"x":1}. Keys missing from source still add the target's value,
        /// because there is no old value to return.
        /// </summary>
        public static JObject GetSourceFields(JObject source, JObject target, JTokenComparer comparer = null, string FieldName = "")
        {

            var diffObject = new JObject();

            if (target == null) return null;

            JToken targetValue;
            foreach (var property in target)
            {

                if (source == null || !source.TryGetValue(property.Key, out targetValue))
                {
                    //value doesn't exist in the old object
                    diffObject.Add(property.Key, property.Value);
                    continue;
                }

                // As in Diff, targetValue holds the source's value for this key and is passed as
                // the first argument.
                var diffValue = DiffSourceFields(targetValue, property.Value, property.Key, comparer);
                if (diffValue != null)
                    diffObject.Add(property.Key, diffValue);
            }

            return diffObject.Count > 0 ? diffObject : null;
        }

        private static JToken DiffSourceFields(JToken source, JToken target, string FieldName, JTokenComparer comparer)
        {
            if (comparer == null ? JToken.DeepEquals(source, target) : comparer.Compare(source, target, FieldName) == 0) return null;
            if (target.Type == JTokenType.Object)
            {
                JObject sourceObj = source as JObject;
                JObject targetObj = target as JObject;
                // Recursing through GetSourceFields makes nested objects yield their old values as
                // well.
                var result = GetSourceFields(sourceObj, targetObj, comparer, FieldName);
                if (result != null && result.Count > 0) return result;
                return null;
            }

            // Elements are compared only when both sides are arrays. Otherwise the code falls
            // through and the old value is returned as the changed value.
            if (target.Type == JTokenType.Array && source is JArray)
            {
                var a = source as JArray;
                var b = target as JArray;
                var length = System.Math.Min(a.Count, b.Count);
                var array = new JArray();
                var identical = false;

                // Shared indices hold old values or null placeholders. Appended elements come from
                // target, because source has no entry at those indices.
                for (var i = 0; i < System.Math.Max(a.Count, b.Count); i++)
                {
                    if (i < length)
                    {
                        var arrayValue = DiffSourceFields(a[i], b[i], FieldName, comparer);
                        if (arrayValue != null)
                        {
                            array.Add(arrayValue);
                            identical = true;
                        }
                        else
                        {
                            array.Add(null);
                        }
                    }
                    else if (i < b.Count)
                    {
                        if (i < a.Count)
                        {
                            JObject sourceObj = a[i] as JObject;
                            JObject targetObj = b[i] as JObject;
                            var arrayValue = DiffSourceFields(a[i], b[i], FieldName, comparer);
                            if (arrayValue != null)
                            {
                                array.Add(arrayValue);
                                identical = true;
                            }
                            else
                            {
                                array.Add(null);
                            }
                        }
                        else
                        {
                            //New value added
                            array.Add(b[i]);
                            //It is not required to mark as modified when the source was empty or when the source was null
                            if (b[i].Type != JTokenType.Null)
                                identical = true;
                        }
                    }
                }

                return identical ? array : null;
            }

            //Property was changed. This is where the source fields will be returned
            if ((comparer == null || comparer.Compare(source, target, FieldName) != 0) && target.Type != JTokenType.Null)
            {
                // A changed scalar returns the old source value. A change to JSON null is skipped,
                // as in DiffField.
                return source;
            }
            return null;
        }

        /// <summary>
        /// Builds an object shaped like target in which each non-null leaf becomes a placeholder.
        /// Keys whose values reduce to nothing are left out, and an object with no remaining keys
        /// yields null.
        /// </summary>
        public static JObject GetSourceObject(JObject target, string FieldName = "")
        {
            var sourceObject = new JObject();

            if (target == null) return null;

            foreach (var property in target)
            {

                var value = GetSourceValue(property.Value, property.Key);
                if (value != null)
                    sourceObject.Add(property.Key, value);
            }

            return sourceObject.Count > 0 ? sourceObject : null;
        }

        /// <summary>
        /// Returns null for a missing token, for a JSON null, or for an object or array that
        /// reduces to nothing.
        /// </summary>
        private static JToken GetSourceValue(JToken target, string FieldName)
        {
            if (target == null) return null;

            if (target.Type == JTokenType.Object)
            {
                JObject targetObj = target as JObject;
                var result = GetSourceObject(targetObj, FieldName);
                if (result != null && result.Count > 0) return result;
                return null;
            }

            if (target.Type == JTokenType.Array)
            {
                var b = target as JArray;
                var length = b.Count; 
                var array = new JArray();
                var identical = false;

                for (var i = 0; i < length; i++)
                {
                    // Unlike the diff methods, elements that yield null are dropped rather than
                    // kept as placeholders, so indices shift. For example, [null,5] becomes [-1].
                    var arrayValue = GetSourceValue(b[i], FieldName);
                    if (arrayValue != null)
                    {
                        array.Add(arrayValue);
                        identical = true;
                    }
                }

                return identical ? array : null;
            }

            // The placeholder depends on the token type. Floats and integers both become the
            // integer -1, strings become "No Value", dates become DateTime.MinValue, URIs become a
            // relative Uri "Empty", and any type not listed becomes the string "-1".
            if (target.Type != JTokenType.Null)
            {
                JToken value = null;
                switch (target.Type)
                {
                    case JTokenType.Boolean: value = target.Equals(true) ? false : true; break;
                    case JTokenType.Float:
                    case JTokenType.Integer: value = -1; break;
                    case JTokenType.String: value = "No Value"; break;
                    case JTokenType.Date: value = System.DateTime.MinValue; break;
                    case JTokenType.Uri: value = new System.Uri("Empty", System.UriKind.Relative); break;
                    default: value = "-1";break;
                };
                
                return value;
            }
            return null;
        }
    }
}
