using Crestron.Component.Models;
using System.Collections.Generic;

namespace Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Devices
{
    /// <summary>
    /// Holds the room's peripherals. The default-device, camera and connected-device entries each
    /// use their own class, although all share InstanceId, DeviceId and Name. They cannot be
    /// assigned to one another, so code that handles them together must copy fields. The null
    /// initialisers match the default for string, so a new instance starts with all three fields
    /// unset either way. Each of the three lists may be null or empty, and readers must handle both
    /// cases. IngestHidDevice is a plain string, not an entry object. Nothing here checks that a
    /// default microphone, speaker or camera also appears in the connected lists. Nothing checks
    /// that DisplayCount agrees with any display count held in the settings.
    /// </summary>
    public class Devices
    {
        /// <summary>
        /// DefaultCommunicationMicrophone object
        /// </summary>
        public DefaultCommunicationMicrophone DefaultCommunicationMicrophone { get; set; }

        /// <summary>
        /// DefaultCommunicationSpeaker object
        /// </summary>
        public DefaultCommunicationSpeaker DefaultCommunicationSpeaker { get; set; }

        /// <summary>
        /// DefaultSpeaker object
        /// </summary>
        public DefaultSpeaker DefaultSpeaker { get; set; }

        /// <summary>
        /// IngestHidDevice object
        /// </summary>
        public string IngestHidDevice { get; set; }

        /// <summary>
        /// Display Count object
        /// </summary>
        public int? DisplayCount { get; set; }

        /// <summary>
        /// RoomCamera object
        /// </summary>
        public RoomCamera RoomCamera { get; set; }

        /// <summary>
        /// ContentCamera object
        /// </summary>
        public ContentCamera ContentCamera { get; set; }

        /// <summary>
        /// ConnectedCameras list object
        /// </summary>
        public List<ConnectedCameras> ConnectedCameras { get; set; }

        /// <summary>
        /// ConnectedMicrophones list object
        /// </summary>
        public List<ConnectedMicrophones> ConnectedMicrophones { get; set; }

        /// <summary>
        /// ConnectedSpeakers list object
        /// </summary>
        public List<ConnectedSpeakers> ConnectedSpeakers { get; set; }
    }

    /// <summary>
    /// Connected Camera object
    /// </summary>
    public class ConnectedCameras
    {
        /// <summary>
        /// InstanceId string object
        /// </summary>
        public string InstanceId { get; set; } = null;

        /// <summary>
        /// DeviceId string object
        /// </summary>
        public string DeviceId { get; set; } = null;

        /// <summary>
        /// Name string object
        /// </summary>
        public string Name { get; set; } = null;
    }

    /// <summary>
    ///  Connected Microphones object
    /// </summary>
    public class ConnectedMicrophones
    {
        /// <summary>
        /// InstanceId string object
        /// </summary>
        public string InstanceId { get; set; } = null;

        /// <summary>
        /// DeviceId string object
        /// </summary>
        public string DeviceId { get; set; } = null;

        /// <summary>
        /// Name string object
        /// </summary>
        public string Name { get; set; } = null;
    }

    /// <summary>
    /// Connected Speakers object
    /// </summary>
    public class ConnectedSpeakers
    {
        /// <summary>
        ///InstanceId string object
        /// </summary>
        public string InstanceId { get; set; } = null;

        /// <summary>
        /// DeviceId string object
        /// </summary>
        public string DeviceId { get; set; } = null;

        /// <summary>
        /// Name string object
        /// </summary>
        public string Name { get; set; } = null;

    }

    /// <summary>
    /// Content Camera object
    /// </summary>
    public class ContentCamera
    {
        /// <summary>
        ///InstanceId string object
        /// </summary>
        public string InstanceId { get; set; } = null;

        /// <summary>
        /// DeviceId string object
        /// </summary>
        public string DeviceId { get; set; } = null;

        /// <summary>
        /// Name string object
        /// </summary>
        public string Name { get; set; } = null;
    }

    /// <summary>
    /// Default Communication Microphone object
    /// </summary>
    public class DefaultCommunicationMicrophone
    {
        /// <summary>
        /// InstanceId string object
        /// </summary>
        public string InstanceId { get; set; } = null;

        /// <summary>
        /// DeviceId string object
        /// </summary>
        public string DeviceId { get; set; } = null;

        /// <summary>
        /// Name string object
        /// </summary>
        public string Name { get; set; } = null;
    }

    /// <summary>
    /// DefaultCommunicationSpeaker object
    /// </summary>
    public class DefaultCommunicationSpeaker
    {
        /// <summary>
        ///InstanceId string object
        /// </summary>
        public string InstanceId { get; set; } = null;

        /// <summary>
        /// DeviceId string object
        /// </summary>
        public string DeviceId { get; set; } = null;

        /// <summary>
        /// Name string object
        /// </summary>
        public string Name { get; set; } = null;
    }

    /// <summary>
    /// DefaultSpeaker object
    /// </summary>
    public class DefaultSpeaker
    {
        /// <summary>
        /// InstanceId string object
        /// </summary>
        public string InstanceId { get; set; } = null;

        /// <summary>
        /// DeviceId string object
        /// </summary>
        public string DeviceId { get; set; } = null;

        /// <summary>
        /// Name string object
        /// </summary>
        public string Name { get; set; } = null;
    }

    /// <summary>
    /// RoomCamera object
    /// </summary>
    public class RoomCamera
    {
        /// <summary>
        /// InstanceId string object
        /// </summary>
        public string InstanceId { get; set; } = null;

        /// <summary>
        /// DeviceId string object
        /// </summary>
        public string DeviceId { get; set; } = null;

        /// <summary>
        /// Name string object
        /// </summary>
        public string Name { get; set; } = null;
    }
}
