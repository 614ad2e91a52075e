/*
 * Bridges a local named pipe and the IPC server for the UCPR slave type, exchanging digital,
 * serial and analog joins as JSON. Each string from the pipe is deserialized into UCPRData, whose
 * MsgDic entries hold a nested JSON object with Join and Value, and is handed to the IpcServer
 * callbacks. Outgoing digitals 27770 and 27771 go to the pipe at once. Other digitals are buffered
 * and flushed one second after the last call, filtered against the last values seen and a BYOD
 * flag kept across flushes. The pipe reconnects on close and lazily before a write, and a few WMI
 * and registry helpers log serial COM port details.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Timers;
using Crestron.Net.Utils;
using EISC;
using Microsoft.Win32;
using Newtonsoft.Json;
using Timer = System.Timers.Timer;
using Crestron.UtsSlaveMgr.Slaves;

namespace Crestron.UtsSlaveMgr
{
    class SlaveUCPR : SlaveServerBase
    {
        /// <summary>
        /// Last message deserialized from the pipe; each ReadUCPRData call overwrites it.
        /// </summary>
        UCPRData _UCPR_SM_Data;
        /// <summary>
        /// Stopped, disposed and cleared by Dispose when not null.
        /// </summary>
        Timer m_OnlineTimer;
        Timer m_RestartTimer;
        /// <summary>
        /// Connected pipe client, or null after a failed connect; the close handler and
        /// WriteUCPRData both rebuild it through CreateClientPipe.
        /// </summary>
        Crestron.UtsSlaveMgr.Slaves.ClientPipe m_clientPipe;
        /// <summary>
        /// Digital joins buffered since the last flush, keyed by join number, with the newest value
        /// winning; guarded by m_JoinContainerLock and emptied at the end of each flush.
        /// </summary>
        Dictionary<int, int> Joins = new Dictionary<int, int>();
        /// <summary>
        /// One-shot debounce timer, replaced on every buffered SendDigital so the flush runs one
        /// second after the last call.
        /// </summary>
        Timer m_DelaySendJoinsTimer;
        /// <summary>
        /// Serializes Joins, LastJoins and pipe writes between SendDigital callers and the timer's
        /// Elapsed handler, which runs on a thread-pool thread.
        /// </summary>
        private object m_JoinContainerLock = new object();
        /// <summary>
        /// Value last seen by the flush for each join, whether or not it was forwarded; used to
        /// drop repeats and as the fallback in the USB pair check.
        /// </summary>
        Dictionary<int, int> LastJoins = new Dictionary<int, int>();

        /// <summary>
        /// Resolved again by PipeName on every connect attempt, so a registry change takes effect
        /// at the next reconnect.
        /// </summary>
        string pipeCRName = string.Empty;

        /// <summary>
        /// While true, the flush stops forwarding joins; it is set after 27757 goes to 1 or 27758
        /// goes to 0, and cleared by the rules checked before each forward.
        /// </summary>
        bool BYODIsOnAlready = false;

        
        /// <summary>
        /// All setup is deferred to Initialize; the base receives the IPC server, the window and
        /// the slave type.
        /// </summary>
        public SlaveUCPR(IpcServer ipcServer, MainWindow mainWindow, SlaveType type) : base(ipcServer, mainWindow, type)
        {
        }

        /// <summary>
        /// Any failure to connect is traced and swallowed, so the slave still comes up without a
        /// pipe and WriteUCPRData retries later.
        /// </summary>
        public override void Initialize()
        {
            try
            {
                DbgTrace.TraceAlways("[UCPR]-Starting IPC");
                InitIPC();
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[UCPR]-Exception in UCPR Slave Initialize err=" + e.Message);
            }
        }

        /// <summary>
        /// Exceptions from building the pipe are traced here rather than passed to the caller.
        /// </summary>
        public void InitIPC()
        {
            try
            {
                CreateClientPipe();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[UCPR]-Exception in UCPR Slave InitIPC err=" + ex.Message);
            }
        }

        /// <summary>
        /// Builds a client pipe to the local machine ("."), starts its async string reader and
        /// hooks the data and close handlers before connecting. A failed Connect sets the field
        /// back to null, which is what WriteUCPRData checks to decide whether to try again.
        /// </summary>
        void CreateClientPipe()
        {
            pipeCRName = PipeName();
            DbgTrace.TraceAlways("[UCPR]-Will try to create Client Name Pipe=[" + pipeCRName + "]");
            m_clientPipe = new Slaves.ClientPipe(".", pipeCRName,
                p => p.StartStringReaderAsync());
            m_clientPipe.DataReceived += OnClientPipe_DataReceived;
            m_clientPipe.PipeClosed += OnclientPipe_PipeClosed;
            if (m_clientPipe.Connect())
                DbgTrace.TraceAlways("[UCPR]-Created Client Name Pipe");
            else
            {
                DbgTrace.TraceAlways("[UCPR]-Failed to create Client Name Pipe");
                m_clientPipe = null;
            }
        }

        /// <summary>
        /// Uses the CR_IP_SM value under the HKLM CrestronRemote key as the pipe name, falling back
        /// to CR_IP_SM when that value is empty.
        /// </summary>
        string PipeName()
        {
            string PN = $"CR_IP_SM";
            try
            {
                // GetValue returns the empty-string default when the value is absent and null when
                // the key is absent; in the null case Length throws, the exception is traced and
                // the default name stays.
                string crIPPN = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Crestron Electronics Inc.\\CrestronRemote\\", "CR_IP_SM", "");
                if (crIPPN.Length > 0)
                    PN = crIPPN;
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[UCPR]-Exception in UCPR PipeName err=" + e.Message);
            }
            return PN;
        }

        /// <summary>
        /// Discards the closed pipe and reconnects once; if that connect fails the field stays null
        /// until the next write tries again.
        /// </summary>
        void OnclientPipe_PipeClosed(object sender, EventArgs e)
        {
            DbgTrace.TraceError("[UCPR]-On Client Pipe Closed");
            m_clientPipe.Close();
            m_clientPipe = null;
            CreateClientPipe();
        }

        /// <summary>
        /// Each string delivered by the pipe's reader is treated as one complete JSON message.
        /// </summary>
        void OnClientPipe_DataReceived(object sender, PipeEventArgs e)
        {
            DbgTrace.TraceError("[UCPR]-Going to Read UCPR Data");
            ReadUCPRData(e.String);
        }

        /// <summary>
        /// Parses one UCPRData message and dispatches each MsgDic entry by its key; keys other than
        /// the three join types are ignored.
        /// </summary>
        void ReadUCPRData(string jsonText)
        {
            try
            {
                DbgTrace.TraceAlwaysJson("[UCPR]-Readed UCPR Msg from CR = [" + jsonText + "]");
                _UCPR_SM_Data =
                    JsonConvert.DeserializeObject<UCPRData>(jsonText);

                // One try wraps the whole loop, so a parse failure in one entry drops the
                // remaining entries of that message. For example, a missing Join leaves digJoin
                // empty and int.Parse throws.
                foreach (var item in _UCPR_SM_Data.MsgDic)
                {
                    switch (item.Key)
                    {
                        case "DigitalJoin":
                            // The entry value is itself a JSON object, e.g.
                            // {"Join":"27757","Value":"1"}, which gives join 27757 and value 1.
                            var dDic = JsonConvert.DeserializeObject<Dictionary<string, string>>(item.Value);
                            string digJoin = string.Empty;
                            string digValue = string.Empty;
                            foreach (var dd in dDic)
                            {
                                if (dd.Key == "Join")
                                    digJoin = dd.Value;
                                else if (dd.Key == "Value")
                                    digValue = dd.Value;
                            }
                            DbgTrace.TraceAlways("[UCPR]-From CR Digital={0}, value=[{1}]", digJoin, digValue);
                            // The join number is cast straight to the Digital enum with no range
                            // check; short.Parse throws for values outside -32768 to 32767.
                            m_ipcServer.OnDigitalSlave((Digital)int.Parse(digJoin), short.Parse(digValue), SlaveType.UCPR,null);

                            break;
                        case "SerialJoin":
                            var sDic = JsonConvert.DeserializeObject<Dictionary<string, string>>(item.Value);
                            string serJoin = string.Empty;
                            string serValue = string.Empty;
                            foreach (var ss in sDic)
                            {
                                if (ss.Key == "Join")
                                    serJoin = ss.Value;
                                else if (ss.Key == "Value")
                                    serValue = ss.Value;
                            }
                            DbgTrace.TraceAlways("[UCPR]-From CR Digital={0}, value=[{1}]", serJoin, serValue);
                            // Serial values are passed on as raw strings without parsing.
                            m_ipcServer.OnSerialSlave((Serial)int.Parse(serJoin), serValue, SlaveType.UCPR,null);
                            break;

                        case "AnalogJoin":
                            var aDic = JsonConvert.DeserializeObject<Dictionary<string, string>>(item.Value);
                            string analogJoin = string.Empty;
                            string analogValue = string.Empty;
                            foreach (var aa in aDic)
                            {
                                if (aa.Key == "Join")
                                    analogJoin = aa.Value;
                                else if (aa.Key == "Value")
                                    analogValue = aa.Value;
                            }
                            DbgTrace.TraceAlways("[UCPR]-From CR Analog={0}, value=[{1}]", analogJoin, analogValue);
                            // Same path as digitals, with the value parsed as a short and the join
                            // cast to Analog.
                            m_ipcServer.OnAnalogSlave((Analog)int.Parse(analogJoin), short.Parse(analogValue), SlaveType.UCPR,null);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception eee)
            {
                DbgTrace.TraceError("[UCPR]-Exception in Exception in UCPR  ReadUCPRData, err={0}", eee.Message);
            }
        }

        /// <summary>
        /// Serializes the message and writes it to the pipe, creating the pipe first when it is
        /// null. If that connect fails the message is dropped, not queued.
        /// </summary>
        void WriteUCPRData(UCPRData _UCPRData)
        {
            DbgTrace.TraceError("[UCPR]-Going to Write UCPR Data");
            try
            {
                if (m_clientPipe == null)
                {
                    DbgTrace.TraceError("[[UCPR]-Pipe doesn't exist ,Will try to created it");
                    CreateClientPipe();
                    if (m_clientPipe == null)
                    {
                        DbgTrace.TraceError("[[UCPR]-Unable to create Name Pipe");
                        return;
                    }
                }
                string json = JsonConvert.SerializeObject(_UCPRData);
                if (m_clientPipe != null)
                    m_clientPipe.WriteString(json);
                DbgTrace.TraceAlwaysJson("[UCPR]-IPC MSG =" + json);
            }
            catch (Exception ee)
            {
                DbgTrace.TraceError("[UCPR]-Exception in WriteUCPRData, err={0}", ee.Message);
            }
        }

        /// <summary>
        /// Digitals 27770 and 27771 bypass the buffer and are written at once; every other join is
        /// buffered and sent later by OnDelaySendJoinsTimer_Elapsed.
        /// </summary>
        public override void SendDigital(int iJoinOut, int iValue )
        {
            try
            {
                DbgTrace.TraceAlways("[UCPR]-Rec Digital for CR  Slave j={0} v={1} ", iJoinOut, iValue);

                if (iJoinOut == 27771 || iJoinOut == 27770)
                {
                    // Taken so that an immediate write cannot interleave with a flush writing from
                    // the timer thread.
                    lock (m_JoinContainerLock)
                    {
                        UCPRData dd = new UCPRData();
                        Dictionary<string, string> ddDic = new Dictionary<string, string>();
                        try
                        {
                            ddDic.Add("Join", iJoinOut.ToString());
                            ddDic.Add("Value", iValue.ToString());
                            dd.MsgDic.Add("DigitalJoin", JsonConvert.SerializeObject(ddDic));
                            WriteUCPRData(dd);
                        }
                        catch (Exception ee)
                        {
                            DbgTrace.TraceError("[UCPR]-Exception in UCPR Slave SendDigital , err={0}", ee.Message);

                        }
                    }
                    return;

                }


                // Replacing the timer restarts the one-second window. Calls at 0 s and 0.6 s lead
                // to a single flush at about 1.6 s that carries both joins.
                if (m_DelaySendJoinsTimer!=null)
                {
                    try
                    {
                        m_DelaySendJoinsTimer.Stop();
                        m_DelaySendJoinsTimer.Elapsed -= OnDelaySendJoinsTimer_Elapsed;
                        m_DelaySendJoinsTimer = null;
                    }
                    catch (Exception e)
                    {
                        DbgTrace.TraceAlways("[UCPR] Exception calling  SendDigital, ex= {0}", e.Message);
                    }
                }
               
                // With AutoReset false the timer fires once per SendDigital burst.
                m_DelaySendJoinsTimer = new Timer(1000);
                m_DelaySendJoinsTimer.AutoReset = false;
                m_DelaySendJoinsTimer.Elapsed += OnDelaySendJoinsTimer_Elapsed;
                m_DelaySendJoinsTimer.Start();

                // A join repeated within the window keeps only its newest value, so 27753 set to 1
                // and then to 0 buffers only 0.
                lock (m_JoinContainerLock)
                {
                    if (Joins.ContainsKey(iJoinOut))
                    {
                        Joins[iJoinOut] = iValue;
                    }
                    else
                    {
                        Joins.Add(iJoinOut, iValue);
                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[UCPR]-Exception in UCPR Slave SendDigital err=" + ex.Message);
            }
        }

        /// <summary>
        /// Flushes the buffered joins under the lock and decides for each join whether to forward
        /// it, using LastJoins and the BYOD flag. It then empties the buffer.
        /// </summary>
        private void OnDelaySendJoinsTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                lock (m_JoinContainerLock)
                {
                    bool bSendJoin = true;

                    foreach (var item in Joins)
                    {
                        bSendJoin = true;
                        DbgTrace.TraceAlways("[UCPR]-Rec Delay Send Join for CR  Slave j={0} v={1} ", item.Key, item.Value);
                        UCPRData dd = new UCPRData();
                        Dictionary<string, string> ddDic = new Dictionary<string, string>();
                        // A value equal to the last one seen for that join is not forwarded, but
                        // it still goes through the flag rules below.
                        if (LastJoins.ContainsKey(item.Key) && item.Value == LastJoins[item.Key])
                        {
                            DbgTrace.TraceAlways("[UCPR]-Join values are the same do nothing");
                            bSendJoin = false;
                        }

                        // These rules clear the flag before the forward decision, so the join that
                        // ends the BYOD state is itself forwarded.
                        if(item.Key == 27757 && item.Value ==0 )
                        {
                            BYODIsOnAlready = false;
                            DbgTrace.TraceAlways("[UCPR]-Setting BYODIsOnAlready = false");
                        }
                        else if (item.Key == 27758 && item.Value == 1)
                        {
                            BYODIsOnAlready = false;
                            DbgTrace.TraceAlways("[UCPR]-Setting BYODIsOnAlready = false");
                        }

                        // USB-A (27754) and USB-C (27756) both disconnected, by their latest values.
                        int iOtherUsb = item.Key == 27754 ? 27756 : 27754;
                        int iOtherUsbValue;
                        // iOtherUsb maps 27754 to 27756 and any other key to 27754, which matters
                        // only when the current key is one of the pair. The partner's value is
                        // taken from this batch first and then from LastJoins. For example,
                        // 27756=1 now with 27754=1 in LastJoins clears the flag.
                        if ((item.Key == 27756 || item.Key == 27754) && item.Value == 1
                            && (Joins.TryGetValue(iOtherUsb, out iOtherUsbValue) || LastJoins.TryGetValue(iOtherUsb, out iOtherUsbValue)) && iOtherUsbValue == 1)
                        {
                            BYODIsOnAlready = false;
                            DbgTrace.TraceAlways("[UCPR]-Setting BYODIsOnAlready = false");
                        }


                        // Checked on every iteration, so a batch holding 27757=0 clears the flag
                        // before each of its joins, including any enumerated before 27757 itself.
                        if (Joins.ContainsKey(27757) && Joins[27757]==0)
                        {
                            BYODIsOnAlready = false;
                            DbgTrace.TraceAlways("[UCPR]-Setting BYODIsOnAlready = false");
                        }


                        // Only joins 27753 through 27758 have a case here. Other buffered joins
                        // are recorded in LastJoins but never written.
                        if (bSendJoin && !BYODIsOnAlready)
                        {
                            DbgTrace.TraceAlways("[UCPR]-Forwarding Join to CR");
                            switch (item.Key)
                            {
                                case 27753:
                                    try
                                    {
                                        ddDic.Add("Join", "27753");
                                        ddDic.Add("Value", item.Value.ToString());
                                        dd.MsgDic.Add("DigitalJoin", JsonConvert.SerializeObject(ddDic));
                                        WriteUCPRData(dd);
                                    }
                                    catch (Exception ee)
                                    {
                                        DbgTrace.TraceError("[UCPR]-Exception OnDelaySendJoinsTimer_Elapsed , err={0}", ee.Message);

                                    }
                                    break;
                                case 27754:
                                    try
                                    {
                                        ddDic.Add("Join", "27754");
                                        ddDic.Add("Value", item.Value.ToString());
                                        dd.MsgDic.Add("DigitalJoin", JsonConvert.SerializeObject(ddDic));
                                        WriteUCPRData(dd);
                                    }
                                    catch (Exception ee)
                                    {
                                        DbgTrace.TraceError("[UCPR]-Exception OnDelaySendJoinsTimer_Elapsed , err={0}", ee.Message);

                                    }
                                    break;
                                case 27755:
                                    try
                                    {
                                        ddDic.Add("Join", "27755");
                                        ddDic.Add("Value", item.Value.ToString());
                                        dd.MsgDic.Add("DigitalJoin", JsonConvert.SerializeObject(ddDic));
                                        WriteUCPRData(dd);
                                    }
                                    catch (Exception ee)
                                    {
                                        DbgTrace.TraceError("[UCPR]-Exception OnDelaySendJoinsTimer_Elapsed , err={0}", ee.Message);

                                    }
                                    break;
                                case 27756:
                                    try
                                    {
                                        ddDic.Add("Join", "27756");
                                        ddDic.Add("Value", item.Value.ToString());
                                        dd.MsgDic.Add("DigitalJoin", JsonConvert.SerializeObject(ddDic));
                                        WriteUCPRData(dd);
                                    }
                                    catch (Exception ee)
                                    {
                                        DbgTrace.TraceError("[UCPR]-Exception OnDelaySendJoinsTimer_Elapsed , err={0}", ee.Message);

                                    }
                                    break;
                                case 27757:
                                    try
                                    {
                                        ddDic.Add("Join", "27757");
                                        ddDic.Add("Value", item.Value.ToString());
                                        dd.MsgDic.Add("DigitalJoin", JsonConvert.SerializeObject(ddDic));
                                        WriteUCPRData(dd);
                                    }
                                    catch (Exception ee)
                                    {
                                        DbgTrace.TraceError("[UCPR]-Exception OnDelaySendJoinsTimer_Elapsed , err={0}", ee.Message);

                                    }
                                    break;
                                case 27758:
                                    try
                                    {
                                        ddDic.Add("Join", "27758");
                                        ddDic.Add("Value", item.Value.ToString());
                                        dd.MsgDic.Add("DigitalJoin", JsonConvert.SerializeObject(ddDic));
                                        WriteUCPRData(dd);
                                    }
                                    catch (Exception ee)
                                    {
                                        DbgTrace.TraceError("[UCPR]-Exception OnDelaySendJoinsTimer_Elapsed , err={0}", ee.Message);

                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        else DbgTrace.TraceAlways("[UCPR]-BYOD Is On Already not forwarding the join");

                        // Recorded even when not forwarded, so a suppressed change counts as
                        // already seen and a later identical value is dropped as a repeat.
                        LastJoins[item.Key] = item.Value;

                        // now again check joins to see if we want to turn the BYOD is on already to true or false
                        if (item.Key == 27757 && item.Value == 1)
                        {
                            // Setting the flag after the forward lets 27757=1 itself go out while
                            // later joins are held back. Trace: the flag is false, 27757=1 is
                            // forwarded and the flag becomes true, so 27753=1 in the next batch is
                            // not forwarded.
                            BYODIsOnAlready = true;
                            DbgTrace.TraceAlways("[UCPR]-Setting BYODIsOnAlready = true");
                        }
                        else if (item.Key == 27758 && item.Value == 0)
                        {
                            BYODIsOnAlready = true;
                            DbgTrace.TraceAlways("[UCPR]-Setting BYODIsOnAlready = true");
                        }

                    }
                    // Cleared after the loop rather than per item, so the partner lookups above
                    // still see the whole batch.
                    Joins.Clear();
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[UCPR]-Exception in UCPR Slave OnDelaySendJoinsTimer_Elapsed err=" + ex.Message);
            }
        }

        /// <summary>
        /// Analog joins are only traced here; nothing is written to the pipe.
        /// </summary>
        public override void SendAnalog(int iJoinOut, int iValue)
        {
            try
            {
                DbgTrace.TraceAlways("[UCPR]-Rec Analog for UCPR Slave j={0} v={1} c", iJoinOut, iValue);
                Analog dspAnalog = (Analog)iJoinOut;
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[UCPR]-Exception in UCPR Slave SendAnalog err=" + ex.Message);
            }
        }

        /// <summary>
        /// Serial joins are only traced here; nothing is written to the pipe.
        /// </summary>
        public override void SendSerial(int iJoinOut, string str)
        {
            try
            {
                DbgTrace.TraceAlways("[UCPR]-Rec Serial for UCPR Slave j={0} v={1} ", iJoinOut, str);
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[UCPR]-Exception in UCPR Slave SendSerial err=" + ex.Message);
            }
        }

        /// <summary>
        /// Each timer is stopped before it is disposed, and the field is cleared so a second
        /// Dispose call skips it.
        /// </summary>
        protected override void Dispose(bool bDisposing)
        {
            try
            {
                if (m_OnlineTimer != null)
                {
                    m_OnlineTimer.Stop();
                    m_OnlineTimer.Dispose();
                    m_OnlineTimer = null;
                }
                if (m_RestartTimer != null)
                {
                    m_RestartTimer.Stop();
                    m_RestartTimer.Dispose();
                    m_RestartTimer = null;
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("[UCPR]-Exception on UCPR Slave  Dispose, err={0}", e.Message.ToString());
            }
        }

        /// <summary>
        /// Trying to trace some stuff related to usb joybar com port
        /// </summary>
        void SetupCommPortWatcher()
        {
            // Subscribes to WMI registry-change events on the HKLM SERIALCOMM key, so
            // OnComPortChangeEvent runs whenever that key changes.
            try
            {
                var watch2 = new ManagementEventWatcher(new WqlEventQuery(
                "SELECT * FROM RegistryKeyChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'AND KeyPath = 'HARDWARE\\\\DEVICEMAP\\\\SERIALCOMM' "
                ));
                watch2.EventArrived += new EventArrivedEventHandler(OnComPortChangeEvent);
                watch2.Start();
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception in UCPR Slave SetupCommPortWatcher err=" + ex.Message);
            }
        }

        /// <summary>
        /// Enumerates Win32_PnPEntity instances and logs SerialPortInfo details for those whose
        /// Name contains both USB and COM.
        /// </summary>
        public string GetPortInformation()
        {
            string portName = string.Empty;
            ManagementClass processClass = new ManagementClass("Win32_PnPEntity");
            ManagementObjectCollection instances = processClass.GetInstances();
            foreach (ManagementObject instance in instances)
            {
                object val = instance.GetPropertyValue("Name");
                string checkEl = val?.ToString();
                // Entities without a Name give a null value, which the null-conditional turns into
                // a skipped entry.
                if (checkEl != null && checkEl.Contains("USB") && (checkEl.Contains("COM")))
                {
                    SerialPortInfo portInfo = new SerialPortInfo(instance);
                    DbgTrace.TraceError("[UCPR]-Com Port Event -  portInfo.Name=" + portInfo.Name);
                    DbgTrace.TraceError("[UCPR]-Com Port Event -  portInfo.Caption=" + portInfo.Caption);
                    DbgTrace.TraceError("[UCPR]-Com Port Event -  portInfo.Status=" + portInfo.Status);
                    DbgTrace.TraceError("[UCPR]-Com Port Event -  portInfo.Availability=" + portInfo.Availability);
                    DbgTrace.TraceError("[UCPR]-Com Port Event -  portInfo.ErrorCleared=" + portInfo.ErrorCleared.ToString());
                    DbgTrace.TraceError("[UCPR]-Com Port Event -  portInfo.LastErrorCode=" + portInfo.LastErrorCode);
                    DbgTrace.TraceError("[UCPR]-Com Port Event -  portInfo.StatusInfo=" + portInfo.StatusInfo);
                    DbgTrace.TraceError("[UCPR]-Com Port Event -  portInfo.Present=" + portInfo.Present.ToString());

                }
            }

            return portName;
        }


        // This method is called whenever a registry key is modified
        private void OnComPortChangeEvent(object sender, EventArrivedEventArgs e)
        {
            DbgTrace.TraceError("[UCPR]-Com Port Event - Start");
            // Pairs each name from SerialPort.GetPortNames with the first PnP caption that
            // contains it, e.g. "COM3 - USB Serial Device (COM3)", or leaves the suffix empty when
            // no caption matches.
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Caption like '%(COM%'"))
            {
                var ports = searcher.Get().Cast<ManagementBaseObject>().ToList().Select(p => p["Caption"].ToString());

                var ss = SerialPort.GetPortNames();

                var portsList = ss.Select(n => n + " - " + ports.FirstOrDefault(s => s.Contains(n)));

                foreach (var item in portsList.ToList())
                {
                    DbgTrace.TraceError("[UCPR]-Com Port Event - Name =" + item);

                }

            }

            // Then logs the USB COM entities in detail as a second view of the same change.
            GetPortInformation();

            DbgTrace.TraceError("[UCPR]-Com Port Event - End");
        }


        /// <summary>
        /// Logs each serial port listed under HKLM HARDWARE\DEVICEMAP\SERIALCOMM and returns true
        /// when the key holds at least one value; a missing key or an exception gives false.
        /// </summary>
        bool FindDevices()
        {
            bool bFound = false;
            try
            {
                // Open the registry key that contains information about the devices
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("HARDWARE\\DEVICEMAP\\SERIALCOMM"))
                {
                    if (key != null)
                    {
                        foreach (string valueName in key.GetValueNames())
                        {
                            bFound = true;
                            string value = (string)key.GetValue(valueName);
                            DbgTrace.TraceAlways("[UCPR]-Com Port Event-FindDevices Name= ComPort Name=" + value);

                        }
                    }
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways("[UCPR]-Exception in UCPR Slave FindDevices err=" + e.Message);
            }
            return bFound;
        }
    }

    /// <summary>
    /// Wire format for the pipe: keys name the message type, such as DigitalJoin, and values are
    /// nested JSON strings, serialized with Newtonsoft.
    /// </summary>
    public class UCPRData
    {
        public Dictionary<string, string> MsgDic = new Dictionary<string, string>();
    }

    /// <summary>
    /// Same shape as UCPRData, a single MsgDic of string pairs.
    /// </summary>
    class CRData
    {
        public Dictionary<string, string> MsgDic = new Dictionary<string, string>();

    }
}
