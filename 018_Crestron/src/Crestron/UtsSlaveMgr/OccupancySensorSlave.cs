/*
 * Tracks an occupancy sensor that connects over CIP and relays its connection state, its address
 * and its occupied/vacant digitals to the IPC server. Incoming digitals pass through
 * SetOccupancyJoin, which maps sensor join 1 to occupied and join 2 to vacant. Each heartbeat
 * records the device id and restarts a 20-second one-shot timer. If that timer expires, DeAtach
 * reports the sensor as disconnected and vacant, and the CIP connection for the last recorded
 * device id is disposed. Heartbeats must keep arriving within 20 seconds or the connection is
 * dropped.
 */
using System;
using Crestron.Net.Socket;
using Crestron.Net.Utils;

namespace Crestron.UtsSlaveMgr
{
	internal class OccupancySensorSlave : SlaveServerBase
	{
		private JoinTranslator JT;

		/// <summary>
		/// One-shot watchdog that is rebuilt on every heartbeat. When it fires, 20 seconds have
		/// passed without a heartbeat.
		/// </summary>
		private System.Timers.Timer m_DelayHeartbeatCheckTimer;
		private bool noHeartbeat;
		private CnTcpCipClientSocket socket;
		private CnTcpCipClient Clientsocket;
		private CnSocketCollection<CnTcpCipClientSocket> SocketColl;
		/// <summary>
		/// Device id from the latest heartbeat, and -1 until one arrives. The watchdog disposes the
		/// server connection with this id.
		/// </summary>
		private int iDeviceId = -1;

		public OccupancySensorSlave(IpcServer ipcServer, MainWindow mainWindow, SlaveType type)
			: base(ipcServer, mainWindow, type)
		{
			JT = new JoinTranslator();
		}

		public override void Initialize()
		{
			DbgTrace.TraceAlways("[OccupancySensorSlave] Initialize()");
			StartListen((int)TcpPort.Cip);
		}

		public override void SendDigital(int iJoin, int iValue)
		{
			base.SendDigital(iJoin, iValue);
		}

		public override void SendSerial(int iJoin, string str)
		{
			base.SendSerial(iJoin, str);
		}

		/// <summary>
		/// A message that has slots is acted on only when slot 0 is 0, while a message without
		/// slots always is. base.OnDigital runs in every case, even after an exception.
		/// </summary>
		protected override void OnDigital(TcpCipEventArgs args)
		{
			DbgTrace.TraceAlways("[OccupancySensorSlave]: OnDigital entry MsgID={0}, IntValue={1}, Slot(0)={2}", args.CnsMsg.MsgId, args.CnsMsg.IntValue, args.CnsMsg.GetSlot(0));

			try
			{
				if (args.CnsMsg.Slots != null)
				{
					DbgTrace.TraceAlways("[OccupancySensorSlave]: OnDigital entry slot0 is not null value={0}", args.CnsMsg.GetSlot(0));
					if (args.CnsMsg.GetSlot(0) == 0)
					{
						SetOccupancyJoin(args.CnsMsg.MsgId, args.CnsMsg.IntValue);
					}
				}
				else
				{
					DbgTrace.TraceAlways("[OccupancySensorSlave]: OnDigital entry slot0 is null value={0}", args.CnsMsg.GetSlot(0));
					SetOccupancyJoin(args.CnsMsg.MsgId, args.CnsMsg.IntValue);
				}

			}
			catch (Exception e)
			{
				DbgTrace.TraceError("Exception on SlaveDmTX OnDigital, err={0}", e.Message);
			}

			base.OnDigital(args);
		}


		protected override void OnCipConnect(TcpCipEventArgs args)
		{
			base.OnCipConnect(args);

			try
			{
				DbgTrace.TraceAlways("[OccupancySensorSlave]: OnCipConnect");
				// Sets the connected digital and publishes the device address as the sensor's IP
				// serial.
				m_ipcServer.OnDigitalSlave(Digital.OCCUPANCY_SENSOR_CONNECTED, 1, SlaveType.OccupancySensorSlave);
				m_ipcServer.OnSerialSlave(Serial.OCCUPANCY_SENSOR_IP_ADDRESS, args.DeviceAddr, SlaveType.OccupancySensorSlave);
			}
			catch (Exception e)
			{
				DbgTrace.TraceError("Exception on OnCipConnect, err={0}", e.Message);
			}
		}

