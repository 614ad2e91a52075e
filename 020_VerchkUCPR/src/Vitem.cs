/*
 * Package name and version pair whose two public fields Program serializes to JSON.
 */
using System;

namespace VerchkUCPR
{
    public class Vitem
    {
        public string PkgName = string.Empty;
        public string Version = string.Empty;

        public Vitem( string p, string v)
        {
            PkgName = p;
            Version = v;
        }
    }
}
