// Stands in for LibUsbDotNet.Main's UsbDeviceFinder, UsbSetupPacket and ErrorCode.
namespace LibUsbDotNet.Main
{
    public enum ErrorCode
    {
        Success = 0
    }

    public class UsbDeviceFinder
    {
        public UsbDeviceFinder(int vid, int pid)
        {
            Vid = vid;
            Pid = pid;
        }

        public int Vid { get; private set; }

        public int Pid { get; private set; }

        public bool Check(int vid, int pid)
        {
            return Vid == vid && Pid == pid;
        }
    }

    public struct UsbSetupPacket
    {
        public byte RequestType;
        public byte Request;
        public short Value;
        public short Index;
        public short Length;

        public UsbSetupPacket(byte requestType, byte request, short value, short index, short length)
        {
            RequestType = requestType;
            Request = request;
            Value = value;
            Index = index;
            Length = length;
        }
    }
}
