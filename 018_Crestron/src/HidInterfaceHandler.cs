/*
 * Wraps one HidSharp device interface. OpenAsync always closes first and then opens a stream.
 * StartReading needs that stream and runs a background reader that sends each input report to a
 * callback twice: once as cleaned hex text and once as a labelled value chosen by report ID.
 * WriteAsync sends output reports on the same stream. Close cancels the reader and drops the
 * stream. HidDescriptor walks the report descriptor and leaves its last usage text in UsagePages,
 * which HidDeviceManager uses to choose an interface.
 */
using HidSharp;
using HidSharp.Reports;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Crestron.Net.Utils;

public class HidInterfaceHandler
{
    private HidDevice _device;
    public string _text;
    private HidStream _stream;
    private CancellationTokenSource _readCts;

    public string DevicePath => _device?.DevicePath;

    /// <summary>
    /// Holds only the message for the last usage HidDescriptor visited, because each usage
    /// overwrites it; it stays empty until HidDescriptor runs.
    /// </summary>
    public string UsagePages = "";

    public HidInterfaceHandler(HidDevice device)
    {
        _device = device;
    }

    public async Task<bool> OpenAsync()
    {
        DbgTrace.TraceAlways("[Videobar70Slv][HidInterfaceHandler][TryOpenInterfaceAsync] Task<bool> OpenAsync() IN.");
        // Closing first means a repeated open never leaves an earlier stream or reader running.
        Close();
        // TryOpen runs on the thread pool and reports failure as false instead of throwing; the
        // stream comes back through the out parameter.
        return await Task.Run(() => _device.TryOpen(out _stream));
    }

    public void Close()
    {
        DbgTrace.TraceAlways("[Videobar70Slv][HidInterfaceHandler][Close] IN.");

        // The reader is cancelled before its stream is disposed; the read loop only notices at its
        // next 500 ms wait.
        _readCts?.Cancel();
        _stream?.Dispose();
        // Setting the stream to null makes StartReading and WriteAsync return early until
        // OpenAsync succeeds again.
        _stream = null;
        DbgTrace.TraceAlways("[Videobar70Slv][HidInterfaceHandler][Close] OUT.");
    }

    public void HidDescriptor(Action<string> txtBox)
    {
        int deviceIndex = 1;

        // Enumerate HID descriptors
        Console.WriteLine($"--- Device #{deviceIndex++} ---");
        Console.WriteLine("Device Path: " + _device.DevicePath);

        txtBox?.Invoke("Opened:" + _device.DevicePath);
        var reportDescriptor = _device.GetReportDescriptor();
        foreach (var deviceItem in reportDescriptor.DeviceItems)
        {
            foreach (var usage in deviceItem.Usages.GetAllValues())
            {
                // Each usage value packs the page into the high 16 bits: 0xFF000001 gives page
                // 0xFF00 and usage ID 0x0001.
                ushort usagePage = (ushort)(usage >> 16);
                ushort usageId = (ushort)(usage & 0xFFFF);

                // Pages not in the table come back as "Unknown".
                string pageDescription = UsagePageDescriptions.GetDescription(usagePage);
                string message = $"Usage Page: 0x{usagePage:X4}, Usage ID: 0x{usageId:X4} ({pageDescription})";
                // Overwritten on each pass, so after the loops only the final usage's text
                // remains.
                UsagePages = message;
                Console.WriteLine(message);
                txtBox?.Invoke(message);
            }
            foreach (var report in deviceItem.InputReports)
            {
                string message = $"  Input Report ID: {report.ReportID}, Length: {report.Length}";
                Console.WriteLine(message);
                txtBox?.Invoke(message);

            }

            foreach (var report in deviceItem.OutputReports)
            {
                string message = $"  Output Report ID: {report.ReportID}, Length: {report.Length}";
                Console.WriteLine(message);
                txtBox?.Invoke(message);
            }

            foreach (var report in deviceItem.FeatureReports)
            {
                string message = $"  Feature Report ID: {report.ReportID}, Length: {report.Length}";
                Console.WriteLine(message);
                txtBox?.Invoke(message);
            }

            Console.WriteLine();
        }
        Console.WriteLine("------------------------\n");
    }

