using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using HidSharp;
using HidSharp.Reports;

namespace USBInterface
{
    /// <summary>
    /// HID access for the USB tools: lists the attached HID interfaces, reads their report
    /// layout, sends raw output reports and queues the input reports that arrive.
    /// </summary>
    public static class USBHidInterface
    {
        /// <summary>
        /// One attached HID interface. ReadQueue holds the input reports read after
        /// InitReadStream, each as a char[] of the report's bytes, report ID first.
        /// </summary>
        public struct USBHIDDeviceDetails
        {
            public ushort VID;
            public ushort PID;
            public string manufacturer;
            public string product;
            public string devicePath;
            public MsgQueue ReadQueue;
            internal ReadContext reader;
        }

        /// <summary>
        /// The reports an interface offers, one entry per report ID and direction.
        /// </summary>
        public struct HID_DEVICE
        {
            public HID_DATA[] InputData;
            public HID_DATA[] OutputData;
        }

        public struct HID_DATA
        {
            public ushort UsagePage;
            public byte ReportID;
        }

        internal class ReadContext
        {
            public HidStream Stream;
            public Thread Thread;
            public volatile bool Stop;
        }

        private static DeviceList s_devices;

        /// <summary>
        /// The device list the wrapper reads; the machine's own unless another is set.
        /// </summary>
        internal static DeviceList Devices
        {
            get { return s_devices ?? DeviceList.Local; }
            set { s_devices = value; }
        }

        /// <summary>
        /// Lists every attached HID interface. Empty when none is attached or the list cannot
        /// be read.
        /// </summary>
        public static USBHIDDeviceDetails[] getConnectedDevices()
        {
            List<USBHIDDeviceDetails> list = new List<USBHIDDeviceDetails>();
            try
            {
                foreach (HidDevice dev in Devices.GetHidDevices())
                {
                    USBHIDDeviceDetails details = new USBHIDDeviceDetails();
                    details.VID = (ushort)dev.VendorID;
                    details.PID = (ushort)dev.ProductID;
                    details.devicePath = dev.DevicePath;
                    details.manufacturer = ReadString(() => dev.GetManufacturer());
                    details.product = ReadString(() => dev.GetProductName());
                    list.Add(details);
                }
            }
            catch (Exception)
            {
            }
            return list.ToArray();
        }

        /// <summary>
        /// Fills hidDevice with the input and output reports of the interface at devicePath.
        /// Both arrays are empty when the interface is gone or its descriptor cannot be read.
        /// </summary>
        public static bool OpenFillHIDDeviceDetails(string devicePath, ref HID_DEVICE hidDevice)
        {
            hidDevice.InputData = new HID_DATA[0];
            hidDevice.OutputData = new HID_DATA[0];
            try
            {
                HidDevice dev = FindDevice(devicePath);
                if (dev == null)
                    return false;

                ReportDescriptor descriptor = dev.GetReportDescriptor();
                hidDevice.InputData = descriptor.InputReports.Select(ToHidData).ToArray();
                hidDevice.OutputData = descriptor.OutputReports.Select(ToHidData).ToArray();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes one output report; data[0] is the report ID. A report shorter than the
        /// interface's output report is zero-padded to that length.
        /// </summary>
        public static bool SendRawHidReport(string devicePath, byte[] data)
        {
            try
            {
                HidDevice dev = FindDevice(devicePath);
                if (dev == null)
                    return false;

                byte[] report = data;
                int length = dev.GetMaxOutputReportLength();
                if (data.Length < length)
                {
                    report = new byte[length];
                    Array.Copy(data, report, data.Length);
                }

                HidStream stream;
                if (!dev.TryOpen(out stream))
                    return false;
                using (stream)
                {
                    stream.Write(report);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Opens the interface for reading and queues each input report in ReadQueue until
        /// CleanUp.
        /// </summary>
        public static bool InitReadStream(ref USBHIDDeviceDetails details)
        {
            if (details.ReadQueue == null)
                details.ReadQueue = new MsgQueue(details.devicePath);
            try
            {
                HidDevice dev = FindDevice(details.devicePath);
                HidStream stream;
                if (dev == null || !dev.TryOpen(out stream))
                    return false;

                ReadContext context = new ReadContext { Stream = stream };
                MsgQueue queue = details.ReadQueue;
                context.Thread = new Thread(() => ReadLoop(context, queue));
                context.Thread.IsBackground = true;
                details.reader = context;
                context.Thread.Start();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Stops the reading started by InitReadStream, closes the interface and empties the
        /// queue.
        /// </summary>
        public static void CleanUp(ref USBHIDDeviceDetails details)
        {
            ReadContext context = details.reader;
            details.reader = null;
            if (context != null)
            {
                context.Stop = true;
                try
                {
                    context.Stream.Close();
                }
                catch (Exception)
                {
                }
                context.Thread.Join(1000);
            }
            if (details.ReadQueue != null)
            {
                details.ReadQueue.Dispose();
                details.ReadQueue = null;
            }
        }

        public static string numToHexString(ushort num)
        {
            return num.ToString("X4");
        }

        private static void ReadLoop(ReadContext context, MsgQueue queue)
        {
            byte[] buffer = new byte[context.Stream.Device.GetMaxInputReportLength()];
            while (!context.Stop)
            {
                int count;
                try
                {
                    count = context.Stream.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception)
                {
                    break;
                }
                if (count <= 0)
                    continue;

                char[] report = new char[count];
                for (int i = 0; i < count; i++)
                    report[i] = (char)buffer[i];
                queue.PushMsg(report);
            }
        }

        private static HidDevice FindDevice(string devicePath)
        {
            return Devices.GetHidDevices().FirstOrDefault(d => d.DevicePath == devicePath);
        }

        private static HID_DATA ToHidData(Report report)
        {
            uint usage = report.GetAllUsages().FirstOrDefault();
            if (usage == 0 && report.DeviceItem != null)
                usage = report.DeviceItem.Usages.GetAllValues().FirstOrDefault();
            return new HID_DATA { UsagePage = (ushort)(usage >> 16), ReportID = report.ReportID };
        }

        private static string ReadString(Func<string> read)
        {
            try
            {
                return read() ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
