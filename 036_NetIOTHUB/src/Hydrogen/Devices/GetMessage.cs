/*
 * A message header with string and integer routing fields and a payload type. The
 * StringEnumConverter writes Type as a name such as GetState, not as a number.
 */
using System;
using Crestron.CynolorMessage;
using Crestron.Device.Models;
using Crestron.Net.Messages;

namespace Net.IOTHUB.Hydrogen.Devices
{
    public class GetMessage 
    {
        public enum PayloadTypeEnum
        {
            Put = 0,
            Get = 1,           
            Command = 2,
            /// <summary>
            /// GetState is pinned to 14, so its integer value does not follow the members before
            /// it.
            /// </summary>
            GetState = 14,
        }
  

        public string Stype { get; set; }

        public string Ver { get; set; }

        public int Pri { get; set; }

        public int Sid { get; set; }

        public string Cid { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public PayloadTypeEnum Type { get; set; }
    }
}
