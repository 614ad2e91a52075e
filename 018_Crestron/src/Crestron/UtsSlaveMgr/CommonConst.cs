namespace Crestron.UtsSlaveMgr
{
    /// <summary>
    /// Window message values used to switch the display off and on.
    /// </summary>
    internal static class CommonConst
    {
        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_MONITORPOWER = 0xF170;
    }
}
