/*
 * Bridges a dock device's CIP joins, which are addressed by join number and slot, to the flat
 * firmware join numbers the IPC server uses. JoinNode is a value-compared key made of join, slot
 * and type. JoinTranslator stores each pair in both directions in a per-type dictionary, so one
 * lookup serves either side. SlaveRigelDock fills the table in Initialize and translates incoming
 * dock digitals, analogs and serials into IPC calls. It translates outgoing firmware joins back to
 * a dock join and slot, and falls back to the untranslated join when no mapping exists. On connect
 * it pulses a connected digital and schedules a one-shot calendar send.
 */
using System;
using Crestron.Net.Socket;
using Crestron.Net.Utils;
using System.Timers;

namespace Crestron.UtsSlaveMgr
{
	internal class JoinNode
	{
		public int JoinNum { get; set; }
		public int SlotNum { get; set; }
		public JoinType Type { get; set; }
		
		public JoinNode(int nJoinNum, int nSlotNum, JoinType type )
		{
			JoinNum = nJoinNum;
			SlotNum = nSlotNum;
			Type = type;
		}

		/// <summary>
		/// Two nodes are equal only when join, slot and type all match, which lets a freshly built
		/// node find a stored key.
		/// </summary>
		public override bool Equals(object obj)
		{
			JoinNode b = obj as JoinNode;
			if (b == null)
				return false;

			if(b.JoinNum == this.JoinNum
				&& b.SlotNum == this.SlotNum
				&& b.Type == this.Type)
				return true;
		
			return false;
		}

		/// <summary>
		/// Sum of the three hashes. Nodes (1,2) and (2,1) of the same type collide, but Equals
		/// still tells them apart.
		/// </summary>
		public override int GetHashCode()
		{
			return JoinNum.GetHashCode() + SlotNum.GetHashCode() + Type.GetHashCode();			
		}
	}

	
	/// <summary>
	/// Each join type has its own dictionary, so a digital pair and an analog pair may reuse the
	/// same join numbers.
	/// </summary>
	internal class JoinTranslator
	{
		System.Collections.Generic.Dictionary<JoinNode, JoinNode> DigitalMap = null;
		System.Collections.Generic.Dictionary<JoinNode, JoinNode> AnalogMap = null;
		System.Collections.Generic.Dictionary<JoinNode, JoinNode> SerialMap = null;

		public JoinTranslator()
		{
			DigitalMap = new System.Collections.Generic.Dictionary<JoinNode, JoinNode>();
			AnalogMap = new System.Collections.Generic.Dictionary<JoinNode, JoinNode>();
			SerialMap = new System.Collections.Generic.Dictionary<JoinNode, JoinNode>();
		}

		/// <summary>
		/// Inserts both From-&gt;To and To-&gt;From. Mismatched types throw before anything is
		/// stored. Dictionary.Add throws ArgumentException if either node is already a key, so no
		/// join/slot of one type may appear in two pairs.
		/// </summary>
		public void Add(JoinNode From, JoinNode To)
		{
			if (From.Type != To.Type)
				throw new Exception("Join types in translation pair must match.");

			// A type other than Digital, Analog or Serial is not stored.
			switch(From.Type)
			{
				case JoinType.Digital:
					DigitalMap.Add(From, To);
					DigitalMap.Add(To, From);
					break;

				case JoinType.Analog:
					AnalogMap.Add(From, To);
					AnalogMap.Add(To, From);
					break;

				case JoinType.Serial:
					SerialMap.Add(From, To);
					SerialMap.Add(To, From);
					break;
			}
		}

		/// <summary>
		/// On a hit, returns true with the mapped join and slot. On a miss, returns false with the
		/// inputs echoed back. Any type other than Analog or Serial is looked up in the digital
		/// map.
		/// </summary>
		public bool TranslateJoin(JoinType type, int nJoin, int nSlot, out int nNewJoin, out int nNewSlot)
		{
			System.Collections.Generic.Dictionary<JoinNode, JoinNode> mapToUse = DigitalMap;

			if (type == JoinType.Analog)
				mapToUse = AnalogMap;
			else if (type == JoinType.Serial)
				mapToUse = SerialMap;

			nNewJoin = nJoin;
			nNewSlot = nSlot;

			JoinNode nJoinTarget = new JoinNode(nJoin, nSlot, type);

            if (mapToUse.TryGetValue(nJoinTarget, out JoinNode NewJoinNode))
            {
                nNewJoin = NewJoinNode.JoinNum;
                nNewSlot = NewJoinNode.SlotNum;
                return true;
            }
            else
                return false;
        }
    }

