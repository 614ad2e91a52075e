/*
 * Has no JSON attributes, so keys match property names and null values are still written out.
 */
using Newtonsoft.Json;
using System.Windows;

namespace FlexInfoTool
{
    public class JsonClientData
    {
        public string Name { get; set; }
        public string MAC { get; set; }
        public string IP { get; set; }
        public string Fw { get; set; }
        public string SN { get; set; }
    }
}
