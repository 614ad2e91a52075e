using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using Crestron.Component.Models;
using Newtonsoft.Json;
using DbgTrace = Crestron.Net.Utils.DbgTrace;

namespace Crestron.UtsSlaveMgr
{
    /// <summary>
    /// Delayed sends to the cloud and the start-up checks of the Hydrogen slave. Each change
    /// restarts a 30-second one-shot timer, so a burst of changes goes out once.
    /// </summary>
    partial class SlaveHydrogen : SlaveServerBase
    {
        const double SendMsgDelay = 30 * 1000;

        Timer RestartSendTimer(Timer timer, ElapsedEventHandler handler)
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Elapsed -= handler;
                timer.Dispose();
            }
            timer = new Timer(SendMsgDelay);
            timer.AutoReset = false;
            timer.Elapsed += handler;
            timer.Start();
            return timer;
        }

        void SetIPTableSendMsgTimer() { m_IPTableTimer = RestartSendTimer(m_IPTableTimer, OnIPTableSendMsgTimer_Elapsed); }
        void SetMTRSSendMsgTimer() { m_MTRSTimer = RestartSendTimer(m_MTRSTimer, OnMTRSSendMsgTimer_Elapsed); }
        void SetCameraSendMsgTimer() { m_CameraTimer = RestartSendTimer(m_CameraTimer, OnCameraSendMsgTimer_Elapsed); }
        void SetSystemSettingsSendMsgTimer() { m_SystemSettingsTimer = RestartSendTimer(m_SystemSettingsTimer, OnSystemSettingsSendMsgTimer_Elapsed); }
        void SetMtrCurrentStateSendMsgTimer() { m_DelayMtrCurrentStateimer = RestartSendTimer(m_DelayMtrCurrentStateimer, OnMtrCurrentStateSendMsgTimer_Elapsed); }
        void SetUCPRSendMsgTimer() { m_DelayUCPRTimer = RestartSendTimer(m_DelayUCPRTimer, OnUCPRSendMsgTimer_Elapsed); }

        void SetChildDeviceListChange(int iJoinOut, int iValue)
        {
            string sJson = ReadDevicelist();
            if (sJson.Length > 0)
            {
                ConvertJsonToDeviceListObject(sJson);
                m_DelayChildDeviceTimer = RestartSendTimer(m_DelayChildDeviceTimer, OnChildDeviceSendMsgTimer_Elapsed);
            }
        }

        bool CanSend => _bConnected && _HydrogenMgr != null;

        void OnIPTableSendMsgTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!CanSend) return;
            _HydrogenMgr.SendIPTableToHydrogen(m_HDevice);
            _bIPTableChange = false;
        }

        void OnMTRSSendMsgTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!CanSend) return;
            _HydrogenMgr.SendMTRStatusToHydrogen(m_HDevice);
            _bMTRSChange = false;
        }

        void OnCameraSendMsgTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!CanSend) return;
            _HydrogenMgr.SendCameraUpdateToHydrogen(m_HDevice);
            _bCameraChange = false;
        }

        void OnSystemSettingsSendMsgTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (CanSend) _HydrogenMgr.SendSystemVersionsToHydrogen(m_HDevice);
        }

        void OnMtrCurrentStateSendMsgTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (CanSend) _HydrogenMgr.SendTeamsAgentCurrentStateToHydrogen(m_HDevice);
        }

        void OnUCPRSendMsgTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (CanSend) _HydrogenMgr.SendUCPCToHydrogen(m_HDevice);
        }

        void OnChildDeviceSendMsgTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (CanSend) _HydrogenMgr.SendChildListToHydrogen(m_HDevice);
        }

        void OnDelayGarlanixTechSync_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (CanSend) _HydrogenMgr.SendLogitechSyncToHydrogen(m_HDevice);
        }

        /// <summary>
        /// Fills the child device list from the list the controller keeps, at start.
        /// </summary>
        void FillChildDeviceListAtStarttup()
        {
            string sJson = ReadDevicelist();
            if (sJson.Length > 0)
            {
                ConvertJsonToDeviceListObject(sJson);
            }
        }

        /// <summary>
        /// Reloads the auto-update settings that AutoUpdateMasterChange saved in
        /// CRESTRON_USB_UPDATE\AutoUpdateMaster.txt.
        /// </summary>
        void CheckForAutoUpdateMaster()
        {
            try
            {
                string path = Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE") + "\\AutoUpdateMaster.txt";
                if (File.Exists(path))
                {
                    AutoUpdateMaster saved = JsonConvert.DeserializeObject<AutoUpdateMaster>(File.ReadAllText(path));
                    if (saved != null)
                    {
                        m_HDevice.AutoUpdateMaster = saved;
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception in CheckForAutoUpdateMaster ex=" + ex.Message);
            }
        }

        /// <summary>
        /// A firmware download whose upgrade was not yet asked for (ManifestFirmware.json still in
        /// CRESTRON_USB_UPDATE) is handed to the controller at start.
        /// </summary>
        void CheckForPendingFirmwareUpgrade()
        {
            try
            {
                string manifestFirmware = Environment.GetEnvironmentVariable("CRESTRON_USB_UPDATE") + "\\ManifestFirmware.json";
                if (File.Exists(manifestFirmware))
                {
                    DbgTrace.TraceAlways("[Firmware Upgrade]-Found a pending firmware upgrade.");
                    SendXioFirmwareUpdateRequest();
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception in CheckForPendingFirmwareUpgrade ex=" + ex.Message);
            }
        }

        /// <summary>
        /// The cloud's IP table in the controller's text form (see CIpTable).
        /// </summary>
        string ConvertIPTtoEngineIPT()
        {
            CIpTable table = new CIpTable();
            if (m_HDevice.IpTable != null)
            {
                if (m_HDevice.IpTable.Entries != null)
                {
                    foreach (ClientIpTableEntry entry in m_HDevice.IpTable.Entries.Values)
                    {
                        table.AllRows.Add(new CIpTable.CIpTableRow
                        {
                            wIPId = entry.IpId,
                            ptsServerAddr = entry.Address,
                            sDeviceId = entry.ProgramInstanceId,
                            dwPort = entry.Port ?? 0
                        });
                    }
                }
                table.IpTablePro.bSSL = m_HDevice.IpTable.EncryptConnection ?? false;
                table.IpTablePro.sUserName = m_HDevice.IpTable.Username;
                table.IpTablePro.sPassword = m_HDevice.IpTable.Password;
                if (m_HDevice.IpTable.EntriesCurrentKeyList != null)
                {
                    table.IptActionList.AddRange(m_HDevice.IpTable.EntriesCurrentKeyList);
                }
            }
            return table.Serialize();
        }

        /// <summary>
        /// True when the controller's rows differ from the entries the device object holds.
        /// </summary>
        bool CompareEntries(CIpTable oIpTable)
        {
            var entries = m_HDevice.IpTable.Entries;
            if (entries == null || entries.Count != oIpTable.AllRows.Count)
            {
                return true;
            }
            foreach (CIpTable.CIpTableRow row in oIpTable.AllRows)
            {
                if (row.wIPId == null || !entries.TryGetValue(row.wIPId, out ClientIpTableEntry entry))
                {
                    return true;
                }
                if (entry.Address != row.ptsServerAddr || entry.Port != row.dwPort
                    || entry.ProgramInstanceId != row.sDeviceId || entry.Status != GetConnectStatus(row.wConnStatus))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The controller reports 1 for an online connection; anything else is offline.
        /// </summary>
        string GetConnectStatus(string wConnStatus)
        {
            return wConnStatus == "1" ? "Online" : "Offline";
        }

        /// <summary>
        /// Compares dotted versions part by part as numbers: positive when v1 is newer, negative
        /// when older, 0 when equal. Missing parts count as 0.
        /// </summary>
        int versionCompare(string v1, string v2)
        {
            string[] a = (v1 ?? "").Split('.');
            string[] b = (v2 ?? "").Split('.');
            for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
            {
                long x = 0, y = 0;
                if (i < a.Length) long.TryParse(a[i], out x);
                if (i < b.Length) long.TryParse(b[i], out y);
                if (x != y)
                {
                    return x > y ? 1 : -1;
                }
            }
            return 0;
        }
    }
}
