/*
 * Compares two version strings as System.Version values and returns negative, zero or positive
 * like CompareTo; null or malformed strings throw.
 */
namespace Crestron.Utilities.VersionComparison
{
    #region Nameapces

    using System;
    #endregion
    public static class CompareVersionsExtension
    {
        public static int Compare(this string version1, string version2)
        {
            var firstVer = new Version(version1);
            var secondVer = new Version(version2);
            return firstVer.CompareTo(secondVer);
        }
    }
}
