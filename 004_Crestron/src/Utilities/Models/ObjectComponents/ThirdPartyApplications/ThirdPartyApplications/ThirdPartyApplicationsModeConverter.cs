using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Utilities.Models.ObjectComponents.ThirdPartyApplications.ThirdPartyApplications
{
    /// <summary>
    /// CanConvert returns true, so this handles every type it is attached to.
    /// </summary>
    internal class ThirdPartyApplicationsModeConverter : JsonConverter
    {
        

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writes any value as its ToString() text.
            writer.WriteValue(value.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Expects a JSON object at the reader. Any other token makes JObject.Load throw.
            var jsonObejct = JObject.Load(reader);
            
            return reader.Value;
        }

        public override bool CanConvert(Type objectType)
        {
            return true;
        }

    }
}
