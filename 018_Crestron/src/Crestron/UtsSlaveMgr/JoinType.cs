/*
 * Defines the number sets the slave manager uses to name joins, slots and slave kinds. JoinType
 * picks the number space a join belongs to, and Digital and Serial give the join numbers within
 * their spaces. Slot and RigelSlot are byte-sized slot tags, SlaveType numbers each kind of slave,
 * and DigitalState gives the two levels of a digital join. Many members are aliases assigned from
 * another member, so two names compile to one number. Digital and Serial are separate enums, so
 * one number can appear in both without clashing.
 */
namespace Crestron.UtsSlaveMgr
{
    /// <summary>
    /// The three kinds are numbered 0 to 2. A join is identified by its kind together with its
    /// number, because the same number can be a Digital member and a Serial member at once.
    /// </summary>
    enum JoinType
    {
        Digital = 0x00,
        Analog = 0x01,
        Serial = 0x02,
    }
    /// <summary>
    /// The underlying type is int, so a cast from any int succeeds, and a value is checked against
    /// the names only where code tests it, for example with Enum.IsDefined. Several members share a
    /// value, either by alias or by equal literal. For such a value, ToString and Enum.GetName
    /// return one of the names with no stated rule for which, so a logged name cannot tell them
    /// apart.
    /// </summary>
    enum Digital
    {
        System_Touch_Cal = 0x4346,                                        
        System_Backlight_On = 0x434D,                            
        System_Backlight_Off = 0x434E,                      
        System_Run_Setup = 0x435A,                      
        Audio_MasterVol_Up = 0x43B1,                        
        Audio_MasterVol_Dn = 0x43B2,                
        Audio_Mic_Toggle = 0x43F7,

        System_Hardbutton_1 = 0x6AA8,
        System_Hardbutton_2 = 0x6AA9,
        System_Hardbutton_3 = 0x6AAA,
        System_Hardbutton_4 = 0x6AAB,
        System_Hardbutton_5 = 0x6AAC,
                         
        AV_BOARD_HDCP_Support_On = 0x1a6,
        AV_BOARD_HDCP_Support_Off = 0x1a7,
        AV_BOARD_DM_Out_EDID_Valid = 0x1e0,                      
        AV_BOARD_DM_Output_Enabled = 0x1e2,
        AV_BOARD_DM_Output_Disabled = 0x1e3,                        
        /// <summary>
        /// These are aliases, not new joins. They take the DM output enable and disable numbers
        /// 0x1e2 and 0x1e3, so changing either original moves both names.
        /// </summary>
        AV_BOARD_Input_Enable = AV_BOARD_DM_Output_Enabled,
        AV_BOARD_Input_Disable = AV_BOARD_DM_Output_Disabled,
        /// <summary>
        /// 0x04 and 0x05 are also the literals of the Rigel child-device members below. Within this
        /// one enum those names are equal values, so a switch over Digital cannot list two of them
        /// as separate cases without a duplicate-label compile error.
        /// </summary>
        AV_BOARD_Mic_Phantom_Power_On = 0x04,
        AV_BOARD_Mic_Phantom_Power_Off = 0x05,
        AV_BOARD_Setup_Button = 0x12d,           
        CCS200_Setup_Button = 0x6AD5,            

        RIGEL_DOCK_SWAP_BUTTON = 0x7,

        //CCS300
        CCS300_FRONT_PANEL_CONNECTED = 0x6c34,
        /// <summary>
        /// The CCS300 connection and trigger joins run without gaps from 0x6c34 to 0x6c3b. The
        /// Rigel child-device names below cover the same eight items but use small numbers instead.
        /// </summary>
        CCS300_DOCK_BOARD_CONNECTED = 0x6c35,
        CCS300_MOTION_SENSE_DOCK_CONNECTED = 0x6c36,
        CCS300_MOTION_SENSE_1_CONNECTED = 0x6c37,
        CCS300_MOTION_SENSE_2_CONNECTED = 0x6c38,
        CCS300_MOTION_SENSE_DOCK_TRIGGERED = 0x6c39,
        CCS300_MOTION_SENSE_1_TRIGGERED = 0x6c3a,
        CCS300_MOTION_SENSE_2_TRIGGERED = 0x6c3b,
        CCS300_SHOW_PROJECT_INTERNAL = 0x6c4e,
	
	    //RIGEL CHILDEVICE
        Rigel_FrontPanelConnected = 0x04,
        /// <summary>
        /// These numbers restart at 0x01 instead of following a shared range. So 0x04 is both front
        /// panel connected and dock triggered, and 0x05 is both dock board connected and motion
        /// sense 1 triggered. Which one is meant cannot come from the value.
        /// </summary>
        Rigel_DockBoardConnected = 0x05, 
        Rigel_MotionSenseDockConnected = 0x01,
        Rigel_MotionSense1Connected = 0x02,
        Rigel_MotionSense2Connected = 0x03,
        Rigel_MotionSenseDockTriggered = 0x04,
        Rigel_MotionSense1Triggered = 0x05,
        Rigel_MotionSense2Triggered = 0x06,

