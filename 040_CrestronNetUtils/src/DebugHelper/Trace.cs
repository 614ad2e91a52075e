/*
 * Loads trace settings from an XML file in the running assembly's directory by deserializing a
 * whole Trace object, including its Cns1 settings. The result is handed back through a ref
 * parameter.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Xml.Serialization;

namespace Crestron.Net.Utils.DebugHelper
{

  public class Trace
  {
    public class Cns1
    {
      public int MQ;
      public int Local;
    }

    static private string m_strCfg = "~trace.xml";
    public Trace.Cns1 CnUtils = new Trace.Cns1();

    /// <summary>
    /// Calls to this method are removed unless TRACE is defined. On any failure the caller's object
    /// is left unchanged and a console message is printed.
    /// </summary>
    [Conditional("TRACE")]
    public static void RetrieveTraceSettings(ref Trace trace)
    {
      // Load Trace xml and apply settings if found.
      FileStream stream = null;
      try
      {
        string path = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
        string fileName = path + "\\" + m_strCfg;
        XmlSerializer ser = new XmlSerializer(typeof(Trace));
        stream = File.Open(fileName, FileMode.Open, FileAccess.Read);
        trace = (Trace)ser.Deserialize(stream);
      }
      catch (Exception)
      {
        Console.WriteLine("Failed to load cnu trace cfg file");
      }
      finally
      {
        if (stream != null)
          stream.Close();
      }
    }
  }
}
