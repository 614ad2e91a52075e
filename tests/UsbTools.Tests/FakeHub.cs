using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HidSharp;

namespace UsbTools.Tests
{
    /// <summary>
    /// A Flex Hub on the HID list: output reports 100-107 carry the key path, 115 the value,
    /// 0x76 ('v') asks for the value at the first n keys (0x5n sets it), 0x7A reboots. Replies
    /// come back as input report 1: ID, two header bytes, then the text.
    /// </summary>
    class FakeHub : HidDevice
    {
        public const int ReportLength = 65;
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        public readonly List<byte[]> Writes = new List<byte[]>();
        public readonly BlockingCollection<byte[]> Replies = new BlockingCollection<byte[]>();
        readonly string[] _keys = new string[16];
        readonly string _path;
        readonly int _pid;

        public FakeHub(string path, int pid = 0x0086) { _path = path; _pid = pid; }

        public override int VendorID => 0x14BE;
        public override int ProductID => _pid;
        public override int ReleaseNumberBcd => 0x100;
        public override string DevicePath => _path;
        public override int GetMaxInputReportLength() => ReportLength;
        public override int GetMaxOutputReportLength() => ReportLength;
        public override int GetMaxFeatureReportLength() => 0;
        public override string GetFileSystemName() => _path;
        public override string GetFriendlyName() => "Flex Hub";

        public override byte[] GetRawReportDescriptor()
        {
            var d = new List<byte> { 0x06, 0x00, 0xFF, 0x09, 0x01, 0xA1, 0x01 };
            void Report(byte id, byte kind) => d.AddRange(new byte[] { 0x85, id, 0x09, 0x01, 0x15, 0x00, 0x26, 0xFF, 0x00, 0x75, 0x08, 0x95, 0x40, kind, 0x02 });
            Report(1, 0x81);
            foreach (byte id in new byte[] { 100, 101, 102, 103, 104, 105, 106, 107, 115, 0x76, 0x7A })
                Report(id, 0x91);
            d.Add(0xC0);
            return d.ToArray();
        }

        protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig) => new Stream(this);

        public IEnumerable<string> SentTexts => Writes.Where(w => w[0] >= 100 && w[0] <= 115)
            .Select(w => Encoding.ASCII.GetString(w, 1, w.Length - 1).TrimEnd('\0'));

        void OnWrite(byte[] report)
        {
            lock (Writes) Writes.Add(report);
            string text = Encoding.ASCII.GetString(report, 1, report.Length - 1).TrimEnd('\0');
            if (report[0] >= 100 && report[0] < 100 + _keys.Length)
                _keys[report[0] - 100] = text;
            else if (report[0] == 0x76)
            {
                int n = report[1] & 0x0F;
                string path = string.Join("/", _keys.Take(n));
                if ((report[1] & 0xF0) == 0x50)
                    Values[path] = _keys[15];
                else if (Values.TryGetValue(path, out string value))
                {
                    byte[] reply = new byte[ReportLength];
                    reply[0] = 1;
                    reply[2] = (byte)value.Length;
                    Encoding.ASCII.GetBytes(value, 0, value.Length, reply, 3);
                    Replies.Add(reply);
                }
            }
        }

        class Stream : HidStream
        {
            readonly FakeHub _hub;
            bool _closed;
            public Stream(FakeHub hub) : base(hub) { _hub = hub; ReadTimeout = 200; }
            public override int ReadTimeout { get; set; }
            public override int WriteTimeout { get; set; }
            public override void GetFeature(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override void SetFeature(byte[] buffer, int offset, int count) => throw new NotSupportedException();

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (_closed) throw new ObjectDisposedException("stream");
                if (!_hub.Replies.TryTake(out byte[] reply, ReadTimeout)) throw new TimeoutException();
                Array.Copy(reply, 0, buffer, offset, Math.Min(count, reply.Length));
                return Math.Min(count, reply.Length);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                if (_closed) throw new ObjectDisposedException("stream");
                _hub.OnWrite(buffer.Skip(offset).Take(count).ToArray());
            }

            protected override void Dispose(bool disposing) { _closed = true; base.Dispose(disposing); }
        }
    }

    class FakeDeviceList : DeviceList
    {
        readonly Device[] _devices;
        public FakeDeviceList(params Device[] devices) { _devices = devices; }
        public override IEnumerable<Device> GetAllDevices() => _devices;
        public override bool AreDriversBeingInstalled => false;
    }
}
