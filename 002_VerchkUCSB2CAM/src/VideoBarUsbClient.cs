/*
 * Wraps one HID device for two jobs: writing a short output report, and reading input reports
 * until both a firmware version and an IP address have arrived. A stream must first be opened with
 * Open or OpenAsync, because ReceiveHandler and Write return early on a null stream.
 * ReceiveHandler turns each report into a dash-separated hex string and trims trailing zero bytes
 * with CleanHexString. It then dispatches on the first byte: report 1 fills FWVersion, report 2
 * fills IPAddress, and reports 3 to 6 are only logged. Another thread may poll FWVersion and
 * IPAddress while the loop runs. Dispose closes the stream and drops the device reference.
 */
using HidSharp;
using HidSharp.Reports;
using HidSharp.Reports.Encodings;
using HidSharp.Reports.Input;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;

namespace VerchkUCSB2CAM
{
    public class VideoBarUSBClient : IHidClient, IDisposable
    {
        private HidDevice _device;
        private HidStream _stream;
        /// <summary>
        /// While true, the receive loop keeps waiting for reports. ReceiveHandler clears it once
        /// both values are in, and any thread can clear it to stop the loop at its next 1 ms wait.
        /// </summary>
        private bool _breadCts = true;
        /// <summary>
        /// Empty until ReceiveHandler parses a report with id 2.
        /// </summary>
        private string _IPAddress = string.Empty;
        /// <summary>
        /// Empty until a report with id 1 is parsed. Callers treat empty as "no version yet".
        /// </summary>
        private string _FWVersion = string.Empty;

        #region Constructor

        public VideoBarUSBClient(HidDevice device)
        {
            Device = device;

        }

        #endregion

        #region Public Properties

        public string DevicePath
        {
            // Null once Dispose has cleared the device.
            get { return Device?.DevicePath; }
        }

        public HidDevice Device
        {
            get { return _device; }
            set { _device = value; }
        }

        /// <summary>
        /// Read thread cts
        /// </summary>
        public bool BReadCts
        {
            get
            {
                return _breadCts;
            }

            set
            {
                _breadCts = value;
            }
        }

        public string FWVersion
        {
            get
            {
                return _FWVersion;
            }

            set
            {
                _FWVersion = value;
            }
        }

        public string IPAddress
        {
            get
            {
                return _IPAddress;
            }

            set
            {
                _IPAddress = value;
            }
        }

        #endregion

        #region Public Methods

        public bool Open()
        {
            // Exceptions from TryOpen propagate to the caller here, unlike OpenAsync, which logs
            // them and returns false.
            return Device.TryOpen(out _stream);
        }

        public void Close()
        {
            // The null-conditional dispose lets Close run again after the stream is already gone.
            _stream?.Dispose();
            _stream = null;
        }

