/*
 * Holds one display's name, short alias, primary flag and bounds, and converts them to and from a
 * comma-separated record ordered name, alias, primary, left, top, width, height.
 * SetDisplayDeviceInfo fills the fields from a Windows Forms Screen and builds that record, and
 * ParseDeviceInfo reads such a record back. Both methods log and swallow exceptions, so a failure
 * partway leaves the fields set up to the failing step.
 */
using System;

namespace Crestron.Net.Utils
{
    public class DisplayDeviceInfo
    {
        string m_strDeviceName = "";
        string m_strDeviceNameAlias = "";
        public string DeviceName
        {
            get
            {
                return m_strDeviceName;
            }
            set
            {
                m_strDeviceName = value;
            }
        }

        public string DeviceNameAlias
        {
            get
            {
                return m_strDeviceNameAlias;
            }
            set
            {
                m_strDeviceNameAlias = value;
            }
        }

        int m_iLeft;
        int m_iTop;
        int m_iWidth;
        int m_iHeight;
        /// <summary>
        /// Primary has no public setter; only SetDisplayDeviceInfo and ParseDeviceInfo assign it.
        /// </summary>
        bool m_bPrimary;

        public bool Primary
        {
            get
            {
                return m_bPrimary;
            }
        }
        public int Left
        {
            get
            {
                return m_iLeft;
            }
            set
            {
                m_iLeft = value;
            }
        }
        public int Top
        {
            get
            {
                return m_iTop;
            }
            set
            {
                m_iTop= value;
            }
        }
        public int Width
        {
            get
            {
                return m_iWidth;
            }
            set
            {
                m_iWidth = value;
            }
        }
        public int Height
        {
            get
            {
                return m_iHeight;
            }
            set
            {
                m_iHeight = value;
            }
        }

        /// <summary>
        /// Backs AllInfo; it stays empty until one of the two methods runs.
        /// </summary>
        string m_strInfo = "";
        public string AllInfo
        {
            get
            {
                return m_strInfo;
            }
        }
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
                // The alias is the text after the last backslash, e.g. "\\.\DISPLAY1" gives
                // "DISPLAY1"; with no backslash LastIndexOf returns -1 and the whole name is kept.
                int iPos = scr.DeviceName.LastIndexOf('\\');
                DeviceNameAlias = scr.DeviceName.Substring(iPos + 1);

                m_strInfo = m_strDeviceName;
                m_strInfo += "," + m_strDeviceNameAlias;
                // bool.ToString writes "True" or "False", which ParseDeviceInfo accepts because
                // its comparison ignores case.
                m_strInfo += "," + m_bPrimary.ToString();
                m_strInfo += "," + Left.ToString();
                m_strInfo += "," + Top.ToString();
                m_strInfo += "," + Width.ToString();
                m_strInfo += "," + Height.ToString();
            }  
            catch( Exception ex )
            {
                DbgTrace.TraceError("Exception in SetDisplayDeviceInfo, err={0}", ex.Message );
            }
            return;
        }

        //devname,devaliasname,bprimary,x,y,width,height
        public void ParseDeviceInfo( string info )
        {
            try
            {
                // The raw input is stored before parsing, so AllInfo returns it even when parsing
                // later fails.
                m_strInfo = info;
                char[] delimiterChars = { ',' };

                // Fields are read by position: fewer than seven pieces throw
                // IndexOutOfRangeException, caught below, and pieces beyond the seventh are
                // ignored.
                string[] arrData = info.Split(delimiterChars);
                int cnt = 0;

                m_strDeviceName = arrData[cnt++];
                m_strDeviceNameAlias = arrData[cnt++];
                // Any text other than "true", in any letter case, gives false.
                m_bPrimary = ( String.Compare( arrData[cnt++], "true", true) == 0 );

                // Convert.ToInt32 throws FormatException on non-numeric text, leaving this and the
                // later bounds unchanged.
                Left = Convert.ToInt32(arrData[cnt++]);
                Top = Convert.ToInt32(arrData[cnt++]);
                Width = Convert.ToInt32(arrData[cnt++]);
                Height = Convert.ToInt32(arrData[cnt++]);
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Exception in ParseDeviceInfo, err={0}", e.Message);
            }
            return;
        }
    }
}
