using Crestron.Utilities.ObjectPaths.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Crestron.Utilities.Helpers
{
    /// <summary>
    /// To get the object paths with Case Sensitive attribute
    /// </summary>
    public class BuildCaseSensitiveProperties
    {
        public static ICollection<string> GetAttributePropertyPaths<T>(T obj)
        {
            // The cast holds because the private overload always returns the HashSet it creates.
            var caseSensitivePaths = (HashSet<string>)GetAttributePropertyPaths(obj, string.Empty);
            return caseSensitivePaths;
        }

        /// <summary>
        /// recursively splits the paths for the all public properties if that matches with CaseSensitive attribute.
        /// </summary>
        private static ICollection<string> GetAttributePropertyPaths<T>(T obj, string Path, HashSet<string> caseSensitivePaths = null)
        {
            //used to hold all nested caseSensitive properties. 
            if ((caseSensitivePaths == null))
            {
                // This set ignores case, so "Name" and "name" collapse into one entry. The set in
                // BuildPropertiesPaths is case-sensitive.
                caseSensitivePaths = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            }

            // The object graph must contain no cycles. Static properties are read too, and a
            // getter that throws ends the walk.
            var properties = obj.GetType().GetProperties();

            foreach (var property in properties)
            {
                //continue if property is an [C#] indexer property
                if (property.GetIndexParameters().Any())
                {
                    continue;
                }

                var propertyValue = property.GetValue(obj);

                //if the property is array type && is declared as CaseSensitive (Most of the Idictionary based objects falls under IEnumerable properties)
                if (Attribute.IsDefined(property, typeof(CaseSensitive)))
                {
                    // String lists get one path per element. An empty list adds nothing, and any
                    // other value, including null, gets the bare path.
                    if (propertyValue is IList idListData && (idListData is string[] || idListData is IList<string>))
                    {
                        int idx = -1;
                        foreach (var item in idListData)
                        {
                            idx++;
                            var currentPath = $"{(!string.IsNullOrEmpty(Path) ? $"{Path}." : string.Empty)}{property.Name}[{idx}]";
                            caseSensitivePaths.Add(currentPath);
                        }
                    }
                    else
                    {
                        var currentPath = $"{(!string.IsNullOrEmpty(Path) ? $"{Path}." : string.Empty)}{property.Name}";
                        caseSensitivePaths.Add(currentPath);
                    }
                }

                //if the property is either Array or Dictionary Object type, walk through its items. 
                if (typeof(IEnumerable).IsAssignableFrom(property.PropertyType) && (property.PropertyType != typeof(string)))
                {
                    // Dictionaries are walked as collections of entries, so paths use position
                    // rather than key, for example "Props[0].Value.Name". BuildPropertiesPaths
                    // uses the key instead.
                    var propertyValues = (IEnumerable)propertyValue;
                    int index = -1;
                    if (propertyValues != null)
                    {
                        foreach (var item in propertyValues)
                        {
                            index++;
                            // Null elements and elements with empty text are skipped but still use
                            // up an index, so paths can jump, for example from [0] to [2].
                            if (item != null && !string.IsNullOrEmpty(item.ToString()))
                            {
                                var currentPath = $"{(!string.IsNullOrEmpty(Path) ? $"{Path}." : string.Empty)}{property.Name}[{index}]";
                                GetAttributePropertyPaths(item, currentPath, caseSensitivePaths);
                            }
                        }
                    }
                }
                else
                {
                    //if the property is not a null and not a date time property
                    if (propertyValue != null && propertyValue.GetType() != typeof(DateTime) && propertyValue.GetType() != typeof(DateTimeOffset))
                    {
                        // DateTime is not walked into because its Date property returns another
                        // DateTime and the recursion would not end.
                        var currentPath = $"{(!string.IsNullOrEmpty(Path) ? $"{Path}." : string.Empty)}{property.Name}";
                        GetAttributePropertyPaths(propertyValue, currentPath, caseSensitivePaths);
                    }
                }
            }

            return caseSensitivePaths;
        }
    }
}
