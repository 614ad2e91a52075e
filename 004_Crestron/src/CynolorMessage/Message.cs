using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Crestron.CynolorMessage
{
    /// <summary>
    /// Object model of Cynolor message diemnsions.
    /// </summary>
    public class Message
    {
        /// <summary>
        /// Gets or sets the version of message to be sent. Default should be 1.0.
        /// </summary>
        public string Ver { get; set; }

        /// <summary>
        /// Gets or sets the priority of the message, acceptable values are 1 and 2. 
        /// Default is 1.
        /// </summary>
        public int Pri { get; set; }

        /// <summary>
        /// Gets or sets the spool Id field.  Used for error processing.
        /// </summary>
        public int Sid { get; set; }

        /// <summary>
        /// Gets or sets the the correlation Id field used for responses.  This should be assigned from the GUID class.
        /// </summary>
        public string Cid { get; set; }

        /// <summary>
        /// Gets or sets the type of the message, acceptable values include Put (0), Get (1), Command (2), Register (3), RegistrationResponse (4)
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public PayloadTypeEnum Type { get; set; }

        /// <summary>
        /// Every message starts at version "1.0" with priority 1. Sid stays 0 and Cid stays null
        /// until assigned.
        /// </summary>
        public Message()
        {
            this.Ver = "1.0";
            this.Pri = 1;
        }

        /// <summary>
        /// Sent by name through StringEnumConverter, so renaming a member changes the text on the
        /// wire. The numbers matter only where the name is not used.
        /// </summary>
        public enum PayloadTypeEnum
        {
            Put = 0,
            Get = 1,
            Command = 2,
            Register = 3,
            RegistrationResponse = 4,
            UnRegister = 5,
            /// <summary>
            /// Kept with this exact spelling; the converter writes and reads this text.
            /// </summary>
            UnRegsitered = 6,
            Delete = 7,
            Add = 8,
            Sync = 9,
            SyncDone = 10,
            SyncSpecificChannelDone = 11,
            Telemetry = 12,
            Msg = 13,
            GetState = 14,
        }
    }
}