        /// <summary>
        /// Blocking loop that starts a descriptor-based input receiver on the open stream, waits up
        /// to 1 ms per pass and drains all queued reports each time. It returns once reports 1 and
        /// 2 have both been parsed, when the stream is null or unreadable, or after an exception is
        /// logged.
        /// </summary>
        public void ReceiveHandler()
        {
            Log("[ReceiveHandler] ");
            try
            {
                {
                    if (_stream == null)
                    {
                        Log("[ReceiveHandler] _stream == null ");
                        return;
                    }
                    if (!_stream.CanRead)
                    {
                        Log("[ReceiveHandler] !_stream.CanRead ");
                        return;
                    }

                    bool SoftwareVerReceived = false;
                    bool IPAddrReceived = false;

                    HidDeviceInputReceiver inputReceiver = Device.GetReportDescriptor().CreateHidDeviceInputReceiver();

                    try
                    {
                        inputReceiver.Start(_stream);
                        // Sized to the device's largest input report. TryRead places the report id
                        // in byte 0, followed by the payload.
                        byte[] data = new byte[Device.MaxInputReportLength];
 
                        while (BReadCts)
                        {
                            if (inputReceiver.WaitHandle.WaitOne(1))
                            {
                                Report report;

                                while (inputReceiver.TryRead(data, 0, out report))
                                {
                                    // Read Report
                                    string hexString = BitConverter.ToString(data, 0, report.Length);
                                    // For example, "02-C0-A8-01-00-00" becomes "02-C0-A8-01". The
                                    // parsers restore trimmed fields as zeros.
                                    hexString = CleanHexString(hexString);
                                    // Clear Array after convertion to string
                                    Array.Clear(data, 0, data.Length);
                                    string decoded = "";
                                    int reportType = ParseReportID(hexString);
                                    // The second hex field, which is the value logged for reports
                                    // 3 to 6.
                                    int number = ParseByte2(hexString);

                                    switch (reportType)
                                    {
                                        case 1:
                                            decoded = "Software Version: ";
                                            FWVersion = ParseSoftwareVersion(hexString);
                                            decoded += FWVersion;
                                            SoftwareVerReceived = true;
                                            Log("[ReceiveHandler] SoftwareVersion Report value=" + decoded);
                                            // A continue inside the switch moves on to the next
                                            // TryRead. The default case's break has the same
                                            // effect, since nothing follows the switch in the
                                            // inner loop.
                                            continue;
                                        case 2:
                                            decoded = "IP Address: ";
                                            IPAddress = ParseIpAddress(hexString);
                                            decoded += IPAddress;
                                            IPAddrReceived = true;
                                            Log("[ReceiveHandler] IpAddress Report value=" + decoded);
                                            continue;
                                        case 3:
                                            decoded = $"People Count:{number}";
                                            Log("[ReceiveHandler] People Count Report value=" + decoded.ToString());
                                            continue;
                                        case 4:
                                            decoded = $"Person Count change:{number}";
                                            Log("[ReceiveHandler] Person Count Report value=" + decoded.ToString());
                                            continue;
                                        case 5:
                                            decoded = $"PIP Status:{number}";
                                            Log("[ReceiveHandler] PIP Report value=" + decoded.ToString());
                                            continue;
                                        case 6:
                                            decoded = $"Camera Mode:{number}";
                                            Log("[ReceiveHandler] Camera Mode Report value=" + decoded.ToString());
                                            continue;
                                        default:
                                            decoded = $"Report Unknown, value:{number}";
                                            Log("[ReceiveHandler] Unknown Report value=" + decoded.ToString());
                                            break;
                                    }
                                }
                                // Checked after each drained batch. Both flags persist across
                                // batches, so the two reports may arrive in separate wakeups.
                                if (SoftwareVerReceived)
                                {
                                    if (IPAddrReceived)
                                    {
                                        Log("[ReceiveHandler] Have both needed fields");
                                        // Closing the receiver's stream and clearing BReadCts end
                                        // the outer loop after this batch.
                                        inputReceiver.Stream.Close();
                                        inputReceiver = null;
                                        BReadCts = false;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log("[ReceiveHandler] Exception ex=" + ex.Message);
                    }
                }
            }
            catch(Exception ex)
            {
                Log("[ReceiveHandler] Exception ex=" + ex.Message);
            }
            Log("[ReceiveHandler] Finish");
        }

        public void Log(string msg)
        {
            Logger.WriteToLog(msg);
        }

        #endregion

        #region Async Methods

        /// <summary>
        /// Runs TryOpen on the thread pool and returns its result. Exceptions are logged with their
        /// stack trace and reported as false.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> OpenAsync()
        {
            return await System.Threading.Tasks.Task.Run(() =>
            {
                bool ret = false;
                try
                {
                    // Start Device
                    ret = Device.TryOpen(out _stream);
                }

                catch (Exception ex)
                {
                    Log("[VideoBarUSBClient][OpenAsync] Exception =" + ex.StackTrace.ToString());
                }
                return ret;
            });
        }

        /// <summary>
        /// Sends one output report of three bytes: the report id, one data byte and a trailing
        /// zero, e.g. Write(0x0D, 1) sends 0D-01-00. Returns false on a null or non-writable
        /// stream, or when the write throws.
        /// </summary>
        public bool Write(byte reportId, byte data)
        {
            Log("[VideoBarUSBClient][Write] ");
            if (_stream == null)
            {
                Log("[VideoBarUSBClient][Write] bad stream - _stream == null");
                return false;
            }

            if (!(_stream).CanWrite)
            {
                Log("[VideoBarUSBClient][Write] bad stream- !_stream.CanWrite");
                return false;
            }

            try
            {
                var buffer = new byte[3];
                buffer[0] = reportId;
                buffer[1] = data;

                _stream.Write(buffer);
                return true;
            }
            catch (Exception ex)
            {
                Log("[VideoBarUSBClient][Write] Exception =" + ex.StackTrace.ToString());
                return false;
            }
        }

        #endregion 
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes and clears the stream and clears the device reference, after which DevicePath
        /// returns null. Exceptions are logged rather than thrown.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            try
            {
                if (bDisposing == true)
                {
                    if (_stream != null)
                    {
                        _stream.Close();
                        _stream = null;

                    }
                    if (_device != null)
                    {
                        _device = null;
                    }
                    Log("[VideoBarUSBClient][Dispose] Dispose done!");
                }
            }
            catch (Exception ex)
            {
                Log("[VideoBarUSBClient][Dispose] Exception on Dispose, err=" + ex.Message);
            }
        }


        #region HidReceiverProgram Methods
        /// <summary>
        /// Only logs. It exists to satisfy IHidClient.
        /// </summary>
        public void SendHandler()
        {
            Log("[SendHandler] Not needed");
        }
        #endregion


        #region Private Methods

        /// <summary>
        /// Removes trailing "00" fields from a dash-separated hex string, e.g. "03-05-00-00"
        /// becomes "03-05". Zeros inside the data stay, because the loop stops at the first
        /// non-zero field from the end. An all-zero report becomes an empty string.
        /// </summary>
        string CleanHexString(string hex)
        {
            string cleanString = string.Empty;
            try
            {
                var hexParts = hex.Split('-').ToList();
                while (hexParts.Count > 0 && hexParts[hexParts.Count - 1] == "00")
                {
                    hexParts.RemoveAt(hexParts.Count - 1);
                }

                cleanString = string.Join("-", hexParts);
                Log("[VideoBarUSBClient][ParseSoftwareVersion] " + cleanString);
            }
            catch (Exception ex)
            {
                Log("[VideoBarUSBClient][CleanHexString] Exception =" + ex.StackTrace.ToString());
            }
            return cleanString;
        }
        /// <summary>
        /// Skips the report-id field, converts the remaining fields to bytes, stops at the first
        /// zero byte and decodes the rest as ASCII, e.g. "01-31-2E-32" gives "1.2". Returns an
        /// empty string when only the id is present, or on a parse failure.
        /// </summary>
        string ParseSoftwareVersion(string s)
        {
            string sv = string.Empty;
            try
            {
                byte[] bytes = s.Split('-')
                   .Skip(1)
                   .Select(p => Convert.ToByte(p, 16))
                   .TakeWhile(b => b != 0)
                   .ToArray();
                sv = Encoding.ASCII.GetString(bytes);
                Log($"[VideoBarUSBClient][ParseSoftwareVersion] sv = {sv}");
            }
            catch (Exception ex)
            {
                Log("[VideoBarUSBClient][ParseSoftwareVersion] Exception =" + ex.StackTrace.ToString());
            }
            return sv;
        }

        string ParseIpAddress(string s)
        {
            string ip = string.Empty;
            try
            {
                var hexArray = s.Split('-');

                int reportID = Convert.ToInt32(hexArray[0], 16);

                List<byte> ipList = new List<byte>();
                for (int i = 1; i <= 4; i++)
                {
                    var subHex = i < hexArray.Length ? Convert.ToByte(hexArray[i], 16) : (byte)0;
                    ipList.Add(subHex);
                }
                ip = string.Join(".", ipList);
                Log("[VideoBarUSBClient][ParseIpAddress] " + ip);

            }
            catch (Exception ex)
            {
                Log("[VideoBarUSBClient][ParseIpAddress] Exception =" + ex.StackTrace.ToString());
            }
            return ip;
        }

        /// <summary>
        /// Returns the first field as an integer, or 0 if it cannot be parsed, such as the empty
        /// string from an all-zero report. A 0 lands in the default case.
        /// </summary>
        int ParseReportID(string hex)
        {
            int result = 0;
            string part = string.Empty;
            try
            {
                var arr = hex.Split('-');
                result = Convert.ToInt32(arr[0], 16);
            }
            catch(Exception ex)
            {
                Log("[VideoBarUSBClient][ParseReportID] Exception =" + ex.StackTrace.ToString());
            }
            return result;
        }

        /// <summary>
        /// Returns the second field, or 0 when it is absent. For example, "03-00" trims to "03", so
        /// the index failure is logged and mapped to 0, which matches the trimmed value.
        /// </summary>
        int ParseByte2(string hex)
        {
            int result = 0;
            try
            {
                var arr = hex.Split('-');
                result = Convert.ToInt32(arr[1], 16);
            }
            catch (Exception ex)
            {
                Log("[VideoBarUSBClient][ParseByte2] Exception =" + ex.StackTrace.ToString());
            }
            return result;
        }

        #endregion
    }
}