		/// <summary>
		/// Reports the disconnect, clears the IP serial and forces vacant to 1, so the room reads
		/// as vacant once the sensor is gone.
		/// </summary>
		private void DeAtach()
		{
			try
			{
				DbgTrace.TraceAlways("[OccupancySensorSlave]: DisConnect");
				m_ipcServer.OnDigitalSlave(Digital.OCCUPANCY_SENSOR_DISCONNECTED, 1, SlaveType.OccupancySensorSlave);
				m_ipcServer.OnSerialSlave(Serial.OCCUPANCY_SENSOR_IP_ADDRESS, "", SlaveType.OccupancySensorSlave);
				m_ipcServer.OnDigitalSlave(Digital.SENSOR_OCCUPANCY_VACANT, 1, SlaveType.OccupancySensorSlave);
			}
			catch (Exception e)
			{
				DbgTrace.TraceError("Exception on OnCipDisConnect, err={0}", e.Message);
			}
		}

		/// <summary>
		/// Each heartbeat pushes the watchdog deadline 20 seconds out and remembers which device
		/// sent it. base.OnHeartbeat is not called here.
		/// </summary>
		protected override void OnHeartbeat(TcpCipEventArgs args)
		{
			try
			{
				noHeartbeat = true;
				DbgTrace.TraceAlways("[OccupancySensorSlave]: OnHeartbeat");
				SetHeartBeatCheckTimer();
				iDeviceId = args.DeviceId;

			}
			catch (Exception e)
			{
				DbgTrace.TraceError("Exception on OnHeartbeat, err={0}", e.Message);
			}
		}

		/// <summary>
		/// Stops and unhooks the old timer before creating the new one, so a stale timer cannot run
		/// DeAtach. AutoReset false makes each timer fire at most once.
		/// </summary>
		private void SetHeartBeatCheckTimer()
		{
			if (m_DelayHeartbeatCheckTimer != null)
			{
				m_DelayHeartbeatCheckTimer.Stop();
				m_DelayHeartbeatCheckTimer.Elapsed -= OnDelayHeartbeatCheckTimer_Elapsed;
				m_DelayHeartbeatCheckTimer = null;
			}

			m_DelayHeartbeatCheckTimer = new System.Timers.Timer(20 * 1000);
			m_DelayHeartbeatCheckTimer.AutoReset = false;
			m_DelayHeartbeatCheckTimer.Elapsed += OnDelayHeartbeatCheckTimer_Elapsed;
			m_DelayHeartbeatCheckTimer.Start();
		}

		/// <summary>
		/// Runs on a timer thread when no heartbeat came within 20 seconds. It reports the loss
		/// first and then closes the connection for iDeviceId; an exception is only traced.
		/// </summary>
		private void OnDelayHeartbeatCheckTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			try
			{
				DbgTrace.TraceAlways("[OccupancySensorSlave]:OnDelayHeartbeatCheckTimer_Elapsed: Didn't get heartbeat do something!!!!");
				DeAtach();
				m_serverCip.Dispose(iDeviceId);
			}
			catch (Exception ex)
			{
				DbgTrace.TraceError("Exception on OnDelayHeartbeatCheckTimer, err={0}", ex.Message);
			}
		}

		/// <summary>
		/// Sensor join 1 drives occupied and join 2 drives vacant; any other join is ignored. The
		/// value is narrowed to short, so 1 stays 1.
		/// </summary>
		private void SetOccupancyJoin(int Join, int Value)
		{
			if (Join == 1)
			{
				DbgTrace.TraceAlways("[OccupancySensorSlave]: OnDigital join Occupied IntValue={0}", Value);
				m_ipcServer.OnDigitalSlave(Digital.SENSOR_OCCUPANCY_OCCUPIED, (short)Value, SlaveType.OccupancySensorSlave);
			}
			else if (Join == 2)
			{
				DbgTrace.TraceAlways("[OccupancySensorSlave]: OnDigital join Vacant IntValue={0}", Value);
				m_ipcServer.OnDigitalSlave(Digital.SENSOR_OCCUPANCY_VACANT, (short)Value, SlaveType.OccupancySensorSlave);
			}
		}
	}
}
