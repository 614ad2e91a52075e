using Newtonsoft.Json;
using System;
using System.Collections;
using System.Linq;

namespace Crestron.Utilities.EncryptPassword.Helpers
{
    /// <summary>
    /// Reverses Encrypt: Base64 text is turned back into ASCII text.
    /// </summary>
    public static class Decrypt
    {
        /// <summary>
        /// This method will decrypt all the properties marked with PasswordAttribute
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="obj">Class/Model Object</param>
        /// <returns></returns>
        public static T DecryptProperties<T>(T obj)
        {
            //A deep copy is created of the original class object
            var deepCopiedClassObject = JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj));

            //All the properties in the new object that are marked as PasswordAttribute are decrypted
            DecryptPasswordPropertiesPrivate(deepCopiedClassObject);

            return deepCopiedClassObject;
        }

        /// <summary>
        /// This method finds all the nested object with Password attributes and Decrypts it.
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="obj">Object</param>
        private static void DecryptPasswordPropertiesPrivate<T>(T obj)
        {
            if (obj == null) return;
            // Strings also implement IEnumerable and are walked as characters, which expose no
            // properties.
            if (obj.GetType().GetInterface("IEnumerable") != null)
            {
                var items = obj as IEnumerable;
                foreach (var item in items)
                {
                    //get one object at a time and try to find Nested objects having passwords present in it;
                    DecryptPasswordPropertiesPrivate(item);
                }
            }
            else
            {
                foreach (var propertyInfo in obj.GetType().GetProperties())
                {
                    // Keep in mind the below is to skip reflection error when object have indexes
                    if (propertyInfo.GetIndexParameters().Any())
                    {
                        continue;
                    }
                    var propertyValue = propertyInfo.GetValue(obj);

                    if (propertyValue == null)
                    {
                        continue;
                    }
                    if (Attribute.IsDefined(propertyInfo, typeof(PasswordAttribute)))
                    {
                        string actualEncryptedPasswordValue = propertyValue.ToString();

                        // The property must be string-typed, or SetValue throws.
                        propertyInfo.SetValue(obj, DecrypBase64ToString(actualEncryptedPasswordValue));
                    }
                    // The decoded string is itself IEnumerable, so its characters are walked here
                    // too.
                    if (typeof(IEnumerable).IsAssignableFrom(propertyInfo.PropertyType))
                    {
                        IEnumerable enumerable = (IEnumerable)propertyValue;
                        if (enumerable != null)
                        {
                            foreach (object item in enumerable)
                                DecryptPasswordPropertiesPrivate(item);
                        }
                    }
                    else
                    {
                        //to avoid recursion i have added a check to see primitive types such as int, long, datetime etc and moves to next property where package is null since since it cant have password inside it
                        if (propertyValue == null || propertyValue.GetType().IsPrimitive ||
                            propertyValue.GetType() == typeof(DateTime) || propertyValue.GetType() == typeof(DateTimeOffset)) continue;

                        DecryptPasswordPropertiesPrivate(propertyValue);
                    }
                }
            }
        }

        private static string DecrypBase64ToString(string propertyValue)
        {
            try
            {
                // Text that is not valid Base64 throws here and is returned unchanged, so plain
                // values pass through.
                var encodedDataAsBytes = System.Convert.FromBase64String(propertyValue);
                // Bytes above 127 decode as '?'.
                propertyValue = System.Text.Encoding.ASCII.GetString(encodedDataAsBytes);
            }
            catch (Exception exception)
            {
                return propertyValue;
            }

            return propertyValue;
        }
    }
}
