/*
 * Key/value pair of strings; the parameterless constructor lets serializers create it and then
 * fill the properties.
 */
namespace Crestron.Utilities.DynamicSettings
{ 
    public class DynamicSetting
    {
        public DynamicSetting(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public DynamicSetting(){}

        public string Key { get; set; }
        public string Value { get; set; }
    }
}
