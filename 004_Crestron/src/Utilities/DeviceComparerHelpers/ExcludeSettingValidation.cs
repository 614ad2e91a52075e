/*
 * Decides whether a device update, whose merge operations target certain top-level objects,
 * carries values only under configured excluded setting names. HasExcludeSettingsOnly splits a
 * comma-separated list of dotted paths, keeps those whose first segment matches an operation's
 * TargetObject, and collects their last segments as names to ignore. It then copies each matched
 * top-level object, strips bookkeeping fields, and hands it to HasOnlyExcludeSettings, which walks
 * it with DiffField looking for any non-null leaf outside those names.
 */
using microservice_configManagerLib;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Crestron.Utilities.DeviceComparerHelpers
{
    using Crestron.Device.Models;

    public class ExcludeSettingValidation
    {
        /// <summary>
        /// Has Exclude Settings Only
        /// </summary>
        public static bool HasExcludeSettingsOnly(JObject deviceJObject, ILog log, IConfigManager config, string excludeSettings)
        {
            // Stays false when the list is empty, when no operation matches, when every matched
            // path is missing or null in the JSON, or when any step throws. Otherwise it holds the
            // result for the last entry checked.
            bool hasExcludeSettingsOnly = false;
            try
            {
                string targetObject = "";
                List<string> tempList = new List<string>();
                List<string> directExcludeOperations = new List<string>();
                List<string> targetObjectList = new List<string>();
                if (string.IsNullOrEmpty(excludeSettings))
                {
                    return hasExcludeSettingsOnly;
                }
                string[] array = excludeSettings.Split(',');
                List<string> ignoreExcludeFields = new List<string> { "Version", "cid", "PropertyType", "_etag" };
                var deviceState = deviceJObject.ToObject<Device>();
                if (deviceState.Action != null && deviceState.Action.Operations.Any())
                {
                    foreach (string method in array)
                    {
                        // The prefix before the first dot is the top-level object. An entry with
                        // no dot makes Substring throw, and the catch below turns that into a
                        // false result.
                        targetObject = method.Substring(0, method.IndexOf('.'));
                        targetObjectList.Add(targetObject);
                    }
                }
                if (deviceState.Action != null && deviceState.Action.Operations.Any())
                {
                    foreach (var excludedtargetObject in targetObjectList.Distinct())
                    {
                        IEnumerable<string> lstExcludeListName = array.Where(x => x.Substring(0, x.IndexOf('.')) == excludedtargetObject);
                        foreach (var excludeSetting in lstExcludeListName)
                        {
                            // Matching against operation targets ignores case, so
                            // "App.Config.Password" is kept when an operation targets "app".
                            if (deviceState.Action.Operations.Exists(x => !string.IsNullOrEmpty(x.TargetObject) && x.TargetObject.ToLower() == excludedtargetObject.ToLower()))
                            {
                                tempList.Add(excludeSetting);
                                // Only the leaf name is kept, so "App.Config.Password" contributes
                                // "Password". That name is later ignored at any depth of the
                                // object, not only at its full path.
                                directExcludeOperations.Add(excludeSetting.Substring(excludeSetting.LastIndexOf('.') + 1));
                                directExcludeOperations = directExcludeOperations.Distinct().ToList();
                            }
                        }
                    }
                }
                if (tempList.Any())
                {
                    foreach (string excludeSetting in tempList)
                    {
                        targetObject = excludeSetting.Substring(0, excludeSetting.IndexOf('.'));
                        // SelectToken reads the entry as a JSON path. An entry whose setting is
                        // absent or null does not decide the result and is skipped.
                        if (deviceJObject.SelectToken(excludeSetting) == null || deviceJObject.SelectToken(excludeSetting).Type == JTokenType.Null)
                        {
                            continue;
                        }
                        // Reparsing the serialized token gives a separate JObject, so removing the
                        // bookkeeping fields does not alter deviceJObject.
                        JObject b = JObject.Parse(deviceJObject.SelectToken(targetObject).ToString());
                        foreach (string field in ignoreExcludeFields)
                        {
                            b.Remove(field);
                        }
                        if (b != null && b.Type != JTokenType.Null)
                        {
                            // For example, with names ["Password"] an App object of
                            // {"Config":{"Password":"x"}} gives true, while adding "Name":"tv"
                            // gives false and stops the loop.
                            hasExcludeSettingsOnly = HasOnlyExcludeSettings(b, directExcludeOperations, log);
                            if (!hasExcludeSettingsOnly)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Write(
                    "Error while validating Exclude Settings",
                    Log.Severity.Error);
                log.WriteException(ex);
            }

            return hasExcludeSettingsOnly;
        }

        /// <summary>
        ///  Has Only Exclude Settings
        /// </summary>
        public static bool HasOnlyExcludeSettings(JObject source, List<string> excludeSettingNames, ILog log)
        {
            // A property whose name matches an exclude name, ignoring case, is skipped along with
            // its whole subtree. Any other property must pass DiffField, and the first failure
            // ends the scan.
            bool isValid = true;
            if (source == null || source.Type == JTokenType.Null)
            {
                return true;
            }

            foreach (var item in source)
            {
                JToken value;
                if (!source.TryGetValue(item.Key, out value))
                {
                    continue;
                }

                if (!excludeSettingNames.Exists(x => x.ToLower() == item.Key.ToLower()))
                {
                    isValid = DiffField(item.Value, excludeSettingNames, log);
                }
                if (!isValid)
                {
                    break;
                }
            }

            return isValid;
        }

        /// <summary>
        /// Objects and arrays pass only if everything inside them passes, so empty ones pass, and
        /// nulls pass. Any other value, even an empty string or false, is logged at Trace level and
        /// fails.
        /// </summary>
        private static bool DiffField(JToken target, List<string> passwordFieldNames, ILog log)
        {
            if (target.Type == JTokenType.Object)
            {
                JObject source = target as JObject;
                if (!HasOnlyExcludeSettings(source, passwordFieldNames, log))
                {
                    return false;
                }
            }
            else if (target.Type == JTokenType.Array)
            {
                JArray array = target as JArray;
                int count = array.Count;
                for (int i = 0; i < count; i++)
                {
                    bool diffResult = DiffField(array[i], passwordFieldNames, log);
                    if (!diffResult)
                    {
                        return false;
                    }
                }
            }
            else if (target.Type != JTokenType.Null && target != null)
            {
                log.Write(
                    $"Property: {target.Path} has value: {target}",
                    Log.Severity.Trace);
                return false;
            }

            return true;
        }
    }
}
