/*
 * Merges an incoming device's meeting-room settings into the cached device held in m_HDevice and
 * publishes each changed value through the HydrogenDeviceSerial event as a numeric identifier
 * paired with a string value. Processing only starts once m_mainWindow reports that teams agent
 * details are present. For each setting the incoming value is logged, compared with the cached
 * value, stored, and then raised. A shared flag records whether any event was raised. After the
 * try/catch, a set flag marks the settings for saving and requests a delayed reboot, so one call
 * yields at most one reboot request.
 */
using Crestron.Device.Models;
using Crestron.Net.Utils;

namespace Crestron.UtsSlaveMgr
{
	internal partial class SlaveHydrogen : SlaveServerBase
	{
		/// <summary>
		/// A null value in changeDevice means that setting was not sent, so a partial update leaves
		/// the other cached settings untouched. A setting therefore cannot be cleared back to null
		/// through this method.
		/// </summary>
		protected void MtrCurrentStateChange(Crestron.Device.Models.Device changeDevice)
		{
			// Becomes true only when at least one HydrogenDeviceSerial event was actually raised.
			// Updating the cache alone does not set it. It is declared outside the try so that a
			// value set before an exception still drives the save and reboot step at the end.
			bool flag = false;
			try
			{
				// Early exit before any comparison. Because it returns from inside the try, it
				// also skips the flag check and the closing "Finish processing" trace. Changes
				// received while this gate is closed are dropped and are not applied later.
				if (!m_mainWindow.m_HaveteamsAgentDetails)
				{
					DbgTrace.TraceAlways("[MtrCurrentStateChange] Device doesn't have the teams details . So don't process change request.");
					return;
				}
				// If either level is null the method does nothing beyond the final trace, and flag
				// stays false. A null changeDevice throws here, and the catch below logs it.
				if (changeDevice.MtrCurrentState != null && changeDevice.MtrCurrentState.Settings != null)
				{
					// Nullable bool settings all follow the same pattern. A missing value is
					// ignored. A cached value that is missing is always filled in and published. A
					// cached value that is present is only replaced and published when it differs.
					if (changeDevice.MtrCurrentState.Settings.AutoScreenShare.HasValue)
					{
						// The received value is traced before the comparison, so it is logged even
						// when it matches the cache and nothing is sent. The cast is valid only
						// because HasValue was just checked.
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: AutoScreenShare = " + ((bool)changeDevice.MtrCurrentState.Settings.AutoScreenShare).ToString().ToLower());
						// The code requires m_HDevice.MtrCurrentState.Settings to be non-null.
						// Otherwise a NullReferenceException is raised here and caught below, and
						// every setting after this point is skipped for this call.
						if (m_HDevice.MtrCurrentState.Settings.AutoScreenShare.HasValue)
						{
							// Lifted comparison on bool?. For example, cached true against
							// received false is unequal, so the new value is stored and raised.
							// Cached true against received true raises nothing.
							if (m_HDevice.MtrCurrentState.Settings.AutoScreenShare != changeDevice.MtrCurrentState.Settings.AutoScreenShare)
							{
                                // The cache is written before the event is raised, so a handler
                                // that reads m_HDevice sees the new value. The event argument is
                                // also taken from the cache after this assignment.
                                m_HDevice.MtrCurrentState.Settings.AutoScreenShare = changeDevice.MtrCurrentState.Settings.AutoScreenShare;
								// With no subscribers, the cache is still updated but flag stays
								// false. A change made while nobody listens will not trigger the
								// save and reboot, and it will not be re-raised later because the
								// cache already matches.
								if (this.HydrogenDeviceSerial != null)
								{
									// The bool is sent as lowercase text, "true" or "false",
									// because bool.ToString() yields "True" or "False" and ToLower
									// normalises it.
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33034, ((bool)m_HDevice.MtrCurrentState.Settings.AutoScreenShare).ToString().ToLower()));
									flag = true;
								}
							}
						}
						else
						{
                            // The cache had no value, so any received value counts as a change,
                            // including false. It is published without comparison.
                            m_HDevice.MtrCurrentState.Settings.AutoScreenShare = changeDevice.MtrCurrentState.Settings.AutoScreenShare;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33034, ((bool)m_HDevice.MtrCurrentState.Settings.AutoScreenShare).ToString().ToLower()));
								flag = true;
							}
						}
					}
					// Same stored-then-raised pattern as above, using identifier 33035.
					if (changeDevice.MtrCurrentState.Settings.HideMeetingNames.HasValue)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: HideMeetingNames = " + ((bool)changeDevice.MtrCurrentState.Settings.HideMeetingNames).ToString().ToLower());
						if (m_HDevice.MtrCurrentState.Settings.HideMeetingNames.HasValue)
						{
							if (m_HDevice.MtrCurrentState.Settings.HideMeetingNames != changeDevice.MtrCurrentState.Settings.HideMeetingNames)
							{
                                m_HDevice.MtrCurrentState.Settings.HideMeetingNames = changeDevice.MtrCurrentState.Settings.HideMeetingNames;
								if (this.HydrogenDeviceSerial != null)
								{
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33035, ((bool)m_HDevice.MtrCurrentState.Settings.HideMeetingNames).ToString().ToLower()));
									flag = true;
								}
							}
						}
						else
						{
                            m_HDevice.MtrCurrentState.Settings.HideMeetingNames = changeDevice.MtrCurrentState.Settings.HideMeetingNames;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33035, ((bool)m_HDevice.MtrCurrentState.Settings.HideMeetingNames).ToString().ToLower()));
								flag = true;
							}
						}
					}
					// Same pattern, using identifier 33051.
					if (changeDevice.MtrCurrentState.Settings.IsTeamsDefaultClient.HasValue)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: IsTeamsDefaultClient = " + ((bool)changeDevice.MtrCurrentState.Settings.IsTeamsDefaultClient).ToString().ToLower());
						if (m_HDevice.MtrCurrentState.Settings.IsTeamsDefaultClient.HasValue)
						{
							if (m_HDevice.MtrCurrentState.Settings.IsTeamsDefaultClient != changeDevice.MtrCurrentState.Settings.IsTeamsDefaultClient)
							{
                                m_HDevice.MtrCurrentState.Settings.IsTeamsDefaultClient = changeDevice.MtrCurrentState.Settings.IsTeamsDefaultClient;
								if (this.HydrogenDeviceSerial != null)
								{
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33051, ((bool)m_HDevice.MtrCurrentState.Settings.IsTeamsDefaultClient).ToString().ToLower()));
									flag = true;
								}
							}
						}
						else
						{
                            m_HDevice.MtrCurrentState.Settings.IsTeamsDefaultClient = changeDevice.MtrCurrentState.Settings.IsTeamsDefaultClient;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33051, ((bool)m_HDevice.MtrCurrentState.Settings.IsTeamsDefaultClient).ToString().ToLower()));
								flag = true;
							}
						}
					}
					// Same pattern, using identifier 33052.
					if (changeDevice.MtrCurrentState.Settings.BluetoothAdvertisementEnabled.HasValue)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: BluetoothAdvertisementEnabled = " + ((bool)changeDevice.MtrCurrentState.Settings.BluetoothAdvertisementEnabled).ToString().ToLower());
						if (m_HDevice.MtrCurrentState.Settings.BluetoothAdvertisementEnabled.HasValue)
						{
							if (m_HDevice.MtrCurrentState.Settings.BluetoothAdvertisementEnabled != changeDevice.MtrCurrentState.Settings.BluetoothAdvertisementEnabled)
							{
                                m_HDevice.MtrCurrentState.Settings.BluetoothAdvertisementEnabled = changeDevice.MtrCurrentState.Settings.BluetoothAdvertisementEnabled;
								if (this.HydrogenDeviceSerial != null)
								{
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33052, ((bool)m_HDevice.MtrCurrentState.Settings.BluetoothAdvertisementEnabled).ToString().ToLower()));
									flag = true;
								}
							}
						}
						else
						{
                            m_HDevice.MtrCurrentState.Settings.BluetoothAdvertisementEnabled = changeDevice.MtrCurrentState.Settings.BluetoothAdvertisementEnabled;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33052, ((bool)m_HDevice.MtrCurrentState.Settings.BluetoothAdvertisementEnabled).ToString().ToLower()));
								flag = true;
							}
						}
					}
					// Same pattern, using identifier 33054.
					if (changeDevice.MtrCurrentState.Settings.TeamsMeetingsEnabled.HasValue)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: TeamsMeetingsEnabled = " + ((bool)changeDevice.MtrCurrentState.Settings.TeamsMeetingsEnabled).ToString().ToLower());
						if (m_HDevice.MtrCurrentState.Settings.TeamsMeetingsEnabled.HasValue)
						{
							if (m_HDevice.MtrCurrentState.Settings.TeamsMeetingsEnabled != changeDevice.MtrCurrentState.Settings.TeamsMeetingsEnabled)
							{
                                m_HDevice.MtrCurrentState.Settings.TeamsMeetingsEnabled = changeDevice.MtrCurrentState.Settings.TeamsMeetingsEnabled;
								if (this.HydrogenDeviceSerial != null)
								{
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33054, ((bool)m_HDevice.MtrCurrentState.Settings.TeamsMeetingsEnabled).ToString().ToLower()));
									flag = true;
								}
							}
						}
						else
						{
                            m_HDevice.MtrCurrentState.Settings.TeamsMeetingsEnabled = changeDevice.MtrCurrentState.Settings.TeamsMeetingsEnabled;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33054, ((bool)m_HDevice.MtrCurrentState.Settings.TeamsMeetingsEnabled).ToString().ToLower()));
								flag = true;
							}
						}
					}
					// Same pattern, using identifier 33055.
					if (changeDevice.MtrCurrentState.Settings.WebexMeetingsEnabled.HasValue)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: WebexMeetingsEnabled = " + ((bool)changeDevice.MtrCurrentState.Settings.WebexMeetingsEnabled).ToString().ToLower());
						if (m_HDevice.MtrCurrentState.Settings.WebexMeetingsEnabled.HasValue)
						{
							if (m_HDevice.MtrCurrentState.Settings.WebexMeetingsEnabled != changeDevice.MtrCurrentState.Settings.WebexMeetingsEnabled)
							{
                                m_HDevice.MtrCurrentState.Settings.WebexMeetingsEnabled = changeDevice.MtrCurrentState.Settings.WebexMeetingsEnabled;
								if (this.HydrogenDeviceSerial != null)
								{
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33055, ((bool)m_HDevice.MtrCurrentState.Settings.WebexMeetingsEnabled).ToString().ToLower()));
									flag = true;
								}
							}
						}
						else
						{
                            m_HDevice.MtrCurrentState.Settings.WebexMeetingsEnabled = changeDevice.MtrCurrentState.Settings.WebexMeetingsEnabled;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33055, ((bool)m_HDevice.MtrCurrentState.Settings.WebexMeetingsEnabled).ToString().ToLower()));
								flag = true;
							}
						}
					}
					// Same pattern, using identifier 33056.
					if (changeDevice.MtrCurrentState.Settings.UseThirdPartyMeetingGuestInfo.HasValue)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: UseThirdPartyMeetingGuestInfo = " + ((bool)changeDevice.MtrCurrentState.Settings.UseThirdPartyMeetingGuestInfo).ToString().ToLower());
						if (m_HDevice.MtrCurrentState.Settings.UseThirdPartyMeetingGuestInfo.HasValue)
						{
							if (m_HDevice.MtrCurrentState.Settings.UseThirdPartyMeetingGuestInfo != changeDevice.MtrCurrentState.Settings.UseThirdPartyMeetingGuestInfo)
							{
                                m_HDevice.MtrCurrentState.Settings.UseThirdPartyMeetingGuestInfo = changeDevice.MtrCurrentState.Settings.UseThirdPartyMeetingGuestInfo;
								if (this.HydrogenDeviceSerial != null)
								{
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33056, ((bool)m_HDevice.MtrCurrentState.Settings.UseThirdPartyMeetingGuestInfo).ToString().ToLower()));
									flag = true;
								}
							}
						}
						else
						{
                            m_HDevice.MtrCurrentState.Settings.UseThirdPartyMeetingGuestInfo = changeDevice.MtrCurrentState.Settings.UseThirdPartyMeetingGuestInfo;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33056, ((bool)m_HDevice.MtrCurrentState.Settings.UseThirdPartyMeetingGuestInfo).ToString().ToLower()));
								flag = true;
							}
						}
					}
					// String settings use null to mean "not sent". Comparison uses string value
					// equality, which is case-sensitive and ordinal, so "Dark" and "dark" count as
					// different and trigger a publish. A non-null empty string is treated as a
					// real value.
					if (changeDevice.MtrCurrentState.Settings.Theme != null)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: Theme = " + changeDevice.MtrCurrentState.Settings.Theme);
						// With no cached theme, any received theme is taken and published without
						// comparison.
						if (m_HDevice.MtrCurrentState.Settings.Theme == null)
						{
                            m_HDevice.MtrCurrentState.Settings.Theme = changeDevice.MtrCurrentState.Settings.Theme;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33042, m_HDevice.MtrCurrentState.Settings.Theme));
								flag = true;
							}
						}
						else if (m_HDevice.MtrCurrentState.Settings.Theme != changeDevice.MtrCurrentState.Settings.Theme)
						{
                            // Reached only when both values are non-null and differ. The string is
                            // passed through unchanged, unlike the bool settings, which are
                            // lowercased.
                            m_HDevice.MtrCurrentState.Settings.Theme = changeDevice.MtrCurrentState.Settings.Theme;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33042, m_HDevice.MtrCurrentState.Settings.Theme));
								flag = true;
							}
						}
					}
					// Same string pattern, using identifier 33057. The received name is written to
					// the trace on every call where it is present, changed or not.
					if (changeDevice.MtrCurrentState.Settings.ThirdPartyMeetingGuestName != null)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: ThirdPartyMeetingGuestName = " + changeDevice.MtrCurrentState.Settings.ThirdPartyMeetingGuestName);
						if (m_HDevice.MtrCurrentState.Settings.ThirdPartyMeetingGuestName == null)
						{
                            m_HDevice.MtrCurrentState.Settings.ThirdPartyMeetingGuestName = changeDevice.MtrCurrentState.Settings.ThirdPartyMeetingGuestName;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33057, m_HDevice.MtrCurrentState.Settings.ThirdPartyMeetingGuestName));
								flag = true;
							}
						}
						else if (m_HDevice.MtrCurrentState.Settings.ThirdPartyMeetingGuestName != changeDevice.MtrCurrentState.Settings.ThirdPartyMeetingGuestName)
						{
                            m_HDevice.MtrCurrentState.Settings.ThirdPartyMeetingGuestName = changeDevice.MtrCurrentState.Settings.ThirdPartyMeetingGuestName;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33057, m_HDevice.MtrCurrentState.Settings.ThirdPartyMeetingGuestName));
								flag = true;
							}
						}
					}
					// Same string pattern, using identifier 33058. The value is traced as
					// received, before the comparison.
					if (changeDevice.MtrCurrentState.Settings.ThirdPartyMeetingEmail != null)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: ThirdPartyMeetingEmail = " + changeDevice.MtrCurrentState.Settings.ThirdPartyMeetingEmail);
						if (m_HDevice.MtrCurrentState.Settings.ThirdPartyMeetingEmail == null)
						{
                            m_HDevice.MtrCurrentState.Settings.ThirdPartyMeetingEmail = changeDevice.MtrCurrentState.Settings.ThirdPartyMeetingEmail;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33058, m_HDevice.MtrCurrentState.Settings.ThirdPartyMeetingEmail));
								flag = true;
							}
						}
						else if (m_HDevice.MtrCurrentState.Settings.ThirdPartyMeetingEmail != changeDevice.MtrCurrentState.Settings.ThirdPartyMeetingEmail)
						{
                            m_HDevice.MtrCurrentState.Settings.ThirdPartyMeetingEmail = changeDevice.MtrCurrentState.Settings.ThirdPartyMeetingEmail;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33058, m_HDevice.MtrCurrentState.Settings.ThirdPartyMeetingEmail));
								flag = true;
							}
						}
					}
					// The only integer setting. The count is cached as received, but what is
					// published is a derived true or false, not the number itself.
					if (changeDevice.MtrCurrentState.Settings.NoOfFrontOfRoomDisplays.HasValue)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: NoOfFrontOfRoomDisplays = " + ((int)changeDevice.MtrCurrentState.Settings.NoOfFrontOfRoomDisplays).ToString());
						// Same first-value-always-published rule as the bool settings. A first
						// received count of 1 is stored and publishes "false".
						if (m_HDevice.MtrCurrentState.Settings.NoOfFrontOfRoomDisplays.HasValue)
						{
							// Comparison is on the count, not on the derived flag. For example,
							// changing from 2 to 3 displays stores 3 and publishes "true" again
							// even though the published value is unchanged.
							if (m_HDevice.MtrCurrentState.Settings.NoOfFrontOfRoomDisplays != changeDevice.MtrCurrentState.Settings.NoOfFrontOfRoomDisplays)
							{
                                m_HDevice.MtrCurrentState.Settings.NoOfFrontOfRoomDisplays = changeDevice.MtrCurrentState.Settings.NoOfFrontOfRoomDisplays;
								if (this.HydrogenDeviceSerial != null)
								{
									// Derived value: "true" when more than one display is
									// reported, "false" otherwise. Received 2 gives "true".
									// Received 1, 0 or a negative number gives "false".
									if (m_HDevice.MtrCurrentState.Settings.NoOfFrontOfRoomDisplays > 1)
									{
										this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33036, "true"));
									}
									else
									{
										this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33036, "false"));
									}
									// Set after either branch, so a change that publishes "false"
									// still counts toward the save and reboot.
									flag = true;
								}
							}
						}
						else
						{
                            // The cache was empty, so the received count is stored
                            // unconditionally, and the same more-than-one rule below picks the
                            // published text.
                            m_HDevice.MtrCurrentState.Settings.NoOfFrontOfRoomDisplays = changeDevice.MtrCurrentState.Settings.NoOfFrontOfRoomDisplays;
							if (this.HydrogenDeviceSerial != null)
							{
								// Identical threshold to the branch above. Keep both in step if
								// the rule changes.
								if (m_HDevice.MtrCurrentState.Settings.NoOfFrontOfRoomDisplays > 1)
								{
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33036, "true"));
								}
								else
								{
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33036, "false"));
								}
								flag = true;
							}
						}
					}
					// Bool pattern, using identifier 33059.
					if (changeDevice.MtrCurrentState.Settings.DuplicateIngestDefault.HasValue)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: DuplicateIngestDefault = " + ((bool)changeDevice.MtrCurrentState.Settings.DuplicateIngestDefault).ToString().ToLower());
						if (m_HDevice.MtrCurrentState.Settings.DuplicateIngestDefault.HasValue)
						{
							if (m_HDevice.MtrCurrentState.Settings.DuplicateIngestDefault != changeDevice.MtrCurrentState.Settings.DuplicateIngestDefault)
							{
                                m_HDevice.MtrCurrentState.Settings.DuplicateIngestDefault = changeDevice.MtrCurrentState.Settings.DuplicateIngestDefault;
								if (this.HydrogenDeviceSerial != null)
								{
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33059, ((bool)m_HDevice.MtrCurrentState.Settings.DuplicateIngestDefault).ToString().ToLower()));
									flag = true;
								}
							}
						}
						else
						{
                            m_HDevice.MtrCurrentState.Settings.DuplicateIngestDefault = changeDevice.MtrCurrentState.Settings.DuplicateIngestDefault;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33059, ((bool)m_HDevice.MtrCurrentState.Settings.DuplicateIngestDefault).ToString().ToLower()));
								flag = true;
							}
						}
					}
					// String pattern, using identifier 33037. The incoming text is stored and
					// published as is.
					if (changeDevice.MtrCurrentState.Settings.AudioCaptureCommunicationsDevice != null)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: AudioCaptureCommunicationsDevice = " + changeDevice.MtrCurrentState.Settings.AudioCaptureCommunicationsDevice);
						if (m_HDevice.MtrCurrentState.Settings.AudioCaptureCommunicationsDevice == null)
						{
                            m_HDevice.MtrCurrentState.Settings.AudioCaptureCommunicationsDevice = changeDevice.MtrCurrentState.Settings.AudioCaptureCommunicationsDevice;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33037, m_HDevice.MtrCurrentState.Settings.AudioCaptureCommunicationsDevice));
								flag = true;
							}
						}
						else if (m_HDevice.MtrCurrentState.Settings.AudioCaptureCommunicationsDevice != changeDevice.MtrCurrentState.Settings.AudioCaptureCommunicationsDevice)
						{
                            m_HDevice.MtrCurrentState.Settings.AudioCaptureCommunicationsDevice = changeDevice.MtrCurrentState.Settings.AudioCaptureCommunicationsDevice;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33037, m_HDevice.MtrCurrentState.Settings.AudioCaptureCommunicationsDevice));
								flag = true;
							}
						}
					}
					// String pattern, using identifier 33038.
					if (changeDevice.MtrCurrentState.Settings.AudioRenderCommunicationsDevice != null)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: AudioRenderCommunicationsDevice = " + changeDevice.MtrCurrentState.Settings.AudioRenderCommunicationsDevice);
						if (m_HDevice.MtrCurrentState.Settings.AudioRenderCommunicationsDevice == null)
						{
                            m_HDevice.MtrCurrentState.Settings.AudioRenderCommunicationsDevice = changeDevice.MtrCurrentState.Settings.AudioRenderCommunicationsDevice;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33038, m_HDevice.MtrCurrentState.Settings.AudioRenderCommunicationsDevice));
								flag = true;
							}
						}
						else if (m_HDevice.MtrCurrentState.Settings.AudioRenderCommunicationsDevice != changeDevice.MtrCurrentState.Settings.AudioRenderCommunicationsDevice)
						{
                            m_HDevice.MtrCurrentState.Settings.AudioRenderCommunicationsDevice = changeDevice.MtrCurrentState.Settings.AudioRenderCommunicationsDevice;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33038, m_HDevice.MtrCurrentState.Settings.AudioRenderCommunicationsDevice));
								flag = true;
							}
						}
					}
					// String pattern, using identifier 33039.
					if (changeDevice.MtrCurrentState.Settings.AudioRenderDefaultDevice != null)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: AudioRenderDefaultDevice = " + changeDevice.MtrCurrentState.Settings.AudioRenderDefaultDevice);
						if (m_HDevice.MtrCurrentState.Settings.AudioRenderDefaultDevice == null)
						{
                            m_HDevice.MtrCurrentState.Settings.AudioRenderDefaultDevice = changeDevice.MtrCurrentState.Settings.AudioRenderDefaultDevice;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33039, m_HDevice.MtrCurrentState.Settings.AudioRenderDefaultDevice));
								flag = true;
							}
						}
						else if (m_HDevice.MtrCurrentState.Settings.AudioRenderDefaultDevice != changeDevice.MtrCurrentState.Settings.AudioRenderDefaultDevice)
						{
                            m_HDevice.MtrCurrentState.Settings.AudioRenderDefaultDevice = changeDevice.MtrCurrentState.Settings.AudioRenderDefaultDevice;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33039, m_HDevice.MtrCurrentState.Settings.AudioRenderDefaultDevice));
								flag = true;
							}
						}
					}
					// Bool pattern, using identifier 33066.
					if (changeDevice.MtrCurrentState.Settings.ContentCameraInverted.HasValue)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: ContentCameraInverted = " + ((bool)changeDevice.MtrCurrentState.Settings.ContentCameraInverted).ToString().ToLower());
						if (m_HDevice.MtrCurrentState.Settings.ContentCameraInverted.HasValue)
						{
							if (m_HDevice.MtrCurrentState.Settings.ContentCameraInverted != changeDevice.MtrCurrentState.Settings.ContentCameraInverted)
							{
                                m_HDevice.MtrCurrentState.Settings.ContentCameraInverted = changeDevice.MtrCurrentState.Settings.ContentCameraInverted;
								if (this.HydrogenDeviceSerial != null)
								{
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33066, ((bool)m_HDevice.MtrCurrentState.Settings.ContentCameraInverted).ToString().ToLower()));
									flag = true;
								}
							}
						}
						else
						{
                            m_HDevice.MtrCurrentState.Settings.ContentCameraInverted = changeDevice.MtrCurrentState.Settings.ContentCameraInverted;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33066, ((bool)m_HDevice.MtrCurrentState.Settings.ContentCameraInverted).ToString().ToLower()));
								flag = true;
							}
						}
					}
					// Bool pattern, using identifier 33067.
					if (changeDevice.MtrCurrentState.Settings.ContentCameraEnhancementEnabled.HasValue)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: ContentCameraEnhancementEnabled = " + ((bool)changeDevice.MtrCurrentState.Settings.ContentCameraEnhancementEnabled).ToString().ToLower());
						if (m_HDevice.MtrCurrentState.Settings.ContentCameraEnhancementEnabled.HasValue)
						{
							if (m_HDevice.MtrCurrentState.Settings.ContentCameraEnhancementEnabled != changeDevice.MtrCurrentState.Settings.ContentCameraEnhancementEnabled)
							{
                                m_HDevice.MtrCurrentState.Settings.ContentCameraEnhancementEnabled = changeDevice.MtrCurrentState.Settings.ContentCameraEnhancementEnabled;
								if (this.HydrogenDeviceSerial != null)
								{
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33067, ((bool)m_HDevice.MtrCurrentState.Settings.ContentCameraEnhancementEnabled).ToString().ToLower()));
									flag = true;
								}
							}
						}
						else
						{
                            m_HDevice.MtrCurrentState.Settings.ContentCameraEnhancementEnabled = changeDevice.MtrCurrentState.Settings.ContentCameraEnhancementEnabled;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33067, ((bool)m_HDevice.MtrCurrentState.Settings.ContentCameraEnhancementEnabled).ToString().ToLower()));
								flag = true;
							}
						}
					}
					// Bool pattern, using identifier 33078.
					if (changeDevice.MtrCurrentState.Settings.SfbMeetingsEnabled.HasValue)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: SfbMeetingsEnabled = " + ((bool)changeDevice.MtrCurrentState.Settings.SfbMeetingsEnabled).ToString().ToLower());
						if (m_HDevice.MtrCurrentState.Settings.SfbMeetingsEnabled.HasValue)
						{
							if (m_HDevice.MtrCurrentState.Settings.SfbMeetingsEnabled != changeDevice.MtrCurrentState.Settings.SfbMeetingsEnabled)
							{
								m_HDevice.MtrCurrentState.Settings.SfbMeetingsEnabled = changeDevice.MtrCurrentState.Settings.SfbMeetingsEnabled;
								if (this.HydrogenDeviceSerial != null)
								{
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33078, ((bool)m_HDevice.MtrCurrentState.Settings.SfbMeetingsEnabled).ToString().ToLower()));
									flag = true;
								}
							}
						}
						else
						{
							m_HDevice.MtrCurrentState.Settings.SfbMeetingsEnabled = changeDevice.MtrCurrentState.Settings.SfbMeetingsEnabled;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33078, ((bool)m_HDevice.MtrCurrentState.Settings.SfbMeetingsEnabled).ToString().ToLower()));
								flag = true;
							}
						}
					}
					// Bool pattern, using identifier 33092.
					if (changeDevice.MtrCurrentState.Settings.ModernAuthExchangeEnabled.HasValue)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: ModernAuthExchangeEnabled = " + ((bool)changeDevice.MtrCurrentState.Settings.ModernAuthExchangeEnabled).ToString().ToLower());
						if (m_HDevice.MtrCurrentState.Settings.ModernAuthExchangeEnabled.HasValue)
						{
							if (m_HDevice.MtrCurrentState.Settings.ModernAuthExchangeEnabled != changeDevice.MtrCurrentState.Settings.ModernAuthExchangeEnabled)
							{
                                m_HDevice.MtrCurrentState.Settings.ModernAuthExchangeEnabled = changeDevice.MtrCurrentState.Settings.ModernAuthExchangeEnabled;
								if (this.HydrogenDeviceSerial != null)
								{
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33092, ((bool)m_HDevice.MtrCurrentState.Settings.ModernAuthExchangeEnabled).ToString().ToLower()));
									flag = true;
								}
							}
						}
						else
						{
                            m_HDevice.MtrCurrentState.Settings.ModernAuthExchangeEnabled = changeDevice.MtrCurrentState.Settings.ModernAuthExchangeEnabled;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33092, ((bool)m_HDevice.MtrCurrentState.Settings.ModernAuthExchangeEnabled).ToString().ToLower()));
								flag = true;
							}
						}
					}
					// Bool pattern, using identifier 33079. Identifiers are not in ascending order
					// through this method, so look up each block by its setting rather than by its
					// position.
					if (changeDevice.MtrCurrentState.Settings.ZoomMeetingsEnabled.HasValue)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: ZoomMeetingsEnabled = " + ((bool)changeDevice.MtrCurrentState.Settings.ZoomMeetingsEnabled).ToString().ToLower());
						if (m_HDevice.MtrCurrentState.Settings.ZoomMeetingsEnabled.HasValue)
						{
							if (m_HDevice.MtrCurrentState.Settings.ZoomMeetingsEnabled != changeDevice.MtrCurrentState.Settings.ZoomMeetingsEnabled)
							{
								m_HDevice.MtrCurrentState.Settings.ZoomMeetingsEnabled = changeDevice.MtrCurrentState.Settings.ZoomMeetingsEnabled;
								if (this.HydrogenDeviceSerial != null)
								{
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33079, ((bool)m_HDevice.MtrCurrentState.Settings.ZoomMeetingsEnabled).ToString().ToLower()));
									flag = true;
								}
							}
						}
						else
						{
							m_HDevice.MtrCurrentState.Settings.ZoomMeetingsEnabled = changeDevice.MtrCurrentState.Settings.ZoomMeetingsEnabled;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33079, ((bool)m_HDevice.MtrCurrentState.Settings.ZoomMeetingsEnabled).ToString().ToLower()));
								flag = true;
							}
						}
					}
					// Last setting handled. Bool pattern, using identifier 33080. A new setting
					// added to the model needs its own block here, or changes to it are silently
					// ignored.
					if (changeDevice.MtrCurrentState.Settings.AllowSendLogs.HasValue)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: AllowSendLogs = " + ((bool)changeDevice.MtrCurrentState.Settings.AllowSendLogs).ToString().ToLower());
						if (m_HDevice.MtrCurrentState.Settings.AllowSendLogs.HasValue)
						{
							if (m_HDevice.MtrCurrentState.Settings.AllowSendLogs != changeDevice.MtrCurrentState.Settings.AllowSendLogs)
							{
                                m_HDevice.MtrCurrentState.Settings.AllowSendLogs = changeDevice.MtrCurrentState.Settings.AllowSendLogs;
								if (this.HydrogenDeviceSerial != null)
								{
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33080, ((bool)m_HDevice.MtrCurrentState.Settings.AllowSendLogs).ToString().ToLower()));
									flag = true;
								}
							}
						}
						else
						{
                            m_HDevice.MtrCurrentState.Settings.AllowSendLogs = changeDevice.MtrCurrentState.Settings.AllowSendLogs;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33080, ((bool)m_HDevice.MtrCurrentState.Settings.AllowSendLogs).ToString().ToLower()));
								flag = true;
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				// Only the message is logged and the exception is swallowed. Settings handled
				// before the failure keep their cached values and raised events. Settings after it
				// are not processed in this call.
				DbgTrace.TraceAlways("[MtrCurrentStateChange] Exception on call MtrCurrentStateChange ex=" + ex.Message);
			}
			// This check sits outside the try, so a partial run that raised at least one event
			// before an exception still saves and reboots.
			if (flag)
			{
				// Set before DelayReboot is called, so the save request is already recorded when
				// the reboot is scheduled.
				m_bSaveSkypeSettings = true;
				DbgTrace.TraceAlways("[MtrCurrentStateChange] Setting Delay reboot");
				// Called once per invocation no matter how many settings changed. Several changes
				// in one call produce a single reboot request.
				DelayReboot();
			}
			// Written on both the normal and exception paths. It is not written when the
			// teams-details gate returned early.
			DbgTrace.TraceAlways("[MtrCurrentStateChange]Finish processing Hydrogen MtrCurrentState Settings changes.");
		}
	}
}
