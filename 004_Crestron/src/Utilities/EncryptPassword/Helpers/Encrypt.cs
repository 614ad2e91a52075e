using Newtonsoft.Json;
using System;
using System.Collections;
using System.Linq;

namespace Crestron.Utilities.EncryptPassword.Helpers
{
    /// <summary>
    /// "Encryption" here is ASCII bytes to Base64, e.g. "abc" becomes "YWJj"; Decrypt reverses it.
    /// </summary>
    public static class Encrypt
    {
        /// <summary>
        /// This method encrypts all the properties marked with PasswordAttribute
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj">Class Obj</param>
        /// <returns>Clone with Encrypted properties</returns>
        public static T EncryptProperties<T>(T obj)
        {
            //A deep copy is created of the original class object
            var deepCopiedClassObject = JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj));

            //All the properties in the new object that are marked as PasswordAttribute are encrypted
            EncryptPasswordPropertiesPrivate(deepCopiedClassObject);

            return deepCopiedClassObject;
        }

        /// <summary>
        /// This method encrypts the password values of all the objects within the ClassObj that are marked with Password Attributes.
        /// It will check for complext nested object and invokes itself untill it finds all the complex objects which are marked with PasswordAttributes.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj">Type</param>
        private static void EncryptPasswordPropertiesPrivate<T>(T obj)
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
                    EncryptPasswordPropertiesPrivate(item);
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

                    // Null password properties stay null.
                    if (propertyValue == null)
                    {
                        continue;
                    }
                    // Nothing checks whether the value is already encoded; encoding twice needs
                    // two Decrypt calls to undo.
                    if (Attribute.IsDefined(propertyInfo, typeof(PasswordAttribute)))
                    {
                        string actualPasswordTextValue = propertyValue.ToString();

                        // The property must be string-typed, or SetValue throws.
                        propertyInfo.SetValue(obj, EncryptStringToBase64(actualPasswordTextValue));
                    }
                    if (typeof(IEnumerable).IsAssignableFrom(propertyInfo.PropertyType))
                    {
                        IEnumerable enumerable = (IEnumerable)propertyValue;
                        if (enumerable != null)
                        {
                            foreach (object item in enumerable)
                                EncryptPasswordPropertiesPrivate(item);
                        }
                    }
                    else
                    {
                        //to avoid recursion i have added a check to see primitive types such as int, long, datetime etc and moves to next property where package is null since since it cant have password inside it
                        if (propertyValue == null || propertyValue.GetType().IsPrimitive ||
                            propertyValue.GetType() == typeof(DateTime) || propertyValue.GetType() == typeof(DateTimeOffset)) continue;

                        EncryptPasswordPropertiesPrivate(propertyValue);
                    }
                }
            }
        }

        private static string EncryptStringToBase64(string propertyValue)
        {
            try
            {
                // Characters outside ASCII become '?' before encoding, so Decrypt cannot restore
                // them.
                byte[] encodedStringAsBytes = System.Text.Encoding.ASCII.GetBytes(propertyValue);
                propertyValue = System.Convert.ToBase64String(encodedStringAsBytes);
            }
            catch (Exception exception)
            {
                return propertyValue;
            }

            return propertyValue;
        }
    }
}
