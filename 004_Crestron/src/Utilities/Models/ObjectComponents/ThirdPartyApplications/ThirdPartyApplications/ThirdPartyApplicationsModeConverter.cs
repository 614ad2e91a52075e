/*
 * A Newtonsoft converter that writes any value as the JSON string from its ToString(). It reads by
 * loading the token at the reader and converting that token to the requested type.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.Utilities.Models.ObjectComponents.ThirdPartyApplications.ThirdPartyApplications
{
    internal class ThirdPartyApplicationsModeConverter : JsonConverter
    {
        

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Loads the token at the reader, which may be the string that WriteJson produced.
            var jsonObejct = JToken.Load(reader);
            
            // The serializer argument is not passed on, so the settings it carries do not apply to
            // this conversion.
            return jsonObejct.ToObject(objectType);
        }

        public override bool CanConvert(Type objectType)
        {
            // Returning true lets the converter accept any type it is offered. It acts only where
            // it is attached or registered.
            return true;
        }

    }
}
