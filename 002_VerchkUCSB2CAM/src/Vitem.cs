/*
 * Result record serialized to JSON, holding package name, version and IP address, all set by the
 * constructor.
 */
using System;

namespace VerchkUCSB2CAM
{
    public class Vitem
    {
        public string PkgName = string.Empty;
        public string Version = string.Empty;
        public string IPAddress = string.Empty;
        public Vitem(string p, string v, string ip)
        {
            PkgName = p;
            Version = v;
            IPAddress = ip;
        }
    }
    ;
}