        //HDCS
        HDCS_Lync_Conversation_Join_Dialog_Completed = 0x4844,
        /// <summary>
        /// Numbers in this block are not in name order. For example, HDCS_TS_CIP_Connected is
        /// 0x4867 but its Disconnected partner is 0x487f, so the partner of an on join cannot be
        /// found by adding one.
        /// </summary>
        Hdcs_Toggle_Project = 0x4850,
        HDCS_Lync_AV_Render_Mute = 0x4854,
        HDCS_Lync_AV_Render_Mute_OFF = 0x4855,
        HDCS_Lync_AV_Capture_Mute = 0x4856,
        HDCS_Lync_AV_Capture_Mute_OFF = 0x4857,
        HDCS_Lync_AV_Can_Call_Computer = 0x4858,
        HDCS_Lync_AV_Can_Not_Call_Computer = 0x4859,
        HDCS_Lync_Conversation_Join_Dialog_Not_Completed = 0x485a,
        HDCS_Lync_AV_Can_Call_Telephone = 0x485b,
        HDCS_Lync_AV_Can_Not_Call_Telephone = 0x485c,
        HDCS_Lync_AV_Call_Auto_Accepted = 0x485d,
        HDCS_Lync_AV_Call_Not_Auto_Accepted = 0x485e,
        HDCS_Lync_AV_Emergency_Call = 0x485f,
        HDCS_Lync_AV_Not_Emergency_Call = 0x4860,
        Lync_Hardmute = 0x4861,
        Lync_Hardvol_Up = 0x4862,
        Lync_Hardvol_Dn = 0x4863,
        HDCS_Lync_AV_OutgoingVideo_Enabled = 0x4864,
        HDCS_Lync_AV_OutgoingVideo_Disabled = 0x4865,
        HDCS_TS_CIP_Connected = 0x4867,
        HDCS_TS_CIP_Disconnected = 0x487f,
        Lync_RmtStartV = 0x4869,
        Lync_RmtStopV = 0x486a,
        /// <summary>
        /// The five presets are consecutive, so preset n is 0x486b + n. For example, preset 3 is
        /// 0x486b + 3 = 0x486e.
        /// </summary>
        HDCS_CAMERA_PRESET_0 = 0x486b,				
	    HDCS_CAMERA_PRESET_1 = 0x486c,				
	    HDCS_CAMERA_PRESET_2 = 0x486d,				
	    HDCS_CAMERA_PRESET_3 = 0x486e,				
	    HDCS_CAMERA_PRESET_4 = 0x486f,	

        //CCS200
        HDCS_SHOW_PROJECT = 0x4847,
	    HDCS_HIDE_PROJECT = 0x4848,

        /// <summary>
        /// Both CIP connected/disconnected pairs in this enum sit 0x18 apart: 0x4868 to 0x4880
        /// here, and 0x4867 to 0x487f for HDCS_TS_CIP.
        /// </summary>
        CCS200_AV_Board_CIP_Connected = 0x4868,
        CCS200_AV_Board_CIP_Disconnected = 0x4880,
        /// <summary>
        /// Each HDMI output pair has Enable on the even number and Disable on the next one. The
        /// three EDID-valid joins, 0x6AC3 to 0x6AC5, sit just below the first pair.
        /// </summary>
        CCS200_HDMI_1_Output_Enable = 0x6ac6,
        CCS200_HDMI_1_Output_Disable = 0x6ac7,    
        CCS200_HDMI_2_Output_Enable = 0x6ac8,
        CCS200_HDMI_2_Output_Disable = 0x6ac9,     
        CCS200_HDMI_1_EDID_Valid = 0x6AC3,
        CCS200_HDMI_2_EDID_Valid = 0x6AC4,
        CCS200_DM_EDID_Valid = 0x6AC5,
        CCS200_Analog_Mic_Phantom_Power_On = 0x6acc,
        CCS200_Analog_Mic_Phantom_Power_Off = 0x6acd,
        CCS200_AV_Board_Update_Complete = 0x6acf,

        // ENET
        ENET_DHCP_ON = 0x443F,						
        /// <summary>
        /// DHCP on/off are consecutive with on first, but the link pair puts off first (0x43FB) and
        /// on second (0x43FC). A lower number therefore does not always mean the on state.
        /// </summary>
        ENET_DHCP_OFF = 0x4440,
        ENET_LINK_OFF = 0x43FB,
        ENET_LINK_ON = 0x43FC,

