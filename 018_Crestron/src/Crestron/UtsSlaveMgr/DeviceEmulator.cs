/*
 * Event argument types that carry a join number together with a value. The serial type carries a
 * string, and the analog and digital types each carry an int. Each constructor only stores its two
 * arguments, and the properties stay settable afterwards.
 */
using System;

namespace Crestron.UtsSlaveMgr
{
    public class HydrogenDeviceSerialUpdateEventArgs : EventArgs
    {
        public int iJoin { get; set; }
        public string str { get; set; }

        public HydrogenDeviceSerialUpdateEventArgs(int j, string v)
        {
            iJoin = j;
            str = v;
        }
    }

    public class HydrogenDeviceAnalogUpdateEventArgs : EventArgs
    {
        public int iJoin { get; set; }
        public int iValue { get; set; }

        public HydrogenDeviceAnalogUpdateEventArgs(int j, int v)
        {
            iJoin = j;
            iValue = v;
        }
    }

    public class HydrogenDeviceDigitalgUpdateEventArgs : EventArgs
    {
        public int iJoin { get; set; }
        public int iValue { get; set; }

        public HydrogenDeviceDigitalgUpdateEventArgs(int j, int v)
        {
            iJoin = j;
            iValue = v;
        }
    }
}
