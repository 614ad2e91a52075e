/*
 * Combines two objects of the same type by turning both into JSON trees, changing the original's
 * tree with the update's tree, and converting the result back to T. Merge either works on the
 * whole document or on one property found by the TargetObject JSON path, and the operation picks
 * replace or merge. Union works on one path only and merges arrays as a set union. Both log a
 * failure instead of throwing it: Merge then returns default(T), and Union returns the original
 * object.
 */
using static Crestron.Component.Models.DeviceOperation;
using Crestron.Utilities.DeviceDBOperations.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
namespace Crestron.Utilities
{
    /// <summary>
    /// This class provides methods to help with JSON document merging operations
    /// </summary>
    public static class DocumentMerge
    {
        /// <summary>
        /// Generic document merger
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="originalObject"></param>
        /// <param name="updatedObject"></param>
        /// <param name="TargetObject"></param>
        /// <param name="operation"></param>
        /// <param name="Log"></param>
        /// <param name="removePasswords"></param>
        /// <returns></returns>
        public static T Merge<T>(T originalObject, T updatedObject, string TargetObject, OperationEnum? operation, ILog Log, bool removePasswords = false)
        {
            // Stays default(T), which is null for reference types, when any step in the try block
            // throws, and is returned that way.
            T result = default(T);

            try
            {
                // Note special merge settings objects for different merge types
                var fullObjectMergeSettings = new JsonMergeSettings
                {
                    MergeNullValueHandling = MergeNullValueHandling.Ignore,
                    MergeArrayHandling = MergeArrayHandling.Merge
                };

                // Differs from the settings above only in MergeNullValueHandling.Merge, which lets
                // a null in the update overwrite a value instead of being skipped. Only
                // OperationEnum.NA uses it.
                var partialObjectMergeSettings = new JsonMergeSettings
                {
                    MergeNullValueHandling = MergeNullValueHandling.Merge,
                    MergeArrayHandling = MergeArrayHandling.Merge
                };

                // NullValueHandling.Ignore leaves null properties out of the tree, so SelectToken
                // returns null for a null property just as it does for a missing one.
                JObject jOriginalObject = JObject.Parse(JsonConvert.SerializeObject(originalObject, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                }));

                JObject jUpdatedObject = JObject.Parse(JsonConvert.SerializeObject(updatedObject, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                }));

                // An empty TargetObject makes the whole document the target.
                if (string.IsNullOrEmpty(TargetObject))
                {
                    // A null operation, or a value with no case here, leaves the original
                    // unchanged.
                    switch (operation)
                    {
                        case OperationEnum.SetFull:
                            Log.Write("Performing full object replace.", Crestron.Utilities.Log.Severity.Trace);
                            // Reserializes updatedObject with default settings, so its null
                            // properties are kept and all of the original's content is discarded.
                            jOriginalObject = JObject.Parse(JsonConvert.SerializeObject(updatedObject));
                            break;
                        case OperationEnum.SetPartial:
                            Log.Write("Performing full object merge.", Crestron.Utilities.Log.Severity.Trace);
                            // MergeArrayHandling.Merge matches array items by index: original
                            // [{a:1},{a:2}] merged with [{b:5}] gives [{a:1,b:5},{a:2}].
                            jOriginalObject.Merge(jUpdatedObject, fullObjectMergeSettings);
                            break;
                        case OperationEnum.NA:
                            Log.Write("Performing full object merge.", Crestron.Utilities.Log.Severity.Trace);
                            jOriginalObject.Merge(jUpdatedObject, partialObjectMergeSettings);
                            break;
                    }
                }
                else if (jUpdatedObject.SelectToken(TargetObject) == null)
                {
                    // The path is absent or null in the update, so the original comes back
                    // unchanged apart from its round trip through JSON.
                    Log.Write("TargetObject is " + TargetObject + ". Nothing to merge - bypassing null object in document merge", Crestron.Utilities.Log.Severity.Warning);
                }
                else
                {
                    switch (operation)
                    {
                        case OperationEnum.SetFull:
                            // SelectToken reads TargetObject as a JSON path, but the Add below
                            // uses it as a literal top-level property name, so the added value
                            // sits under a key spelled exactly like TargetObject.
                            if (jOriginalObject.SelectToken(TargetObject) != null)
                            {
                                // replace an existing targeted property
                                jOriginalObject.SelectToken(TargetObject).Replace(jUpdatedObject.SelectToken(TargetObject));
                            }
                            else
                            {
                                // a targeted property does not exist - add it
                                jOriginalObject.Add(TargetObject, jUpdatedObject.SelectToken(TargetObject));
                            }
                            break;
                        case OperationEnum.SetPartial:
                            // The update's value is merged into an existing object or array at the
                            // path; otherwise it is inserted.
                            JToken token = jOriginalObject.SelectToken(TargetObject);

                            if (token != null && token.Type != JTokenType.Null)
                            {

                                // Any token that is not an array is cast to JObject. A string or
                                // number at the path therefore throws InvalidCastException, the
                                // catch logs it, and Merge returns default(T).
                                if (token.Type == JTokenType.Array)
                                    ((JArray)jOriginalObject.SelectToken(TargetObject)).Merge(jUpdatedObject.SelectToken(TargetObject), fullObjectMergeSettings);
                                else
                                    ((JObject)jOriginalObject.SelectToken(TargetObject)).Merge(jUpdatedObject.SelectToken(TargetObject), fullObjectMergeSettings);

                            }
                            else if (token != null && token.Type == JTokenType.Null)
                            {
                                // A JSON null cannot be merged into, so the property of that name
                                // is removed and re-added with the update's value.
                                jOriginalObject.Remove(TargetObject);
                                jOriginalObject.Add(TargetObject, jUpdatedObject.SelectToken(TargetObject));
                            }
                            else
                            {
                                jOriginalObject.Add(TargetObject, jUpdatedObject.SelectToken(TargetObject));
                            }
                            break;
                        // Only SetFull and SetPartial apply to a targeted path. NA and null are
                        // logged as errors, and the original passes through unchanged.
                        default:
                            Log.Write(string.Format("Invalid operation encountered: {0}", operation.ToString()), Crestron.Utilities.Log.Severity.Error);
                            break;
                    }

                }

