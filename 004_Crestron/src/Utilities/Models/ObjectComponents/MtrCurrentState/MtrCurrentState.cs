/*
 * Extends the 2.0.0 MTR state document with newer Settings and Status types. These properties hide
 * the inherited ones of the same names, so code holding a base-typed reference reads separate
 * values.
 */
using Crestron.Component.Models;
using Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.CoordinatedMeetings;
using Crestron.Utilities.Models.ObjectComponents.MtrCurrentState.Devices;
using Newtonsoft.Json.Converters;

namespace Crestron.Utilities.Models.ObjectComponents.MtrCurrentState
{
    [DatabaseDocument]
    public class MtrCurrentState : MtrCurrentState_2_0_0
    {
        /// <summary>
        /// Settings
        /// </summary>
        public Settings Settings { get; set; }

        /// <summary>
        /// Status
        /// </summary>
        public Status Status { get; set; }

        private string CurrentVersion = "2.0.1";
    }
}
