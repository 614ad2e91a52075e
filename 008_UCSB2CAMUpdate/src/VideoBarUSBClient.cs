/*
 * Wraps one HidSharp device and its stream. Open or OpenAsync fill _stream, Write and WriteAsync
 * send reports through it and return false while it is null or unwritable, and Close or Dispose
 * release it. Program uses the constructor, OpenAsync, WriteAsync, DevicePath and Dispose.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using HidSharp;

namespace UCSB2CAMUpdate
{
    public class VideoBarUSBClient : IHidClient, IDisposable
    {
        HidDevice _device;
        HidStream _stream;

        /// <summary>
        /// Null once Dispose has cleared the device.
        /// </summary>
        public string DevicePath => Device?.DevicePath;

        public HidDevice Device { get => _device; set => _device = value; }

        public VideoBarUSBClient(HidDevice device)
        {
            Device = device;
        }

        public bool Open()
        {
            // Leaves _stream null when opening fails, which makes later writes return false.
            return Device.TryOpen(out _stream);
        }

        public void Close()
        {
            _stream?.Dispose();
            _stream = null;
        }

        public void ReceiveHandler()
        {
            Log($"[ReceiveHandler] N/A");
        }

        public bool Write(byte reportId, byte data)
        {
            Logger.WriteToLog("[VideoBarUSBClient][Write] ");
            if (_stream == null)
            {
                Logger.WriteToLog("[VideoBarUSBClient][Write] bad stream - _stream == null");
                return false;
            }

            if (_stream.CanWrite == false)
            {
                Logger.WriteToLog("[VideoBarUSBClient][Write] bad stream- !_stream.CanWrite");
                return false;
            }
            try
            {
                // Fixed three-byte report: byte 0 is the report ID, byte 1 the data, and byte 2
                // stays zero.
                byte[] buffer = new byte[3];
                buffer[0] = reportId;
                buffer[1] = data;

                _stream.Write(buffer);

                return true;
            }
            catch
            {
                return false;
            }

        }

        public void SendHandler()
        {
            Log($"[SendHandler] N/A");
        }

        public void Log(string msg)
        {
            Logger.WriteToLog($"{msg}");
        }

        /// <summary>
        /// Runs TryOpen on a thread-pool thread; an exception is logged and reported as false
        /// instead of being thrown.
        /// </summary>
        public async Task<bool> OpenAsync()
        {
            return await Task.Run(() =>
            {
                var ret = false;
                try
                {
                    ret = Device.TryOpen(out _stream);
                }
                catch (Exception ex)
                {
                    Log($"[VideoBarUSBClient][OpenAsync] Exception ={ex.StackTrace.ToString()}");
                }
                return ret;
            });
        }

        public async Task<bool> WriteAsync(byte reportId, byte[] data)
        {

            Logger.WriteToLog("[VideoBarUSBClient][WriteAsync] ");
            if (_stream == null)
            {
                Logger.WriteToLog("[VideoBarUSBClient][WriteAsync] _stream == null");
                return false;
            }

            if (_stream.CanWrite == false)
            {
                Logger.WriteToLog("[VideoBarUSBClient][WriteAsync] !_stream.CanWrite");
                return false;
            }
            return await Task.Run(() =>
            {
                try
                {
                    // The buffer is sized to the device's longest output report, with the report
                    // ID in byte 0 and the payload copied from byte 1, cut to fit. Example: with
                    // length 65, a 100-byte URL sends only its first 64 bytes, while a one-byte
                    // payload is followed by 63 zero bytes.
                    byte[] buffer = new byte[Device.MaxOutputReportLength];
                    buffer[0] = reportId;
                    Array.Copy(data, 0, buffer, 1, Math.Min(data.Length, buffer.Length - 1));

                    _stream.Write(buffer);
                    return true;

                }
                catch (Exception ex)
                {
                    Log($"[VideoBarUSBClient][WriteAsync] Exception ={ex.StackTrace.ToString()}");
                    return false;
                }
            });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

        }

        protected virtual void Dispose(bool bDisposing)
        {
            try
            {
                if (bDisposing)
                {

                    // Closes the stream and drops the device reference, so a second Dispose finds
                    // both null and only logs.
                    if (_stream != null)
                    { 
                        _stream.Close();
                        _stream = null;
                    }

                    if (_device != null)
                    {
                        _device = null;
                    }


                    Log($"[VideoBarUSBClient][Dispose] Dispose done!");
                }
            }
            catch (Exception ex)
            {
                Log($"[VideoBarUSBClient][Dispose] Exception on Dispose, err={ex.Message}");
            }

        }
    }
}
