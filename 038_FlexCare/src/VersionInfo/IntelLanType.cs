namespace FlexCare.VersionInfo
{
    // Network adapter ID base on if Realtek driver or newer Intel driver
    public enum IntelLanType { RealTek =1,  I219 = 02}
}
