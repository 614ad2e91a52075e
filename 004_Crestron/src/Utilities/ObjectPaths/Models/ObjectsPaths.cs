using System.Collections.Generic;

namespace Crestron.Utilities.ObjectPaths.Models
{
    /// <summary>
    /// to hold the object paths
    /// </summary>
    public class ObjectsPaths
    {
        /// <summary>
        /// to hold case sensitive properties
        /// </summary>
        public ICollection<string> CaseSensitivePaths { get; set; }

        /// <summary>
        /// to hold the property paths
        /// </summary>
        public List<string> PropertyPaths { get; set; }
    }
}
