using System;
using System.Collections.Concurrent;
using System.Text;
using Crestron.Net.Socket;

namespace UtsSlaveMgr.Tests
{
    /// <summary>
    /// One IPC message seen by the firmware: type, slave (high byte of the flags word), join, value.
    /// </summary>
    public sealed class IpcMsg
    {
        public int Type;
        public int Slave;
        public int Join;
        public string Value;
    }

    /// <summary>
    /// Plays the firmware process: connects to the program's IPC server on 127.0.0.1:49302.
    /// </summary>
    public sealed class Firmware : IDisposable
    {
        public readonly CnTcpCipClientSocketPseudo Socket = new CnTcpCipClientSocketPseudo();
        public readonly BlockingCollection<IpcMsg> Msgs = new BlockingCollection<IpcMsg>();
        public volatile bool Connected;

        public Firmware()
        {
            Socket.SocketEvent += OnEvent;
            Socket.Initialize("127.0.0.1", (int)TcpPort.IPC_SlaveMgr);
        }

        private void OnEvent(object sender, SocketEventArgs args)
        {
            if (args.SocketEventType == SocketEventType.Connected)
            {
                Connected = true;
                return;
            }
            if (args.SocketEventType != SocketEventType.Data)
                return;
            int len = (int)args.CustParam;
            int i = args.IntValue;
            if (len - i < 8) { args.ParseResult = ParseResult.IncompletePacket; return; }
            IpcMsg m = new IpcMsg();
            m.Type = DH.ReadUInt16(args.Data, ref i);
            m.Slave = DH.ReadUInt16(args.Data, ref i) >> 8;
            int dataLen = DH.ReadInt32(args.Data, ref i);
            if (len - i < dataLen) { args.ParseResult = ParseResult.IncompletePacket; return; }
            if (dataLen >= 6)
            {
                m.Join = DH.ReadInt32(args.Data, ref i);
                if (m.Type == 0x43)
                {
                    ushort n = DH.ReadUInt16(args.Data, ref i);
                    m.Value = DH.ReadString(args.Data, ref i, n).TrimEnd((char)0);
                }
                else
                {
                    m.Value = DH.ReadInt16(args.Data, ref i).ToString();
                }
            }
            Msgs.Add(m);
            args.IntValue += 8 + dataLen;
            args.ParseResult = ParseResult.Ok;
        }

        public IpcMsg Next(int type, int join, int ms = 10000)
        {
            return Wait.Take(Msgs, m => m.Type == type && m.Join == join, ms);
        }

        /// <summary>
        /// Sends one IPC message: type, flags word (slave in the high byte), payload length, payload.
        /// </summary>
        public void Send(int type, int slave, byte[] payload)
        {
            byte[] buf = new byte[5 + 8 + payload.Length + 16];
            int len = 5;
            DH.PackInt16(buf, ref len, (ushort)type);
            DH.PackInt16(buf, ref len, (ushort)(slave << 8));
            DH.PackInt32(buf, ref len, payload.Length);
            Array.Copy(payload, 0, buf, len, payload.Length);
            Socket.SendData(buf, 8 + payload.Length, (int)TcpPort.IPC_SlaveMgr);
        }

        public void CreateSlave(int slave)
        {
            Send(0x42, slave, new byte[0]);
        }

        public void Digital(int slave, int join, short value)
        {
            Send(0x21, slave, Payload(join, value));
        }

        public void Analog(int slave, int join, short value)
        {
            Send(0x22, slave, Payload(join, value));
        }

        /// <summary>
        /// Slotted digital (IPC type 87): slot count, slots, join, value.
        /// </summary>
        public void SlottedDigital(int slave, byte[] slots, int join, short value)
        {
            byte[] p = new byte[1 + slots.Length + 6];
            p[0] = (byte)slots.Length;
            Array.Copy(slots, 0, p, 1, slots.Length);
            Array.Copy(Payload(join, value), 0, p, 1 + slots.Length, 6);
            Send(87, slave, p);
        }

        public void Serial(int slave, int join, string value)
        {
            byte[] s = Encoding.ASCII.GetBytes(value);
            byte[] p = new byte[6 + s.Length];
            int i = 0;
            DH.PackInt32(p, ref i, join);
            DH.PackInt16(p, ref i, (ushort)s.Length);
            Array.Copy(s, 0, p, i, s.Length);
            Send(0x43, slave, p);
        }

        public static byte[] Payload(int join, short value)
        {
            byte[] p = new byte[6];
            int i = 0;
            DH.PackInt32(p, ref i, join);
            DH.PackInt16(p, ref i, (ushort)value);
            return p;
        }

        public void Dispose()
        {
            Socket.Dispose();
        }
    }
}
