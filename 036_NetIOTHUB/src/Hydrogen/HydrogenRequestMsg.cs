/*
 * Pairs a request kind with an untyped payload through plain properties that do no checks. A new
 * instance has Type GetState, the enum's zero value, and a null Msg.
 */
using Net.IOTHUB.Hydrogen.Enums;

namespace Net.IOTHUB.Hydrogen
{
    public class HydrogenRequestMsg
    {
        object _msg;
        HydrogenRequestType _Type;
        public HydrogenRequestType Type
        {
            get
            {
                return _Type;
            }
            set
            {
                _Type = value;
            }
        }

        public object Msg
        {
            get
            {
                return _msg;
            }
            set
            {
                _msg = value;
            }
        }
    }
}