    /// <summary>
    /// Does nothing unless OpenAsync has left a readable stream; no error is reported in that case.
    /// </summary>
    public void StartReading(Action<string> onDataReceived)
    {
        if (_stream == null || !_stream.CanRead)
        {
            return;
        }
        _readCts = new CancellationTokenSource();
        var token = _readCts.Token;



        // The token only stops the task from starting if it is already cancelled; after that, the
        // loop below checks it itself.
        Task.Run(async () =>
        {
            // The descriptor dump goes through the same callback, so listeners see it before any
            // report data.
            HidDescriptor(onDataReceived);

            var reportDescriptor = _device.GetReportDescriptor();
            // This automatically runs and processes input reports in the background.
            var receiver = reportDescriptor.CreateHidDeviceInputReceiver();
            // The receiver reads the stream in the background and queues reports; its WaitHandle
            // is signalled while reports are waiting.
            receiver.Start(_stream);

            var buffer = new byte[_device.MaxInputReportLength];
            while (!token.IsCancellationRequested)
            {
                // The 500 ms limit lets the loop see cancellation about every half second even
                // when the device sends nothing.
                if (receiver.WaitHandle.WaitOne(500))
                {
                    while (true)
                    {
                        Report report;
                        // Drains every queued report before going back to waiting.
                        if (!receiver.TryRead(buffer, 0, out report))
                        {
                            // There are no more reports to read
                            break;
                        }

                        // Only report.Length bytes are formatted, giving text such as
                        // "03-02-00-00".
                        string data = BitConverter.ToString(buffer, 0, report.Length);
                        data = CleanHexString(data);
                        onDataReceived?.Invoke($"[{DateTime.Now:HH:mm:ss.fff}]    {data}");

                        // Cleared after formatting so bytes from a longer earlier report cannot
                        // show up in a shorter one.
                        Array.Clear(buffer, 0, buffer.Length); // Clear buffer for next read
                        string reportString = "";
                        // Byte 0 chooses the label and byte 1 is the value for IDs 3 to 6: "03-02"
                        // becomes "People Count:2". The labels are the same strings as
                        // CUpdateRequest's expected keys.
                        int reportID = ParseReportID(data);
                        int data2 = ParseByte2(data);
                        switch (reportID)
                        {
                            case 1:
                                reportString = "Software Version: ";
                                reportString += ParseSoftwareVersion(data);
                                break;
                            case 2:
                                reportString = "IP Address: ";
                                reportString += ParseIpAddress(data);
                                break;
                            case 3:
                                reportString = $"People Count:{data2}";
                                break;
                            case 4:
                                reportString = $"Person Count change:{data2}";
                                break;
                            case 5:
                                reportString = $"Camera Mode:{data2}";
                                break;
                            case 6:
                                reportString = $"PIP Status:{data2}";
                                break;
                            default:
                                // Unknown IDs still show byte 1, or -1 when the cleaned report has
                                // only its ID byte.
                                reportString = $"Report Unknown, value:{data2}";
                                break;
                        }

                        onDataReceived?.Invoke($"[{DateTime.Now:HH:mm:ss.fff}]    {reportString}");


                    }
                }
            }
          
        }, token);

    }
  
  
    /// <summary>
    /// Returns false when no writable stream is open, when the device reports no output reports, or
    /// when the write throws.
    /// </summary>
    public async Task<bool> WriteAsync(byte reportId, byte[] data)
    {

        if (_stream == null || !_stream.CanWrite)
            return false;

        return await Task.Run(() =>
        {
            try
            {
               
                if (_device.MaxOutputReportLength == 0)
                    return false;

                // Byte 0 is the report ID and data fills the rest, cut to fit: with a 64-byte
                // report, only the first 63 data bytes are sent and any unused bytes stay zero.
                var buffer = new byte[_device.MaxOutputReportLength];
                buffer[0] = reportId;
                Array.Copy(data, 0, buffer, 1, Math.Min(data.Length, buffer.Length - 1));

                _stream.Write(buffer);

                return true;
            }
            catch
            {
                return false;
            }
        });
    }

    /// <summary>
    /// Drops trailing "00" entries but always keeps at least two: "05-01-00-00" becomes "05-01",
    /// and "05-00-00" becomes "05-00".
    /// </summary>
    private string CleanHexString(string hex)
    {
        var parts = hex.Split('-').ToList();

        // Remove trailing '00' bytes, keeping the report ID and first value byte
        while (parts.Count > 2 && parts[parts.Count - 1] == "00")
        {
            parts.RemoveAt(parts.Count - 1);
        }

        string reassembled = string.Join("-", parts);
        Console.WriteLine(reassembled);
        return reassembled;
    }

    /// <summary>
    /// Skips the report ID byte and reads ASCII up to the first zero byte, so "01-31-2E-32" gives
    /// "1.2".
    /// </summary>
    private string ParseSoftwareVersion(string s)
    {
        // Split by '-' and convert to bytes
        string[] dataParts = s.Split('-');
        int reportID = Convert.ToInt32(dataParts[0], 16);
        Console.WriteLine($"a = {reportID}");

        // Convert remaining hex pairs to bytes
        byte[] byteData = dataParts
            .Skip(1)
            .Select(p => Convert.ToByte(p, 16))
            .TakeWhile(b => b != 0x00) // stop at 0x00
            .ToArray();

        string sv = System.Text.Encoding.ASCII.GetString(byteData);
        Console.WriteLine("sv = " + sv);

        return sv;
    }

    private string ParseIpAddress(string s)
    {
        // Split by '-'
        string[] dataParts = s.Split('-');

        int reportID = Convert.ToInt32(dataParts[0], 16);
        Console.WriteLine($"a = {reportID}");
        List<byte> ip = new List<byte>();
        for (int i = 1; i <= 4; i++)
        {
            byte octet = i < dataParts.Length ? Convert.ToByte(dataParts[i], 16) : (byte)0;
            ip.Add(octet);
        }

        return string.Join(".", ip);
    }

    /// <summary>
    /// Byte 0 of the dash-separated hex text, read as a number.
    /// </summary>
    private int ParseReportID(string hex)
    {
        string[] parts = hex.Split('-');
        int reportID = Convert.ToInt32(parts[0], 16);
        Console.WriteLine($"reportID = {reportID}");
        return reportID;
    }
    /// <summary>
    /// Byte 1 as a number, or -1 when the text has only one byte.
    /// </summary>
    private int ParseByte2(string hex)
    {
        string[] parts = hex.Split('-');

        if (parts.Length > 1)
        {
            int reportID = Convert.ToInt32(parts[1], 16);
            Console.WriteLine($"reportID = {reportID}");
            return reportID;
        }
        else
        {
            Console.WriteLine("ERROR: Input string hex has one part, two parts were expected .");
            return -1;
        }


    }

    private bool IsVideobar70()
    {
        if ((_device.VendorID == 0x0000) && (_device.ProductID == 0x0000))
        {
            return true;
        }
        return false;
    }


}
