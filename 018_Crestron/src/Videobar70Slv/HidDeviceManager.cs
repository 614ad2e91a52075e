/*
 * Tracks the local HID interfaces that match one vendor and product ID. Each scan builds a fresh
 * HidInterfaceHandler per interface and runs HidDescriptor on it to fill UsagePages. It then opens
 * the first handler whose UsagePages text contains "Vendor-defined" and passes that handler's
 * output on through DataReceived. DeviceList change events start a new scan, one at a time through
 * the semaphore. WriteAsync turns text into bytes for the active handler, and Dispose closes it
 * and unsubscribes.
 */
using HidSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using static HidSharp.DeviceList;
using System.Threading;
using Crestron.Net.Utils;

namespace Videobar70Slv
{
    public class HidDeviceManager : IDisposable
    {
        private DeviceList _deviceList;
        private List<HidInterfaceHandler> _handlers;
        /// <summary>
        /// The one opened handler. If a scan finds no match, the earlier handler is left as it was.
        /// </summary>
        private HidInterfaceHandler _activeHandler;
        private readonly int _vendorId;
        private readonly int _productId;
        private readonly string _interfaceId;

        public event Action<string> DataReceived;

        /// <summary>
        /// With a count of 1, change events that overlap wait for each other and scans do not
        /// interleave.
        /// </summary>
        private readonly SemaphoreSlim _refreshSemaphore = new SemaphoreSlim(1, 1);

        public HidDeviceManager(int vendorId, int productId, string interfaceId)
        {
            DbgTrace.TraceAlways("[Videobar70Slv][HidDeviceManager] IN.");
            _vendorId = vendorId;
            _productId = productId;
            _interfaceId = interfaceId;
            _handlers = new List<HidInterfaceHandler>();
            _deviceList = DeviceList.Local;
            _deviceList.Changed += OnDeviceListChanged;
            // Not awaited, so the constructor returns before the first scan and open finish, and
            // this first scan does not take _refreshSemaphore.
            RefreshDevicesAsync();

            DbgTrace.TraceAlways("[Videobar70Slv][HidDeviceManager] OUT.");
        }

        /// <summary>
        /// An async void event handler, so exceptions from RefreshDevicesAsync do not reach
        /// DeviceList; TryOpenInterfaceAsync catches and logs its own errors.
        /// </summary>
        private async void OnDeviceListChanged(object sender, DeviceListChangedEventArgs e)
        {
            await _refreshSemaphore.WaitAsync(); // Wait for permission
            try
            {
                DbgTrace.TraceAlways("[Videobar70Slv][OnDeviceListChanged] IN.");
                await RefreshDevicesAsync();

            }
            finally
            {
                _refreshSemaphore.Release(); // Allow next event to proceed
                DbgTrace.TraceAlways("[Videobar70Slv][OnDeviceListChanged] OUT.");
            }
        }

        private async Task RefreshDevicesAsync()
        {
            DbgTrace.TraceAlways("[Videobar70Slv][RefreshDevicesAsync] IN.");

            // Clear old handlers
            _handlers.Clear();

            var devices = _deviceList.GetHidDevices(_vendorId, _productId);

            foreach (var device in devices)
            {
                // The interface and collection numbers are used only in the logged descriptor
                // text.
                string interfaceNum = ExtractInterfaceNumber(device.DevicePath);
               
                string productName = string.IsNullOrWhiteSpace(device.GetProductName()) ? "N/A" : device.GetProductName();
                string descriptor = $"Vid:{_vendorId:X4}, Pid:{_productId:X4}, Interface:{interfaceNum}, Name:{productName}";

                Console.WriteLine($"descriptor:{descriptor}");

                var handler = new HidInterfaceHandler(device);
                handler._text = descriptor;

                // Must run before TryOpenInterfaceAsync, which filters on the UsagePages text that
                // this call fills.
                handler.HidDescriptor(null);

                _handlers.Add(handler);
            }

            await TryOpenInterfaceAsync();
            DbgTrace.TraceAlways("[Videobar70Slv][RefreshDevicesAsync] OUT.");
        }

