/*
 * Describes one selectable source stored as a generic dictionary entry, with id, name, icon, type
 * and an optional ushort rank.
 */
using Crestron.Utilities.VersionComparison;
using System;
using Newtonsoft.Json;

namespace Crestron.Component.Models
{
    public class SourceSelectionConfigurationSource : GenericDictionaryEntry
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public ushort? Rank { get; set; }

        public string IconId { get; set; }

        public string Type { get; set; }
    }
}
