
/*
 * Merges request data from query values, route data and a JSON body into one lookup keyed by path
 * segments, and lets callers find entries whose path contains a given name. The constructor parses
 * the body and flattens every leaf value to its dotted path split into an array. It then combines
 * the three sources in order: query, then route, then body. Because keys are arrays, dictionary
 * lookups compare by reference, so matching is done by scanning segments rather than by key.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;

namespace Crestron.Utilities.CustomAuthorization.Helpers
    {
    public class EvaluatePayload : IEvaluatePayload
        {
        /// <summary>
        /// Filled only by the constructor; each key is a path split on dots, such as ["user",
        /// "name"] for a body value at user.name.
        /// </summary>
        public Dictionary<string [], object> _dictIncomingData = new Dictionary<string [], object>();

        public EvaluatePayload ( IDictionary<string [], object> queryValues, IDictionary<string [], object> routeData, Stream content, string valuesPropertyName )
            {
            var dctHeaderQueryValues = new Dictionary<string [], object> ();
            var dctRouteData = new Dictionary<string [], object> ();
            var dctPayLoadValues = new Dictionary<string [], object> ();

            // A missing or empty body contributes no entries.
            if ( content != null && content.Length > 0 )
                {
                var jObj = this.BuildJObjectFromStream ( content );
                // Rewinds after reading so later readers of the same stream start at the beginning
                // of the body.
                if ( content.CanSeek )
                    {
                    content.Seek ( 0, SeekOrigin.Begin );
                    }

                if ( jObj != null )
                    {
                    // Only leaf values are kept; a body {"a":{"b":1},"c":[2]} yields keys
                    // ["a","b"] and ["c[0]"] with values "1" and "2".
                    dctPayLoadValues = jObj.Descendants ().Where ( j => j is JValue ).Aggregate ( new Dictionary<string [], object> (), ( props, jtoken ) =>
                        {
                            props.Add ( jtoken.Path.Split ( '.' ), jtoken.ToString () );
                            return props;
                        } );
                    }
                }

            // On equal keys, query wins over route, and route over body. Array keys compare by
            // their segments.
            _dictIncomingData = queryValues.Concat ( from kvp in routeData where !queryValues.Keys.Any ( k => k.SequenceEqual ( kvp.Key ) ) select kvp ).ToDictionary ( x => x.Key, x => x.Value );
            _dictIncomingData = _dictIncomingData.Concat ( from kvp in dctPayLoadValues where !_dictIncomingData.Keys.Any ( k => k.SequenceEqual ( kvp.Key ) ) select kvp ).ToDictionary ( x => x.Key, x => x.Value );
            }

        // In case of route has id, add id to query parameters to consider as valid request.
        public static void ParseIdParameters ( Dictionary<string [], object> inputParameters, string valuesPropertyName )
            {
            // Collected separately so inputParameters is not modified while it is being
            // enumerated.
            var dictConstructedData = new Dictionary<string [], object> ();
            foreach ( var item in inputParameters )
                {
                // Only the last path segment is checked, case-sensitively, so ["route","id"]
                // matches but ["route","Id"] does not.
                if ( item.Key.Last ().Equals ( "id" ) && !string.IsNullOrEmpty ( valuesPropertyName ) )
                    {
                    var parameters = valuesPropertyName.Split ( '.' );
                    // Each match adds a key built from valuesPropertyName, e.g. "data.id" becomes
                    // ["data","id"]; each split creates a new array, so several matches add
                    // several entries rather than colliding.
                    dictConstructedData.Add ( parameters, item.Value );
                    }
                }

            // If entry count is greater than 0, then only add parameters in inputParameters.
            if ( dictConstructedData.Any () )
                {
                foreach ( var item in dictConstructedData )
                    inputParameters.Add ( item.Key, item.Value );
                }
            }

        /// <summary>
        /// True when at least one value was gathered from any of the three sources.
        /// </summary>
        public bool IsValid ()
            {
            return _dictIncomingData.Keys.Count () > 0 || _dictIncomingData.Keys.Count () > 0;
            }

        /// <summary>
        /// Returns entries from the merged data whose path contains any search term as a whole
        /// segment.
        /// </summary>
        public IDictionary<string [], object> SearchForItems ( string [] searchItems )
            {
            var dictFilteredData = new Dictionary<string [], object> ();
            foreach ( var item in searchItems )
                {
                foreach ( var kvp in this._dictIncomingData )
                    {
                    // Segments are lowercased but search terms are not, so a term must already be
                    // lower case to match; a segment such as "items[0]" does not match "items".
                    if ( kvp.Key.ToList ().Exists ( key => !string.IsNullOrEmpty ( key ) && key.ToLower () == item ) )
                        {
                        // An entry matched by several terms is stored once, since the same key
                        // array is reused.
                        dictFilteredData [ kvp.Key ] = kvp.Value;
                        }
                    }
                }

            return dictFilteredData;
            }

        /// <summary>
        /// Parses the body as a JSON object; a top-level array is wrapped so it can still be
        /// flattened.
        /// </summary>
        private JObject BuildJObjectFromStream ( Stream content )
            {
            // Relies on HttpContext.Current being available; when the request carries uploaded
            // files, the body is not parsed and an empty object is returned.
            var files = HttpContext.Current.Request.Files;
            if ( files != null && files.AllKeys.Any () )
                {
                return new JObject ();
                }

            // leaveOpen keeps the request stream usable after the reader is disposed, which the
            // constructor's rewind depends on.
            using ( var sr = new StreamReader ( content, Encoding.UTF8, false, (int)content.Length, leaveOpen: true ) )
                {
                var strRequestData = sr.ReadToEnd ();
                using ( JsonReader reader = new JsonTextReader ( new StringReader ( strRequestData ) ) )
                    {
                    // Try to validate incoming data.
                    var serializer = new JsonSerializer ();
                    var refSerialized = JsonConvert.DeserializeObject ( strRequestData );
                    // A body like [{"id":5}] becomes {"key":[{"id":5}]}, so its value gets the key
                    // ["key[0]","id"].
                    if ( refSerialized != null && refSerialized.GetType ().Name == "JArray" )
                        {
                        var arr = JsonConvert.DeserializeObject<JArray> ( strRequestData );
                        var dir = new Dictionary<string, object> ();
                        dir [ "key" ] = arr;
                        var json = JsonConvert.SerializeObject ( dir );
                        var newJobj = JsonConvert.DeserializeObject<JObject> ( json );
                        return newJobj;
                        }
                    else
                        {
                        // Other JSON, normally an object, is read from a separate reader over the
                        // same text.
                        return serializer.Deserialize<JObject> ( reader );
                        }
                    }
                }
            }
        }
    }