                // Builds a new T even when nothing was merged.
                result = jOriginalObject.ToObject<T>();

            }
            catch (Exception unknownException)
            {
                // The failure is not rethrown; result keeps default(T).
                Log.WriteException(unknownException);
            }

            // Runs outside the try block, so it also applies to a default(T) result after a
            // failure.
            if (removePasswords)
                result = result.MaskPassword(Log);

            return result;
        }

        /// <summary>
        /// Generic document unioner
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="originalObject"></param>
        /// <param name="updatedObject"></param>
        /// <param name="TargetObject"></param>
       /// <param name="Log"></param>
        /// <returns></returns>
        public static T Union<T>(T originalObject, T updatedObject, string TargetObject, ILog Log)
        {
            // Unlike Merge, there is no whole-document branch: TargetObject is always evaluated as
            // a path.
            try
            {
                // Union Merge Settings
                var unionObjectMergeSettings = new JsonMergeSettings
                {
                    MergeNullValueHandling = MergeNullValueHandling.Ignore,
                    MergeArrayHandling = MergeArrayHandling.Union
                };
                // Convert Objects to JToken
                JObject jOriginalObject = JObject.Parse(JsonConvert.SerializeObject(originalObject, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                }));

                JObject jUpdatedObject = JObject.Parse(JsonConvert.SerializeObject(updatedObject, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                }));

                // A missing or null path in the update leaves the original unchanged.
                if (jUpdatedObject.SelectToken(TargetObject) == null)
                {
                    Log.Write("TargetObject is " + TargetObject + ". Nothing to merge - bypassing null object in document merge", Crestron.Utilities.Log.Severity.Warning);
                }
                else
                {
                    // Check to see if TargetObject is contained in the original object
                    JToken token = jOriginalObject.SelectToken(TargetObject);
                    // MergeArrayHandling.Union appends only the items not already present: [1,2]
                    // with [2,3] gives [1,2,3]. Objects merge property by property, and nulls in
                    // the update are skipped.
                    if (token != null)
                    {
                        // If Jtoken is an array merge two array JToken together
                        if (token.Type == JTokenType.Array)
                        {
                            ((JArray)jOriginalObject.SelectToken(TargetObject)).Merge(jUpdatedObject.SelectToken(TargetObject), unionObjectMergeSettings);
                        }
                        else // Otherwise merge two JObject JTokens together
                        {
                            ((JObject)jOriginalObject.SelectToken(TargetObject)).Merge(jUpdatedObject.SelectToken(TargetObject), unionObjectMergeSettings);
                        }
                    }
                    else // If the current json does not have the target object. Add the updated json to the orginal json.
                    {
                        // Adds the value under a top-level property named exactly TargetObject.
                        jOriginalObject.Add(TargetObject, jUpdatedObject.SelectToken(TargetObject));
                    }
                }

                return jOriginalObject.ToObject<T>();
            }
            catch (Exception unknownException)
            {
                Log.WriteException(unknownException);
                // Hands back the caller's own instance, not a copy, on any failure, including the
                // JObject cast of a string or number token.
                return originalObject;
            }
        }
    }
}