        System_Enter_Standby = 0x4615,							
        System_Exit_Standby = 0x463E,
        /// <summary>
        /// The Hdcs standby names are aliases of the System ones. Enter standby is a single join,
        /// 0x4615, and code matching either name matches both.
        /// </summary>
        Hdcs_Enter_Standby = System_Enter_Standby,
        Hdcs_Exit_Standby = System_Exit_Standby,

        /// <summary>
        /// The auto-frame pair lies in the 0x43xx range, apart from the other Huddly autozoom
        /// joins, which start at 0x6ca5.
        /// </summary>
        HUDDLYIQ_AUTO_FRAME_OFF = 0x43C6,
	    HUDDLYIQ_AUTO_FRAME_ON = 0x43C7,
        HUDDLY_AUTOZOOM_NORMAL = 0x6ca5,
        HUDDLY_AUTOZOOM_PLAZA = 0x6ca6,
        HUDDLY_AUTOZOOM_PLAZA_DUPLICATE = 0x6ca7,
        HUDDLY_AUTOZOOM_FOCUS = 0x6ca8,
        HUDDLY_AUTOZOOM_SPEAKER_FRAMING = 0x6cac,

        XiO_PROJECT_LOADED_STATUS = 0x6c52,

        HUDDLY_CAMERA_CONNECTED = 0x6c51,
        CCS400_SB_FIRMWARE_MODE_1 = 0x6c53,
        CCS400_SB_FIRMWARE_MODE_2 = 0x6c54,
        
        /// <summary>
        /// Off comes before on here. Serial.WIFI_MAC_ADDRESS and Serial.WIFI_IP_ADDRESS also use
        /// 0x6c58 and 0x6c59, so these values only mean Windows update when the join kind is
        /// digital.
        /// </summary>
        WINDOWS_UPDATE_ENABLE_OFF = 0x6c58,
        WINDOWS_UPDATE_ENABLE_ON = 0x6c59,

        LOGITECH_SYNC_ENABLED = 0x6c5a,
        LOGITECH_SYNC_DISABLED = 0x6c5b,
        LOGITECH_RIGHTSIGHT_ENABLED = 0x6c5d,
        LOGITECH_RIGHTSIGHT_DISABLED = 0x6c5e,
        LOGITECH_UPDATE_NOW = 0x6c60,
        /// <summary>
        /// One enable/disable pair is followed by three mode joins, 0x6c64 to 0x6c66.
        /// </summary>
        HUDDLY_ROOM_OCCUPANT_COUNT_ENABLED = 0x6c62,
        HUDDLY_ROOM_OCCUPANT_COUNT_DISABLED = 0x6c63,
        HUDDLY_ROOM_OCCUPANT_COUNT_CONTINUOUS = 0x6c64,
        HUDDLY_ROOM_OCCUPANT_COUNT_IN_MEETING = 0x6c65,
        HUDDLY_ROOM_OCCUPANT_COUNT_ACTIVE = 0x6c66,

        /// <summary>
        /// Each UCPR connection pair puts connected on the lower number. The MERCURY BYOD pair is
        /// listed in this group but is numbered 0x6cae/0x6caf, far after the UCPR run.
        /// </summary>
        UCPR_CONNECTED = 0x6c67,
        UCPR_DISCONNECTED = 0x6c68,
        UCPR_USB_A_CONNECTED = 0x6c69,
        UCPR_USB_A_DISCONNECTED = 0x6c6a,
        UCPR_USB_C_CONNECTED = 0x6c6b,
        UCPR_USB_C_DISCONNECTED = 0x6c6c,     
        UCPR_BYOD_ON = 0x6c6d,
        UCPR_BYOD_OFF = 0x6c6e,
        MERCURY_BYOD_ON = 0x6cae,
        MERCURY_BYOD_OFF = 0x6caf,
        UCPR_HDMI_CONNECTED = 0x6c70,
        UCPR_HDMI_DISCONNECTED = 0x6c71,

        RIGEL_MTR_APP_EXCHANGE_SIGNED_IN = 0x6c74,
        RIGEL_MTR_APP_SFB_SIGNED_IN = 0x6c75,
        RIGEL_MTR_APP_TEAMS_SIGNED_IN = 0x6c76,
        RIGEL_MTR_APP_IN_MEETING = 0x6c77,
        RIGEL_MTR_APP_VALUES_RECEIVED = 0x6c78,
        RIGEL_MTR_APP_VALUES_SEND = 0x6c79,
        UCPR_UPDATING_YES = 0x6c7a,
        UCPR_UPDATING_NO = 0x6c7b,
        UCPR_GET_LOG = 0x6c7c,