        private async Task TryOpenInterfaceAsync()
        {
            DbgTrace.TraceAlways("[Videobar70Slv][TryOpenInterfaceAsync] IN.");
            try
            {
                DbgTrace.TraceAlways(
                    "[Videobar70Slv][TryOpenInterfaceAsync] Looking for InterfaceHandler with UsagePage:Vendor-defined");
                foreach (var handler in _handlers)
                {
                    DbgTrace.TraceAlways("[Videobar70Slv][TryOpenInterfaceAsync] This InterfaceHandler: " +
                                         handler.UsagePages);
                    // Only the last usage text of each handler is checked, and the first match in
                    // enumeration order wins.
                    if (!handler.UsagePages.Contains("Vendor-defined"))
                    {
                        DbgTrace.TraceAlways(
                            "[Videobar70Slv][TryOpenInterfaceAsync] Skip DevicePath: " + handler.DevicePath);

                    }
                    else
                    {
                        DbgTrace.TraceAlways("[Videobar70Slv][TryOpenInterfaceAsync] Found desired " +
                                             handler.UsagePages);
                        DbgTrace.TraceAlways("[Videobar70Slv][TryOpenInterfaceAsync] Will open DevicePath: " +
                                             handler.DevicePath);
                        // The previous handler is closed before the switch so its reader and
                        // stream do not keep running.
                        _activeHandler?.Close();
                        _activeHandler = handler;
                        var opened = await _activeHandler.OpenAsync();
                        // On failure _activeHandler still points to the unopened handler, so
                        // WriteAsync reaches it and gets false from its stream check.
                        if (!opened)
                            break;

                        // The lambda reads DataReceived each time it is invoked, so subscribers
                        // added after opening still receive data.
                        _activeHandler.StartReading(data => { DataReceived?.Invoke(data); });
                        break;

                    }
                }
            }
            catch(Exception ex)
            {
                DbgTrace.TraceAlways("[Videobar70Slv][TryOpenInterfaceAsync] Excpetion error: {0}", ex);
            }
            DbgTrace.TraceAlways("[Videobar70Slv][TryOpenInterfaceAsync] OUT.");

        }

        /// <summary>
        /// Report ID "0A" sends data as UTF-8 text. Any other ID expects space-separated hex: "0B"
        /// with "01 FF" sends ID 11 and bytes 0x01 0xFF. Bad hex, including the empty entries made
        /// by double spaces, returns false through the catch.
        /// </summary>
        public async Task<bool> WriteAsync(string reportIdHex, string data)
        {
            if (_activeHandler == null)
                return false;
            try
            {
                byte reportId = Convert.ToByte(reportIdHex, 16); // e.g. "0B" -> 11
                byte[] sendData;
                if (reportId == 0x0A)
                {
                    //characters
                      sendData = System.Text.Encoding.UTF8.GetBytes(data);
                }
                else
                {
                    //Hex

                    sendData = data
                        .Split(' ')
                        .Select(b => Convert.ToByte(b, 16))
                        .ToArray();
                }

                bool rval = await _activeHandler.WriteAsync(reportId, sendData);
                return rval;
            }
            catch
            {
                return false;
            }
        }

        public void Dispose()
        {
            _activeHandler?.Close();
            _deviceList.Changed -= OnDeviceListChanged;
        }
        /// <summary>
        /// Example: a path containing "&amp;mi_02" and "col01" gives "02.01". A part that is
        /// missing, or that has no two-digit number, shows as "n/a".
        /// </summary>
        static string ExtractInterfaceNumber(string path)
        {
            //  Match "&mi_03" pattern
            Match miMatch = Regex.Match(path, @"&mi_(\d{2})", RegexOptions.IgnoreCase);

            //  Match "col05" or similar col match
            Match colMatch = Regex.Match(path, @"col(\d{2})", RegexOptions.IgnoreCase);

            string miPart = miMatch.Success ? miMatch.Groups[1].Value : "n/a";
            string colPart = colMatch.Success ? colMatch.Groups[1].Value : "n/a";
            Console.WriteLine(miPart + "." + colPart);

            return $"{miPart}.{colPart}";
        }
    }

}
