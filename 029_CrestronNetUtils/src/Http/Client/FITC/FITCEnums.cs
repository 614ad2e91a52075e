using System;

namespace Crestron.Net.Utils.Http.Client.FITC
{
    // Value sets of the FITC registration and cloud messages (CloudBson, FITCUtil). They travel as
    // integers in the BSON documents.

    public enum RequestTypeEnum
    {
        Registration = 0,
        Status = 1
    }

    public enum ResponseTypeEnum
    {
        Registration = 0,
        Status = 1
    }

    public enum DeviceResponseStatusEnum
    {
        Failed = 0,
        RegistrationSuccessful = 1,
        RegistrationFailure = 2,
        WaitingForAuthentication = 3,
        RegistrationFITC = 4
    }

    public enum DeviceClassEnum
    {
        Unknown = 0,
        TouchScreenRL = 1
    }

    public enum VendorIdEnum
    {
        Unknown = 0,
        Crestron = 1
    }

    public enum SUBSCRIPTIONMASK_ENUM
    {
        NONE = 0
    }

    public enum ActionTypeStstusEnum
    {
        None = 0
    }

    public enum ActionStatusEnum
    {
        None = 0
    }

    public enum DeviceActionCommandEnum
    {
        None = 0
    }

    public enum AppRequestEnum
    {
        None = 0
    }

    [Flags]
    public enum AppRequestFlagsEnum
    {
        None = 0
    }

    public enum CLOUD_APP_STATUS
    {
        STOPPED = 0,
        RUNNING = 1
    }

    public enum CLOUD_APP_SLAVE_STATE
    {
        SLAVE_OFFLINE = 0,
        SLAVE_ONLINE = 1
    }

    public enum CLOUD_APP_DEVICE_STATE
    {
        OFFLINE = 0,
        ONLINE = 1
    }

    public enum eCloudTransportSpecificType
    {
        None = 0
    }

    public enum DeviceFITCConnectionCommandEnum
    {
        None = 0
    }

    /// <summary>
    /// Whether a group or FITC server is reached over TLS. INSECURE and CLOUD_FITC_UNSCEURE are
    /// other names of NOT_SECURE, CLOUD_FITC_SCEURE of SECURE.
    /// </summary>
    public enum CLOUD_FITC_SCEURE
    {
        NOT_SECURE = 0,
        SECURE = 1,
        INSECURE = NOT_SECURE,
        CLOUD_FITC_UNSCEURE = NOT_SECURE,
        CLOUD_FITC_SCEURE = SECURE
    }

    [Flags]
    public enum ServerAttributes
    {
        None = 0
    }
}
