using Crestron.Utilities;

namespace Crestron.Component.Models
{
    ///  <summary xml:lang="de">
    ///  Model for device property LogFile
    ///  </summary>
    public class LogFile : DevicePropertyDocument
    {
        ///  <summary>
        /// LogFile name and path
        /// </summary>
        public string LogFilePathUrl { get; set;}
        ///  <summary>
        /// LogFile name 
        /// </summary>
        public string LogFileName { get; set;}
        
    }
}
