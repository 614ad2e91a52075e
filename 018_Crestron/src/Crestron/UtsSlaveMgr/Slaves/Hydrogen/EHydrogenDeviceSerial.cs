namespace Crestron.UtsSlaveMgr
{
    /// <summary>
    /// The joins the Hydrogen slave reads its MTR and UCPR status from, and the pulses it sends
    /// when the cloud connection is switched on or off.
    /// </summary>
    enum EHydrogenDeviceSerial
    {
        MTRConferenceMic        = Serial.MTR_IPADDR_1,
        MTRConferenceSpeaker    = Serial.MTR_IPADDR_2,
        MTRDefaultSpk           = Serial.MTR_IPADDR_3,
        MTRCamera               = Serial.MTR_IPADDR_4,
        MTRFronofRoomDisplay    = Serial.MTR_IPADDR_5,
        MTRMotiomSensor         = Serial.MTR_IPADDR_6,
        MTRHdmiIngest           = Serial.MTR_IPADDR_7,
        MTRContentCam           = Serial.MTR_IPADDR_8,

        UCPR_FirmwareVersion    = Serial.UCPR_RESPONSE_FROM_RESTART_SERVICE,
        UCPR_SerialNumber       = Serial.UCPR_MIC_MUTE_STATE_FROM_UCPR,
        UCPR_DeviceHardware     = Serial.MONITORING_DIAGNOSTIC_GETCALLERES,

        CloudEnable             = 0x6cb8,
        CloudDisable            = 0x6cb9,
    }
}
