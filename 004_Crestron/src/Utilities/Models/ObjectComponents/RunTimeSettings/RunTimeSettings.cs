/*
 * Settings shapes for custom backgrounds and for touch panel selection. CustomBackgrounds holds an
 * enable flag, an interval in seconds and its items keyed by string. Each item carries both a
 * ushort? StoredFileId and a string FileId, and the type keeps no link between them.
 */
using System.Collections.Generic;

namespace Crestron.Utilities.Models.ObjectComponents.RunTimeSettings
{
    #region CustomBackgrounds
    public class CustomBackgroundItems
    {
        public string FileType { get; set; }

        public ushort? StoredFileId { get; set; }

        public string URL { get; set; }

        public string RemoteURL { get; set; }

        public string Name { get; set; }

        public string FileId { get; set; }

        public bool? IsDeleted { get; set; }
    }

    public class CustomBackgrounds
    {
        public bool? IsCustomBackgroundEnabled { get; set; }

        /// <summary>
        /// A ushort?, so the interval tops out at 65535 seconds.
        /// </summary>
        public ushort? IntervalBetweenBackgroundsSeconds { get; set; }

        public Dictionary<string, CustomBackgroundItems> CustomBackgroundItems { get; set; }
    }
    #endregion

    #region TouchPanelSelection
    public class TouchPanelSelection
    {
        public string TouchPanelModel { get; set; }
        
        public string Status { get; set; }

        /// <summary>
        /// This is a ushort?, while the model and status beside it are free strings.
        /// </summary>
        public ushort? TouchPanelIpid { get; set; }
    }
    #endregion
}
