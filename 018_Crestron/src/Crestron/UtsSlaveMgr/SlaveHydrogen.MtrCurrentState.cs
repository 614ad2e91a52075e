using Crestron.Device.Models;
using Crestron.Net.Utils;

namespace Crestron.UtsSlaveMgr
{
	internal partial class SlaveHydrogen : SlaveServerBase
	{
		/// <summary>
		/// Applies a pushed settings change to the local model m_HDevice and forwards each accepted
		/// value through HydrogenDeviceSerial, keyed by a fixed numeric id per setting. For each
		/// field: if it is absent from the change (no value, or null), the stored value is left
		/// alone. If it is absent locally, the incoming value is adopted and forwarded. If it is
		/// present on both sides, it is adopted and forwarded only when it differs. changeDevice is
		/// only read here, never modified.
		/// </summary>
		protected void MtrCurrentStateChange(Crestron.Device.Models.Device changeDevice)
		{
			// Set only where a value is actually forwarded, not where it is stored. With no
			// handler attached, the local copy is still updated but no save or reboot follows. A
			// later identical change then compares equal and is not forwarded either.
			bool flag = false;
			try
			{
				// Exits before any field is touched, so nothing is stored or forwarded. Because
				// the return sits inside the try, the finish trace at the end is not written on
				// this path.
				if (!m_mainWindow.m_HaveteamsAgentDetails)
				{
					DbgTrace.TraceAlways("[MtrCurrentStateChange] Device doesn't have the teams details . So don't process change request.");
					return;
				}
				// A change without MtrCurrentState or Settings does nothing but still reaches the
				// finish trace. A null changeDevice, or a null m_HDevice.MtrCurrentState.Settings,
				// throws on first access and is caught below.
				if (changeDevice.MtrCurrentState != null && changeDevice.MtrCurrentState.Settings != null)
				{
					// The cast throws InvalidCastException when either settings object is not
					// Settings_2_0_0. A failure here, on the first field, applies nothing. A
					// failure in a later field leaves the earlier fields applied and still counted
					// in flag.
					if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).AutoScreenShare.HasValue)
					{
						// Every received field is traced before the comparison, so unchanged
						// values are logged too. bool.ToString() gives "True" or "False"; ToLower
						// turns these into "true" or "false", the same form as the literals sent
						// for 33036.
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: AutoScreenShare = " + ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).AutoScreenShare).ToString().ToLower());
						// With no local value there is nothing to compare against, so the else
						// branch takes and forwards the incoming value unconditionally.
						if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AutoScreenShare.HasValue)
						{
							// Both sides have values here, so the lifted != compares the two bools
							// directly.
							if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AutoScreenShare != ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).AutoScreenShare)
							{
								((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AutoScreenShare = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).AutoScreenShare;
								if (this.HydrogenDeviceSerial != null)
								{
									// Sends the value just stored in m_HDevice rather than reading
									// the change again. The id and string format must stay
									// identical to the else branch below, or a first-time value
									// and a later change would reach the controller differently.
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33034, ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AutoScreenShare).ToString().ToLower()));
									flag = true;
								}
							}
						}
						else
						{
							((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AutoScreenShare = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).AutoScreenShare;
							// Reached the first time this field arrives. The value is forwarded
							// and counted even though nothing was compared.
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33034, ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AutoScreenShare).ToString().ToLower()));
								flag = true;
							}
						}
					}
					// Same boolean pattern as AutoScreenShare, forwarded under id 33035.
					if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).HideMeetingNames.HasValue)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: HideMeetingNames = " + ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).HideMeetingNames).ToString().ToLower());
						if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).HideMeetingNames.HasValue)
						{
							if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).HideMeetingNames != ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).HideMeetingNames)
							{
								((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).HideMeetingNames = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).HideMeetingNames;
								if (this.HydrogenDeviceSerial != null)
								{
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33035, ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).HideMeetingNames).ToString().ToLower()));
									flag = true;
								}
							}
						}
						else
						{
							((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).HideMeetingNames = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).HideMeetingNames;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33035, ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).HideMeetingNames).ToString().ToLower()));
								flag = true;
							}
						}
					}
					// Same boolean pattern, id 33051.
					if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).IsTeamsDefaultClient.HasValue)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: IsTeamsDefaultClient = " + ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).IsTeamsDefaultClient).ToString().ToLower());
						if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).IsTeamsDefaultClient.HasValue)
						{
							if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).IsTeamsDefaultClient != ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).IsTeamsDefaultClient)
							{
								((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).IsTeamsDefaultClient = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).IsTeamsDefaultClient;
								if (this.HydrogenDeviceSerial != null)
								{
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33051, ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).IsTeamsDefaultClient).ToString().ToLower()));
									flag = true;
								}
							}
						}
						else
						{
							((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).IsTeamsDefaultClient = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).IsTeamsDefaultClient;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33051, ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).IsTeamsDefaultClient).ToString().ToLower()));
								flag = true;
							}
						}
					}
					// Same boolean pattern, id 33052.
					if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).BluetoothAdvertisementEnabled.HasValue)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: BluetoothAdvertisementEnabled = " + ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).BluetoothAdvertisementEnabled).ToString().ToLower());
						if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).BluetoothAdvertisementEnabled.HasValue)
						{
							if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).BluetoothAdvertisementEnabled != ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).BluetoothAdvertisementEnabled)
							{
								((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).BluetoothAdvertisementEnabled = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).BluetoothAdvertisementEnabled;
								if (this.HydrogenDeviceSerial != null)
								{
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33052, ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).BluetoothAdvertisementEnabled).ToString().ToLower()));
									flag = true;
								}
							}
						}
						else
						{
							((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).BluetoothAdvertisementEnabled = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).BluetoothAdvertisementEnabled;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33052, ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).BluetoothAdvertisementEnabled).ToString().ToLower()));
								flag = true;
							}
						}
					}
					// Same boolean pattern, id 33054.
					if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).TeamsMeetingsEnabled.HasValue)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: TeamsMeetingsEnabled = " + ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).TeamsMeetingsEnabled).ToString().ToLower());
						if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).TeamsMeetingsEnabled.HasValue)
						{
							if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).TeamsMeetingsEnabled != ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).TeamsMeetingsEnabled)
							{
								((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).TeamsMeetingsEnabled = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).TeamsMeetingsEnabled;
								if (this.HydrogenDeviceSerial != null)
								{
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33054, ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).TeamsMeetingsEnabled).ToString().ToLower()));
									flag = true;
								}
							}
						}
						else
						{
							((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).TeamsMeetingsEnabled = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).TeamsMeetingsEnabled;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33054, ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).TeamsMeetingsEnabled).ToString().ToLower()));
								flag = true;
							}
						}
					}
					// Same boolean pattern, id 33055.
					if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).WebexMeetingsEnabled.HasValue)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: WebexMeetingsEnabled = " + ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).WebexMeetingsEnabled).ToString().ToLower());
						if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).WebexMeetingsEnabled.HasValue)
						{
							if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).WebexMeetingsEnabled != ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).WebexMeetingsEnabled)
							{
								((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).WebexMeetingsEnabled = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).WebexMeetingsEnabled;
								if (this.HydrogenDeviceSerial != null)
								{
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33055, ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).WebexMeetingsEnabled).ToString().ToLower()));
									flag = true;
								}
							}
						}
						else
						{
							((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).WebexMeetingsEnabled = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).WebexMeetingsEnabled;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33055, ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).WebexMeetingsEnabled).ToString().ToLower()));
								flag = true;
							}
						}
					}
					// Same boolean pattern, id 33056.
					if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).UseThirdPartyMeetingGuestInfo.HasValue)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: UseThirdPartyMeetingGuestInfo = " + ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).UseThirdPartyMeetingGuestInfo).ToString().ToLower());
						if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).UseThirdPartyMeetingGuestInfo.HasValue)
						{
							if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).UseThirdPartyMeetingGuestInfo != ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).UseThirdPartyMeetingGuestInfo)
							{
								((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).UseThirdPartyMeetingGuestInfo = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).UseThirdPartyMeetingGuestInfo;
								if (this.HydrogenDeviceSerial != null)
								{
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33056, ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).UseThirdPartyMeetingGuestInfo).ToString().ToLower()));
									flag = true;
								}
							}
						}
						else
						{
							((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).UseThirdPartyMeetingGuestInfo = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).UseThirdPartyMeetingGuestInfo;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33056, ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).UseThirdPartyMeetingGuestInfo).ToString().ToLower()));
								flag = true;
							}
						}
					}
					// String settings use null to mean "not sent", so a stored string cannot be
					// cleared through this path. The null-local branch and the differing branch
					// have identical bodies, and both must keep id 33042.
					if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).Theme != null)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: Theme = " + ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).Theme);
						if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).Theme == null)
						{
							((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).Theme = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).Theme;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33042, ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).Theme));
								flag = true;
							}
						}
						else if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).Theme != ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).Theme)
						{
							((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).Theme = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).Theme;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33042, ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).Theme));
								flag = true;
							}
						}
					}
					// Same string pattern as Theme, id 33057.
					if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).ThirdPartyMeetingGuestName != null)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: ThirdPartyMeetingGuestName = " + ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).ThirdPartyMeetingGuestName);
						if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ThirdPartyMeetingGuestName == null)
						{
							((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ThirdPartyMeetingGuestName = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).ThirdPartyMeetingGuestName;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33057, ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ThirdPartyMeetingGuestName));
								flag = true;
							}
						}
						else if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ThirdPartyMeetingGuestName != ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).ThirdPartyMeetingGuestName)
						{
							((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ThirdPartyMeetingGuestName = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).ThirdPartyMeetingGuestName;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33057, ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ThirdPartyMeetingGuestName));
								flag = true;
							}
						}
					}
					// Same string pattern as Theme, id 33058.
					if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).ThirdPartyMeetingEmail != null)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: ThirdPartyMeetingEmail = " + ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).ThirdPartyMeetingEmail);
						if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ThirdPartyMeetingEmail == null)
						{
							((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ThirdPartyMeetingEmail = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).ThirdPartyMeetingEmail;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33058, ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ThirdPartyMeetingEmail));
								flag = true;
							}
						}
						else if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ThirdPartyMeetingEmail != ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).ThirdPartyMeetingEmail)
						{
							((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ThirdPartyMeetingEmail = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).ThirdPartyMeetingEmail;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33058, ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ThirdPartyMeetingEmail));
								flag = true;
							}
						}
					}
					// The stored value is a count, but the controller only learns whether it
					// exceeds one. For example, 2 or 3 sends "true", while 1 or 0 sends "false". A
					// change from 2 to 3 still counts as a change: it is stored, "true" is sent
					// again, and a save and reboot follow.
					if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).NoOfFrontOfRoomDisplays.HasValue)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: NoOfFrontOfRoomDisplays = " + ((int)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).NoOfFrontOfRoomDisplays).ToString());
						if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).NoOfFrontOfRoomDisplays.HasValue)
						{
							if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).NoOfFrontOfRoomDisplays != ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).NoOfFrontOfRoomDisplays)
							{
								((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).NoOfFrontOfRoomDisplays = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).NoOfFrontOfRoomDisplays;
								if (this.HydrogenDeviceSerial != null)
								{
									// Evaluated after the assignment above, so this tests the new
									// count.
									if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).NoOfFrontOfRoomDisplays > 1)
									{
										this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33036, "true"));
									}
									else
									{
										this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33036, "false"));
									}
									// Set once, after whichever of the two sends ran.
									flag = true;
								}
							}
						}
						else
						{
							((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).NoOfFrontOfRoomDisplays = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).NoOfFrontOfRoomDisplays;
							if (this.HydrogenDeviceSerial != null)
							{
								// Same threshold as the branch above; both must use the same limit
								// of one, or the first value and later changes would disagree.
								if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).NoOfFrontOfRoomDisplays > 1)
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
					// Same boolean pattern, id 33059.
					if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).DuplicateIngestDefault.HasValue)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: DuplicateIngestDefault = " + ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).DuplicateIngestDefault).ToString().ToLower());
						if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).DuplicateIngestDefault.HasValue)
						{
							if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).DuplicateIngestDefault != ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).DuplicateIngestDefault)
							{
								((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).DuplicateIngestDefault = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).DuplicateIngestDefault;
								if (this.HydrogenDeviceSerial != null)
								{
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33059, ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).DuplicateIngestDefault).ToString().ToLower()));
									flag = true;
								}
							}
						}
						else
						{
							((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).DuplicateIngestDefault = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).DuplicateIngestDefault;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33059, ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).DuplicateIngestDefault).ToString().ToLower()));
								flag = true;
							}
						}
					}
					// Same string pattern as Theme, id 33037.
					if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).AudioCaptureCommunicationsDevice != null)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: AudioCaptureCommunicationsDevice = " + ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).AudioCaptureCommunicationsDevice);
						if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AudioCaptureCommunicationsDevice == null)
						{
							((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AudioCaptureCommunicationsDevice = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).AudioCaptureCommunicationsDevice;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33037, ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AudioCaptureCommunicationsDevice));
								flag = true;
							}
						}
						else if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AudioCaptureCommunicationsDevice != ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).AudioCaptureCommunicationsDevice)
						{
							((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AudioCaptureCommunicationsDevice = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).AudioCaptureCommunicationsDevice;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33037, ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AudioCaptureCommunicationsDevice));
								flag = true;
							}
						}
					}
					// Same string pattern as Theme, id 33038.
					if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).AudioRenderCommunicationsDevice != null)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: AudioRenderCommunicationsDevice = " + ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).AudioRenderCommunicationsDevice);
						if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AudioRenderCommunicationsDevice == null)
						{
							((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AudioRenderCommunicationsDevice = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).AudioRenderCommunicationsDevice;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33038, ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AudioRenderCommunicationsDevice));
								flag = true;
							}
						}
						else if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AudioRenderCommunicationsDevice != ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).AudioRenderCommunicationsDevice)
						{
							((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AudioRenderCommunicationsDevice = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).AudioRenderCommunicationsDevice;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33038, ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AudioRenderCommunicationsDevice));
								flag = true;
							}
						}
					}
					// Same string pattern as Theme, id 33039.
					if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).AudioRenderDefaultDevice != null)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: AudioRenderDefaultDevice = " + ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).AudioRenderDefaultDevice);
						if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AudioRenderDefaultDevice == null)
						{
							((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AudioRenderDefaultDevice = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).AudioRenderDefaultDevice;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33039, ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AudioRenderDefaultDevice));
								flag = true;
							}
						}
						else if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AudioRenderDefaultDevice != ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).AudioRenderDefaultDevice)
						{
							((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AudioRenderDefaultDevice = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).AudioRenderDefaultDevice;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33039, ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AudioRenderDefaultDevice));
								flag = true;
							}
						}
					}
					// Same boolean pattern, id 33066.
					if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).ContentCameraInverted.HasValue)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: ContentCameraInverted = " + ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).ContentCameraInverted).ToString().ToLower());
						if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ContentCameraInverted.HasValue)
						{
							if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ContentCameraInverted != ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).ContentCameraInverted)
							{
								((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ContentCameraInverted = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).ContentCameraInverted;
								if (this.HydrogenDeviceSerial != null)
								{
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33066, ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ContentCameraInverted).ToString().ToLower()));
									flag = true;
								}
							}
						}
						else
						{
							((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ContentCameraInverted = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).ContentCameraInverted;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33066, ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ContentCameraInverted).ToString().ToLower()));
								flag = true;
							}
						}
					}
					// Same boolean pattern, id 33067.
					if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).ContentCameraEnhancementEnabled.HasValue)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: ContentCameraEnhancementEnabled = " + ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).ContentCameraEnhancementEnabled).ToString().ToLower());
						if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ContentCameraEnhancementEnabled.HasValue)
						{
							if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ContentCameraEnhancementEnabled != ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).ContentCameraEnhancementEnabled)
							{
								((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ContentCameraEnhancementEnabled = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).ContentCameraEnhancementEnabled;
								if (this.HydrogenDeviceSerial != null)
								{
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33067, ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ContentCameraEnhancementEnabled).ToString().ToLower()));
									flag = true;
								}
							}
						}
						else
						{
							((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ContentCameraEnhancementEnabled = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).ContentCameraEnhancementEnabled;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33067, ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ContentCameraEnhancementEnabled).ToString().ToLower()));
								flag = true;
							}
						}
					}
					// Read without the Settings_2_0_0 cast, so this property is declared on the
					// base settings type. Earlier fields have already done the cast, so a
					// different runtime type throws before this point. Id 33078.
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
					// Same boolean pattern, id 33092.
					if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).ModernAuthExchangeEnabled.HasValue)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: ModernAuthExchangeEnabled = " + ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).ModernAuthExchangeEnabled).ToString().ToLower());
						if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ModernAuthExchangeEnabled.HasValue)
						{
							if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ModernAuthExchangeEnabled != ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).ModernAuthExchangeEnabled)
							{
								((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ModernAuthExchangeEnabled = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).ModernAuthExchangeEnabled;
								if (this.HydrogenDeviceSerial != null)
								{
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33092, ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ModernAuthExchangeEnabled).ToString().ToLower()));
									flag = true;
								}
							}
						}
						else
						{
							((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ModernAuthExchangeEnabled = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).ModernAuthExchangeEnabled;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33092, ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).ModernAuthExchangeEnabled).ToString().ToLower()));
								flag = true;
							}
						}
					}
					// Like SfbMeetingsEnabled, read on the base settings type without a cast; id
					// 33079.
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
					// Last field processed; same boolean pattern, id 33080.
					if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).AllowSendLogs.HasValue)
					{
						DbgTrace.TraceAlways("[MtrCurrentStateChange]Rec change: AllowSendLogs = " + ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).AllowSendLogs).ToString().ToLower());
						if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AllowSendLogs.HasValue)
						{
							if (((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AllowSendLogs != ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).AllowSendLogs)
							{
								((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AllowSendLogs = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).AllowSendLogs;
								if (this.HydrogenDeviceSerial != null)
								{
									this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33080, ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AllowSendLogs).ToString().ToLower()));
									flag = true;
								}
							}
						}
						else
						{
							((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AllowSendLogs = ((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)changeDevice.MtrCurrentState.Settings).AllowSendLogs;
							if (this.HydrogenDeviceSerial != null)
							{
								this.HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33080, ((bool)((Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Settings_2_0_0)m_HDevice.MtrCurrentState.Settings).AllowSendLogs).ToString().ToLower()));
								flag = true;
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				// Only the message is logged. Fields after the failing one are skipped for this
				// call. Fields already applied stay in m_HDevice and keep flag set.
				DbgTrace.TraceAlways("[MtrCurrentStateChange] Exception on call MtrCurrentStateChange ex=" + ex.Message);
			}
			// Checked outside the try, so a merge that threw partway still saves and schedules a
			// reboot for the values already forwarded.
			if (flag)
			{
				// Set before DelayReboot is called. Both run once per call however many fields
				// changed; for example, three changed fields still give a single DelayReboot.
				m_bSaveSkypeSettings = true;
				DbgTrace.TraceAlways("[MtrCurrentStateChange] Setting Delay reboot");
				DelayReboot();
			}
			// Written on normal completion and after a caught exception, but not after the early
			// return for missing teams details.
			DbgTrace.TraceAlways("[MtrCurrentStateChange]Finish processing Hydrogen MtrCurrentState Settings changes.");
		}
	}
}
