using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Crestron.CynolorMessage
{
	/// <summary>
	/// A CynoLor Command messae, derived from the base Message class
	/// </summary>	
	public class Command : Message
	{
        /// <summary>
        /// Gets or sets the subtype of this message.  This is a type field specific to this payload.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Command.PayloadSubTypeEnum SubType { get; set; }

        /// <summary>
        /// Gets or sets the subtype of this message.  This is a type field specific to this payload.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Command.PayloadSubTypeEnum Stype { get; set; }

        /// <summary>
        /// Protected, so it is not serialized by default.
        /// </summary>
        protected string DestinationCid { get; set; }

        /// <summary>
        /// SubType and Stype are independent and both serialized; nothing here keeps them equal.
        /// </summary>
        public Command()
        {
            Type = PayloadTypeEnum.Command;
        }
        
        /// <summary>
        /// Here Command is 1, while Message.PayloadTypeEnum.Command is 2.
        /// </summary>
        public enum PayloadSubTypeEnum
        {
            Device = 0,
            Command = 1,
            LogFileUpload = 2
        }
    }
}
