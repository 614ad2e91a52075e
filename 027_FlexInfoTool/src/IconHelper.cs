/*
 * Turns a shell file icon into a WPF ImageSource: it asks SHGetFileInfo for the icon of a path,
 * small or large by bSmall, converts the returned HICON into a BitmapSource, then frees the
 * handle.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace FlexInfoTool
{
    public static class IconHelper
    {
        public static ImageSource GetIcon(string strPath, bool bSmall)
        {
            Interop.SHFILEINFO info = new Interop.SHFILEINFO(true);
            int cbFileInfo = Marshal.SizeOf(info);
            Interop.SHGFI flags;
            if (bSmall)
            {
                flags = Interop.SHGFI.Icon | Interop.SHGFI.SmallIcon | Interop.SHGFI.UseFileAttributes;
            }
            else
            {
                flags = Interop.SHGFI.Icon | Interop.SHGFI.UseFileAttributes;
            }

            // With UseFileAttributes the shell picks the icon from the name and the attribute
            // passed, so an existing folder gets the directory icon and anything else the normal
            // file icon.
            if (System.IO.Directory.Exists(strPath)) Interop.SHGetFileInfo(strPath, (uint)Interop.FileAttribute.Directory, out info, (uint)cbFileInfo, flags);
            else Interop.SHGetFileInfo(strPath, (uint)Interop.FileAttribute.Normal, out info, (uint)cbFileInfo, flags);

            IntPtr hIcon = info.hIcon;
            BitmapSource bs;
            // DestroyIcon runs in finally, so the handle is released even if the conversion
            // throws.
            try { bs = Imaging.CreateBitmapSourceFromHIcon(hIcon, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions()); }
            finally { Interop.DestroyIcon(hIcon); }
            return bs;
        }
    }
}
