/*
 * Plain notification record: version, time and severity stay unparsed strings, Content carries the
 * text, and ContentId is an integer that defaults to 0.
 */
using System;

namespace Net.IOTHUB.Hydrogen.Devices
{
    public class Notification
    {
        public string Version
        {
            get;
            set;
        }
        public string Time
        {
            get;
            set;
        }
        public string Severity
        {
            get;
            set;
        }
        public string Content
        {
            get;
            set;
        }
        public int ContentId
        {
            get;
            set;
        }

    }
}