	internal class SlaveRigelDock : SlaveServerBase
	{
		JoinTranslator JT;
		System.Timers.Timer m_CalSendTimer;

		public SlaveRigelDock(IpcServer ipcServer, MainWindow mainWindow, SlaveType type)
			: base(ipcServer, mainWindow, type)
		{
			JT = new JoinTranslator();
		}

		public override void Initialize()
		{
			DbgTrace.TraceAlways("Starting Rigel Dock Slave");
			
			// Listens on its own port number rather than the TcpPort.Cip value used elsewhere.
			StartListen(49354);

			// build translation table
			JT.Add(new JoinNode(1, 0, JoinType.Digital), new JoinNode(27708, 0, JoinType.Digital));		// USB audio
			JT.Add(new JoinNode(2, 0, JoinType.Digital), new JoinNode(27709, 0, JoinType.Digital));		// USB Symbol
			JT.Add(new JoinNode(4, 0, JoinType.Digital), new JoinNode(27700, 0, JoinType.Digital));		// Crestron ON
			JT.Add(new JoinNode(5, 0, JoinType.Digital), new JoinNode(27701, 0, JoinType.Digital));		// Booting
			JT.Add(new JoinNode(6, 0, JoinType.Digital), new JoinNode(27710, 0, JoinType.Digital));		// Floating Dark Red
			JT.Add(new JoinNode(7, 0, JoinType.Digital), new JoinNode(27725, 0, JoinType.Digital));

			// The second argument is the dock slot. Every firmware side uses slot 0, which is what
			// the Send methods pass when translating back; for example, firmware 27702 returns
			// dock join 1 in slot 2.
			JT.Add(new JoinNode(1, 2, JoinType.Digital), new JoinNode(27702, 0, JoinType.Digital));		// Local
			JT.Add(new JoinNode(2, 2, JoinType.Digital), new JoinNode(27703, 0, JoinType.Digital));		// Local + IP In Call
			JT.Add(new JoinNode(3, 2, JoinType.Digital), new JoinNode(27704, 0, JoinType.Digital));		// Local + Analog Call
            JT.Add(new JoinNode(4, 2, JoinType.Digital), new JoinNode(27705, 0, JoinType.Digital));		// Local + Staged
            JT.Add(new JoinNode(5, 2, JoinType.Digital), new JoinNode(27706, 0, JoinType.Digital));     // Local Disconnected
            JT.Add(new JoinNode(6, 2, JoinType.Digital), new JoinNode(27707, 0, JoinType.Digital));     // Local Disconnected + IP In Call

			JT.Add(new JoinNode(1, 1, JoinType.Digital), new JoinNode(27711, 0, JoinType.Digital));		// VIA Staged
			JT.Add(new JoinNode(3, 1, JoinType.Digital), new JoinNode(27712, 0, JoinType.Digital));		// VIA + Analog Call
			JT.Add(new JoinNode(5, 1, JoinType.Digital), new JoinNode(27713, 0, JoinType.Digital));		// VIA Disconnected
			JT.Add(new JoinNode(6, 1, JoinType.Digital), new JoinNode(27714, 0, JoinType.Digital));		// VIA Disconnected + Analog Call

			JT.Add(new JoinNode(1, 17, JoinType.Digital), new JoinNode(27715, 0, JoinType.Digital));	// IP Presentation
			JT.Add(new JoinNode(2, 17, JoinType.Digital), new JoinNode(27716, 0, JoinType.Digital));	// IP Presentation + Audio Mute
			JT.Add(new JoinNode(3, 17, JoinType.Digital), new JoinNode(27717, 0, JoinType.Digital));	// IP Presentation + Muted	

			JT.Add(new JoinNode(1, 18, JoinType.Digital), new JoinNode(27718, 0, JoinType.Digital));	// Analog Presentation
			JT.Add(new JoinNode(2, 18, JoinType.Digital), new JoinNode(27719, 0, JoinType.Digital));	// Analog Presentation + Muted

			JT.Add(new JoinNode(1, 19, JoinType.Digital), new JoinNode(27720, 0, JoinType.Digital));	// USB Presentation
			JT.Add(new JoinNode(2, 19, JoinType.Digital), new JoinNode(27721, 0, JoinType.Digital));	// USB Presentation + Muted

			JT.Add(new JoinNode(1, 20, JoinType.Digital), new JoinNode(27722, 0, JoinType.Digital));	// Site Calendar
			JT.Add(new JoinNode(2, 20, JoinType.Digital), new JoinNode(27723, 0, JoinType.Digital));	// Site Calendar + Local

			DbgTrace.TraceAlways("Rigel Dock Join translation table initialized.");
		}

