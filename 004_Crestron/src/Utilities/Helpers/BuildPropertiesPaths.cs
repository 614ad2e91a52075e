/*
 * Walks an object graph by reflection and builds dotted, indexed path strings for the values it
 * reaches. Each path goes into PropertyPaths, and the paths of properties marked CaseSensitive
 * also go into CaseSensitivePaths. GetAttributePropertyPaths creates one empty ObjectsPaths and
 * starts the walk with an empty prefix. SetAttributePropertyPaths then recurses into dictionaries
 * by key, collections by index and other non-null, non-date values by name. It passes that same
 * ObjectsPaths down, so every level appends to a single shared result. AddPropertyPath leaves out
 * paths whose property name is in ignoreProperties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.Utilities.ObjectPaths.Models;

namespace Crestron.Utilities.Helpers
{
    /// <summary>
    /// Helpers to construct the objectpath and caseSensitive properties from the given object.
    /// </summary>
    public class BuildPropertiesPaths
    {
        /// <summary>
        /// Compared case-insensitively against the property's own name, not the full path.
        /// </summary>
        private static List<string> ignoreProperties = new List<string>() { "cid", "version", "propertytype" };

        /// <summary>
        /// Example: Name = "a" and a CaseSensitive Tags = ["x","y"] give PropertyPaths Name,
        /// Tags[0] and Tags[1], and CaseSensitivePaths Tags[0] and Tags[1].
        /// </summary>
        public static ObjectsPaths GetAttributePropertyPaths<T>(T obj)
        {
            // CaseSensitivePaths uses the default case-sensitive HashSet comparer, so exact
            // duplicates collapse. PropertyPaths is a List and keeps duplicates.
            var objectsPaths = new ObjectsPaths() { PropertyPaths = new List<string>(), CaseSensitivePaths = new HashSet<string>() };
            return SetAttributePropertyPaths<T>(obj, string.Empty, objectsPaths);
        }

        /// <summary>
        /// recursively splits the paths for the all public properties if that matches with CaseSensitive attribute.
        /// </summary>
        private static ObjectsPaths SetAttributePropertyPaths<T>(T obj, string path, ObjectsPaths objectsPaths)
        {
            // A null value adds nothing, whether it is the top-level input, a dictionary value or
            // a property value.
            if (obj == null)
            {
                return objectsPaths;
            }

            // When the object itself is a dictionary, each key becomes a path segment and only its
            // value is walked. The key path is not added to PropertyPaths here.
            if (obj is IDictionary objDictingnary)
            {
                int index = -1;
                if (objDictingnary != null)
                {
                    foreach (var key in objDictingnary.Keys)
                    {
                        index++;
                        var currentPath = $"{(!string.IsNullOrEmpty(path) ? $"{path}." : string.Empty)}{key.ToString()}";
                        SetAttributePropertyPaths(objDictingnary[key], currentPath, objectsPaths);
                    }
                }
                return objectsPaths;
            }

            var properties = obj.GetType().GetProperties();

            foreach (var property in properties)
            {
                //continue if property is an [C#] indexer property
                if (property.GetIndexParameters().Any() || property.GetMethod.Name == "get_Length") //get_Length is was for string data type resolving issue
                {
                    continue;
                }

                var propertyValue = property.GetValue(obj);

                // A marked string array or string list adds one indexed path per element, e.g. Ids
                // = ["a","b"] gives Ids[0] and Ids[1]. Any other marked property, even a null one,
                // adds its plain path. The ignore list does not apply to these paths.
                if (Attribute.IsDefined(property, typeof(CaseSensitive)))
                {
                    if (propertyValue is IList idListData && (idListData is string[] || idListData is IList<string>))
                    {
                        int idx = -1;
                        foreach (var item in idListData)
                        {
                            idx++;
                            var currentPath = $"{(!string.IsNullOrEmpty(path) ? $"{path}." : string.Empty)}{property.Name}[{idx}]";
                            objectsPaths.CaseSensitivePaths.Add(currentPath);
                        }
                    }
                    else
                    {
                        var currentPath = $"{(!string.IsNullOrEmpty(path) ? $"{path}." : string.Empty)}{property.Name}";
                        objectsPaths.CaseSensitivePaths.Add(currentPath);
                    }
                }

                //if the property is Dictionary Object type, it won't fall under IEnumerable properties. 
                if (typeof(IDictionary).IsAssignableFrom(property.PropertyType))
                {
                    var dictPropertyValue = (IDictionary)propertyValue;
                    var i = -1;
                    if (dictPropertyValue != null)
                    {
                        foreach (var key in dictPropertyValue.Keys)
                        {
                            i++;
                            var currentPath = $"{(!string.IsNullOrEmpty(path) ? $"{path}." : string.Empty)}{property.Name}.{key.ToString()}";
                            AddPropertyPath(objectsPaths.PropertyPaths, property.Name, currentPath);
                            SetAttributePropertyPaths(dictPropertyValue[key], currentPath, objectsPaths);
                        }
                    }
                }
                else if (typeof(IEnumerable).IsAssignableFrom(property.PropertyType) && (property.PropertyType != typeof(string)))
                {
                    var propertyValues = (IEnumerable)propertyValue;
                    var index = -1;
                    if (propertyValues != null)
                    {
                        //the properpty type is an empty array
                        if (propertyValues.OfType<object>().Count() == 0)
                        {
                            var currentPath = $"{(!string.IsNullOrEmpty(path) ? $"{path}." : string.Empty)}{property.Name}";
                            AddPropertyPath(objectsPaths.PropertyPaths, property.Name, currentPath);
                        }
                        else
                        {
                            //the property value is an array of values
                            foreach (var item in propertyValues)
                            {
                                index++;
                                // Null and empty-text items are skipped, but the index still
                                // advances, so ["a","","b"] gives [0] and [2].
                                if (item != null && !string.IsNullOrEmpty(item.ToString()))
                                {
                                    var currentPath = $"{(!string.IsNullOrEmpty(path) ? $"{path}." : string.Empty)}{property.Name}[{index}]";
                                    AddPropertyPath(objectsPaths.PropertyPaths, property.Name, currentPath);
                                    SetAttributePropertyPaths(item, currentPath, objectsPaths);
                                }
                            }
                        }
                    }
                }
                else
                {
                    //if the property is not a null and not a date time property
                    if (propertyValue != null && propertyValue.GetType() != typeof(DateTime) && propertyValue.GetType() != typeof(DateTimeOffset))
                    {
                        var currentPath = $"{(!string.IsNullOrEmpty(path) ? $"{path}." : string.Empty)}{property.Name}";
                        AddPropertyPath(objectsPaths.PropertyPaths, property.Name, currentPath);
                        // Nested objects continue the prefix, e.g. Owner.Name.
                        SetAttributePropertyPaths(propertyValue, currentPath, objectsPaths);
                    }
                }
            }

            return objectsPaths;
        }

        /// <summary>
        /// to add property path if isn't in the ignored paths
        /// </summary>
        private static void AddPropertyPath(List<string> propertyPaths, string propertyName, string localPath)
        {
            // Because the match is on the name alone, "Cid" is dropped at any depth, while values
            // beneath an ignored property are still walked.
            if (!ignoreProperties.Exists(key => key.Equals(propertyName, StringComparison.InvariantCultureIgnoreCase)))
            {
                propertyPaths.Add(localPath);
            }
        }
    }
}
