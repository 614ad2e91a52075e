/*
 * Marks members as encrypted. NullProperties makes a JSON round-trip copy and hands it, with this
 * type and PasswordAttribute, to NullObjectProperties, leaving the caller's object untouched.
 */
using Newtonsoft.Json;
using System;

namespace Crestron.Utilities
{
    /// <summary>
    /// Generic attribute for encypted data
    /// </summary>
    public class EncryptAttribute : Attribute {
        public EncryptAttribute() { }
        public static T NullProperties<T>(T obj)
        {
             T clone =  JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj));
            NullObjectProperties.NullPropertiesPrivate<T>(clone, typeof(EncryptAttribute), typeof(PasswordAttribute));
            return clone;
        }
    }
}
