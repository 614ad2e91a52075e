/*
 * Appends the status and exported XML of the Crestron LogonTask to TaskScheduleReport.txt in the
 * results folder; in Teams mode the Skype NightlyReboot task is added too. The PowerShell commands
 * run on a background thread. The calling thread polls that thread, advancing the shared progress
 * every 100 ms and giving up after 300 steps. PowerShell errors raised by the executor are written
 * to the error logger. GetTaskReport uses Progress and ErrorLog, so the two-argument constructor
 * must be used first.
 */
using System;
using System.IO;
using System.Threading;

namespace FlexInfoTool
{
	public class TaskSchedulerReport
	{
		private GlobalVars GV = GlobalVars.Instance;

		private ErrorLogger ErrorLog;
		private PowerShellExecutor psExecute = new PowerShellExecutor();
		private ProgressInfo Progress;

		public TaskSchedulerReport()
		{
		}

		public TaskSchedulerReport(ProgressInfo Progress, ErrorLogger ErrorLog)
		{
			this.ErrorLog = ErrorLog;
			this.Progress = Progress;
		}

		public void GetTaskReport()
		{
			Progress.Max = 300.0;
			Progress.Increment = 0.0;
			psExecute.PsError += PsExecute_PsError;

			var destDeviceFile = Path.Combine(GV.ResultsLocation, "TaskScheduleReport.txt");
			// Single quotes are doubled so the path can sit inside a single-quoted PowerShell
			// string; "a'b" becomes "a''b".
			var psDestFile = destDeviceFile.Replace("'", "''");

			// The commands run in order, each appending to the same file, with a short pause after
			// each.
			var psExecThread = new Thread(() =>
			{
				var psCommand = "Get-ScheduledTask -TaskPath '\\Crestron\\' -TaskName 'LogonTask' | Get-ScheduledTaskInfo | Out-File '" + psDestFile + "' -Append";
				psExecute.ExecuteSynchronously(psCommand, true);
				Thread.Sleep(50);

				psCommand = "Get-ScheduledTask -TaskPath '\\Crestron\\' -TaskName 'LogonTask' | Export-ScheduledTask | Out-File '" + psDestFile +
				            "' -Append";
				psExecute.ExecuteSynchronously(psCommand, true);
				Thread.Sleep(50);

				if (GV.UceClientAppMode == GlobalVars.UcAppMode.Teams)
				{
					psCommand = "Get-ScheduledTask -TaskPath '\\Microsoft\\Skype\\' -TaskName 'NightlyReboot' | Get-ScheduledTaskInfo | Out-File '" + psDestFile +
					                              "' -Append";
					psExecute.ExecuteSynchronously(psCommand, true);
					Thread.Sleep(50);

					psCommand = "Get-ScheduledTask -TaskPath '\\Microsoft\\Skype\\' -TaskName 'NightlyReboot' | Export-ScheduledTask | Out-File '" + psDestFile +
					            "' -Append";
					psExecute.ExecuteSynchronously(psCommand, true);
					Thread.Sleep(50);
				}
			});
			psExecThread.Start();

			// Each pass adds 1 and sleeps 100 ms, so with Max at 300 the timeout comes after about
			// 30 seconds.
			while (psExecThread.IsAlive)
			{
				Progress.Increment += 1;
				Progress.Value = Progress.Increment;
				Thread.Sleep(100);
				if (Progress.Value == Progress.Max)
				{
					ErrorLog.Add(new Exception("Windows Task Schedule report gather timeout occurred."),
						"Windows Task Schedule report timeout occurred for unkown reason.");
					Progress.LabelText = "Task Schedule Report Timeout Occurred";
					// On timeout the method returns while the worker thread may still be running,
					// and the "Complete" label is never set.
					return;
				}
			}

			// Fills the bar when the work ends early, then holds for one second.
			Progress.Value = Progress.Max;
			Progress.LabelText = "Task Schedule Report Complete";
			Thread.Sleep(1000);
		}

		private void PsExecute_PsError(object sender, PsErrorEventArgs e)
		{
			ErrorLog.Add(new Exception(e.Message), "UC-Engine TaskSchedule Report Error");
		}
	}
}