		/// <summary>
		/// Stops and disposes a calendar timer that is still pending.
		/// </summary>
		protected override void Dispose(bool bDisposing)
		{
			try
			{
				if (m_CalSendTimer != null)
				{
					m_CalSendTimer.Stop();
					m_CalSendTimer.Dispose();
				}
			}
			catch (Exception e)
			{
				DbgTrace.TraceError("Exception on SlaveRigelDock Dispose, err={0}", e.Message.ToString());
			}
		}

		protected override void OnCipConnect(TcpCipEventArgs args)
		{
			base.OnCipConnect(args);

			try
			{
				// Pulses the connected digital high and then low, so the IPC side sees a
				// transition rather than a level.
				m_ipcServer.OnDigitalSlave(Digital.CCS200_AV_Board_CIP_Connected, 1, SlaveType.AVBoard);
				m_ipcServer.OnDigitalSlave(Digital.CCS200_AV_Board_CIP_Connected, 0, SlaveType.AVBoard);
				m_mainWindow.SetRigelDockConnected(true);

				// Send the time and date to CCS after 15 ms
				m_CalSendTimer = new Timer(15);
				m_CalSendTimer.AutoReset = false;
				m_CalSendTimer.Elapsed += OnCalSendTimer;
				m_CalSendTimer.Start();
			}
			catch (Exception e)
			{
				DbgTrace.TraceError("Exception on OnCipConnect, err={0}", e.Message);
			}
		}

		/// <summary>
		/// Stops the timer, sends, then disposes the timer and clears the field so Dispose does not
		/// touch a finished timer. Each connect creates a fresh timer.
		/// </summary>
		private void OnCalSendTimer(object sender, ElapsedEventArgs e)
		{
			m_CalSendTimer.Stop();
			SendCalendarTimeAndDate();

			m_CalSendTimer.Dispose();
            m_CalSendTimer = null;
		}


		protected override void OnCipDisconnect(TcpCipEventArgs args)
		{
			base.OnCipDisconnect(args);

			try
			{
				// Same high-then-low pulse for the disconnected digital.
				m_ipcServer.OnDigitalSlave(Digital.CCS200_AV_Board_CIP_Disconnected, 1, SlaveType.AVBoard);
				m_ipcServer.OnDigitalSlave(Digital.CCS200_AV_Board_CIP_Disconnected, 0, SlaveType.AVBoard);
				m_mainWindow.SetRigelDockConnected(false);
			}
			catch (Exception e)
			{
				DbgTrace.TraceError("Exception on OnCipConnect, err={0}", e.Message);
			}
		}

		/// <summary>
		/// Translates the dock's join and slot 0 into a firmware join and forwards it; for example,
		/// join 3 in slot 17 becomes 27717. An untranslated digital is only passed to base, which
		/// runs in every case.
		/// </summary>
		protected override void OnDigital(TcpCipEventArgs args)
		{
			if (JT.TranslateJoin(JoinType.Digital, args.CnsMsg.MsgId, args.CnsMsg.GetSlot(0), out int nNewJoin, out int nNewSlot))
			{
				DbgTrace.TraceVerbose("**RigelDock: Join Translated to, join={0}, slot={1}, value={2}, Sending", nNewJoin, nNewSlot, args.CnsMsg.IntValue);
				m_ipcServer.OnDigitalSlave((Digital)nNewJoin, (short)args.CnsMsg.IntValue, SlaveType.RigelDock);
			}

			base.OnDigital(args);
		}

