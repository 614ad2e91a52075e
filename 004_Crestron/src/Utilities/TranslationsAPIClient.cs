/*
 * Turns one activity-log entry into a readable, localized line of text and stores it in the
 * entry's DisplayedValue. The entry's Property picks the format. Most formats look up a translated
 * label in the supplied mapping and join it with the entry's original, updated or actual values,
 * plus the caller's old-value, new-value and setting-changed labels. Some formats use TargetObject
 * as the lookup key. Others insert fixed English text or the raw value. The same ActivityLog
 * instance is changed and returned. Any exception inside the switch is logged with the entry's ids
 * and correlation id, and the entry comes back without a new DisplayedValue.
 */
using Crestron.Device.Models;
using Crestron.Utilities.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using Crestron.Component.Models;

namespace Crestron.Utilities
{
    /// <summary>
    /// Provides helper method to call Device Services to get translations
    /// </summary>
    public partial class Translations : ITranslationClient
    {
        /// <summary>
        /// Formats a single entry in place and returns that same object. The entry's values are
        /// read before the try block, so a null activity throws to the caller instead of being
        /// logged. oldValueLabel, newValueLabel and settingChanged are inserted into the text as
        /// given.
        /// </summary>
        private ActivityLog InternalTransLateActivityLog(ActivityLog activity, IDictionary<string, TranslationEntry> translateMapping, ILog log, string oldValueLabel, string newValueLabel, string settingChanged)
        {

            // These locals copy the entry's values once for the branches to use. property starts
            // as the raw Property, and some branches later replace it with a translated label just
            // before formatting.
            ActivityLog activityLog = activity;
            object updatedValue = activityLog.UpdatedValue;
            object originalValue = activityLog.OriginalValue;
            string property = activityLog.Property;

            // Shared by the two branches that turn SnapshottedObject into a Device to print its
            // user name and model.
            Crestron.Device.Models.Device device = null;
            try
            {
                // Cases match the exact, case-sensitive Property string. Any Property not listed
                // falls through to the default branch at the end.
                switch (activity.Property)
                {
                    // These show only the translated label for the Property and no values.
                    case "RebootedDevice":
                    case "DeviceUnassociated":
                    case "RetrievedDeviceLogs":
                    case "ExchangeO365Registration":
                    case "ExchangeO365Unregistration":
                        activity.DisplayedValue = translateMapping.TryGetTranslatedPropertyText(activity.Property);
                        break;
                    // Label and UpdatedValue joined by a colon. For example, newRoom with
                    // UpdatedValue Lobby becomes "<translated newRoom>:Lobby".
                    case "LicenseAdded":
                    case "newGroup":
                    case "newRoom":
                    case "subGroup":
                    case "removeGroup":
                    case "removeRoom":
                    case "newDesk":
                    case "subDesk":
                        activity.DisplayedValue = $"{translateMapping.TryGetTranslatedPropertyText(activity.Property)}:{activity.UpdatedValue}";
                        break;

                    // Same colon format, but these show OriginalValue, not UpdatedValue.
                    case "LicenseRemoved":
                    case "LicenseUpdated":
                    case "IpIdDeleted":
                    case "IPIDUpdated":
                    case "IPIDAdded":
                    case "EntryRemoved":
                    case "EntryUpdated":
                    case "EntryAdded":
                        var subject = string.Empty;

                        // Only SNMP OID entries get a device prefix. The snapshot is converted to
                        // a Device through a JToken, so it works whatever object type was stored.
                        // A failed conversion or a null DeviceInfo ends in the catch block.
                        if (activity.TargetObject == "CloudOwnedDeviceSnmpOidEntry")
                        {
                            device = JToken.FromObject(activity.SnapshottedObject).ToObject<Crestron.Device.Models.Device>();
                            subject = "Monitored device " + device.UserDeviceName + " (" + device.DeviceInfo.Model + ") ";
                        }

                        activity.DisplayedValue = subject + $"{translateMapping.TryGetTranslatedPropertyText(activity.Property)}:{activity.OriginalValue}";
                        break;
                    case "deviceVersionScheduleUpdate":
                        // UpdatedValue is split on '-' and only the first two parts are used.
                        // "2.1-Now" shows "2.1 <now>". "2.1-02:00" shows "2.1 <for> 02:00". In
                        // "a-b-c", the part "c" is dropped.
                        var updatedValueDateTime = activity.UpdatedValue.ToString().Split('-');
                        if (updatedValueDateTime.Length > 1)
                        {
                            // string.Compare is case-sensitive here, so only exactly "Now" takes
                            // the now branch. Any other second part, such as "now", is shown after
                            // the "for" label.
                            if (string.Compare(updatedValueDateTime[1], "Now") == 0)
                            {
                                activity.DisplayedValue = $"{translateMapping.TryGetTranslatedPropertyText(activity.Property)}:{oldValueLabel}:{activity.OriginalValue} | {newValueLabel}:{updatedValueDateTime[0]} {translateMapping.TryGetTranslatedPropertyText("now")}";
                            }
                            else
                            {
                                activity.DisplayedValue = $"{translateMapping.TryGetTranslatedPropertyText(activity.Property)}:{oldValueLabel}:{activity.OriginalValue} | {newValueLabel}:{updatedValueDateTime[0]} {translateMapping.TryGetTranslatedPropertyText("for")} {updatedValueDateTime[1]}";
                            }
                        }
                        else
                        {
                            // With no '-' in the value, the whole UpdatedValue is shown as the new
                            // value.
                            activity.DisplayedValue = $"{translateMapping.TryGetTranslatedPropertyText(activity.Property)}:{oldValueLabel}:{activity.OriginalValue} | {newValueLabel}:{activity.UpdatedValue}";
                        }
                        break;
                    // Standard rename or move format: "<label>:<oldLabel>:<original> |
                    // <newLabel>:<updated>".
                    case "deviceVersionUpdate":
                    case "userDeviceName":
                    case "groupName":
                    case "roomName":
                    case "deskName":
                    case "deskCalendarEmail":
                    case "deskDeskType":
                    case "deskFloor":
                    case "deskBuilding":
                    case "MovedDevice":
                        activity.DisplayedValue = $"{translateMapping.TryGetTranslatedPropertyText(activity.Property)}:{oldValueLabel}:{activity.OriginalValue} | {newValueLabel}:{activity.UpdatedValue}";
                        break;
                    // Like the rename format, but ActualValue is put in angle brackets after the
                    // label.
                    case "MovedDeviceToGroup":
                        activity.DisplayedValue = $"{translateMapping.TryGetTranslatedPropertyText(activity.Property)} <{activity.ActualValue}> :{oldValueLabel}:{activity.OriginalValue} | {newValueLabel}:{activity.UpdatedValue}";
                        break;
                    // Builds the lookup key from the value. UpdatedValue Online looks up
                    // "StatusOnline". A null or empty value leaves DisplayedValue unchanged.
                    case "Status":
                        if (!string.IsNullOrEmpty(activity.UpdatedValue?.ToString()))
                        {
                            var statusProperty = string.Format("Status{0}", activity.UpdatedValue);
                            activity.DisplayedValue = translateMapping.TryGetTranslatedPropertyText(statusProperty);
                        }
                        break;
                    // The second label comes from its own key, groupDragnDropNew, not from
                    // newValueLabel.
                    case "groupDragnDrop":
                        {
                            // if you change this phrase, update Web code accordingly
                            activity.DisplayedValue = $"{translateMapping.TryGetTranslatedPropertyText(activity.Property)}: {activity.OriginalValue} | {translateMapping.TryGetTranslatedPropertyText("groupDragnDropNew")}: {activity.UpdatedValue}";
                            break;
                        }
                    // Same layout as the group case, with the second label from roomDragnDropNew.
                    case "roomDragnDrop":
                        {
                            // if you change this phrase, update Web code accordingly
                            activity.DisplayedValue = $"{translateMapping.TryGetTranslatedPropertyText(activity.Property)}: {activity.OriginalValue} | {translateMapping.TryGetTranslatedPropertyText("roomDragnDropNew")}: {activity.UpdatedValue}";
                            break;
                        }
                    // The value sits between the translated "Scheduled" label and the Property
                    // label.
                    case "ScheduledActionCreated":
                    case "ScheduledActionTriggered":
                    case "ScheduledActionDeleted":
                        activity.DisplayedValue = $"{translateMapping.TryGetTranslatedPropertyText("Scheduled")} {activity.UpdatedValue} {translateMapping.TryGetTranslatedPropertyText(activity.Property)}";
                        break;
                    // Raw UpdatedValue with no translation. A null value gives a null
                    // DisplayedValue.
                    case "Device Connection Status":
                    case "DeviceUnclaim":
                        activity.DisplayedValue = activity.UpdatedValue?.ToString();
                        break;
                    // Uses the same layout as the rename cases above.
                    case "convertdevice":
                        activity.DisplayedValue = $"{translateMapping.TryGetTranslatedPropertyText(activity.Property)}:{oldValueLabel}:{activity.OriginalValue} | {newValueLabel}:{activity.UpdatedValue}";
                        break;
                    // ActualValue names the program, project or file, followed by its old and new
                    // values.
                    case "ProgramStatusChanged":
                    case "ProjectStatusChanged":
                    case "FileLoaded":
                    case "FileRemoved":
                        activity.DisplayedValue = $"{translateMapping.TryGetTranslatedPropertyText(activity.Property)}:{activity.ActualValue} | {oldValueLabel}:{activity.OriginalValue} | {newValueLabel}:{activity.UpdatedValue}";
                        break;
                    // ActualValue comes first, then the translated label.
                    case "ProgramRestart":
                        activity.DisplayedValue = $"{activity.ActualValue} {translateMapping.TryGetTranslatedPropertyText(activity.Property)}";
                        break;
                    // Both project cases reuse the FileLoaded and FileRemoved keys. Loaded shows
                    // only the new value, and removed shows only the old one.
                    case "ProjectFileLoaded":
                        activity.DisplayedValue = $"{translateMapping.TryGetTranslatedPropertyText("FileLoaded")}:{activity.ActualValue} | {newValueLabel}:{activity.UpdatedValue}";
                        break;
                    case "ProjectFileRemoved":
                        activity.DisplayedValue = $"{translateMapping.TryGetTranslatedPropertyText("FileRemoved")}:{activity.ActualValue} | {oldValueLabel}:{activity.OriginalValue} ";
                        break;
                    // Shows the translated label and ActualValue.
                    case "DeviceLogDownloaded":
                        activity.DisplayedValue = $"{translateMapping.TryGetTranslatedPropertyText(activity.Property)}:{activity.ActualValue}";
                        break;
                    // Uses the values copied into the locals at the start, which still equal the
                    // entry's values.
                    case "teams-video-address":
                    case "teams-video-port":
                    case "teams-video-username":
                        activity.DisplayedValue = $"{settingChanged}:{translateMapping.TryGetTranslatedPropertyText(activity.Property)} | {oldValueLabel}:{originalValue} | {newValueLabel}:{updatedValue}";
                        break;
                    case "teams-video-password":
                        // Only the setting name is shown; the values are not displayed.
                        activity.DisplayedValue = $"{settingChanged}:{translateMapping.TryGetTranslatedPropertyText(activity.Property)}";
                        break;
                    // Same pattern as Status, with keys such as "RemoteControl" followed by the
                    // value.
                    case "RemoteControl":
                        if (!string.IsNullOrEmpty(activity.UpdatedValue?.ToString()))
                        {
                            var remoteControlProperty = string.Format("RemoteControl{0}", activity.UpdatedValue);
                            activity.DisplayedValue = translateMapping.TryGetTranslatedPropertyText(remoteControlProperty);
                        }
                        break;
                    // A nested switch on the lowercased TargetObject. The text is fixed English
                    // except in the userdevicename branch. A null TargetObject throws here and is
                    // handled by the catch block.
                    case "AncillaryDeviceAction":
                        {
                            var msg = new System.Text.StringBuilder("Programmed ");
                            switch (activity.TargetObject.ToLowerInvariant())
                            {
                                case "claimed":
                                    msg.Append($"device {activity.UpdatedValue} is Claimed");
                                    break;
                                case "unclaimed":
                                    msg.Append($"device {activity.UpdatedValue} is Unclaimed");
                                    break;
                                case "deleted":
                                    msg.Append($"device {activity.UpdatedValue} is Deleted");
                                    break;
                                // The translation lookup uses TargetObject with its original
                                // casing, not the lowercased form that was matched.
                                case "userdevicename"://display name
                                    msg.Append($"{translateMapping.TryGetTranslatedPropertyText(activity.TargetObject)}: {oldValueLabel}: {activity.OriginalValue} | {newValueLabel}: {activity.UpdatedValue}");
                                    break;
                                // An unknown TargetObject is logged as an error, and
                                // DisplayedValue becomes just "Programmed ".
                                default:
                                    log.Write($"Error: Unsupported property, Target Object: {activity.Property}, {activity.TargetObject}", "", "", "", "", "", "", "", "", "", "", null, Log.Severity.Error);
                                    break;
                            }
                            activity.DisplayedValue = msg.ToString();
                            break;
                        }
                    // Added and deleted show only the value. Every other TargetObject is reported
                    // as an update with old and new values.
                    case "CloudOwnedDeviceAction":
                        {
                            var msg = new System.Text.StringBuilder("Monitored device ");
                            switch (activity.TargetObject.ToLowerInvariant())
                            {
                                case "added":
                                    msg.Append($"{activity.UpdatedValue} is Added");
                                    break;
                                case "deleted":
                                    msg.Append($"{activity.UpdatedValue} is Deleted");
                                    break;
                                default:
                                    // The device name and model prefix is added only when a
                                    // snapshot exists. Otherwise the text goes straight to the
                                    // TargetObject.
                                    if (activity.SnapshottedObject != null)
                                    {
                                        device = JToken.FromObject(activity.SnapshottedObject).ToObject<Crestron.Device.Models.Device>();
                                        msg.Append(device.UserDeviceName + " (" + device.DeviceInfo.Model + ") ");
                                    }

                                    msg.Append($"{activity.TargetObject} Updated. {oldValueLabel}: {activity.OriginalValue} | {newValueLabel}: {activity.UpdatedValue}");
                                    break;
                            }
                            activity.DisplayedValue = msg.ToString();
                            break;
                        }
                    // Group-level entries get the plural wording, and all others get the singular.
                    // These texts are not translated.
                    case "PowerOn":
                        activity.DisplayedValue = activity.LogType == ActivityLog.ActivityLogType.Group ? "Devices Power On Initialted" : "Device Power On Initiated";
                        break;
                    case "PowerOff":
                        activity.DisplayedValue = activity.LogType == ActivityLog.ActivityLogType.Group ? "Devices Power Off Initialted" : "Device Power Off Initiated";
                        break;
                    // The mapping entry gives the label and translates each value option. When a
                    // value has no option text, the raw value is used. If the key is missing,
                    // DisplayedValue is unchanged.
                    case "Mercury-ScheduleType-Source":
                        if (translateMapping.TryGetValue(activity.Property, out var map))
                        {
                            var newValue = map.TryGetTranslatedPropertyOptionText(activity.Property, updatedValue) ?? updatedValue;
                            var oldValue = map.TryGetTranslatedPropertyOptionText(activity.Property, originalValue) ?? originalValue;
                            property = map.label;
                            activity.DisplayedValue = $"{settingChanged}:{property} | {oldValueLabel}:{oldValue} | {newValueLabel}:{newValue}";
                        }
                        break;
                    // ActualValue, the translated label and UpdatedValue, separated by " : ".
                    case "DoNotCopyIpTable":
                        activity.DisplayedValue = $"{activity.ActualValue} : {translateMapping.TryGetTranslatedPropertyText(activity.Property)} : {activity.UpdatedValue}";
                        break;
                    // The same option-translation pattern, with the key written out.
                    case "enabletime-synchronization":
                        if (translateMapping.TryGetValue("enabletime-synchronization", out var enabletime))
                        {
                            var newValue = enabletime.TryGetTranslatedPropertyOptionText("enabletime-synchronization", updatedValue) ?? updatedValue;
                            var oldValue = enabletime.TryGetTranslatedPropertyOptionText("enabletime-synchronization", originalValue) ?? originalValue;

                            property = enabletime.label;
                            activity.DisplayedValue = $"{settingChanged}:{property} | {oldValueLabel}:{oldValue} | {newValueLabel}:{newValue}";
                        }
                        break;
                    // The -1 and -3 variants share the base key usbToEthernet-dhcp for both the
                    // label and the option texts.
                    case "usbToEthernet-dhcp-1":
                    case "usbToEthernet-dhcp-3":
                        if (translateMapping.TryGetValue("usbToEthernet-dhcp", out var usbToEthernet))
                        {
                            var newValue = usbToEthernet.TryGetTranslatedPropertyOptionText("usbToEthernet-dhcp", updatedValue) ?? updatedValue;
                            var oldValue = usbToEthernet.TryGetTranslatedPropertyOptionText("usbToEthernet-dhcp", originalValue) ?? originalValue;

                            property = usbToEthernet.label;
                            activity.DisplayedValue = $"{settingChanged}:{property} | {oldValueLabel}:{oldValue} | {newValueLabel}:{newValue}";
                        }
                        break;
                    // Both suffixes look up the label under the base key, and the values are shown
                    // untranslated.
                    case "usbToEthernet-ip-address-1":
                    case "usbToEthernet-ip-address-3":
                        activity.DisplayedValue = $"{settingChanged}:{translateMapping.TryGetTranslatedPropertyText("usbToEthernet-ip-address")} | {oldValueLabel}:{originalValue} | {newValueLabel}:{updatedValue}";
                        break;
                    case "usbToEthernet-subnet-mask-1":
                    case "usbToEthernet-subnet-mask-3":
                        activity.DisplayedValue = $"{settingChanged}:{translateMapping.TryGetTranslatedPropertyText("usbToEthernet-subnet-mask")} | {oldValueLabel}:{originalValue} | {newValueLabel}:{updatedValue}";
                        break;
                    case "usbToEthernet-def-router-1":
                    case "usbToEthernet-def-router-3":
                        activity.DisplayedValue = $"{settingChanged}:{translateMapping.TryGetTranslatedPropertyText("usbToEthernet-def-router")} | {oldValueLabel}:{originalValue} | {newValueLabel}:{updatedValue}";
                        break;
                    // These look up TargetObject, not Property, and show no values.
                    case "AutomaticDisplayPowerTest":
                        activity.DisplayedValue = translateMapping.TryGetTranslatedPropertyText(activity.TargetObject);
                        break;
                    case "AutoSaveEdid":
                        activity.DisplayedValue = translateMapping.TryGetTranslatedPropertyText(activity.TargetObject);
                        break;
                    case "PowerControllerOnOff":
                        activity.DisplayedValue = translateMapping.TryGetTranslatedPropertyText(activity.TargetObject);
                        break;
                    // Shows the translated label and the original value.
                    case "EdidAdded":
                    case "EdidDeleted":
                        activity.DisplayedValue = $"{translateMapping.TryGetTranslatedPropertyText(activity.Property)}: {originalValue}";
                        break;
                    // Raw UpdatedValue, untranslated, for both Property names.
                    case "RoomLicenses":
                    case "DispalyUpdatedValue":
                        activity.DisplayedValue = activity.UpdatedValue?.ToString();
                        break;
                    // These stream and audio cases also translate TargetObject only.
                    case "output-analogaudiovol":
                        activity.DisplayedValue = translateMapping.TryGetTranslatedPropertyText(activity.TargetObject);
                        break;
                    case "stream-naxtr-mode":
                        activity.DisplayedValue = translateMapping.TryGetTranslatedPropertyText(activity.TargetObject);
                        break;
                    case "stream-naxtr-sessionNameRequested":
                        activity.DisplayedValue = translateMapping.TryGetTranslatedPropertyText(activity.TargetObject);
                        break;
                    case "stream-naxtr-networkAddressRequested":
                        activity.DisplayedValue = translateMapping.TryGetTranslatedPropertyText(activity.TargetObject);
                        break;
                    case "stream-naxtr-port":
                        activity.DisplayedValue = translateMapping.TryGetTranslatedPropertyText(activity.TargetObject);
                        break;
                    case "stream-naxreceiver-networkAddressRequested":
                        activity.DisplayedValue = translateMapping.TryGetTranslatedPropertyText(activity.TargetObject);
                        break;
                    case "stream-naxreceiver-port":
                        activity.DisplayedValue = translateMapping.TryGetTranslatedPropertyText(activity.TargetObject);
                        break;
                    // First tries a mapping entry keyed by TargetObject. The break inside that
                    // block leaves the whole switch, so the fallback below runs only when
                    // TargetObject is empty or has no entry.
                    default:
                        if (!string.IsNullOrEmpty(activity.TargetObject))
                        {
                            if (translateMapping.TryGetValue(activity.TargetObject, out var targetMapping))
                            {
                                var newValue = targetMapping.TryGetTranslatedPropertyOptionText(activity.TargetObject, updatedValue) ?? updatedValue;
                                var oldValue = targetMapping.TryGetTranslatedPropertyOptionText(activity.TargetObject, originalValue) ?? originalValue;

                                property = targetMapping.label;
                                activity.DisplayedValue = $"{settingChanged}:{property} | {oldValueLabel}:{oldValue} | {newValueLabel}:{newValue}";
                                break;
                            }
                        }

                        // property is still the raw Property here. It is replaced only if a
                        // non-empty translation exists. For example, an untranslated "hostname"
                        // shows "<settingChanged>:hostname | <old>:a | <new>:b".
                        var translatedProperty = translateMapping.TryGetTranslatedPropertyText(activity.Property);
                        if (!string.IsNullOrEmpty(translatedProperty))
                        {
                            property = translatedProperty;
                        }
                        activity.DisplayedValue = $"{settingChanged}:{property} | {oldValueLabel}:{originalValue} | {newValueLabel}:{updatedValue}";
                        break;
                }

                return activity;
            }

            catch (Exception ex)
            {
                // The message holds "500", a newline, "err.Data:", another newline, and then both
                // ids of the entry. The correlation id is passed as the last log argument.
                var errMsg = new StringBuilder(string.Format("Internationalization library encountered {0}{1}err.Data:{1}", "500", "\n"));

                errMsg.AppendFormat("ObjectId={0}, and id={1} ", activity.ObjectId, activity.id);
                log.WriteException(ex, errMsg.ToString(), "", "", "", "", "", "", "", "", "", activity.CorrelationId.ToString());
                // The caller gets the entry back instead of the exception. DisplayedValue is
                // always assigned in one step after its text is built, so a failure leaves the
                // value it had before this call.
                return activity;
            }
        }
    }
}
