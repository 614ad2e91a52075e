/*
 * Stored power state: a power source string and optional battery details. The numeric readings are
 * nullable ushorts, limited to 0 through 65535, with voltage in millivolts and current in
 * milliamps as the names state.
 */
using Crestron.Component.Models;

namespace Crestron.Utilities.Models.ObjectComponents.DevicePower
{
	[DatabaseDocument]
	public class DevicePower : DevicePropertyDocument
	{
		public string PowerSource { get; set; }

		public Battery Battery { get; set; }
	}

	public class Battery
	{
		public string BatteryHealth { get; set; }

		public ushort? BatteryLevel { get; set; }

		public ushort? BatteryVoltageInmV { get; set; }

		public ushort? BatteryCurrentInmA { get; set; }

		public bool? IsCharging { get; set; }

		public bool? IsCriticalBatteryDetected { get; set; }
	}
}