		protected override void OnAnalog(TcpCipEventArgs args)
		{
			if (JT.TranslateJoin(JoinType.Analog, args.CnsMsg.MsgId, args.CnsMsg.GetSlot(0), out int nNewJoin, out int nNewSlot))
			{
				DbgTrace.TraceVerbose("**RigelDock: Join Translated to, join={0}, slot={1}, value={2}, Sending", nNewJoin, nNewSlot, args.CnsMsg.IntValue);
				// Analog values are narrowed to short without a check, so 40000 arrives as -25536.
				m_ipcServer.OnAnalogSlave((Analog)nNewJoin, (short)args.CnsMsg.IntValue, SlaveType.RigelDock);
			}

			base.OnAnalog(args);
		}

		protected override void OnSerial(TcpCipEventArgs args)
		{
			if (JT.TranslateJoin(JoinType.Serial, args.CnsMsg.MsgId, args.CnsMsg.GetSlot(0), out int nNewJoin, out int nNewSlot))
			{
				DbgTrace.TraceVerbose("**RigelDock: Join Translated to, join={0}, slot={1}, value={2}, Sending", nNewJoin, nNewSlot, args.CnsMsg.StringValue);
				m_ipcServer.OnSerialSlave((Serial)nNewJoin, args.CnsMsg.StringValue, SlaveType.RigelDock);
			}

			base.OnSerial(args);
		}

		/// <summary>
		/// Reverses the mapping: firmware join 27717 with slot 0 becomes dock join 3, sent in slot
		/// 17. Without a mapping, the join goes out unchanged through the plain overload.
		/// </summary>
		public override void SendDigital(int iJoin, int iValue)
		{
            try
            {
                if (JT.TranslateJoin(JoinType.Digital, iJoin, 0, out int nNewJoin, out int nNewSlot))
                {
                    DbgTrace.TraceVerbose("**RigelDock: Firmware Join {0} Translated to, join={1}, slot={2}, value={3}, Sending", iJoin, nNewJoin, nNewSlot, iValue);
                    base.SendDigital((byte)nNewSlot, nNewJoin, iValue);
                    return;
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Exception SlaveRigelDock-SendDigital, err={0}", e.Message);
            }
            base.SendDigital(iJoin, iValue);
		}

        /// <summary>
        /// Same reverse translation as SendDigital, applied to analog joins.
        /// </summary>
        public override void SendAnalog(int iJoin, int iValue)
		{
            try
            {
                if (JT.TranslateJoin(JoinType.Analog, iJoin, 0, out int nNewJoin, out int nNewSlot))
                {
                    DbgTrace.TraceVerbose("**RigelDock: Firmware Join {0} Translated to, join={1}, slot={2}, value={3}, Sending", iJoin, nNewJoin, nNewSlot, iValue);
                    base.SendAnalog((byte)nNewSlot, nNewJoin, iValue);
                    return;
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Exception SlaveRigelDock-SendAnalog, err={0}", e.Message);
            }
            base.SendAnalog(iJoin, iValue);
		}

		/// <summary>
		/// Same reverse translation for serials. The slot is narrowed to a byte for the
		/// slot-addressed overload.
		/// </summary>
		public override void SendSerial(int iJoin, string str)
		{
            try
            {
                if (JT.TranslateJoin(JoinType.Serial, iJoin, 0, out int nNewJoin, out int nNewSlot))
                {
                    DbgTrace.TraceVerbose("**RigelDock: Firmware Join {0} Translated to, join={1}, slot={2}, value={3}, Sending", iJoin, nNewJoin, nNewSlot, str);
                    base.SendSerial((byte)nNewSlot, nNewJoin, str);
                    return;
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Exception SlaveRigelDock-SendSerial, err={0}", e.Message);
            }
            base.SendSerial(iJoin, str);
        }
    }
}
