/*
 * XML-serializable trace settings, with four integer levels in the nested Cns1.
 * RetrieveTraceSettings reads them from "~trace.xml" next to the executing assembly and replaces
 * the caller's object with defaults on any failure. Because the method is marked
 * Conditional("DEBUG"), calls to it are left out of builds without DEBUG, and the caller's Trace
 * stays as it was.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;

namespace Crestron.Net.Socket
{
	public class Trace
	{
		#region Properties
		/// <summary>
		/// Serialized as the Cns element; a fresh Trace has all four levels at 0.
		/// </summary>
		public Cns1 Cns = new Cns1();
		#endregion

		#region Type definitions
		public class Cns1
		{
			public int In;
			public int Out;
			public int Local;
			public int All;
		}
		#endregion

		#region Private
		static string m_strCfg = "~trace.xml";
		#endregion

		public Trace() { }
		
		[Conditional("DEBUG")]
		static public void RetrieveTraceSettings(ref Trace trace)
		{
			FileStream fs = null;
			try
			{
				// retrieve assembly path
				string strCurrentDir = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
				// Joined with a backslash, so the path assumes Windows separators.
				string strPath = strCurrentDir + "\\" + m_strCfg;

				XmlSerializer xmlSeriazlier = new XmlSerializer(typeof(Trace));
				fs = File.Open(strPath, FileMode.Open, FileAccess.Read);

				XmlReaderSettings settings = new XmlReaderSettings();
				// DTDs are refused and no resolver is set, so the file cannot pull in external
				// entities.
				settings.DtdProcessing = DtdProcessing.Prohibit;
				settings.XmlResolver = null;
				trace = (Trace)xmlSeriazlier.Deserialize(XmlReader.Create(fs, settings));
			}
			catch(Exception ex)
			{
				Console.WriteLine("Failed to load trace cfg file, err={0}", ex.Message.ToString());
				// On any error, including a missing file, the caller gets a default Trace with
				// zero levels.
				trace = new Trace();
			}
			finally
			{
				// Runs on both paths so the file is always closed.
				if (fs != null)
					fs.Close();
			}
		}
	}// end of trace
}
