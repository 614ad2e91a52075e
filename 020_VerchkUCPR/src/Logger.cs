using System;
using System.IO;

namespace VerchkUCPR {
	// <summary>
	/// Log messages, this function can be accessed application wide
	/// </summary>
	public class Logger {
		/// <summary>
		/// Lock object, to make sure only one user alters the log at any one time
		/// </summary>
		static private object WriteLogger = new object();

		/// <summary>
		/// This is part of the log file name and stays empty until SetType runs, so call SetType
		/// before deleting or writing the log.
		/// </summary>
		private static string type = string.Empty;


		public static void SetType(string ty) {
			try {
				type = ty;
			}
			catch (Exception t) {

			}
		}
		/// \brief This function deletes the log file 

		/// \details This function deletes the log file. Log File Path: "CRESTRON_LOGS\\UCPR_Upgrade<type>Checker.log"
		/// 

		public static void DeleteLogFile() {
			string logFilePath = string.Empty;
			try {
				logFilePath = Environment.GetEnvironmentVariable("CRESTRON_LOGS");
				if (logFilePath == null) {
					logFilePath = "C:\\Program Files\\Crestron\\CCS400\\User\\Logs\\UCPR_Upgrade" + type+ "Checker.log";
				}
				else {
					logFilePath = logFilePath + "\\UCPR_Upgrade" + type + "Checker.log";
				}
				// File.Delete does not throw when the file is absent, and any other failure is
				// ignored.
				File.Delete(logFilePath);
			}
			catch (Exception e) {
				//Since this is a new log file, there was nothing to delete;
			}
		}



		/// \brief This function logs a message to the log file 

		/// \details This function logs a message to the log file. Log File Path: "CRESTRON_LOGS\\UCPR_Upgrade<type>Checker.log"

		public static void WriteToLog(string text) {
			try {
				// Serializes writers within this process. Each append opens and closes the file
				// separately.
				lock (WriteLogger) {
					string logFilePath = string.Empty;
					logFilePath = Environment.GetEnvironmentVariable("CRESTRON_LOGS");
					if (logFilePath == null) {
						logFilePath = "C:\\Program Files\\Crestron\\CCS400\\User\\Logs\\UCPR_Upgrade" + type + "Checker.log";
					}
					else {
						logFilePath = logFilePath + "\\UCPR_Upgrade" + type + "Checker.log";
					}

					// Line format is 12-hour time, " [Crestron]", then the text with no separator,
					// e.g. "03:07:09 PM [Crestron]Exiting Version Checker".
					File.AppendAllText(logFilePath, DateTime.Now.ToString("hh:mm:ss tt"));
					Console.Write(DateTime.Now.ToString("hh:mm:ss tt"));
					File.AppendAllText(logFilePath, " [Crestron]");
					Console.Write(" [Crestron]");
					File.AppendAllText(logFilePath, text + "\r\n");
					Console.Write(text + "\r\n");
				}
			}

			catch (Exception e) {

			}
		}
	}
}
