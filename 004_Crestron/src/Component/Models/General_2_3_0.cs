/*
 * Extends the 2.0.0 general model with a power schedule and keeps that schedule consistent with
 * the power control options inherited from the base.
 */
using Crestron.Utilities;
using Crestron.Utilities.Models;

namespace Crestron.Component.Models
{
    public class General_2_3_0 : General_2_0_0
    {
        #region General_2_3_0
        public PowerSchedule PowerSchedule { get; set;}

        /// <summary>
        /// Clearing comes first, so a schedule that was just nulled is never sanitized.
        /// </summary>
        public virtual void SanitizeDependencies()
        {
            if(PowerControlOptions == null)
            {
                this.PowerSchedule = null;
            }

            if(this.PowerSchedule != null) this.PowerSchedule.SanitizeDependencies();
        }
        #endregion

        
        #region Version Control

        string CurrentVersion = "2.3.0";
        #endregion
    }
}
