using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Crestron.CynolorMessage
{
    /// <summary>
    /// A CynoLor Request/Response messae, derived from the base Message class
    /// </summary>    
    public class RequestResponse : Message
    {
        /// <summary>
        /// Gets or sets the subtype of this message.  This is a type field specific to this payload.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public RequestResponse.PayloadSubTypeEnum Stype { get; set; }
        /// <summary>
        /// Protected, so Json.NET skips it by default and it is never part of the serialized
        /// message.
        /// </summary>
        protected string ResponseCid { get; set; }

        /// <summary>
        /// Request/response messages default to Get. A response has to set Type itself.
        /// </summary>
        public RequestResponse()
        {
            Type = PayloadTypeEnum.Get;
        }

        public enum PayloadSubTypeEnum
        {
            Device = 0,
            DeviceState = 1,
            FullPayload = 2,
        }
    }
}
