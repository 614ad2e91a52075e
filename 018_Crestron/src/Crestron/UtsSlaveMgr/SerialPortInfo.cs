using System.Management;

namespace Crestron.UtsSlaveMgr
{
    /// <summary>
    /// State of one serial port's Plug and Play entity (Win32_PnPEntity).
    /// </summary>
    internal class SerialPortInfo
    {
        public SerialPortInfo(ManagementObject entity)
        {
            Name = entity["Name"] as string;
            Caption = entity["Caption"] as string;
            Status = entity["Status"] as string;
            Availability = (entity["Availability"] as ushort?) ?? 0;
            ErrorCleared = (entity["ErrorCleared"] as bool?) ?? false;
            LastErrorCode = (entity["LastErrorCode"] as uint?) ?? 0;
            StatusInfo = (entity["StatusInfo"] as ushort?) ?? 0;
            Present = (entity["Present"] as bool?) ?? false;
        }

        public string Name { get; }
        public string Caption { get; }
        public string Status { get; }
        public ushort Availability { get; }
        public bool ErrorCleared { get; }
        public uint LastErrorCode { get; }
        public ushort StatusInfo { get; }
        public bool Present { get; }
    }
}