        /// <summary>
        /// FITC enable is 0x6c80 and disable is 0x6c81. UCENGINE_CAMERA_CONNECTED, listed after
        /// them, has the lower number 0x6c7e.
        /// </summary>
        FITC_ENABLE  = 0x6c80,
        FITC_DISABLE = 0x6c81,
        UCENGINE_CAMERA_CONNECTED = 0x6c7e,

        JABRA_AUTO_FRAMMING_MODE_INTELLIGENT = 0x6c85,
        JABRA_AUTO_FRAMMING_MODE_V_DIRECTOR = 0x6c86,
        UCENGINE_CAMERA_PRESET_SAVE_RETRIEVE = 0x6c87,

        /// <summary>
        /// TEAMS_APP_RESTART is 0x6c61, which falls between LOGITECH_UPDATE_NOW and the Huddly
        /// occupant-count joins, not beside the entries listed around it.
        /// </summary>
        TEAMS_APP_RESTART = 0x6c61,
        /// <summary>
        /// The speeds rise with the number. Level k, counting 0 for slowest, is 0x6c8c + k, so FAST
        /// (k = 3) is 0x6c8f.
        /// </summary>
        UCENGINE_AUTOZOOM_SPEED_SLOWEST = 0x6c8c,
        UCENGINE_AUTOZOOM_SPEED_SLOW = 0x6c8d,
        UCENGINE_AUTOZOOM_SPEED_MEDIUM = 0x6c8e,
        UCENGINE_AUTOZOOM_SPEED_FAST = 0x6c8f,
        UCENGINE_AUTOZOOM_SPEED_FASTEST = 0x6c90,

        /// <summary>
        /// There are three occupied/vacant pairs: panel, sensor and overall status. In each pair,
        /// occupied is the lower number.
        /// </summary>
        PANEL_OCCUPANCY_OCCUPIED = 0x6c91,
        PANEL_OCCUPANCY_VACANT = 0x6c92,
        SENSOR_OCCUPANCY_OCCUPIED = 0x6c93,
        SENSOR_OCCUPANCY_VACANT = 0x6c94,
        OCCUPANCY_STATUS_OCCUPIED = 0x6c95,
        OCCUPANCY_STATUS_VACANT = 0x6c96,

        OCCUPANCY_SENSOR_CONNECTED = 0x6ca1,
        OCCUPANCY_SENSOR_DISCONNECTED = 0x6ca2, 
        CHILDEVICE_LIST_CHANGED = 0x6ca3, 

        UCENG_PANEL_CONNECTED = 0x6cb2,
        MTR_MEETING_APP_CONNECTED = 0x6cb3,

        HUDDLY_L1_GALLERY_VIEW_SUPPORT = 0x6cb4,
        UCENGINE_CAMERA_PIP_ON = 0x6cb6,
        UCENGINE_CAMERA_PIP_OFF = 0x6cb7,
        // 0x6cb8 and 0x6cb9 are the cloud enable/disable pulses (EHydrogenDeviceSerial).

        // The cloud slave's names for joins listed above.
        WIRED_ENABLE_DHCP = ENET_DHCP_ON,
        /// <summary>
        /// WIRED_ENABLE_DHCP is ENET_DHCP_ON (0x443F) and WIRED_LINKLOSS is ENET_LINK_OFF (0x43FB).
        /// Each is a second name for an existing join, not a new number.
        /// </summary>
        WIRED_LINKLOSS = ENET_LINK_OFF,
        PROJECT_FILE_LOADED = XiO_PROJECT_LOADED_STATUS,
        CHLD_DEVICE_LIST_CHANGE = CHILDEVICE_LIST_CHANGED,

        /// <summary>
        /// New joins resume at 0x6cba and run without gaps to the last member, 0x6cd8.
        /// </summary>
        WIFI_ENABLE_DHCP = 0x6cba,
        WIFI_LINKLOSS = 0x6cbb,
        PRIMARY_CAMERA_CONNECTED = 0x6cbc,
        HUDDLY_CAMERA_HDR_DETECTED = 0x6cbd,
        HUDDLY_CAMERA_HDR_ENABLED = 0x6cbe,
        HUDDLY_CAMERA_AUTODETECTED = 0x6cbf,
        PRIMARY_CAMERA_HDR_DETECTED = 0x6cc0,
        PRIMARY_CAMERA_HDR_ENABLED = 0x6cc1,
        UCENGINE_DUAL_DISPLAY_SEAMLESS_SWITCHING = 0x6cc2,
        UCENGINE_DUAL_DISPLAY_VERTICAL_STACK = 0x6cc3,
        UCENGINE_ROUTING_SIMPLE_MODE = 0x6cc4,
        UCENGINE_AUTOZOOM_MODE = 0x6cc5,
        UCPR_CB_ENABLE = 0x6cc6,
        UCPR_CB_CONNECTED = 0x6cc7,
        UCPR_CB_PAIRED = 0x6cc8,
        UCPR_CB_STANDBY = 0x6cc9,
        UCPR_CB_REBOOT = 0x6cca,
        UCPR_CB_ONLINE = 0x6ccb,
        UCPR_CB_MIC_MUTE = 0x6ccc,
        MTRS_READY_CHECK_POSSIBLE = 0x6ccd,
        UCPR_MM_ENABLE = 0x6cce,
        UCPR_COHOSTDUO_ENABLE = 0x6ccf,
        MTR_NOTSUPPORTED_DEVICE_WITH_MTR = 0x6cd0,
        /// <summary>
        /// The six manager event-request joins are consecutive, 0x6cd1 to 0x6cd6, with one per
        /// named child.
        /// </summary>
        CHLD_MgrEventReq_COMPASS = 0x6cd1,
        CHLD_MgrEventReq_DLNA_Client = 0x6cd2,
        CHLD_MgrEventReq_HALF_FIVE = 0x6cd3,
        CHLD_MgrEventReq_HYRDOGEN = 0x6cd4,
        CHLD_MgrEventReq_MTR = 0x6cd5,
        CHLD_MgrEventReq_SPARK = 0x6cd6,
        UPGRADE_RECEIVED_STARTUP = 0x6cd7,
        UPGRADE_RECEIVED_DAILY = 0x6cd8
    }

