/*
 * Builds a readable DisplayedValue for each activity log entry, picking a text layout by the
 * entry's Property and filling it with labels from DoTheLookup and the entry's original, updated
 * and actual values. The translation entries passed in are stored in the instance field
 * dictTranslationEntriesDic, which the default branch searches by TargetObject. The list is
 * changed in place and returned. A failure on one entry is logged with that entry's ids and
 * correlation id and the loop continues; any other failure is logged and rethrown.
 */
using Crestron.Component.Models;
using Crestron.Device.Models;
using System;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Text;
using System.Collections.Generic;
namespace Crestron.Utilities
{
	public partial class Translations : ITranslationClient
	{
		[Obsolete("PrepareActivityLogDisplayText is deprecated, please use TranslateActivityLogs/TranslateActivityLog instead.")]
		public List<ActivityLog> PrepareActivityLogDisplayText(List<ActivityLog> activityLogs, dynamic dictTranslationEntries, ILog Log)
		{
			try
			{
				// When the entries are null, or empty (checked next), the logs come back untouched
				// with no DisplayedValue set.
				if (dictTranslationEntries != null)
				{
					// This is instance state, so each call replaces whatever dictionary an earlier
					// call on the same instance left here.
					this.dictTranslationEntriesDic = dictTranslationEntries;
					if (dictTranslationEntriesDic.Count > 0)
					{
						// The three shared labels are looked up once, before the loop, and reused
						// for every entry.
						string oldvaluelabel;
						oldvaluelabel = DoTheLookup("oldvaluelabel");
						string newvaluelabel = DoTheLookup("newvaluelabel");
						string changedlabel = DoTheLookup("SettingChanged");
						foreach (var activityLog in activityLogs)
						{
							// These dynamic copies feed the default and teams branches, so the
							// option comparison in the default branch is resolved at runtime
							// against each option's value.
							dynamic updatedValue = activityLog.UpdatedValue;
							dynamic orginalValue = activityLog.OriginalValue;
							string tokenCurrent = activityLog.Property;
							// The per-entry try lets one bad entry be logged and skipped without
							// stopping the rest; that entry keeps whatever DisplayedValue it
							// already had.
							try
							{
								switch (activityLog.Property)
								{
									case "RebootedDevice":
									case "DeviceUnassociated":
									case "RetrievedDeviceLogs":
									case "ExchangeO365Registration":
									case "ExchangeO365Unregistration":
										activityLog.DisplayedValue = DoTheLookup(activityLog.Property);
										break;
									case "LicenseAdded":
									case "newGroup":
									case "subGroup":
									case "removeGroup":
									case "newDesk":
									case "subDesk":
										// For example, "newGroup" with UpdatedValue "Lobby"
										// becomes the translated "newGroup" text, then ":Lobby".
										activityLog.DisplayedValue = DoTheLookup(activityLog.Property) + ":" + activityLog.UpdatedValue;
										break;
									case "LicenseRemoved":
									case "LicenseUpdated":
									case "IpIdDeleted":
									case "IPIDUpdated":
									case "IPIDAdded":
									case "EntryRemoved":
									case "EntryUpdated":
									case "EntryAdded":
										// The prefix stays empty unless the target is an SNMP OID
										// entry. A null TargetObject throws on Equals and ends in
										// the per-entry catch.
										string prefix = string.Empty;
										if (activityLog.TargetObject.Equals("CloudOwnedDeviceSnmpOidEntry"))
										{
											// The snapshot is turned into a Device through a
											// JToken round trip so that its user name and model
											// can be read.
											Crestron.Device.Models.Device device = JToken.FromObject(activityLog.SnapshottedObject).ToObject<Crestron.Device.Models.Device>();
											prefix = "Monitored device " + device.UserDeviceName + " (" + device.DeviceInfo.Model + ") ";
										}
										
										// These removal, update and add cases show OriginalValue,
										// not UpdatedValue.
										activityLog.DisplayedValue = prefix + DoTheLookup(activityLog.Property) + ":" + activityLog.OriginalValue;
										break;
									case "deviceVersionScheduleUpdate":
										// The value is split on every hyphen and only the first
										// two parts are used. "2.5-Now" shows "2.5" plus the
										// translated "now". "2.5-3 days" shows "2.5", the
										// translated "for", then "3 days". A value with no hyphen
										// is shown whole.
										string[] updatedValueArr = activityLog.UpdatedValue.ToString().Split('-');
										if (updatedValueArr.Length > 1)
										{
											// String.Compare here is case-sensitive, so "now" in
											// lower case takes the "for" branch.
											if (String.Compare(updatedValueArr[1], "Now") == 0)
											{
												activityLog.DisplayedValue = DoTheLookup(activityLog.Property) + ":" + oldvaluelabel + ":" + activityLog.OriginalValue + " | " + newvaluelabel + ":" + updatedValueArr[0] + " " + DoTheLookup("now");
											}
											else
											{
												activityLog.DisplayedValue = DoTheLookup(activityLog.Property) + ":" + oldvaluelabel + ":" + activityLog.OriginalValue + " | " + newvaluelabel + ":" + updatedValueArr[0] + " " + DoTheLookup("for") + " " + updatedValueArr[1];
											}
										}
										else
										{
											activityLog.DisplayedValue = DoTheLookup(activityLog.Property) + ":" + oldvaluelabel + ":" + activityLog.OriginalValue + " | " + newvaluelabel + ":" + activityLog.UpdatedValue;
										}
										break;
									case "deviceVersionUpdate":
									case "userDeviceName":
									case "groupName":
									case "deskName":
									case "deskCalendarEmail":
									case "deskDeskType":
									case "deskFloor":
									case "deskBuilding":
									case "MovedDevice":
										// Each of these cases shares the layout "label:old
										// label:original | new label:updated".
										activityLog.DisplayedValue = String.Format("{0}:{1}:{2} | {3}:{4}", DoTheLookup(activityLog.Property), oldvaluelabel, activityLog.OriginalValue, newvaluelabel, activityLog.UpdatedValue);
										break;                                    
                                    case "MovedDeviceToGroup":
										// ActualValue is placed in angle brackets between the
										// translated label and the old/new pair.
										activityLog.DisplayedValue = String.Format("{0} <{1}> :{2}:{3} | {4}:{5}", DoTheLookup(activityLog.Property), activityLog.ActualValue, oldvaluelabel, activityLog.OriginalValue, newvaluelabel, activityLog.UpdatedValue);
										break;
									case "Status":
										// A null or empty UpdatedValue leaves DisplayedValue
										// unset. Otherwise the value is appended to "Status" to
										// form the key; for example, "Online" gives
										// "StatusOnline".
										if (!string.IsNullOrEmpty(activityLog.UpdatedValue?.ToString()))
										{
											var key = string.Format("Status{0}", activityLog.UpdatedValue);
											activityLog.DisplayedValue = DoTheLookup(key);											
										}
										break;
									case "groupDragnDrop":
										// The second label comes from its own key,
										// groupDragnDropNew, rather than the shared new-value
										// label.
										activityLog.DisplayedValue = String.Format("{0}: {1} | {2}: {3}", DoTheLookup(activityLog.Property), activityLog.OriginalValue, DoTheLookup("groupDragnDropNew"), activityLog.UpdatedValue);
										break;
									case "ScheduledActionCreated":
										// For example, an UpdatedValue of "Reboot" yields the
										// translated "Scheduled", then "Reboot", then the
										// translated action text.
										activityLog.DisplayedValue = String.Format("{0} {1} {2}", DoTheLookup("Scheduled"), activityLog.UpdatedValue, DoTheLookup("ScheduledActionCreated"));
										break;
									case "ScheduledActionTriggered":
										activityLog.DisplayedValue = String.Format("{0} {1} {2}", DoTheLookup("Scheduled"), activityLog.UpdatedValue, DoTheLookup("ScheduledActionTriggered"));
										break;
									case "ScheduledActionDeleted":
										activityLog.DisplayedValue = String.Format("{0} {1} {2}", DoTheLookup("Scheduled"), activityLog.UpdatedValue, DoTheLookup("ScheduledActionDeleted"));
										break;
									case "Device Connection Status":
									case "DeviceUnclaim":
										// The raw updated value is shown without translation. A
										// null value leaves DisplayedValue null.
										activityLog.DisplayedValue = activityLog.UpdatedValue?.ToString();
										break;
									case "convertdevice":
										activityLog.DisplayedValue = string.Format("{0}:{1}:{2} | {3}:{4}",DoTheLookup(activityLog.Property), oldvaluelabel, activityLog.OriginalValue, newvaluelabel, activityLog.UpdatedValue);
										break;
									case "ProgramStatusChanged":
									case "ProjectStatusChanged":
									case "FileLoaded":
									case "FileRemoved":
										// The {5} placeholder puts ActualValue right after the
										// translated label, ahead of the old/new pair.
										activityLog.DisplayedValue = string.Format("{0}:{5} | {1}:{2} | {3}:{4}", DoTheLookup(activityLog.Property), oldvaluelabel, activityLog.OriginalValue, newvaluelabel, activityLog.UpdatedValue, activityLog.ActualValue);
										break;

									case "ProjectFileLoaded":
										// This reuses the "FileLoaded" key and shows only the new
										// value. The removal case below shows only the old value.
										activityLog.DisplayedValue = string.Format("{0}:{3} | {1}:{2}", DoTheLookup("FileLoaded"), newvaluelabel, activityLog.UpdatedValue, activityLog.ActualValue);
										break;
									case "ProjectFileRemoved":
										activityLog.DisplayedValue = string.Format("{0}:{3} | {1}:{2} ", DoTheLookup("FileRemoved"), oldvaluelabel, activityLog.OriginalValue, activityLog.ActualValue);
										break;
									case "DeviceLogDownloaded":
										activityLog.DisplayedValue = string.Format("{0} {1}", activityLog.ActualValue, DoTheLookup(activityLog.Property));
										break;
									case "DoNotCopyIpTable":
										// Only the new value is shown, under the shared
										// "SettingChanged" label.
										activityLog.DisplayedValue = string.Format("{0}:{1} | {2}:{3} ", changedlabel, DoTheLookup("DoNotCopyIpTable"), newvaluelabel, activityLog.UpdatedValue);
										break;
									case "teams-video-address":
									case "teams-video-port":
									case "teams-video-username":
										activityLog.DisplayedValue = String.Format("{0}:{1} | {2}:{3} | {4}:{5}",changedlabel, DoTheLookup(activityLog.Property), oldvaluelabel, orginalValue, newvaluelabel, updatedValue);
										break;
									case "teams-video-password":
										// Only the setting name is shown; the values are not displayed.
										activityLog.DisplayedValue = String.Format("{0}:{1}", changedlabel, DoTheLookup(activityLog.Property));
										break;
									case "RemoteControl":
										if (!string.IsNullOrEmpty(activityLog.UpdatedValue?.ToString()))
										{
											// The key is built the same way as for Status; an
											// empty value leaves DisplayedValue unset.
											var remoteControlKey = string.Format("RemoteControl{0}", activityLog.UpdatedValue);
											activityLog.DisplayedValue = DoTheLookup(remoteControlKey);
										}
										break;
									case "AncillaryDeviceAction":
										// This text is fixed English and does not go through any
										// lookup.
										activityLog.DisplayedValue = string.Format("Programmed device : {0} is {1}", activityLog.UpdatedValue, activityLog.TargetObject);
										break;
									case "CloudOwnedDeviceAction":
										Crestron.Device.Models.Device deviceM = JToken.FromObject(activityLog.SnapshottedObject).ToObject<Crestron.Device.Models.Device>();
										// Property and TargetObject appear here raw and
										// untranslated, alongside the device name and model taken
										// from the snapshot.
										activityLog.DisplayedValue = string.Format("Monitored device {0} ({1}) {2} updated {3}: {4} {5} {6} {7}", deviceM.UserDeviceName, deviceM.DeviceInfo.Model, activityLog.Property, activityLog.TargetObject, oldvaluelabel, activityLog.OriginalValue, newvaluelabel, activityLog.UpdatedValue);
										break;
									default:
										// The default branch first tries the TargetObject as a key
										// in the stored dictionary, so that raw values can be
										// replaced by the option labels of that entry.
										if (!String.IsNullOrEmpty(activityLog.TargetObject))
										{
											TranslationEntry r;
											if (dictTranslationEntriesDic.TryGetValue(activityLog.TargetObject, out r))
											{
												// FirstOrDefault yields null when no option matches,
												// and the raw value is then shown instead of a
												// label.
												var updatedValueFinal = r.options.Where(x => x.value == updatedValue).Select(x => x.label).FirstOrDefault();
												var orginalValueFinal = r.options.Where(x => x.value == orginalValue).Select(x => x.label).FirstOrDefault();
												var prefix1 = r.label;
												
												activityLog.DisplayedValue = String.Format("{0}:{1} | {2}:{3} | {4}:{5}", changedlabel, prefix1, oldvaluelabel, (orginalValueFinal != null ? orginalValueFinal : orginalValue), newvaluelabel, (updatedValueFinal != null ? updatedValueFinal : updatedValue));												
												// This break leaves the switch directly, so the
												// generic fallback below runs only when TargetObject
												// is empty or not found.
												break;
											}
										}
										// The fallback shows the translated Property when the
										// lookup returns non-empty text, and the raw Property name
										// otherwise.
										string translatedText= DoTheLookup(activityLog.Property); 
										if (!String.IsNullOrEmpty(translatedText))
										{
											tokenCurrent = translatedText;
										}

										activityLog.DisplayedValue = String.Format("{0}:{1} | {2}:{3} | {4}:{5}", changedlabel, tokenCurrent, oldvaluelabel, orginalValue, newvaluelabel, updatedValue);
										break;
								}


							}
							catch (Exception ex)
							{
                                // The logged text carries the entry's ObjectId and id, and the
                                // call passes its CorrelationId, so the failing entry can be
                                // found.
                                StringBuilder exceptionData = new StringBuilder(string.Format("Internationalization library encountered 500\nerr.Data:\n"));
                                exceptionData.AppendFormat("ObjectId={0}, and id={1} ", activityLog.ObjectId, activityLog.id);
                                Log.WriteException(ex, exceptionData.ToString(),  "", "", "", "", "", "", "", "", "", activityLog.CorrelationId.ToString());
							}
						}
					}
				}

				// The same list instance is returned, with its entries changed in place.
				return activityLogs;
			}
			catch (Exception Ex)
			{
				Log.WriteException(Ex);
				// A bare throw rethrows the exception with its original stack trace after it has
				// been logged.
				throw;
			}
		}
		
	}
}
