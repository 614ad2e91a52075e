/*
 * Watches the Windows event log named Skype Room System for events 3000 and 3001 and turns each
 * event's description into eight device status serials sent to the IPC server. Initialize starts a
 * background thread that first sets every status to UNAVAILABLE and then enables an
 * EventLogWatcher. The watcher's callback extracts the description, ParseDescription splits it
 * into name/value pairs, and SendJoinToFirmware maps each name to its serial join. Most steps run
 * inside TryCatch, so their failures are logged rather than thrown. All logging goes to one file
 * guarded by a write lock, because the watcher callback and other threads can log at the same
 * time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Security.Principal;
using System.Threading;
using Crestron.Net.Utils;

namespace Crestron.UtsSlaveMgr
{
    class SlaveMTRStatus : SlaveServerBase
    {
		EventLogWatcher watcher;

        Thread m_EventReaderThread;

		/// <summary>
		/// Starting path only. The constructor's BackupLogFile call replaces it with Mtrs.log in
		/// the folder named by CRESTRON_LOGS before the first log line is written.
		/// </summary>
		private string logFile = @"C:\tmp";

		/// <summary>
		/// Serializes appends to logFile across the reader thread, the watcher callbacks and
		/// callers of the public methods.
		/// </summary>
		private ReaderWriterLockSlim cacheLock = new ReaderWriterLockSlim();

		/// <summary>
		/// Runs the action and swallows any exception, writing it both to the log file and to the
		/// debug trace. Callers get no signal that the action failed.
		/// </summary>
		public void TryCatch(Action action)
		{
			try
			{
				action.Invoke();
			}
			catch (Exception e)
			{
				Log("Exception ERROR: \r\n   {0}", e);
				DbgTrace.TraceError("Exception ERROR: \r\n   {0}", e);
			}
		}

		private void LogToFile(string msg)
		{
			TryCatch(delegate
			{
				cacheLock.EnterWriteLock();
				try
				{
					DateTime now = DateTime.Now;
					// Each line is prefixed with a local timestamp at minute resolution and a tab.
					File.AppendAllText(logFile, now.ToString("MM/dd/yyyy HH:mm \t") + msg + "\r\n");
				}
				catch (Exception e)
				{
					DbgTrace.TraceError("Exception ERROR: \r\n   {0}", e);
				}
				finally
				{
					cacheLock.ExitWriteLock();
				}
			});
		}

		/// <summary>
		/// If formatting throws, for example because a placeholder index is beyond the arguments,
		/// the exception text is logged instead of the message.
		/// </summary>
		private void Log(string format, params object[] arg)
		{
			try
			{
				string msg = string.Format(format, arg);
				LogToFile(msg);
			}
			catch (Exception e)
			{
				string errMsg = string.Format("Exception ERROR: \r\n   {0}", e);
				LogToFile(errMsg);
			}
		}

		/// <summary>
		/// Rotates the log once it exceeds 512000 bytes. The previous backup is deleted, the
		/// current file is copied to MtrsBk.log and then emptied, so at most two log files exist.
		/// </summary>
		private void BackupLogFile()
		{
			TryCatch(delegate
			{
				string enviromentVar = Environment.GetEnvironmentVariable("CRESTRON_LOGS");
				logFile = enviromentVar + "\\Mtrs.log";
				if (File.Exists(logFile) && new FileInfo(logFile).Length > 512000)
				{
					string text = enviromentVar + "\\MtrsBk.log";
					if (File.Exists(text))
					{
						File.Delete(text);
					}
					File.Copy(logFile, text);
					File.WriteAllText(logFile, "");
				}
			});
		}

		public SlaveMTRStatus(IpcServer ipcServer, MainWindow mainWindow, SlaveType type)
            : base(ipcServer, mainWindow, type)
        {
			TryCatch(delegate
			{
				BackupLogFile();
				Log(" ");
				string name = WindowsIdentity.GetCurrent().Name;
				Log("************ CurrentUserName {0} ************", name);
				Log("Creataing SlaveMTRStatus");
			});
		}

        public override void Initialize()
        {
			TryCatch(delegate
			{
				Log("Starting SlaveMTRStatus");
				m_EventReaderThread = new Thread(ReaderThread);
				m_EventReaderThread.IsBackground = true;
				m_EventReaderThread.Start();
			});
		}

		
		/// <summary>
		/// Seeds all eight status serials with UNAVAILABLE, so the firmware has a value before any
		/// event arrives.
		/// </summary>
		private void InitReservedJoins()
		{
			TryCatch(delegate
			{
				SendJoinToFirmware("Conference Microphone status", "UNAVAILABLE");
				SendJoinToFirmware("Conference Speaker status", "UNAVAILABLE");
				SendJoinToFirmware("Default Speaker status", "UNAVAILABLE");
				SendJoinToFirmware("Camera status", "UNAVAILABLE");
				SendJoinToFirmware("Front of Room Display status", "UNAVAILABLE");
				SendJoinToFirmware("Motion Sensor status", "UNAVAILABLE");
				SendJoinToFirmware("HDMI Ingest status", "UNAVAILABLE");
				SendJoinToFirmware("Content Camera status", "UNAVAILABLE");
			});
		}

		public void ReaderThread()
		{
			try
			{
				Log("SlaveMTRStatus::ReaderThread IN");
				InitReservedJoins();
				string path = "Skype Room System";
				// XPath filter that selects only event ids 3000 and 3001 from that log.
				string text = $"*[System/EventID={3000}] or *[System/EventID={3001}]";
				EventLogQuery query = new EventLogQuery(path, PathType.LogName, text);
				watcher = new EventLogWatcher(query);
				watcher.EventRecordWritten += EventLogEventRead;
				watcher.Enabled = true;
				// Keeps the thread alive while the watcher delivers events, for as long as the
				// program runs.
				while (true)
				{
					Thread.Sleep(10000);
				}
			}
			catch (EventLogException e)
			{
				// Only an EventLogException, such as a failed query on the log, leaves the loop
				// here. Other exception types are not caught by this method.
				Log("Exception ERROR: \r\n   {0}", e);
			}
			finally
			{
				watcher.Enabled = false;
				if (watcher != null)
				{
					watcher.Dispose();
				}
			}
			Log("SlaveMTRStatus::ReaderThread OUT");
		}

		/// <summary>
		/// Watcher callback. It reads the creation time, the computer and the EventData values, and
		/// passes the first data string on as the description.
		/// </summary>
		public void EventLogEventRead(object obj, EventRecordWrittenEventArgs arg)
		{
			TryCatch(delegate
			{
				Log("Entering EventLogEventRead function");
				if (arg.EventRecord != null)
				{
					try
					{
						EventLogPropertySelector propertySelector = new EventLogPropertySelector(new string[3] { "Event/System/TimeCreated/@SystemTime", "Event/System/Computer", "Event/EventData/Data" });
						IList<object> propertyValues = ((EventLogRecord)arg.EventRecord).GetPropertyValues(propertySelector);
						Log("Time: {0}", propertyValues[0].ToString());
						Log("Computer: {0}", propertyValues[1].ToString());
						// The third selected property holds the EventData values as a string
						// array, and only its first element is parsed.
						string[] array = (string[])propertyValues[2];
						Log("Data: {0}", array[0]);
						ParseDescription(array[0]);
					}
					catch (Exception e)
					{
						Log("Exception ERROR: \r\n   {0}", e);
					}
				}
				else
				{
					Log("The event instance was null.");
				}
			});
		}

		/// <summary>
		/// Strips the Description JSON prefix, turns periods into colons and splits on colons, so
		/// the tokens alternate name and value. For example, "Camera status: OK. Motion Sensor
		/// status: OK" becomes Camera status, OK, Motion Sensor status, OK. At least 16 tokens are
		/// required, and only the first 16 (eight pairs) are sent. A value that contains a period
		/// or colon shifts every later pair.
		/// </summary>
		private void ParseDescription(string data)
		{
			TryCatch(delegate
			{
				string[] array = data.Replace("{\"Description\":\"", "").Replace(".", ":").Split(new char[1] { ':' });
				if (array.Length <= 15)
				{
					Log("ERROR: Number of string tokens {0}, expected 16", array.Length);
				}
				else
				{
					for (int i = 0; i < 16; i += 2)
					{
						SendJoinToFirmware(array[i].Trim(), array[i + 1].Trim());
					}
				}
			});
		}

		/// <summary>
		/// Maps a status name to its serial join and forwards the value unchanged. Names must match
		/// exactly after trimming; an unknown name is only logged.
		/// </summary>
		private void SendJoinToFirmware(string sJoin, string sValue)
		{
			TryCatch(delegate
			{
				Log("SlaveMTRStatus to firmware: {0} = {1}", sJoin, sValue);
				switch (sJoin)
				{
					case "Conference Microphone status":
						m_ipcServer.OnSerialSlave(Serial.MTRS_CONFERENCE_MICROPHONE_STATUS, sValue, SlaveType.MTRStatus);
						break;
					case "Conference Speaker status":
						m_ipcServer.OnSerialSlave(Serial.MTRS_CONFERENCE_SPEAKER_STATUS, sValue, SlaveType.MTRStatus);
						break;
					case "Default Speaker status":
						m_ipcServer.OnSerialSlave(Serial.MTRS_DEFAULT_SPEAKER_STATUS, sValue, SlaveType.MTRStatus);
						break;
					case "Camera status":
						m_ipcServer.OnSerialSlave(Serial.MTRS_CAMERA_STATUS, sValue, SlaveType.MTRStatus);
						break;
					case "Front of Room Display status":
						m_ipcServer.OnSerialSlave(Serial.MTRS_FRONT_OF_ROOM_DISPLAY_STATUS, sValue, SlaveType.MTRStatus);
						break;
					case "Motion Sensor status":
						m_ipcServer.OnSerialSlave(Serial.MTRS_MOTION_SENSOR_STATUS, sValue, SlaveType.MTRStatus);
						break;
					case "HDMI Ingest status":
						m_ipcServer.OnSerialSlave(Serial.MTRS_HDMI_INGEST_STATUS, sValue, SlaveType.MTRStatus);
						break;
					case "Content Camera status":
						m_ipcServer.OnSerialSlave(Serial.MTRS_CONTENT_CAMERA_STATUS, sValue, SlaveType.MTRStatus);
						break;
					default:
						Log("ERROR SlaveMTRStatus to Firmware: Noting sent to firmware");
						break;
				}
			});
		}

		private void EventReaderProc_()
		{
			TryCatch(delegate
			{
				Log("SlaveMTRStatus::EventReaderProc IN");
				while (true)
				{
					Thread.Sleep(1000);
				}
			});
			Log("SlaveMTRStatus::EventReaderProc OUT");
		}

        public override void SendSerial(int iJoin, string str)
        {
			TryCatch(delegate
			{
				int iNewJoin = 0;
				int iNewSlot = 0;
				DbgTrace.TraceAlways("**RigelDock: Firmware Join {0} Translated to, join={1}, slot={2}, value={3}, Sending", iJoin, iNewJoin, iNewSlot, str);
				base.SendSerial((byte)iNewSlot, iNewJoin, str);
			});
			base.SendSerial(iJoin, str);
        }
	}
}
