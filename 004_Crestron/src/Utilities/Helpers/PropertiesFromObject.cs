/*
 * Extracts a fixed set of identifier fields from any object by serializing it to a Json.NET
 * JObject and reading its top-level properties by name. Each entry in _propertyKeys pairs an
 * output name with a JSON property name, and every match becomes a string value in the returned
 * dictionary.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Crestron.Utilities.Helpers
{
    internal class PropertiesFromObject
    {

        public static Dictionary<string, string> Get<T>(T genericObject)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            // A null input skips serialization and returns the empty dictionary.
            if (genericObject != null)
            {
                // JObject.FromObject throws when the object serializes to something other than a
                // JSON object, such as a string, number or collection.
                JObject line = JObject.FromObject(genericObject);

                foreach (PropertyKeys pathKey in _propertyKeys)
                {
                    JToken token;
                    // The JObject indexer matches property names exactly and returns null when a
                    // name is absent, which is why both cid and Cid are listed.
                    if ((token = line[pathKey.Path]) != null)
                    {
                        if (token.Type == JTokenType.Property)
                        {
                            values[pathKey.Name] = ((JProperty)token).Value.ToString();
                        }
                        else if (token.Type != JTokenType.Null && token is JValue)
                        {
                            // Non-string values such as Guids or numbers are stored in their
                            // ToString form.
                            values[pathKey.Name] = ((JValue)token).Value.ToString();
                        }
                    }
                }
            }

            return values;
        }

        // We only care about the standard Key elements we created, not the values for those keys.
        private class PropertyKeys
        {
            /// <summary>
            /// Key used in the result dictionary.
            /// </summary>
            public string Name;
            /// <summary>
            /// Top-level JSON property name to look up, matched case-sensitively.
            /// </summary>
            public string Path;

            public PropertyKeys(string name, string path)
            {
                Name = name;
                Path = path;
            }
        }

        /// <summary>
        /// Entries are processed in order and written through the indexer, so a repeated Name keeps
        /// the last match: with both cid = "a" and Cid = "b", DeviceId ends up as "b".
        /// </summary>
        static PropertyKeys[] _propertyKeys = new PropertyKeys[] {  new PropertyKeys("AccountId", "AccountId"),
                                                                    new PropertyKeys("GroupId", "GroupId"),
                                                                    new PropertyKeys("UserId", "UserId"),
                                                                    new PropertyKeys("DeviceId", "cid"),
                                                                    new PropertyKeys("DeviceId", "Cid"),
                                                                    new PropertyKeys("PolicyId", "PolicyId"),
                                                                    new PropertyKeys("LicenseId", "LicenseId"),
                                                                    new PropertyKeys("TagIds", "TagIds"),
                                                                    new PropertyKeys("DocumentDBDatabaseName", "DocumentDBDatabaseName"),
                                                                    new PropertyKeys("DocumentDBCollectionName", "DocumentDBCollectionName"),
                                                                    new PropertyKeys("CorrelationId", "CorrelationId")
                                                                   };

    }
}
