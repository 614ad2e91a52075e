namespace Crestron.Component.Models {
	using Crestron.Utilities;
	using Crestron.Utilities.Models.ObjectComponents.AudioDevices;
	using Crestron.Utilities.Models.ObjectComponents.AudioDevices.AudioDevices;
	using System.Collections.Generic;

	/// <summary>
	/// Represents the audio devices of a unit.
	/// </summary>
	public class AudioDevices_2_0_0 {

		/// <summary>
		/// Represents the audio bluetooth device onboard the device.
		/// </summary>
		public Bluetooth Bluetooth { get; set; }

		/// <summary>
		/// Represents the USB audio device onboard the device.
		/// </summary>
		public USB USB { get; set; }

		/// <summary>
		/// Represents the SIP onboard the unit.
		/// </summary>
		public SIP SIP { get; set; }

		/// <summary>
		/// Has a default value. Set to true to enable the key click tones when interacting
		///  with the system.
		/// </summary>
		public bool? EnableKeyClickSounds { get; set; }

		/// <summary>
		/// Represents the SFB command in place on the unit.
		/// </summary>
		public SFB_2_0_0 SFB { get; set; }

		/// <summary>
		/// Sanitizes the properties associated with the specified properties.
		/// </summary>
		public virtual void SanitizeDependencies() {
			// Only the SIP and SFB sections have dependent settings to clear. Each is skipped when
			// absent, and Bluetooth, USB and EnableKeyClickSounds are never changed here.
			if(SIP != null) SIP.SanitizeDependencies();
			if (SFB != null) SFB.SanitizeDependencies();
		}
	}

	/// <summary>
	/// SIP settings of the unit.
	/// </summary>
	public class SIP {

		/// <summary>
		/// Get/set the collection of Speed Keys configured for the device.
		/// </summary>
		public List<Speedkey> SpeedKeys { get; set; }

		/// <summary>
		/// Indicates the collection of regular expression expressions used by the device in string form.
		/// </summary>
		[CaseSensitive]
		public List<string> Regexs { get; set; }

		/// <summary>
		/// Sanitize Name and Number under speedkeys if Enabled is null or false
		/// </summary>
		public void SanitizeDependencies() {
            // A null or empty list is left as it is.
            if (SpeedKeys != null && SpeedKeys.Count > 0)
            {
				foreach (var speedkey in SpeedKeys)
				{
					// A null Enabled counts as disabled, so a key whose flag was never set also
					// loses its Name and Number. Enabled itself is kept.
					if(speedkey.Enabled == null || speedkey.Enabled.Value == false)
                    {
						speedkey.Name = null;
						speedkey.Number = null;
                    }
				}
			}
		}
	}

	/// <summary>
	/// One speed key entry. After SIP.SanitizeDependencies, Name and Number remain only on keys
	/// whose Enabled is true.
	/// </summary>
	public class Speedkey {
		public bool? Enabled { get; set; }
		public string Name { get; set; }
		public string Number { get; set; }
	}

	/// <summary>
	/// Represents the USB audio device.
	/// </summary>
	public class USB {

		/// <summary>
		/// TRUE if the USB audio device is enabled.
		/// </summary>
		public bool? Enabled { get; set; }
	}
}
