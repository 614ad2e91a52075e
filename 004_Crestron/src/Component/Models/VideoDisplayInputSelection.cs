/*
 * Database document for a display's input selection: the chosen input, a dictionary of supported
 * inputs each with a type and a name, and three read-only capability flags.
 */
using Crestron.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron.Utilities.VersionComparison;
using Crestron.Utilities.Models;

namespace Crestron.Component.Models
{
     /// <summary>
     /// Entry type for SupportedInputs, stored through GenericDictionaryEntry.
     /// </summary>
     public class SupportedInput : GenericDictionaryEntry
    {
        #region SupportedInput
        public string Type { get; set; }
        public string Name { get; set; }
        #endregion
    }

    /// <summary>
    /// Model for device property VideoDisplayInputSelection
    /// </summary>
    /// <summary xml:lang="de">
    /// Model for device preperty VideoDisplayInputSelection
    /// </summary>
    [DatabaseDocument]
    public class VideoDisplayInputSelection : DevicePropertyDocument
    {
        #region VideoDisplayInputSelection

        // Variables
        public string SelectedInput { get; set; }
        /// <summary>
        /// Keyed by string; nothing here ties SelectedInput to these keys.
        /// </summary>
        public GenericDictionary<string, SupportedInput> SupportedInputs { get; set; }

        // Readonly Variables
        [DeviceReadonly]
        public bool? IsFeedbackSupported { get; set; }
        [DeviceReadonly]
        public bool? IsInputSelectionSupported { get; set; }
        [DeviceReadonly]
        public bool? IsInputNameEditingSupported { get; set; }

        #endregion

    }
}