    /// <summary>
    /// The enum is backed by byte, so each tag must fit 0 to 255. DMInput and ColdPlug are both
    /// 0x01, so a slot byte of 1 matches either name, and a switch can hold only one of them.
    /// </summary>
    enum Slot : byte
    {
        AVBoard = 0x00,
        DMInput = 0x01,
        /// <summary>
        /// The board's vestigial slot that always tags with slot 1.
        /// </summary>
        ColdPlug = 0x01,
        HDMIInput = 0x02,
        AnalogInput = 0x03,
        AudioBoard = 0x07,
        VGAInput = 0x10,
        DMOutput = 0x11,
        HDMIOutput1 = 0x12,
        HDMIOutput2 = 0x13,
    }

    /// <summary>
    /// This is byte-backed like Slot but numbered independently. Casting the byte of Slot.DMOutput
    /// (0x11) to RigelSlot gives RigelSlot.DMInput, so a raw slot byte must be read with the enum
    /// that matches its board.
    /// </summary>
    enum RigelSlot : byte
    {
        Dock = 0x00,          
        Audio = 0x01,        
        Sensors = 0x02,         
        USB = 0x03,        
        DMInput = 0x11,          
	    HDMIInput = 0x12,
	    DMOutput = 0x13,
	    HDMIOutput = 0x14
    }

    /// <summary>
    /// This enum is public, unlike the other enums in this file, which default to internal.
    /// Firmware is 0, so default(SlaveType) and an unset field read as Firmware. The codes rise
    /// from 0x0 to 0x48.
    /// </summary>
    public enum SlaveType
    {
        Firmware = 0x0, 
        ControlSystem = 0x19, 
        TSV = 0x2A,
        AVBoard = 0x2B,
        SlaveMgr = 0x30,
        Lync = 0x31,
        DmTx = 0x32,
        FusionRV = 0x34,
        CCSTx = 0x36,
        VMK = 0x37,
        FITC = 0x38,
        RigelDock = 0x3B,
        SfB = 0x3C,
        FWTestRunner = 0x3D,
        Hydrogen = 0x3E,
        MTRStatus = 0x3F,
        LogitechSync = 0x40,
        UCPR = 0x41,
        HuddlySlave = 0x43,
        JabraSlave = 0x44,
        OccupancySensorSlave = 0x45,
        CRSlave = 0x46,
        DetectDevice = 0x47,
        Videobar70Slv = 0x48
    }

    /// <summary>
    /// Inactive is 0, so an unset DigitalState field reads as Inactive. Any raw level other than 0
    /// or 1 is not a defined member.
    /// </summary>
    enum DigitalState
    {
        Inactive = 0,
        Active = 1
    }

    /// <summary>
    /// The underlying type is int, like Digital. Several Serial numbers, such as 0x6c36 to 0x6c3b
    /// and 0x6c4e, equal Digital members, and only the join kind tells them apart.
    /// </summary>
    enum Serial
    {
        System_Touch_Cal_Target = 0x80F8,
        HDCS_Lync_Client_State_String = 0x45ef,
        HDCS_Lync_Client_Presence_String = 0x45f0,
        HDCS_Lync_Client_Username = 0x45f1,
        HDCS_Lync_Audio_Device = 0x45f2,
        HDCS_Lync_Video_Device = 0x45f3,
        HDCS_Lync_Conversation_State_String = 0x45f4,
        HDCS_Lync_Conversation_Participant_List = 0x45f5,
        HDCS_Lync_Conversation_Subject = 0x45f6,
        HDCS_Lync_Conversation_Inviter = 0x45f7,
        HDCS_Lync_AV_State_String = 0x45f8,
        HDCS_Lync_AV_Audio_Device_URI = 0x45f9,
        HDCS_Lync_App_Share_State_String = 0x45fa,
        HDCS_Lync_App_Share_Controller = 0x45fb,
        HDCS_Lync_App_Share_Local_Shared_Resources = 0x45fc,
        HDCS_Lync_App_Share_Shareable_Resources = 0x45fd,
        HDCS_Lync_App_Share_Sharer = 0x45fe,
        HDCS_Lync_Content_Share_State_String = 0x45ff,
        HDCS_Lync_App_Share_Active_Presenter = 0x4600,
        HDCS_Lync_App_Share_Active_Content = 0x4601,

