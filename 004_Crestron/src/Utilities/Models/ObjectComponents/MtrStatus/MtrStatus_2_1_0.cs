using Crestron.Component.Models;
using System.Collections.Generic;

namespace Crestron.Utilities.Models.ObjectComponents.MtrStatus
{
    /// <summary>
    /// Each dictionary key and the entry's own Name are stored separately; nothing keeps them in
    /// step.
    /// </summary>
    public class MtrStatus_2_1_0 : DevicePropertyDocument
    {
        /// <summary>
        /// VideoOutputsStatus object
        /// </summary>
        public Dictionary<string, OutputX> VideoOutputsStatus { get; set; }

        /// <summary>
        /// Video input status object 
        /// </summary>
        public Dictionary<string, InputX> VideoInputsStatus { get; set; }

        private string CurrentVersion = "2.1.0";
    }

    /// <summary>
    /// Same shape as OutputX but a separate type, so entries cannot move between the two
    /// dictionaries without copying fields.
    /// </summary>
    public class InputX
    {
        /// <summary>
        /// ConnectorName status object
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// PortStatus status object
        /// </summary>
        public string Value { get; set; }
    }

    public class OutputX
    {
        /// <summary>
        /// ConnectorName status object
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// PortStatus status object
        /// </summary>
        public string Value { get; set; }

    }
}
