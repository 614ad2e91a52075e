using System.Collections.Generic;
using System.Windows.Forms;

namespace UCSessionZeroManager
{
    public class ScreenInfo
    {
        public string Name { get; set; }
        public bool IsPrimary { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
    }

    /// <summary>
    /// The displays attached to this session.
    /// </summary>
    public static class Monitors
    {
        public static List<ScreenInfo> GetScreensEx()
        {
            List<ScreenInfo> screens = new List<ScreenInfo>();
            foreach (Screen s in Screen.AllScreens)
            {
                screens.Add(new ScreenInfo { Name = s.DeviceName, IsPrimary = s.Primary, Height = s.Bounds.Height, Width = s.Bounds.Width });
            }
            return screens;
        }
    }
}
