using System;

namespace Crestron.Net.Utils
{
    /// <summary>
    /// Trace levels and destinations for DbgTrace. Each value is its own bit, so None can be
    /// tested apart from the other levels; All holds every level and destination.
    /// </summary>
    [Flags]
    public enum TraceFlag
    {
        None = 0x01,
        Error = 0x02,
        Information = 0x04,
        Verbose = 0x08,
        File = 0x10,
        Local = 0x20,
        All = Error | Information | Verbose | File | Local
    }
}
