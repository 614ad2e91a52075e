/*
 * Data shapes for service material records: an id plus a dictionary mapping string keys to pairs
 * of service material and service number.
 */
using System.Collections.Generic;

namespace Crestron.Utilities.Models.Account
{
    public class MaterialDetails
    {
        public string ServiceMaterial { get; set; }

        public string ServiceNumber { get; set; }
    }

    public class ServiceMaterialDetails
    {
        public string id { get; set; }

        public Dictionary<string, MaterialDetails> MaterialDetails { get; set; }
    }
}
