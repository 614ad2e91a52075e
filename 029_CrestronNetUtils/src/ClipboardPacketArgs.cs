/*
 * Event data carrying one raw clipboard packet string in a public field.
 */
using System;

namespace Crestron.Net.Utils
{
    public class ClipboardPacketArgs : EventArgs
    {
        public string packet;
        public ClipboardPacketArgs(string packet)
        {
            this.packet = packet;
        }
    }
}
