/*
 * Clears settings in a pending device update according to per-model rules. GetNullableSettings
 * loads the rules for one model id from the document store. SanitizeNullableSettings serializes
 * the update to a JObject. For each operation in its action, it finds rules whose target matches,
 * compares the rule's dependent path with its expected value, and on a match replaces each listed
 * setting with JSON null. The device object is untouched; the edited JObject is returned. On an
 * exception the error is logged and deviceState is returned as it stood, or null if serialization
 * failed.
 */
using Crestron.Component.Models;
using Crestron.Device.Models;
using ComponentModel = Crestron.Component.Models;
using Crestron.Utilities;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities
{
    using Device = Crestron.Device.Models.Device;

    public class NullableSettingsSanitization
    {
        public static JObject SanitizeNullableSettings(List<NullableTargetObjects> nullableTargetObjects, Device outstandingUpdates, ILog log)
        {
            JObject deviceState = null;
            IEnumerable<NullableTargetObjectProperties> nullableTargetObjectProperties;
            try
            {
                // All operations read and edit this one token tree. Operations sharing a target
                // run the same rules again, but find those settings already null.
                deviceState = JObject.FromObject(outstandingUpdates);
                foreach (DeviceOperation operation in outstandingUpdates.Action.Operations)
                {
                    if (nullableTargetObjects != null)
                    {
                        nullableTargetObjectProperties = nullableTargetObjects.Where(a => a.TargetObject.Equals(operation.TargetObject)).SelectMany(a => a.NullableTargetObjectProperties);

                        if (nullableTargetObjectProperties != null && nullableTargetObjectProperties.Count() > 0)
                        {
                            foreach (var p in nullableTargetObjectProperties)
                            {
                                var dependentProperty = p.DependentProperty;
                                var dependentValue = p.DependentValue;

                                // For a JSON null token, the text is empty, so it also stops at
                                // the check below.
                                string dependentPropertyValue = (deviceState.SelectToken(dependentProperty) != null) ? deviceState.SelectToken(dependentProperty).ToString() : null;
                                if (!String.IsNullOrEmpty(dependentPropertyValue))
                                {
                                    // Both arguments are strings, so the match is exact and
                                    // case-sensitive. A boolean true reads as "True", so a rule
                                    // must hold "True".
                                    bool dependentValueMatch = CompareValues(dependentPropertyValue, p.DependentValue);

                                    if (deviceState.SelectToken(dependentProperty) != null &&
                                        deviceState.SelectToken(dependentProperty).Type != JTokenType.Null &&
                                        dependentValueMatch)
                                    {
                                        var nullableProperties = p.NullableSettings;
                                        foreach (var property in nullableProperties)
                                        {
                                            // Paths that are absent or already null are passed
                                            // over, so a rule may list settings this update does
                                            // not carry.
                                            if (deviceState.SelectToken(property) != null &&
                                                deviceState.SelectToken(property).Type != JTokenType.Null)
                                            {
                                                // Replace with null puts a JSON null token in the
                                                // old one's place, keeping the key in the document.
                                                deviceState.SelectToken(property).Replace(null);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return deviceState;
            }
            catch (Exception ex)
            {
                log.WriteException(ex, clientId: outstandingUpdates.cid);
            }
            return deviceState;
        }

        private static bool CompareValues<T0, T1>(T0 value0, T1 value1)
        {
            // Callers only pass a non-empty first value, so this never runs on a null receiver.
            return value0.Equals(value1);

        }

        public static NullableSettings GetNullableSettings(IDocDB docDB, string deviceModel, ILog log)
        {
            NullableSettings nullableSettings = null;
            try
            {
                // If the query throws, this empty object, with a null list, is what gets returned.
                // When no document matches, FirstOrDefault returns null instead.
                nullableSettings = new NullableSettings();
                // Backslashes are doubled before quotes are escaped, so the backslash added for a
                // quote is not doubled again. For example, a'b becomes a\'b. A null model becomes
                // an empty id.
                string escapedDeviceModel = (deviceModel ?? String.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                nullableSettings = docDB.Get<NullableSettings>
                    ("DeviceModelTypes", String.Format("select c.NullableSettings.NullableTargetObjects from c where c.id='{0}'", escapedDeviceModel)).ToList().FirstOrDefault();
                return nullableSettings;
            }
            catch(Exception ex)
            {
                log.WriteException(ex);
            }
            return nullableSettings;
        }
    }
}
