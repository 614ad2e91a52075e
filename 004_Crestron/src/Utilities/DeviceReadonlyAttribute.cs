/*
 * Provides a marker attribute and reflection walks over object graphs. NullProperties round-trips
 * an object through Json.NET to get a separate instance. It then recursively sets every property
 * carrying the attribute to null in that instance, descending into collection items and
 * non-value-type property values, and returns the copy. The caller's object is not changed.
 * GetProperties walks the same way but alters nothing.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace Crestron.Utilities
{
    public class DeviceReadonlyAttribute : Attribute
    {
        // Custom attribute to make desired properties readonly

        public DeviceReadonlyAttribute()
        {
        }

        // recursively go thru all properties of the object
        public static void GetProperties<T>(T obj)
        {
            foreach (PropertyInfo subObj in obj.GetType().GetProperties())
            {
                // Indexers are skipped because reading them needs index arguments that GetValue is
                // not given here.
                if (subObj.GetIndexParameters().Any())
                {
                    continue;
                }

                var subObject = subObj.GetValue(obj);

                if (Attribute.IsDefined(subObj, typeof(DeviceReadonlyAttribute)))
                {
                }

                // A string also counts as IEnumerable, so string properties take this branch and
                // their characters are visited.
                if (typeof(IEnumerable).IsAssignableFrom(subObj.PropertyType))
                {
                    IEnumerable subObjectItems = (IEnumerable)subObject;
                    if (subObjectItems != null)
                    {
                        foreach (object subObjectItem in subObjectItems)
                        {
                            if (subObjectItem != null && !string.IsNullOrEmpty(subObjectItem.ToString())) GetProperties(subObjectItem);
                        }
                    }
                }
                else
                {
                    // Primitives and other value types are leaves, so recursion only goes into
                    // class-typed values.
                    if (subObject != null && !subObject.GetType().IsPrimitive && !subObject.GetType().IsValueType) GetProperties(subObject);
                }
            }
        }

        public static T NullProperties<T>(T obj)
        {
            // The copy holds only what Json.NET writes out and reads back for T.
            var objCopy = JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj));
            NullPropertiesPrivate(objCopy);
            return objCopy;
        }

        // recursively go thru all properties of  Device Object and nullify the readonlyattribute values
        private static void NullPropertiesPrivate<T>(T obj)
        {
            if (obj == null) return;
            // When the object is itself a collection, its items are visited first, and its own
            // properties are still walked below.
            if (obj.GetType().GetInterface("IEnumerable") != null)
            {
                IEnumerable items = obj as IEnumerable;
                foreach (var item in items) // each item is "object" type
                {
                    NullPropertiesPrivate(item);
                }
            }

            foreach (PropertyInfo subObj in obj.GetType().GetProperties())
            {
                if (subObj.GetIndexParameters().Any())
                {
                    continue;
                }

                var subObject = subObj.GetValue(obj);

                // Null values are skipped, so an already-null marked property is left as it is.
                if (subObject == null)
                {
                    continue;
                }

                if (Attribute.IsDefined(subObj, typeof(DeviceReadonlyAttribute)))
                {
                    // The local subObject still refers to the old value, so the walk below
                    // continues into that now detached value.
                    subObj.SetValue(obj, null);
                }

                if (typeof(IEnumerable).IsAssignableFrom(subObj.PropertyType))
                {
                    IEnumerable subObjectItems = (IEnumerable)subObject;
                    if (subObjectItems != null)
                    {
                        foreach (object subObjectItem in subObjectItems)
                        {
                            NullPropertiesPrivate(subObjectItem);
                        }
                    }
                }
                else
                {
                    if (subObject != null && !subObject.GetType().IsPrimitive && !subObject.GetType().IsValueType) NullPropertiesPrivate(subObject);
                }
            }
        }
    }
}
