using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Sockets;
#if SERVERMODE
using Jabra;
#endif
using Crestron.Net.Utils;
using Crestron.Net.IOTHub.Global;
using Crestron.Net.IOTHub.Hydrogen;
using Crestron.Net.IOTHub.MQTT;
using Crestron.Utilities.Models;
using Crestron.Utilities.Models.ObjectComponents.CameraAccessory;
using Crestron.Device.Models;
using Crestron.RAD.DataModels.Common;
using Crestron.RAD.DataModels.DeviceDataTypes;
using Crestron.Component.Models;
using Crestron.UtsSlaveMgr.Slaves.Hydrogen;
using Crestron.UtsSlaveMgr.Slaves.TechDev;

namespace Crestron.UtsSlaveMgr
{
    internal partial class SlaveHydrogen : SlaveServerBase
    {
        #region Members

        private bool SetGeneralSerial(int iJoinOut, string str)
        {
            bool bRetVal = false;
            try
            {
                if (m_HDevice != null)
                {
                    if (iJoinOut == 27710)
                    {
                        if (m_HDevice.SystemVersions != null)
                        {
                            Crestron.Component.Models.Component oSoftWareBuild = m_HDevice.SystemVersions.Components.Find(x => x.Name == "Software build");
                            if (oSoftWareBuild == null)
                            {
                                Crestron.Component.Models.Component oComp = new Crestron.Component.Models.Component();
                                oComp.Name = "Software build";
                                oComp.Version = str;
                                m_HDevice.SystemVersions.Components[0] = oComp;
                            }
                            else
                            {
                                oSoftWareBuild.Version = str;
                            }
                        }
                    }
                    else if (iJoinOut == 27711)
                    {
                        if (m_HDevice.SystemVersions != null)
                        {
                            Crestron.Component.Models.Component oProv = m_HDevice.SystemVersions.Components.Find(x => x.Name == "Provisioning version");
                            if (oProv == null)
                            {
                                Crestron.Component.Models.Component oComp = new Crestron.Component.Models.Component();
                                oComp.Name = "Provisioning version";
                                oComp.Version = str;
                                m_HDevice.SystemVersions.Components[1] = oComp;
                            }
                            else
                            {
                                oProv.Version = str;
                            }
                        }
                    }
                    else if (iJoinOut == 27712)
                    {
                        if (m_HDevice.SystemVersions != null)
                        {
                            Crestron.Component.Models.Component oWinBuild = m_HDevice.SystemVersions.Components.Find(x => x.Name == "Windows build");
                            if (oWinBuild == null)
                            {
                                Crestron.Component.Models.Component oComp = new Crestron.Component.Models.Component();
                                oComp.Name = "Windows build";
                                oComp.Version = str;
                                m_HDevice.SystemVersions.Components[2] = oComp;
                            }
                            else
                            {
                                oWinBuild.Version = str;
                            }
                        }
                    }
                    else if (iJoinOut == 20029 )
                    {
                        if( str.Length > 0 )
                        {
                            if (m_HDevice.SystemVersions != null)
                            {
                                Crestron.Component.Models.Component oWinBuild = m_HDevice.SystemVersions.Components.Find(x => x.Name == "Sound Bar Device" );
                                if (oWinBuild == null)
                                {
                                    Crestron.Component.Models.Component oComp = new Crestron.Component.Models.Component();
                                    oComp.Name = "Sound Bar Device";
                                    oComp.Version = str;
                                    m_HDevice.SystemVersions.Components.Add( oComp);
                                }
                                else
                                {
                                    oWinBuild.Version = str;
                                }
                                if (_bConnected == true && _HydrogenMgr != null)
                                {
                                    SetSystemSettingsSendMsgTimer();
                                }
                            }
                        }
                    }
                    else if (iJoinOut == 27723)
                    {
                        if (str.Length > 0)
                        {
                            if (m_HDevice.SystemVersions != null)
                            {
                                Crestron.Component.Models.Component oWinBuild = m_HDevice.SystemVersions.Components.Find(x => x.Name == "UC-PR Device");
                                if (oWinBuild == null)
                                {
                                    Crestron.Component.Models.Component oComp = new Crestron.Component.Models.Component();
                                    oComp.Name = "UC-PR Device";
                                    oComp.Version = str;
                                    m_HDevice.SystemVersions.Components.Add(oComp);
                                }
                                else
                                {
                                    oWinBuild.Version = str;
                                }
                                if (_bConnected == true && _HydrogenMgr != null)
                                {
                                    SetSystemSettingsSendMsgTimer();
                                }
                            }
                        }
                    }
                    else if (iJoinOut == 20031)
                    {
                        if (str.Length > 0)
                        {
                            if (m_HDevice.SystemVersions != null)
                            {

                                if (str == "Not Connected")
                                {
                                    if (_RIGEL_CAPTURE_HARDWARE_NAME != "Not Connected")
                                    {
                                        Crestron.Component.Models.Component oExisting = m_HDevice.SystemVersions.Components.Find(x => x.Name == _RIGEL_CAPTURE_HARDWARE_NAME);
                                        if (oExisting != null)
                                        {
                                            m_HDevice.SystemVersions.Components.Remove(oExisting);
                                        }
                                    }
                                }
                                else
                                {
                                    Crestron.Component.Models.Component oWinBuild = m_HDevice.SystemVersions.Components.Find(x => String.Compare(x.Name, str + " Device", StringComparison.OrdinalIgnoreCase) == 0);
                                    if (oWinBuild == null)
                                    {
                                        Crestron.Component.Models.Component oComp = new Crestron.Component.Models.Component();
                                        oComp.Name = str + " Device";
                                        oComp.Version = _RIGEL_CAPTURE_HARDWARE_VERSION;
                                        m_HDevice.SystemVersions.Components.Add(oComp);
                                    }
                                    else
                                    {
                                        oWinBuild.Name = str + " Device";
                                        oWinBuild.Version = _RIGEL_CAPTURE_HARDWARE_VERSION; 
                                    }
                                }
                                if (_bConnected == true && _HydrogenMgr != null)
                                {
                                    SetSystemSettingsSendMsgTimer();
                                }
                                _RIGEL_CAPTURE_HARDWARE_NAME = str + " Device";
                            }
                        }
                    }
                    else if (iJoinOut == 20032)
                    {
                        if (m_HDevice.SystemVersions != null)
                        {
                            if (_RIGEL_CAPTURE_HARDWARE_NAME != "Not Connected Device" && _RIGEL_CAPTURE_HARDWARE_NAME.Length >0)
                            {
                                Crestron.Component.Models.Component oWinBuild = m_HDevice.SystemVersions.Components.Find(x => String.Compare(x.Name, _RIGEL_CAPTURE_HARDWARE_NAME, StringComparison.OrdinalIgnoreCase) == 0);
                                if (oWinBuild == null)
                                {
                                    Crestron.Component.Models.Component oComp = new Crestron.Component.Models.Component();
                                    oComp.Name = _RIGEL_CAPTURE_HARDWARE_NAME;
                                    oComp.Version = str;
                                    m_HDevice.SystemVersions.Components.Add(oComp);
                                }
                                else
                                {
                                    oWinBuild.Version = str;
                                    oWinBuild.Name = _RIGEL_CAPTURE_HARDWARE_NAME; 
                                }
                            }
                            if (_bConnected == true && _HydrogenMgr != null)
                            {
                                SetSystemSettingsSendMsgTimer();
                            }
                            _RIGEL_CAPTURE_HARDWARE_VERSION =  str;
                        }
                    }
                    else if( iJoinOut == 27722 )
                    {
                        if (str.Length > 0 )
                        {
                            if (m_HDevice.SystemVersions != null)
                            {
                                if (str == "Not Connected")
                                {
                                    if (_UCENGINE_CAMERA_NAME != "Not Connected")
                                    {
                                        Crestron.Component.Models.Component oExisting = m_HDevice.SystemVersions.Components.Find(x => x.Name == _UCENGINE_CAMERA_NAME );
                                        if (oExisting != null)
                                        {
                                            m_HDevice.SystemVersions.Components.Remove(oExisting);
                                        }
                                    }
                                }
                                else
                                {
                                    Crestron.Component.Models.Component oWinBuild = m_HDevice.SystemVersions.Components.Find(x => String.Compare(x.Name, str + " Device", StringComparison.OrdinalIgnoreCase) == 0);
                                    if (oWinBuild == null)
                                    {
                                        Crestron.Component.Models.Component oComp = new Crestron.Component.Models.Component();
                                        oComp.Name = str + " Device";
                                        oComp.Version = _UCENGINE_CAMERA_FW_VERSION;
                                        m_HDevice.SystemVersions.Components.Add(oComp);
                                    }
                                    else
                                    {
                                        oWinBuild.Name = str + " Device";
                                        oWinBuild.Version = _UCENGINE_CAMERA_FW_VERSION;
                                    }
                                }
                                if (_bConnected == true && _HydrogenMgr != null)
                                {
                                    SetSystemSettingsSendMsgTimer();
                                }
                                _UCENGINE_CAMERA_NAME = str + " Device";                           
                            }
                        }
                    }
                    else if (iJoinOut == 27724)
                    {
                        if (m_HDevice.SystemVersions != null)
                        {
                            if (_UCENGINE_CAMERA_NAME != "Not Connected Device" && _UCENGINE_CAMERA_NAME.Length > 0)
                            {
                                Crestron.Component.Models.Component oWinBuild = m_HDevice.SystemVersions.Components.Find(x => String.Compare(x.Name, _UCENGINE_CAMERA_NAME, StringComparison.OrdinalIgnoreCase) == 0);
                                if (oWinBuild == null)
                                {
                                    Crestron.Component.Models.Component oComp = new Crestron.Component.Models.Component();
                                    oComp.Name = _UCENGINE_CAMERA_NAME;
                                    oComp.Version = str;
                                    m_HDevice.SystemVersions.Components.Add(oComp);
                                }
                                else
                                {
                                    oWinBuild.Version = str;
                                    oWinBuild.Name = _UCENGINE_CAMERA_NAME;
                                }
                            }
                            if (_bConnected == true && _HydrogenMgr != null)
                            {
                                SetSystemSettingsSendMsgTimer();
                            }
                            _UCENGINE_CAMERA_FW_VERSION = str;
                        }
                    }
                }
            }
            catch( Exception ex )
            {
                DbgTrace.TraceAlways("Exception calling SetGeneralSerial , ex={0}", ex.Message);
            }
            return bRetVal;
        }

