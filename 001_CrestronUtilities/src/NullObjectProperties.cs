/*
 * Clears, through reflection, every public non-indexed property in an object graph that carries a
 * given attribute type, setting it to null and writing the property name to the console. The
 * public entry starts a fresh visited list. The private overload first walks the elements of an
 * enumerable object and then the values of its properties, recursing into collections and
 * reference-type objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;


namespace Crestron.Utilities
{
    public class NullObjectProperties
    {
        public static void NullPropertiesPrivate<T>(T obj, Type type)
        {
            NullPropertiesPrivate(obj, type, new List<object>());
        }

        /// <summary>
        /// visited holds reference-type objects already walked. They are compared by reference, so
        /// cyclic graphs end, and each lookup is a linear scan.
        /// </summary>
        private static void NullPropertiesPrivate<T>(T obj, Type type, List<object> visited)
        {
            if (obj == null)
            {
                return;
            }

            // Each reference-type object is walked only once.
            if (!obj.GetType().IsValueType)
            {
                if (visited.Any(v => ReferenceEquals(v, obj)))
                {
                    return;
                }
                visited.Add(obj);
            }

            if (obj.GetType().GetInterface("IEnumerable") != null)
            {
                var enumerable = obj as IEnumerable;
                foreach (var element in enumerable)
                {
                    NullPropertiesPrivate(element, type, visited);
                }
            }

            foreach (var pi in obj.GetType().GetProperties())
            {
                // Indexers need arguments for GetValue, so they are skipped.
                if (pi.GetIndexParameters().Any())
                {
                    continue;
                }

                Object value = pi.GetValue(obj);
                if (value != null)
                {
                    // The recursion below uses value, read before nulling, so the contents of a
                    // cleared object are still walked.
                    if (Attribute.IsDefined(pi, type))
                    {
                        pi.SetValue(obj, null);
                        // The value is read back after SetValue, so it shows what the setter left.
                        Console.WriteLine(pi.Name + ", " + pi.GetValue(obj));
                    }

                    // The check uses the declared property type, so strings count here and are
                    // walked character by character.
                    if (typeof (IEnumerable).IsAssignableFrom(pi.PropertyType) )
                    {
                        // value is an enumerable
                        IEnumerable enumerable = (IEnumerable) value;
                        if (enumerable != null)
                        {
                            foreach (object element in enumerable)
                            {
                                NullPropertiesPrivate(element, type, visited);
                            }
                        }
                    }
                    else if (value != null && !value.GetType().IsPrimitive && !value.GetType().IsValueType)
                    {
                        // value is an normal object
                        NullPropertiesPrivate(value, type, visited);
                    }
                }
            }
        }

    }
}
