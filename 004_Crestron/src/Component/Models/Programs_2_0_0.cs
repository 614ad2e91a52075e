/*
 * Version 2.0.0 model of a programs document: a program library, program instances and
 * program-to-device mappings, each a dictionary keyed by string, plus running, registered and
 * licensed counts. Upscale returns its input as is. Downscale rebuilds the JSON through this
 * class, so it keeps only what the model declares. The other types are plain records of strings
 * and nullable values, and ProgramInstanceObject_2_0_0 nests a ProgramDetails_2_0_0.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Crestron.Component.Models
{
    public class Programs_2_0_0 : DevicePropertyDocument
    {
        private string CurrentVersion = "2.0.0";

        /// <summary>
        /// Serialized as a JSON object whose property names are the dictionary keys, for example
        /// {"ProgramLibrary": {"k": {...}}}; the same holds for the other two libraries.
        /// </summary>
        public Dictionary<string, ProgramObject> ProgramLibrary { get; set; }

        public Dictionary<string, ProgramInstanceObject_2_0_0> ProgramInstanceLibrary { get; set; }

        public Dictionary<string, DeviceMapLibraryObject> ProgramToDeviceMappingLibrary { get; set; }

        /// <summary>
        /// Nullable, so null marks a count missing from the JSON and stays distinct from 0.
        /// </summary>
        public int? ProgramsRunningCount { get; set; }

        public int? ProgramsRegisteredCount { get; set; }

        public int? ProgramsLicensedCount { get; set; }

        public List<string> LevelEnum { get; set; }

        /// <summary>
        /// Returns the same JObject instance unchanged.
        /// </summary>
        public virtual JObject Upscale(JObject originalObject)
        {
            return originalObject;
        }

        public virtual JObject Downscale(JObject originalObject)
        {
            // Under Newtonsoft's default settings, JSON properties not declared on Programs_2_0_0
            // or its base are dropped, and declared ones missing from the input come back as null.
            // Example: an extra top-level "Foo" disappears, and a missing ProgramsRunningCount is
            // written as null.
            Programs_2_0_0 module = JsonConvert.DeserializeObject<Programs_2_0_0>(originalObject.ToString());
            return JObject.Parse(JsonConvert.SerializeObject(module));

        }
    }

    public class DeviceMapLibraryObject
    {
        public string DeviceMapId { get; set; }

        public string DeviceIpId { get; set; }

        public string MacAddress { get; set; }

        public string ProgramToDeviceMappingLibraryId { get; set; }

        public string ProgramInstanceId { get; set; }

        public string Description { get; set; }

        public string Hostname { get; set; }

        public string Status { get; set; }

        /// <summary>
        /// SupportAssociation is the only field of a mapping entry that is not a string.
        /// </summary>
        public bool? SupportAssociation { get; set; }

        public string Name { get; set; }

        public string Make { get; set; }

        public string Model { get; set; }

        public string ProgramIpId { get; set; }
    }

    public class ProgramInstanceObject_2_0_0
    {
        public string ProgramInstanceId { get; set; }

        /// <summary>
        /// Slot is an int? like the counts, so Downscale writes a null slot as JSON null rather
        /// than 0.
        /// </summary>
        public int? Slot { get; set; }

        public ProgramDetails_2_0_0 ProgramDetails { get; set; }

        public string WorkingDirectory { get; set; }

        public string Status { get; set; }

        public string RegistrationStatus { get; set; }

        /// <summary>
        /// Start, Stop, Register and Unregister are four separate nullable flags, and no logic in
        /// this model ties them together.
        /// </summary>
        public bool? Start { get; set; }

        public bool? Stop { get; set; }

        public bool? Register { get; set; }

        public bool? Unregister { get; set; }

        public string Name { get; set; }

        public string Notes { get; set; }

        public string ProgramLibraryId { get; set; }

        public string Level { get; set; }

        public string Location { get; set; }

        public string TimeZone { get; set; }

        public string Longitude { get; set; }

        public string Latitude { get; set; }

        public string ConfigurationLink { get; set; }

        public bool? AddressSetsLocation { get; set; }

        public string XpanelUrl { get; set; }
    }

    public class IptEntryObject
    {
        public string IpId { get; set; }

        public string Address { get; set; }

        public string Type { get; set; }

        public string DeviceId { get; set; }

        /// <summary>
        /// Port is the only numeric field of an IptEntryObject; every other field is a string.
        /// </summary>
        public int? Port { get; set; }

        public string ConnectionType { get; set; }

        public string Status { get; set; }

        public string Model { get; set; }

        public string Description { get; set; }
    }

    public class ProgramDetails_2_0_0
    {
        /// <summary>
        /// Every field of ProgramDetails_2_0_0 is a string, including the dates and version
        /// numbers, so no parsing or format check happens here.
        /// </summary>
        public string FriendlyName { get; set; }

        public string SystemName { get; set; }

        public string ProgramFileName { get; set; }

        public string SourceFilePath { get; set; }

        public string UploadedProgram { get; set; }

        public string CompiledOn { get; set; }

        public string LastStarted { get; set; }

        public string Programmer { get; set; }

        public string CompilerVersion { get; set; }

        public string SymbolLibraryVersion { get; set; }

        public string IoLibraryVersion { get; set; }

        public string IopVersion { get; set; }

        public string ConfigurationVersion { get; set; }

        public string CrestronDatabaseVersion { get; set; }

        public string ProgrammingEnvironment { get; set; }

        public string TargetDevice { get; set; }

        public string Include4Version { get; set; }
    }

    public class ProgramObject
    {
        /// <summary>
        /// ProgramObject likewise holds only strings, and file fields such as AppFile are stored as
        /// given.
        /// </summary>
        public string ProgramLibraryId { get; set; }

        public string FriendlyName { get; set; }

        public string Notes { get; set; }

        public string Tags { get; set; }

        public string AppFile { get; set; }

        public string MobilityFile { get; set; }

        public string WebxPanelFile { get; set; }

        public string ProjectFile { get; set; }

        public string HtmlFile { get; set; }
    }
}
