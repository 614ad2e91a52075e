/*
 * Plain string record of device identity and version fields; with no attributes, each key equals
 * its property name and null fields are still serialized as null.
 */
using Newtonsoft.Json;

namespace FlexInfoTool
{
    public class JsonFcsInfo
    {
        public string BuildDate { get; set; }

        public string Cid { get; set; }

        public string MACAddress { get; set; }

        public string Manufacturer { get; set; }

        public string Model { get; set; }

        public string Name { get; set; }

        public string SerialNumber { get; set; }

        public string Type { get; set; }

        public string Version { get; set; }

        public string PUFVersion { get; set; }
                
    }   
}
