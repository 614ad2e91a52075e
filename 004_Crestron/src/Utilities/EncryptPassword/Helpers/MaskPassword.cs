using Newtonsoft.Json;
using System;
using System.Collections;
using System.Linq;

namespace Crestron.Utilities.EncryptPassword.Helpers
{
    /// <summary>
    /// Returns a masked copy for display; the caller's object is never changed.
    /// </summary>
    public static class MaskPassword
    {
        /// <summary>
        /// This method will create a deep copy of the original Class Object and will mask all the properties that are marked with the PasswordAttribute with "***".
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj">Class object</param>
        /// <param name="replaceWithNulls">Replace with Nulls if true else masks with stars</param>
        /// <returns>new deep copy of the class object with the properties masked</returns>
        public static T MaskProperties<T>(T obj, bool replaceWithNulls = false)
        {
            //A deep copy is created of the original class object
            var deepCopiedClassObject = JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj));

            //All the properties in the new object that are marked as PasswordAttribute are masked
            MaskPasswordPropertiesPrivate(deepCopiedClassObject, replaceWithNulls);

            return deepCopiedClassObject;
        }

        /// <summary>
        /// This method masks all the password Properties present in the Class that are marked with Password Attributes.
        /// It is a recursive algorithm that will mask the password properties of the ClassObject Depth First Recursively
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj">Its a class object</param>
        private static void MaskPasswordPropertiesPrivate<T>(T obj, bool replaceWithNulls)
        {
            if (obj == null) return;
            if (obj.GetType().GetInterface("IEnumerable") != null)
            {
                // Strings also implement IEnumerable and are walked as characters, which expose no
                // properties.
                var items = obj as IEnumerable;
                foreach (var item in items)
                {
                    //get one object at a time and try to find Nested objects having passwords present in it;
                    MaskPasswordPropertiesPrivate(item, replaceWithNulls);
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
                    // No null check here, so null password properties are masked or set to null
                    // too.
                    var propertyValue = propertyInfo.GetValue(obj);

                    if (Attribute.IsDefined(propertyInfo, typeof(PasswordAttribute)))
                    {
                        if (!replaceWithNulls)
                        {
                            // Four stars by default; the two types below get eight instead.
                            propertyInfo.SetValue(obj, "****");
                            // Matched by full type name, so renaming or moving that type falls
                            // back to four stars.
                            var isWirelessAccessPointSettings = propertyInfo?.DeclaringType?.FullName != null && propertyInfo.DeclaringType.FullName.Equals("Crestron.Utilities.Models.ObjectComponents.WiFi.AirMedia.WirelessAccessPointSettings");
                            if (isWirelessAccessPointSettings)
                            {
                                if (propertyInfo?.Name != null && propertyInfo.Name.Equals("PskKey"))
                                {
                                    propertyInfo.SetValue(obj, "********");
                                }
                            }
                            else
                            {
                                // Same name-based match for the SNMP manager type and its two
                                // password properties.
                                var isSnmpConfigurationManager = propertyInfo?.DeclaringType?.FullName != null && propertyInfo.DeclaringType.FullName.Equals("Crestron.Utilities.Models.ObjectComponents.SnmpConfiguration.Managers");
                                if (isSnmpConfigurationManager)
                                {
                                    if (propertyInfo?.Name != null && (propertyInfo.Name.Equals("PrivacyPassword") || propertyInfo.Name.Equals("SecurityPassword")))
                                    {
                                        propertyInfo.SetValue(obj, "********");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The property must accept null, or SetValue throws.
                            propertyInfo.SetValue(obj, null);
                        }
                    }

                    // propertyValue was read before masking, so recursion walks the original
                    // value, not the mask.
                    if (typeof(IEnumerable).IsAssignableFrom(propertyInfo.PropertyType))
                    {
                        IEnumerable enumerable = (IEnumerable)propertyValue;
                        if (enumerable != null)
                        {
                            foreach (object item in enumerable)
                                MaskPasswordPropertiesPrivate(item, replaceWithNulls);
                        }
                    }
                    else
                    {
                        //to avoid recursion i have added a check to see primitive types such as int, long, datetime etc and moves to next property where package is null since since it cant have password inside it
                        if (propertyValue == null || propertyValue.GetType().IsPrimitive ||
                            propertyValue.GetType() == typeof(DateTime) || propertyValue.GetType() == typeof(DateTimeOffset)) continue;

                        MaskPasswordPropertiesPrivate(propertyValue, replaceWithNulls);
                    }
                }
            }
        }
    }
}