        private bool SetCameraSerial(int iJoinOut, string str)
        {
            bool bRetVal = false;
            try
            {
                if (m_HDevice.CameraAccessory != null)
                {
                    if (iJoinOut == 27713)
                    {
                        if (string.Compare(m_HDevice.CameraAccessory.SerialNumber, str.ToUpper(), true) != 0)
                        {
                            bRetVal = true;
                        }
                        m_HDevice.CameraAccessory.SerialNumber = str.ToUpper();
                    }
                    else if (iJoinOut == 27714)
                    {
                        if (string.Compare(m_HDevice.CameraAccessory.SoftwareVersion, str.ToUpper(), true) != 0)
                        {
                            bRetVal = true;
                        }
                        m_HDevice.CameraAccessory.SoftwareVersion = str.ToUpper();
                    }
                    else if (iJoinOut == 27724)
                    {
                        if (string.Compare(m_HDevice.CameraAccessory.CameraVersion, str.ToUpper(), true) != 0)
                        {
                            bRetVal = true;
                        }
                        m_HDevice.CameraAccessory.CameraVersion = str.ToUpper();

                    }
                    else if (iJoinOut == 27716)
                    {
                        if (string.Compare(m_HDevice.CameraAccessory.UpgradeStatus, str.ToUpper(), true) != 0)
                        {
                            bRetVal = true;
                        }
                        m_HDevice.CameraAccessory.UpgradeStatus = str.ToUpper();
                    }
                    else if (iJoinOut == 27722)
                    {
                        if (string.Compare(m_HDevice.CameraAccessory.CameraName, str.ToUpper(), true) != 0)
                        {
                            bRetVal = true;
                        }
                        m_HDevice.CameraAccessory.CameraName = str.ToUpper();
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception calling SetCameraSerial , ex={0}", ex.Message);
            }
            return bRetVal;
        }
        public bool SetCameraAnalog(int iJoinOut, int iValue)
        {
            bool bRetVal = false;

            try
            {
                if (m_HDevice.CameraAccessory != null)
                {
                    if (iJoinOut == 27702)
                    {
                        if (m_HDevice.CameraAccessory.RoomOccupantCount != iValue)
                        {
                            bRetVal = true;
                        }
                        m_HDevice.CameraAccessory.RoomOccupantCount = iValue;
                    }
                    if (iJoinOut == 27705)
                    {
                        if (m_HDevice.CameraAccessory.AutoZoomSpeed != iValue)
                        {
                            bRetVal = true;
                        }
                        m_HDevice.CameraAccessory.AutoZoomSpeed = (ushort)iValue;
                    }

                    if (iJoinOut == 27706)
                    {
                        if (m_HDevice.CameraAccessory.AutoZoomMode != iValue)
                        {
                            bRetVal = true;
                        }
                        UCEngine_AutoZoom_Mode = (ushort)iValue;
                        m_HDevice.CameraAccessory.AutoZoomMode = (ushort)iValue;
                    }
                    if (iJoinOut == 27809)
                    {
                        if (m_HDevice.CameraAccessory.AutoZoomMode != (iValue + 10))
                        {
                            bRetVal = true;
                        }
                        Huddly_AutoZoom_Mode = (ushort)(iValue + 10);
                        m_HDevice.CameraAccessory.AutoZoomMode = (ushort)(iValue + 10);
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception calling SetCameraAnalog , ex={0}", ex.Message);
            }
            return bRetVal;
        }
        private bool SetNetworkDigital(int iJoinOut, int iValue)
        {
            bool bRetVal = false;
            if ((_HydrogenMgr != null) && (m_HDevice.Ethernet != null))
            {
                if (m_HDevice.Ethernet.Adapters[0].IPv4.IsDhcpEnabled == null)
                {
                    bRetVal = true;
                }

                if (iJoinOut == 17471)
                {
                    if (m_HDevice.Ethernet.Adapters[0].IPv4.IsDhcpEnabled == false)
                    {
                        bRetVal = true;
                    }
                    if (iValue == 1)
                    {
                        m_HDevice.Ethernet.Adapters[0].IPv4.IsDhcpEnabled = true;
                    }
                }
                else if (iJoinOut == 17472)
                {
                    if (m_HDevice.Ethernet.Adapters[0].IPv4.IsDhcpEnabled == true)
                    {
                        bRetVal = true;
                    }
                    if (iValue == 1)
                    {
                        m_HDevice.Ethernet.Adapters[0].IPv4.IsDhcpEnabled = false;
                    }
                }
                else if (iJoinOut == 17403)
                {
                    if (m_HDevice.Ethernet.Adapters[0].LinkStatus == true)
                    {
                        bRetVal = true;
                    }
                    if (iValue == 1)
                    {
                        m_HDevice.Ethernet.Adapters[0].LinkStatus = false;
                    }
                }
                else if (iJoinOut == 17404)
                {
                    if (m_HDevice.Ethernet.Adapters[0].LinkStatus == false)
                    {
                        bRetVal = true;
                    }
                    if (iValue == 1)
                    {
                        m_HDevice.Ethernet.Adapters[0].LinkStatus = true;
                    }
                }
            }
            return bRetVal;
        }

        private bool SetNetworkSerial(int iJoinOut, string str)
        {
            bool bRetVal = false;
            if ((_HydrogenMgr != null) && (m_HDevice.Ethernet != null))
            {
                if (iJoinOut == 33024)
                {
                  m_HDevice.Ethernet.DomainName = str.ToUpper();
                }
                if (iJoinOut == 33019)
                {
                    m_HDevice.Ethernet.HostName = str.ToUpper();
                }

                if (m_HDevice.Ethernet.Adapters[0].IPv4.IsDhcpEnabled == true)
                {
                    if (iJoinOut == 17302)
                    {
                        m_HDevice.Ethernet.Adapters[0].IPv4.DefaultGateway = str;
                    }
                    else if (iJoinOut == 17300)
                    {
                        m_HDevice.Ethernet.Adapters[0].IPv4.Addresses[0].Address = str;
                    }
                    else if (iJoinOut == 17301)
                    {
                        m_HDevice.Ethernet.Adapters[0].IPv4.Addresses[0].SubnetMask = str;
                    }
                    else if (iJoinOut == 17316 )
                    {
                        m_HDevice.Ethernet.Adapters[0].IPv4.DnsServers[0] = str;
                    }
                    else if (iJoinOut == 17317)
                    {
                        m_HDevice.Ethernet.Adapters[0].IPv4.DnsServers[1] = str;
                    }
                    else if (iJoinOut == 17309)
                    {
                        string formatStr = str.ToLower();
                        formatStr = formatStr.Replace('-', '.');

                        m_HDevice.Ethernet.Adapters[0].MACAddress = formatStr;
                    }
                }
                else
                {
                    if (m_HDevice.Ethernet.Adapters[0].IPv4.IsDhcpEnabled == false)
                    {
                        if (iJoinOut == 17302)
                        {
                            m_HDevice.Ethernet.Adapters[0].IPv4.StaticDefaultGateway = str;
                            m_HDevice.Ethernet.Adapters[0].IPv4.DefaultGateway = str;
                        }
                        else if (iJoinOut == 17300)
                        {
                            m_HDevice.Ethernet.Adapters[0].IPv4.StaticAddresses[0].Address = str;
                            m_HDevice.Ethernet.Adapters[0].IPv4.Addresses[0].Address = str;
                        }
                        else if (iJoinOut == 17301)
                        {
                            m_HDevice.Ethernet.Adapters[0].IPv4.StaticAddresses[0].SubnetMask = str;
                            m_HDevice.Ethernet.Adapters[0].IPv4.Addresses[0].SubnetMask = str;
                        }
                        else if (iJoinOut == 17316 )
                        {
                            m_HDevice.Ethernet.Adapters[0].IPv4.StaticDns[0] = str;
                            m_HDevice.Ethernet.Adapters[0].IPv4.DnsServers[0] = str;
                        }
                        else if (iJoinOut == 17317)
                        {
                            m_HDevice.Ethernet.Adapters[0].IPv4.StaticDns[1] = str;
                            m_HDevice.Ethernet.Adapters[0].IPv4.DnsServers[1] = str;
                        }
                        else if (iJoinOut == 17309)
                        {
                            string formatStr = str.ToLower();
                            formatStr = formatStr.Replace('-', '.');
                            m_HDevice.Ethernet.Adapters[0].MACAddress = formatStr;
                        }
                    }
                }
            }
            return bRetVal;
        }

        private bool SetSerialIPTableDetails(int iJoinOut, string str)
        {
            DbgTrace.TraceAlways("Starting to set IPTable details for Hydrogen");

            bool bRetVal = false;
            try
            {
                CIpTable oIpTable = new CIpTable();
                oIpTable.IpTablePro.sUserName = string.Empty;
                oIpTable.IpTablePro.sPassword = string.Empty;
                oIpTable.IpTablePro.bAutoDiscovery = false;
                oIpTable.IpTablePro.bSSL = false;
                oIpTable.IpTablePro.bMutipleIpTableRows = false;
                oIpTable.DeSerialize(str);

                if (oIpTable.validMessage == false)
                {
                    DbgTrace.TraceAlways("Invalid message");
                    return false;
                }

                DbgTrace.TraceAlways("Starting to set IPTable details for Hydrogen the Table Count = " + oIpTable.IptActionList.Count.ToString());

                if (m_HDevice.IpTable == null)
                {
                    m_HDevice.IpTable = new Crestron.Component.Models.IpTable();
                    m_HDevice.IpTable.cid = _CCSHydrogenDetails.Cid;                
                    bRetVal = true;
                }
                if (oIpTable.IpTablePro.sUserName != null)
                {
                    DbgTrace.TraceAlways("IPTable details to set sUserName ");
                    if (m_HDevice.IpTable.Username != oIpTable.IpTablePro.sUserName)
                    {
                        bRetVal = true;
                    }
                    m_HDevice.IpTable.Username = oIpTable.IpTablePro.sUserName;
                }

                if (oIpTable.IpTablePro.sPassword != null)
                {
                    DbgTrace.TraceAlways("IPTable details to set sPassword ");
                    if (m_HDevice.IpTable.Password != oIpTable.IpTablePro.sPassword)
                    {
                        bRetVal = true;
                    }
                    m_HDevice.IpTable.Password = oIpTable.IpTablePro.sPassword;
                }
                DbgTrace.TraceAlways("IPTable details to set EncryptConnection " + oIpTable.IpTablePro.bSSL.ToString());
                if (m_HDevice.IpTable.EncryptConnection != oIpTable.IpTablePro.bSSL)
                {
                    bRetVal = true;
                }
                m_HDevice.IpTable.EncryptConnection = oIpTable.IpTablePro.bSSL;

                bRetVal = CompareEntries(oIpTable) || bRetVal;

                if (m_HDevice.IpTable.Entries != null)
                {
                    m_HDevice.IpTable.Entries.Clear();
                }
                else
                {
                    m_HDevice.IpTable.Entries = new GenericDictionary<string, ClientIpTableEntry>();
                }

                if (m_HDevice.IpTable.EntriesCurrentKeyList == null)
                {
                    m_HDevice.IpTable.EntriesCurrentKeyList = new List<string>();
                }

                DbgTrace.TraceAlways("Clearing out old IPTable Entries");
                m_HDevice.IpTable.Entries.Clear();
                foreach (CIpTable.CIpTableRow row in oIpTable.AllRows)
                {
                    ClientIpTableEntry oIpTableEntry = new ClientIpTableEntry();
                    oIpTableEntry.IpId = row.wIPId;
                    oIpTableEntry.Address = row.ptsServerAddr;
                    oIpTableEntry.Port = row.dwPort;
                    oIpTableEntry.Status = GetConnectStatus(row.wConnStatus);
                    oIpTableEntry.ProgramInstanceId = row.sDeviceId;
                    m_HDevice.IpTable.Entries.Add(oIpTableEntry.IpId, oIpTableEntry);
                    DbgTrace.TraceAlways("Added to IPTable Entries Key= " + oIpTableEntry.IpId + " Value = " + oIpTableEntry.id);
                }
                DbgTrace.TraceAlways("IptActionList count = " + oIpTable.IptActionList.Count.ToString());
                m_HDevice.IpTable.EntriesCurrentKeyList.Clear();
                foreach (string strActionListValue in oIpTable.IptActionList)
                {
                    DbgTrace.TraceAlways("IptActionList value = " + strActionListValue);
                    m_HDevice.IpTable.EntriesCurrentKeyList.Add(strActionListValue);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception calling SetSerialIPTableDetails , ex={0}", ex.Message);
            }
            DbgTrace.TraceAlways("Finish setting IPTable details for Hydrogen");
            return bRetVal;
        }
        #endregion

    }
}
