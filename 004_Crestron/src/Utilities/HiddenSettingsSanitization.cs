/*
 * Blanks settings that should stay hidden in a device's pending updates, using rules stored per
 * device model. GetHiddenSettings fetches a model's rules from the DeviceModelTypes collection.
 * SanitizeHiddenSettings applies the rules for each operation's target object: when the dependent
 * property's text exactly matches the rule's value, every listed setting path is set to null in a
 * JSON copy of the updates. Both methods log exceptions instead of rethrowing them.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Crestron.Utilities
{
    using Crestron.Device.Models;

    public class HiddenSettingsSanitization
    {
        public static JObject SanitizeHiddenSettings(List<HiddenTargetObjects> hiddenTargetObjects, Device outstandingUpdates, Device originalDevice,ILog log)
        {
            JObject deviceState = null;
            JObject orginalDeviceState = null;
            try
            {
                deviceState = JObject.FromObject(outstandingUpdates);
                orginalDeviceState= JObject.FromObject(originalDevice);
                // Rules are gathered per operation, so a target object named by several operations
                // has its rules run again, which changes nothing because nulled tokens are
                // skipped.
                foreach (var operation in outstandingUpdates.Action.Operations)
                {
                    if (hiddenTargetObjects != null)
                    {
                        // SelectMany flattens the rule lists of every entry with a matching target
                        // name.
                        var objectProperties = hiddenTargetObjects.Where(a => a.TargetObject.Equals(operation.TargetObject)).SelectMany(a => a.HiddenTargetObjectProperties);

                        if (objectProperties != null && objectProperties.Count() > 0)
                        {
                            foreach (var p in objectProperties)
                            {
                                var dependentProperty = p.DependentProperty;
                                var dependentValue = p.DependentValue;
                                // A value in the pending updates wins over the original device's
                                // value, so a change being sent decides what is hidden.
                                var dependentObjectState = deviceState.SelectToken(dependentProperty) != null ? deviceState.SelectToken(dependentProperty).ToString() : orginalDeviceState.SelectToken(dependentProperty).ToString();
                                if (!string.IsNullOrEmpty(dependentObjectState))
                                {
                                    var result = CompareValues(dependentObjectState, p.DependentValue);
                                    if (result)
                                    {
                                        var jsonPropertyValues = p.HideSettings;
                                        foreach (var jsonPropertyValue in jsonPropertyValues)
                                        {
                                            // Paths absent from the updates or already null are
                                            // skipped.
                                            if (deviceState.SelectToken(jsonPropertyValue) != null && deviceState.SelectToken(jsonPropertyValue).Type != JTokenType.Null)
                                            {
                                                deviceState.SelectToken(jsonPropertyValue).Replace(null);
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
                log.WriteException(ex,"","","","", outstandingUpdates.cid,"","","","","","", null, Log.Severity.Exception, MessageDirection.NA, "SanitizeHiddenSettings");
            }
            // After an exception this returns the copy with whatever rules ran before it, or null
            // if building the copy itself failed.
            return deviceState;
        }

        private static bool CompareValues<T01, T02>(T01 value01, T02 value02)
        {
            return value01.Equals(value02);
        }

        public static HiddenSettings GetHiddenSettings(IDocDB docDB, string deviceModel,ILog log)
        {
            HiddenSettings hiddenSettings = null;
            try
            {
                hiddenSettings = new HiddenSettings();
                // Backslashes are doubled before quotes are escaped, so the backslashes added for
                // quotes are not doubled again; A'B becomes A\'B inside the quoted id.
                var escapedDeviceModel = deviceModel?.Replace("\\", "\\\\").Replace("'", "\\'");
                // FirstOrDefault gives null when no document has that id.
                hiddenSettings = docDB.Get<HiddenSettings>("DeviceModelTypes", "select c.HiddenSettings.HiddenTargetObjects from c where c.id='" + escapedDeviceModel + "'").ToList()?.FirstOrDefault();
                return hiddenSettings;
            }
            catch (Exception ex)
            {
                log.WriteException(ex, "", "", "", "","", "","","", "", "","", null, Log.Severity.Exception, MessageDirection.NA, "GetHiddenSettings");
            }
            return hiddenSettings;
        }
    }
}