        CCS200_HDMI_1_CEC_Send = 0x4e32,
        CCS200_HDMI_2_CEC_Send = 0x4e33,
        
        AV_BOARD_CEC_Send = 0x11b,
        /// <summary>
        /// AV_BOARD_CEC_Out is an alias, so both names are join 0x11b.
        /// </summary>
        AV_BOARD_CEC_Out = AV_BOARD_CEC_Send,

        HDCS_FW_TEST_RUNNER_SCRIPT= 0x8107,
        SYSTEM_UTS_HOSTNAME = 0x80FB,
        UTS_WINDOWS_DOMAIN_NAME = 0x80F9,
        UTS_PDNS_SUFFIX_NAME = 0x8100,
        RIGEL_SFB_APP_VERSION = 0x8102,

        // ENET
        ENET_IP_ADDRESS = 0x4394,
        ENET_IP_MASK = 0x4395,
        ENET_DEFAULT_ROUTER = 0x4396,
        ENET_IP_PRIMARY_DNS = 0x43A4,
        ENET_IP_SECONDARY_DNS = 0x43A5,
        ENET_MAC_ADDRESS = 0x439D,

        UPX_TSID = 0x4273,

        SOFTWARE_BUILD = 0x6c3e, 
        PROVISIONING_VERSION = 0x6c3f,
        WINDOWS_BUILD = 0x6c40,
        HUDDLY_SERIAL_NUMBER = 0x6c41,
        HUDDLY_SOFTWARE_VERSION = 0x6c42,
        HUDDLY_CAMERA_VERSION = 0x6c43,
        HUDDLY_UPGRADES_STATUS = 0x6c44,
        /// <summary>
        /// These two joins are reused below under the cloud names PROJECT_USER_NAME (0x8011) and
        /// PROJECT_FILE_VERSION (0x80FE).
        /// </summary>
        SYSTEM_PROJECT_NAME_TEXT_JOIN                = 0x8011,
        SYSTEM_PROJECT_DATE_TEXT_JOIN                = 0x80FE,

        XiO_PROJECT_HASH_VALUE = 0x6c45,
        XiO_PROJECT_NAME = 0x6c46,
        XIO_IPTABLE = 0x8114,
        XIO_FIRMWARE_UPGRADE = 0x8115,

        MTRS_CONFERENCE_MICROPHONE_STATUS = 0x6c36,
        MTRS_CONFERENCE_SPEAKER_STATUS = 0x6c37,
        MTRS_DEFAULT_SPEAKER_STATUS = 0x6c38,
        MTRS_CAMERA_STATUS = 0x6c39,
        MTRS_FRONT_OF_ROOM_DISPLAY_STATUS = 0x6c3a,
        MTRS_MOTION_SENSOR_STATUS = 0x6c3b,
        MTRS_HDMI_INGEST_STATUS = 0x6c3c,
        MTRS_CONTENT_CAMERA_STATUS = 0x6c3d,
        /// <summary>
        /// The eight MTR_IPADDR names take the eight MTRS status numbers in order, 0x6c36 to
        /// 0x6c3d. A string on 0x6c36 therefore matches both MTRS_CONFERENCE_MICROPHONE_STATUS and
        /// MTR_IPADDR_1.
        /// </summary>
        MTR_IPADDR_1 = MTRS_CONFERENCE_MICROPHONE_STATUS,
        MTR_IPADDR_2 = MTRS_CONFERENCE_SPEAKER_STATUS,
        MTR_IPADDR_3 = MTRS_DEFAULT_SPEAKER_STATUS,
        MTR_IPADDR_4 = MTRS_CAMERA_STATUS,
        MTR_IPADDR_5 = MTRS_FRONT_OF_ROOM_DISPLAY_STATUS,
        MTR_IPADDR_6 = MTRS_MOTION_SENSOR_STATUS,
        MTR_IPADDR_7 = MTRS_HDMI_INGEST_STATUS,
        MTR_IPADDR_8 = MTRS_CONTENT_CAMERA_STATUS,

