/*
 * Data shapes for a component's path changes: each component has updates grouped by version, and
 * each update lists transformed objects that pair an old path with the new component name and
 * path.
 */
using System.Collections.Generic;

namespace Crestron.Utilities.ReModelledObject.Models
{
    public class ReModelledObjects
    {
        public string Component { get; set; }
        public List<UpdatedObject> UpdatedObjects { get; set; }
    }

    public class TransformedObject
    {
        public string OldPath { get; set; }
        public Component NewObject { get; set; }
    }

    public class Component
    {
        public string ComponentName { get; set; }
        public string Path { get; set; }
    }


    public class UpdatedObject
    {
        public string Version { get; set; }
        public List<TransformedObject> TransformedObjects { get; set; }
    }
}
