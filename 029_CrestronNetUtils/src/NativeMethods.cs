using System;
using System.Runtime.InteropServices;

namespace Crestron.Net.Utils
{
    /// <summary>
    /// Global memory calls used by DelayedDataObject to hand clipboard data to OLE.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern IntPtr GlobalAlloc(int uFlags, int dwBytes);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern IntPtr GlobalFree(HandleRef handle);
    }
}
