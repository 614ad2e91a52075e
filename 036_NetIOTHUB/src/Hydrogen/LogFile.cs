/*
 * Defines a name/value Header pair and a LogFile property document carrying a log's path URL, file
 * name, SASToken and a header list.
 */
using Crestron.Component.Models;
using System.Collections.Generic;


namespace Net.IOTHUB.Hydrogen
{
    public class Header
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public Header()
        {

        }

    }

    public class LogFile:DevicePropertyDocument
    {
        public string LogFilePathUrl{ get; set; }

        public string LogFileName{ get; set; }

        public string SASToken{ get; set; }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public List<Header> Headers { get; set; }
  

    }
}
