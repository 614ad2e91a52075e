/*
 * Holds a package name, a version and an IPA value as public fields set by the constructor.
 */
using System;

namespace VerchkFlexHub
{
    public class Vitem
    {
        public string PkgName = String.Empty;
        public string Version = String.Empty;
        public string IPA = String.Empty;
        public Vitem(string p, string v, string ipa)
        {
            PkgName = p;
            Version = v;
            IPA = ipa;
        }
    }
}
