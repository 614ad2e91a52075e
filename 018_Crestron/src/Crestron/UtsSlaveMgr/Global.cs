/*
 * Holds shared constants. CmpType names two integer codes, and CalibDef holds the settings, status
 * codes and on-screen messages for the touch calibration screen.
 */
using System.Timers;

namespace Crestron.UtsSlaveMgr
{
	public enum CmpType : int
	{
		Trace = 21627,
		Shutdown = 17998
	}

	public static class CalibDef
	{
		public const int Timer_Animate = 7;
		public const int Timeout_Calib = 30;
		public const int Timeout_Calib_Tick = 1000;
		public const int Max_Space = 200;
		public const int Animate_Speed = 10;
		public const int Target_Size = 7;
		public const int Hash_Length = 40;

		/// <summary>
		/// The three status codes 0, 1 and 2 form one closed set for the calibration state.
		/// </summary>
		public const int Calib_Stat_Idle = 0;
		public const int Calib_Stat_In_Progress = 1;
		public const int Calib_Stat_Error = 2;

		/// <summary>
		/// The {0} placeholder is meant for string.Format, which fills it with the count of seconds
		/// left.
		/// </summary>
		public const string Calib_Msg_In_Progress = "Please firmly touch the center of each target as it appears.\r\nTimeout in {0} seconds or press ESC to abort";
		public const string Calib_Msg_Error = "Calibration Failed. \r\nPress anywhere on the screen to exit.";
	}
}
