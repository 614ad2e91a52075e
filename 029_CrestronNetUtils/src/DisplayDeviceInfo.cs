/*
 * Holds one monitor's name, short alias, primary flag and bounds, and converts them to and from
 * one comma-separated line. SetDisplayDeviceInfo fills the fields from a Screen and builds
 * AllInfo. ParseDeviceInfo reads such a line back in the same order: name, alias, primary, left,
 * top, width, height.
 */
using System;
using System.DirectoryServices;

namespace Crestron.Net.Utils
{
    public class DisplayDeviceInfo
    {
        public string DeviceName { get { return m_strDeviceName; } set { m_strDeviceName = value; } }
        public string DeviceNameAlias { get { return m_strDeviceNameAlias; } set { m_strDeviceNameAlias = value; } }
        /// <summary>
        /// Read-only from outside; only SetDisplayDeviceInfo and ParseDeviceInfo assign it.
        /// </summary>
        public bool Primary { get { return m_bPrimary; } }
        public int Left { get { return m_iLeft; } set { m_iLeft = value; } }
        public int Top { get { return m_iTop; } set { m_iTop = value; } }
        public int Width { get { return m_iWidth; } set { m_iWidth = value; } }
        public int Height { get { return m_iHeight; } set { m_iHeight = value; } }
        public string AllInfo { get { return m_strInfo; } }




        string m_strDeviceName = "";
        string m_strDeviceNameAlias = "";
        int m_iLeft = 0;
        int m_iTop = 0;
        int m_iWidth = 0;
        int m_iHeight = 0;
        bool m_bPrimary = false;
        string m_strInfo = "";
        public DisplayDeviceInfo()
        {

        }

        public void SetDisplayDeviceInfo(System.Windows.Forms.Screen scr)
        {
            try
            {
                Left = scr.Bounds.Left;
                Top = scr.Bounds.Top;
                Width = scr.Bounds.Width;
                Height = scr.Bounds.Height;
                m_bPrimary = scr.Primary;
                DeviceName = scr.DeviceName;
                int pos = scr.DeviceName.LastIndexOf('\\');
                // The alias is the text after the last backslash, for example "\\.\DISPLAY1" gives
                // "DISPLAY1". With no backslash, LastIndexOf returns -1 and the whole name is
                // kept.
                DeviceNameAlias = scr.DeviceName.Substring(pos + 1);
                m_strInfo = m_strDeviceName;
                m_strInfo += "," + m_strDeviceNameAlias;
                // bool.ToString writes "True" or "False", which the case-insensitive compare in
                // ParseDeviceInfo accepts.
                m_strInfo += "," + m_bPrimary.ToString();
                m_strInfo += "," + Left.ToString();
                m_strInfo += "," + Top.ToString();
                m_strInfo += "," + Width.ToString();
                m_strInfo += "," + Height.ToString();
            }
            catch (Exception ex )
            {
                DbgTrace.TraceError("Exception in SetDisplayDeviceInfo, err={0}", ex.Message);
            }
        }

        public void ParseDeviceInfo(string info)
        {
            try
            {
                // AllInfo takes the input before parsing starts, and fields parsed before a
                // failure keep their new values. A short line throws IndexOutOfRange, and a
                // non-numeric bound throws FormatException; both are only logged. A comma inside
                // the name shifts every later field.
                m_strInfo = info;
                char[] arraySeperator = { ',' };
                string[] arrayInfo;
                arrayInfo = info.Split(arraySeperator);
                int index = 0;
                m_strDeviceName = arrayInfo[index++];
                m_strDeviceNameAlias = arrayInfo[index++];
                m_bPrimary = (string.Compare(arrayInfo[index++], "true", true) == 0) ? true : false;
                Left = Convert.ToInt32(arrayInfo[index++]);
                Top = Convert.ToInt32(arrayInfo[index++]);
                Width = Convert.ToInt32(arrayInfo[index++]);
                Height = Convert.ToInt32(arrayInfo[index++]);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Exception in ParseDeviceInfo, err={0}", ex.Message);
            }
        }

    }

}
