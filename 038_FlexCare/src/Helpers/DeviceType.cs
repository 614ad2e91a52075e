namespace FlexCare.Helpers
{
    // Standardized types
    public enum DeviceType {Brkt, UcEngine, TouchPanel, VideoIngest, Camera, Audio, VideoExtender }

    // User Control model
    public enum UcModel { NONE, SC, BC, AS, RL2, SR, LN, DELL }

    /// <summary>
    /// NONE is 0, so an unset UcAppMode reads as NONE.
    /// </summary>
    public enum UcAppMode { NONE, Teams, Zoom }

    // Network adapter ID base on if Realtek driver or newer Intel driver
    public enum IntelLanType { RealTek = 1, I219 = 2 }
}
