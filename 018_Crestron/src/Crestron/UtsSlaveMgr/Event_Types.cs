/*
 * Declares two enums of numeric codes. Analog gives names to integer signal numbers used elsewhere
 * in the program, and VideoSource gives byte codes to video inputs. AV_BOARD_LED_Rate reuses the
 * value 301 of AV_BOARD_Setup_LED_Flash_Rate, so the two names are the same enum value.
 */
using System.Timers;

namespace Crestron.UtsSlaveMgr
{
	internal enum Analog : int
	{
		System_Stdy_To = 17203,

		System_LCD_Brt = 17201,

		System_Touch_Cal_Stat = 17260,

		TraceFlag = 21633,

		HDCS_Lync_Conversation_Importance = 18502,

		HDCS_Lync_AV_Render_Volume = 18503,

		HDCS_Lync_AV_Capture_Volume = 18504,

		HDCS_Lync_AV_Audio_Network_Quality = 18505,

		HDCS_Lync_AV_Audio_Bandwidth_Quality = 18506,

		HDCS_Lync_AV_Audio_Device_Quality = 18507,

		HDCS_Lync_AV_Video_Network_Quality = 18508,

		HDCS_Lync_AV_Video_Bandwidth_Quality = 18509,

		HDCS_Lync_AV_Video_Device_Quality = 18510,

		HDCS_Lync_Client_State = 18511,

		HDCS_Lync_Client_Presence = 18512,

		HDCS_Lync_Conversation_State = 18513,
		
		HDCS_Lync_AV_State = 18514,
		
		HDCS_Lync_App_Share_State = 18515,
		
		HDCS_Lync_Content_Share_State = 18516,
		
		HDCS_Lync_Conversation_Num_Participants = 18517,

		AV_BOARD_Video_Source = 3,

		CCS200_Video_Input_Source = 19436,

		CCS200_Active_Video_Input_Source = 19437,

		AV_BOARD_Video_Res_Horz = 402,

		AV_BOARD_Video_Res_Vert = 403,

		CCS200_Panel_Brightness = 17261,

		AV_BOARD_Setup_LED_Flash_Rate = 301,

		/// <summary>
		/// This alias shares 301 with the member above, so ToString on that value may give either
		/// name, and a switch cannot have a case for both.
		/// </summary>
		AV_BOARD_LED_Rate = AV_BOARD_Setup_LED_Flash_Rate,

		CCS200_Setup_LED_Flash_Rate = 27211,

		CCS400_IMAGE_MODE = 27701,

		HUDDLY_ROOM_OCCUPANT_COUNT = 27702,

		REBOOT_FREQUENCY = 27703,

		UCENGINE_AUTOZOOM_SPEED = 27705,

		UCENGINE_AUTOZOOM_MODE = 27706,

		HDCS_CAMERA_PRESET = 18519,

		HUDDLY_AUTOZOOM_MODE = 27809
	}
}

/// <summary>
/// This enum is declared outside the namespace block, so it lives in the global namespace. Its byte
/// values run 0 to 4.
/// </summary>
internal enum VideoSource : byte
{
	Auto = 0,

	DM = 1,

	HDMI = 2,

	VGA = 3,

	None = 4
}
