// Stands in for the sound bar on the USB bus. The attached bars are named by the environment
// variable LIBUSB_SOUNDBAR: entries "vid:pid=a.b.c.d" (hex ids, decimal version bytes) split by ';',
// e.g. "14be:0032=1.4.0.7". Each bar answers the vendor requests of the sound bar's firmware:
// IN request 0x05 value 0x02 reads the four version bytes, OUT request 0x03 value 0x02 or 0x08
// selects the UAC2 mode, taken on the next reset (product id 0x32 becomes 0x33). Any other
// request stalls.
using System;
using System.Collections.Generic;
using System.Globalization;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    internal class SoundBarSim
    {
        public const string Variable = "LIBUSB_SOUNDBAR";
        private static readonly HashSet<string> s_switched = new HashSet<string>();

        private readonly string _entry;
        private readonly byte[] _version;
        private bool _switchRequested;

        private SoundBarSim(string entry, int vid, int pid, byte[] version)
        {
            _entry = entry;
            Vid = vid;
            Pid = pid;
            _version = version;
        }

        public int Vid { get; private set; }

        public int Pid { get; private set; }

        public static IEnumerable<SoundBarSim> Attached()
        {
            string value = Environment.GetEnvironmentVariable(Variable) ?? string.Empty;
            foreach (string raw in value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string entry = raw.Trim();
                string[] idAndVersion = entry.Split('=');
                string[] ids = idAndVersion[0].Split(':');
                if (ids.Length != 2)
                    continue;
                int vid = int.Parse(ids[0], NumberStyles.HexNumber);
                int pid = int.Parse(ids[1], NumberStyles.HexNumber);
                byte[] version = new byte[4];
                if (idAndVersion.Length > 1)
                {
                    string[] parts = idAndVersion[1].Split('.');
                    for (int i = 0; i < version.Length && i < parts.Length; i++)
                        version[i] = byte.Parse(parts[i], CultureInfo.InvariantCulture);
                }
                lock (s_switched)
                {
                    if (pid == 0x32 && s_switched.Contains(entry))
                        pid = 0x33;
                }
                yield return new SoundBarSim(entry, vid, pid, version);
            }
        }

        public bool Control(UsbSetupPacket packet, byte[] buffer, int length, out int transferred)
        {
            transferred = 0;
            bool deviceToHost = (packet.RequestType & 0x80) != 0;
            bool vendor = (packet.RequestType & 0x60) == 0x40;
            if (!vendor)
                return false;

            if (deviceToHost && packet.Request == 0x05 && packet.Value == 0x02)
            {
                transferred = Math.Min(Math.Min(length, (ushort)packet.Length), _version.Length);
                Array.Copy(_version, buffer, transferred);
                return true;
            }
            if (!deviceToHost && packet.Request == 0x03 && (packet.Value == 0x02 || packet.Value == 0x08) && Pid == 0x32)
            {
                _switchRequested = true;
                transferred = Math.Min(length, (ushort)packet.Length);
                return true;
            }
            return false;
        }

        public void Reset()
        {
            if (_switchRequested)
            {
                lock (s_switched) s_switched.Add(_entry);
            }
        }
    }
}
