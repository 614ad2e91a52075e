/*
 * Command message for remote access control of a device. Its payload gives the request type
 * (written as the enum name), X/Y positions, a second X/Y pair for a slide destination, a hard key
 * press, and an image path URL with HTTP headers and a capture delay. The constructor gives every
 * instance the Device sub-type.
 */
using Crestron.Component.Models;
using Crestron.CynolorMessage;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.ComponentModel.DataAnnotations;

namespace Crestron.Utilities.Models.RemoteControl
{
    public class RemoteAccessControl
    {
        public string ImagePathUrl { get; set; }
        public Header[] Headers { get; set; }
        public int? CaptureDelayMilliseconds { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public RequestTypeEnum? RequestType { get; set; }
        public int? XPosition { get; set; }
        public int? YPosition { get; set; }
        public int? XPositionSlideDestination { get; set; }
        public int? YPositionSlideDestination { get; set; }
        public int? HardKeyPress { get; set; }
        public string Version { get; set; }
    }

    /// <summary>
    /// This Header is a separate type from the Header in the LogFile namespace, though both have
    /// only Name and Value.
    /// </summary>
    public class Header
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class CommandRequestPayload
    {
        public RemoteAccessControl RemoteAccessControl { get; set;}
        public string Cid { get; set; }
    }

    public class CommandRequest : Crestron.CynolorMessage.Command
    {
        public CommandRequestPayload Device { get; set; }
        public CommandRequest()
        {
            this.SubType = PayloadSubTypeEnum.Device;
        }
    }
}
