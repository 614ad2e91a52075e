namespace Crestron.Component.Models
{
    /// <summary>
    /// IMPORTANT: name of enum members correspond to folder names. Be careful when changing it.
    /// </summary>
    public enum FileType
    {
        /// <summary>
        /// The names are lowercase, so ToString yields them exactly; renaming a member changes that
        /// string.
        /// </summary>
        firmware, project, program, userprogram, shipwithprogram, config, webconfig, mobility
    }
}
