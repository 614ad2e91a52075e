using System;
using System.Collections.Generic;
using Crestron.Net.Utils;
using HidDeviceManager = global::Videobar70Slv.HidDeviceManager;

namespace Crestron.UtsSlaveMgr
{
    /// <summary>
    /// Video bar slave over USB HID (the same bar 002 reads: VID 14BE, PID 0096). It asks the bar for
    /// its details with output report 0x0D, turns the report lines that come back (version, address,
    /// people count, camera mode, PIP status) into joins, and passes a manifest URL from the firmware
    /// to the bar with reports 0x0A and 0x0B.
    /// </summary>
    class Videobar70Slv : SlaveServerBase
    {
        private const int VendorId = 0x14BE;
        private const int ProductId = 0x0096;

        private HidDeviceManager m_hidManager;
        private CUpdateRequest m_updateRequest;

        public Videobar70Slv(IpcServer ipcServer, MainWindow mainWindow, SlaveType type)
            : base(ipcServer, mainWindow, type)
        {
        }

        public override void Initialize()
        {
            try
            {
                m_hidManager = new HidDeviceManager(VendorId, ProductId, null);
                m_hidManager.DataReceived += OnHidData;

                m_updateRequest = new CUpdateRequest(
                    () => m_hidManager.WriteAsync("0D", "01").GetAwaiter().GetResult(),
                    s => DbgTrace.TraceVerbose("[Videobar70Slv][UpdateRequest] {0}", s));
                m_updateRequest.OnAllInfoReceived += OnAllInfoReceived;
                m_updateRequest.Start();
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[Videobar70Slv][Initialize] Exception error: {0}", e);
            }
        }

        /// <summary>
        /// Takes one line from the HID handler, "[HH:mm:ss.fff]    Key: value", and forwards it.
        /// Lines without a key (the descriptor listing, raw hex) are ignored.
        /// </summary>
        internal void OnHidData(string line)
        {
            string text = line;
            int iEnd = text.IndexOf(']');
            if (text.StartsWith("[") && iEnd > 0)
                text = text.Substring(iEnd + 1);

            int iColon = text.IndexOf(':');
            if (iColon <= 0)
                return;

            string key = text.Substring(0, iColon).Trim();
            string value = text.Substring(iColon + 1).Trim();

            m_updateRequest?.HandleInfoReceived(key, value);
            OnInfo(key, value);
        }

        private void OnInfo(string key, string value)
        {
            int iValue;
            switch (key)
            {
                case "Software Version":
                    m_ipcServer.OnSerialSlave(Serial.UCENGINE_CAMERA_FW_VERSION, value, SlaveType.Videobar70Slv);
                    break;
                case "People Count":
                    if (int.TryParse(value, out iValue))
                        m_ipcServer.OnAnalogSlave(Analog.HUDDLY_ROOM_OCCUPANT_COUNT, (short)iValue, SlaveType.Videobar70Slv);
                    break;
                case "PIP Status":
                    if (int.TryParse(value, out iValue))
                    {
                        m_ipcServer.OnDigitalSlave(Digital.UCENGINE_CAMERA_PIP_ON, (short)(iValue == 1 ? 1 : 0), SlaveType.Videobar70Slv);
                        m_ipcServer.OnDigitalSlave(Digital.UCENGINE_CAMERA_PIP_OFF, (short)(iValue == 1 ? 0 : 1), SlaveType.Videobar70Slv);
                    }
                    break;
                default:
                    DbgTrace.TraceAlways("[Videobar70Slv][OnInfo] {0} = {1}", key, value);
                    break;
            }
        }

        private void OnAllInfoReceived(Dictionary<string, string> info)
        {
            DbgTrace.TraceAlways("[Videobar70Slv][OnAllInfoReceived] {0} values", info.Count);
            m_ipcServer.OnDigitalSlave(Digital.UCENGINE_CAMERA_CONNECTED, 1, SlaveType.Videobar70Slv);
        }

        /// <summary>
        /// A manifest URL from the firmware goes to the bar as report 0x0A (text), followed by report
        /// 0x0B 01 that starts the bar's update.
        /// </summary>
        public override void SendSerial(int iJoin, string str)
        {
            try
            {
                if (iJoin == (int)Serial.UCENGINE_CAMERA_SET_MANIFEST_URL && m_hidManager != null)
                {
                    bool bSent = m_hidManager.WriteAsync("0A", str).GetAwaiter().GetResult()
                        && m_hidManager.WriteAsync("0B", "01").GetAwaiter().GetResult();
                    DbgTrace.TraceAlways("[Videobar70Slv][SendSerial] manifest url={0}, sent={1}", str, bSent);
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[Videobar70Slv][SendSerial] Exception error: {0}", e);
            }
        }

        protected override void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                m_updateRequest?.Stop();
                m_hidManager?.Dispose();
            }
            base.Dispose(bDisposing);
        }
    }
}
