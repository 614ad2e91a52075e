/*
 * Formats seconds as mm:ss, e.g. 75 gives "01:15"; whole hours are dropped.
 */
using System;

namespace FlexInfoTool
{
    public static class TimeSpanHelper
    {
        public static string GetTimeSpan(double ProgressTime)
        {
            var ts = TimeSpan.FromSeconds(ProgressTime);
            return ts.ToString(@"mm\:ss");
        }
    }
}