        LOGITECH_SYNC_DATA_TO_XIO = 0x6c47,
        LOGITECH_SYNC_DATA_FROM_XIO = 0x6c48,

        XIO_AUTO_UPDATE_MASTER = 0x6c49,

        UCENGINE_CAMERA_NAME = 0x6c4a,
        UCPR_FIRMWARE = 0x6c4b,

        BYOD_HARDWARE_NAME = 0x6c4d,
        
        UCPR_SERIAL_NUMBER = 0x8117,
        /// <summary>
        /// The UCPR details the cloud slave reads: firmware, serial number and hardware name.
        /// </summary>
        UCPR_RESPONSE_FROM_RESTART_SERVICE = UCPR_FIRMWARE,
        /// <summary>
        /// These are aliases too. The mic-mute join is 0x8117, the UCPR serial number, and the
        /// diagnostic join is 0x6c4d, the BYOD hardware name. Each pair of names is therefore one
        /// number.
        /// </summary>
        UCPR_MIC_MUTE_STATE_FROM_UCPR = UCPR_SERIAL_NUMBER,
        MONITORING_DIAGNOSTIC_GETCALLERES = BYOD_HARDWARE_NAME,
        XIO_COMPRESS_MS_CRESTRON_LOGS = 0x8118,

        RIGEL_CAPTURE_HARDWARE_NAME       = 0x4e3f,
        RIGEL_CAPTURE_HARDWARE_VERSION    = 0x4e40,
        RIGEL_SOUND_BAR_VER_STRING        = 0x4e3d,   //rigel sound bar version string 
        
        UCENGINE_CAMERA_FW_VERSION = 0x6c4c,
        LOGITECH_SYNC_VERSION = 0x6c4e,


        RIGEL_MTR_APP_APP_STATE = 0x8119,
        RIGEL_MTR_APP_TEAMS_VERSION_STATE = 0x811a,
        /// <summary>
        /// The SFB app settings are not in numeric order: THEMES is 0x8112, while the entries
        /// around it run 0x810a to 0x810f.
        /// </summary>
        RIGEL_SFB_APP_SCREEN              = 0x810a,   //MS App SFB screenId Input
        RIGEL_SFB_APP_NAMES               = 0x810b,   //MS App SFB names
        RIGEL_SFB_APP_DUALMON             = 0x810c,   //MS App SFB enable dual monitor display for content
        RIGEL_SFB_APP_THEMES              = 0x8112,   //MS App SFB themes input. 
        RIGEL_SFB_APP_MIC                 = 0x810d,   //MS App SFB select Mic input
        RIGEL_SFB_APP_SPK                 = 0x810e,   //MS App SFB select Spk input
        RIGEL_SFB_APP_DEFSPK              = 0x810f,   //MS App SFB default spk

        /// <summary>
        /// From 0x811b to 0x8133 the numbers run without gaps, across the SFB app settings, the two
        /// camera names and the occupancy sensor address.
        /// </summary>
        RIGEL_SFB_APP_IS_TEAM_DEFAULT_CLIENT = 0x811b,
        RIGEL_SFB_APP_BLUETOOTH_ADVERTISEMENT_ENABLED = 0x811c,
        RIGEL_SFB_APP_AUTO_EXITING_ENABLED = 0x811d,
        RIGEL_SFB_APP_TEAMS_MEETING_ENABLED = 0x811e,
        RIGEL_SFB_APP_WEBEX_METTING_ENABLED = 0x811f,
        RIGEL_SFB_APP_USE_THIRD_PARTY_MEETING_INFO = 0x8120,
        RIGEL_SFB_APP_USE_THIRD_PARTY_MEETING_GUEST_NAME = 0x8121,
        RIGEL_SFB_APP_USE_THIRD_PARTY_MEETING_EMAIL = 0x8122,
        RIGEL_SFB_APP_DUPLICATE_INGEST_DEFAULT = 0x8123,

        RIGEL_SFB_APP_AUDIO_DEFAULT = 0x8124,
        RIGEL_SFB_APP_AUDIO_ENABLE = 0x8125,

        RIGEL_SFB_APP_VIDEO_DEFAULT = 0x8126,
        RIGEL_SFB_APP_VIDEO_ENABLE = 0x8127,
        RIGEL_SFB_APP_WHITEBOARD_DEFAULT = 0x8128,
        RIGEL_SFB_APP_WHITEBOARD_ENABLE = 0x8129,

        RIGEL_SFB_APP_CONTENT_CAMERA_INVERTED = 0x812a,
        RIGEL_SFB_APP_CONTENT_CAMERA_ENHANCEMENT_ENABLED = 0x812b,
        RIGEL_SFB_APP_CONTENT_CAMERA_ID = 0x812c,

