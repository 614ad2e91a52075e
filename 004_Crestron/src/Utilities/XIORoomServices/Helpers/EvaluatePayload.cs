/*
 * Collects request values from the query string, route data and JSON body into a single map. Each
 * key is a path split into segments. Lookup helpers then find values by their last segment,
 * normalising device ids and MAC addresses. Keys are string arrays, which a dictionary compares by
 * reference, so the code matches keys with SequenceEqual or by their last segment rather than by
 * dictionary lookup.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Crestron.Utilities.XIORoomServices.Helpers
{
    public class EvaluatePayload : IEvaluatePayload
    {
        /// <summary>
        /// Keys are paths split on '.', for example a body property items[0].name becomes
        /// ["items[0]", "name"].
        /// </summary>
        public Dictionary<string[], object> _dictIncomingData = new Dictionary<string[], object>();

        public EvaluatePayload(IDictionary<string[], object> queryValues, IDictionary<string[], object> routeData, Stream content, string valuesPropertyName)
        {
            Dictionary<string[], object> _dictIncomingBodyData = new Dictionary<string[], object>();

            if (content != null && content.Length > 0)
            {
                JObject jsonObject = BuildJObjectFromStream(content);
                // The stream is rewound after reading so later readers of the same request body
                // start at the beginning.
                if (content.CanSeek)
                {
                    content.Seek(0, SeekOrigin.Begin);
                }
                if (jsonObject != null)
                {
                    // Only leaf values are kept, and every value is stored as its string form.
                    _dictIncomingBodyData = jsonObject.Descendants()
                        .Where(j => j is JValue)
                        .Aggregate(new Dictionary<string[], object>(),
                            (props, jtoken) =>
                            {
                                props.Add(jtoken.Path.Split('.'), jtoken.ToString());
                                return props;
                            });
                }
            }
            // Query values take precedence: route entries are added only when no query key has the
            // same segments, and body entries only when neither has one. If id arrives both in the
            // query and the body, the query value wins.
            _dictIncomingData = queryValues
                .Concat(routeData.Where(kvp => !queryValues.Keys.Any(k => k.SequenceEqual(kvp.Key))))
                .ToDictionary(x => x.Key, x => x.Value);
            _dictIncomingData = _dictIncomingData
                .Concat(_dictIncomingBodyData.Where(kvp => !_dictIncomingData.Keys.Any(k => k.SequenceEqual(kvp.Key))))
                .ToDictionary(x => x.Key, x => x.Value);
        }

        public static void ParseIdParameters(Dictionary<string[], object> inputParameters, string valuesPropertyName)
        {
            Dictionary<string[], object> _dictIdParameters = new Dictionary<string[], object>();
            foreach (var item in inputParameters)
            {
                // Each entry whose last segment is exactly "id" is copied under the
                // valuesPropertyName path; new array keys never clash with existing ones.
                if (item.Key.Last().Equals("id") && !string.IsNullOrEmpty(valuesPropertyName))
                {
                    string[] keyParts = valuesPropertyName.Split('.');
                    _dictIdParameters.Add(keyParts, item.Value);
                }
            }
            if (_dictIdParameters.Any())
            {
                foreach (var pair in _dictIdParameters) inputParameters.Add(pair.Key, pair.Value);
            }
        }
        public static string GetValueByKey(Dictionary<string[], object> inputParameters, string foundKey)
        {
            foreach (var item in inputParameters)
            {
                // Matches on the last key segment, ignoring case; the first qualifying entry in
                // dictionary order wins.
                if (!string.IsNullOrEmpty(foundKey) && (item.Key.Last().ToLower().Equals(foundKey.ToLower())))
                {
                    switch (item.Key.Last().ToLower())
                    {
                        case "deviceid":
                            // A device id that fits neither accepted format is skipped and the
                            // search continues with later entries.
                            if (InValidDeviceId(item.Key.Last(), item.Value.ToString()))
                                return item.Value.ToString();
                            break;
                        case "mac":
                            // A MAC address is turned into device-id form before it is returned.
                            return GetDeviceIdFromMacAddress(item.Value.ToString()).ToString();
                        default:
                            return item.Value.ToString();
                    }
                }
            }
            return null;
        }

        private static bool InValidDeviceId(string key, object foundItem)
        {
            string deviceIdPattern = @"^[a-zA-Z0-9]{2}[-][a-zA-Z0-9]{2}[-][a-zA-Z0-9]{2}[-][a-zA-Z0-9]{2}[-][a-zA-Z0-9]{2}[-][a-zA-Z0-9]{2}_-1$";
            // Accepts six two-character alphanumeric groups joined by dashes and ending in _-1, or
            // any GUID; both count as a match.
            if (key.ToString().ToLower() == "deviceid")
            {
                if (Regex.IsMatch(foundItem.ToString(), deviceIdPattern))
                    return true;
                Guid gg = Guid.Empty;
                if (System.Guid.TryParse(foundItem.ToString(), out gg))
                    return true;
            }
            return false;
        }

        private static object GetDeviceIdFromMacAddress(object foundItem)
        {
            string val = foundItem.ToString();
            // Dots, colons, dashes and pipes all become dashes, so AA:BB:CC:DD:EE:FF becomes
            // aa-bb-cc-dd-ee-ff and then aa-bb-cc-dd-ee-ff_-1, which fits the device-id pattern.
            string result = new Regex("[.|:|-]").Replace(val, "-").ToLower();
            foundItem = result + "_-1";
            return foundItem;
        }

        #region Body Parsing

        public bool IsValid()
        {
            return _dictIncomingData.Keys.Count() > 0 || _dictIncomingData.Keys.Count() > 0;
        }

        public IDictionary<string[], object> SearchForItems(string[] searchItems)
        {
            Dictionary<string[], object> searchedResults = new Dictionary<string[], object>();
            foreach (string item in searchItems)
            {
                foreach (KeyValuePair<string[], object> pair in _dictIncomingData)
                {
                    // A segment must equal the search item after lowercasing only the segment, so
                    // search items have to be lowercase to match.
                    if (pair.Key.ToList().Exists(x => !string.IsNullOrEmpty(x) && x.ToLower() == item))
                    {
                        searchedResults[pair.Key] = pair.Value;
                    }
                }
            }
            return searchedResults;
        }

        #endregion

        #region Helper Methods

        private JObject BuildJObjectFromStream(Stream content)
        {
            // A multipart request with uploaded files yields an empty object, so no body values
            // are collected for it.
            var httpFiles = HttpContext.Current.Request.Files;
            if (httpFiles != null && httpFiles.AllKeys.Any())
            {
                return new JObject();
            }

            // The reader leaves the stream open, so the constructor can still rewind it
            // afterwards.
            using (var sr = new StreamReader(content, Encoding.UTF8, false, (int)content.Length, true))
            {
                string strHolder = sr.ReadToEnd();
                using (var reader = new JsonTextReader(new StringReader(strHolder)))
                {
                    var serializer = new JsonSerializer();
                    var deserializedObject = JsonConvert.DeserializeObject(strHolder);
                    // A top-level array is wrapped as the value of a "key" property, so its leaves
                    // get paths such as key[0].name.
                    if (deserializedObject != null && deserializedObject.GetType().Name == "JArray")
                    {
                        var result1 = JsonConvert.DeserializeObject<JArray>(strHolder);
                        var result2 = new Dictionary<string, object> { ["key"] = result1 };
                        var result = JsonConvert.DeserializeObject<JObject>(JsonConvert.SerializeObject(result2));
                        return result;
                    }
                    else
                        return serializer.Deserialize<JObject>(reader);
                }
            }
        }

        #endregion

        #region Requested Query parsing

        public static Dictionary<string[], object> GetUniqueInputParameters(EvaluatePayload payload)
        {
            var results = payload.SearchForItems(RoomServicesHelper.SearchPayloadItems.Keys.ToArray());
            // Entries are grouped by lowercased last segment and value, keeping the last of each
            // group. Null, empty or "null" values are dropped. Each survivor is re-keyed by its
            // last segment alone in a new array, so the same name with two different values yields
            // two entries.
            var uniqueResults = results.
                                GroupBy(pair => new { Key = pair.Key.Last().ToLower() , Value = pair.Value})
                                .Select(group => group.Last()).Where(pair => pair.Value != null && pair.Value.ToString() != "" && pair.Value.ToString().ToLower() != "null")
                                .ToDictionary(pair => new string[] { pair.Key.Last() }, pair => pair.Value);
            return uniqueResults;
        }
        #endregion
    }
}