        RIGEL_SFB_APP_DISABLE_TEAMS_AUDIO_SHARING = 0x812d,

        RIGEL_SFB_APP_CORTANA_ENABLE = 0x812e,
        RIGEL_SFB_APP_CORTANA_WAKE_WORD_ENABLED = 0x812f,
        RIGEL_SFB_ZOOM_MEETING_ENABLED = 0x8130,

        RIGEL_MTR_APP_ROOM_CAMERA_NAME = 0x8131,
        RIGEL_MTR_APP_CONTENT_CAMERA_NAME = 0x8132,

        OCCUPANCY_SENSOR_IP_ADDRESS = 0x8133,

        MTR_SFB_MEETINGS_ENABLED = 0x8136,
        MTR_ZOOM_MEETINGS_ENABLED = 0x8137,
        MTR_ALLOW_SEND_LOGS = 0x8138,

        MTR_MODERN_AUTHEXCHANGE_ENABLE = 0x8144, // Modern AuthExchange Support

        UCENGINE_ATTACHED_CAMERAS = 0x8146,

        /// <summary>
        /// 0x6c4f to 0x6c60 is one unbroken run covering the Huddly, UC engine, Wi-Fi, version and
        /// upload joins.
        /// </summary>
        HUDDLY_FEATURES_LIST = 0x6c4f,
        HUDDLY_CURR_FRM_MODE = 0x6c50, // Current framing
        HUDDLY_MESSAGE = 0x6c51,

        UCENGINE_CAMERA_IPA = 0x6c52, // Intelligent Proximity Based Auto Framing

        UCENGINE_CAMERA_SET_MANIFEST_URL = 0x6c53,
        HUDDLY_CURR_CAMERA_NAME = 0x6c54,
        HUDDLY_COLLECT_DEVICE_LOGS = 0x6c55,
        UCENGINE_ACTIVE_CONTENT_CAMERA = 0x6c56,
        UCENGINE_ACTIVE_PRESENTER_CAMERA = 0x6c57,
        WIFI_MAC_ADDRESS = 0x6c58,
        WIFI_IP_ADDRESS = 0x6c59,
        WIFI_IPADDR2 = 0x6c5a,
        REBOOT_POLICY = 0x6c5b,
        AUDIOCODE_VERSION = 0x6c5c,
        XCAP_VERSION = 0x6c5d,
        SWIRLIT_VERSION = 0x6c5e,
        BRIDGE_VERSION = 0x6c5f,
        DIAGNOSTIC_UPLOAD_ADDRESS = 0x6c60,

        // The cloud slave's names for joins listed above.
        WIRED_MAC_ADDRESS = ENET_MAC_ADDRESS,
        /// <summary>
        /// WIRED_IP_ADDRESS is 0x4394 and EFIRMWARE_VERSION is 0x6c3e. Because these are aliases,
        /// changing an original value also moves the cloud name.
        /// </summary>
        WIRED_IP_ADDRESS = ENET_IP_ADDRESS,
        WIRED_SUBNETMASK = ENET_IP_MASK,
        WIRED_DNS_ADDRESS = ENET_IP_PRIMARY_DNS,
        HOST_NAME = SYSTEM_UTS_HOSTNAME,
        CS_SERIAL_TSIS = UPX_TSID,
        EFIRMWARE_VERSION = SOFTWARE_BUILD,
        /// <summary>
        /// The primary camera ID uses the Huddly serial-number join 0x6c41. The name and
        /// firmware-version entries use the UC engine camera joins 0x6c4a and 0x6c4c.
        /// </summary>
        PRIMARY_CAMERA_ID = HUDDLY_SERIAL_NUMBER,
        PRIMARY_CAMERA_NAME = UCENGINE_CAMERA_NAME,
        PRIMARY_CAMERA_FIRMWARE_VERSION = UCENGINE_CAMERA_FW_VERSION,
        TEAMS_VERSION = RIGEL_MTR_APP_TEAMS_VERSION_STATE,
        PROJECT_USER_NAME = SYSTEM_PROJECT_NAME_TEXT_JOIN,
        PROJECT_FILE_NAME = XiO_PROJECT_NAME,
        PROJECT_FILE_HASH = XiO_PROJECT_HASH_VALUE,
        PROJECT_FILE_VERSION = SYSTEM_PROJECT_DATE_TEXT_JOIN,
        LOGITECH_SYNC = LOGITECH_SYNC_DATA_TO_XIO,
        IPTABLE_STATUS = XIO_IPTABLE,

    }

    /// <summary>
    /// StartEvent is a public const, so assemblies that reference it compile the literal into their
    /// own code. Changing it takes effect there only after they are rebuilt.
    /// </summary>
    public static class USMDef
    {
        public const string StartEvent = @"UtsSlaveMgrStartEvent";
    }
}
