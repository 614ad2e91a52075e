/*
 * Walks an object graph by reflection and sets to null every non-null property that carries the
 * attribute type, unless it also carries exclusionType. The public overload starts with a fresh
 * visited list. The private one recurses into enumerable items and into the values of
 * non-primitive reference-type properties. Reference objects are tracked by identity, so shared or
 * cyclic references are walked once.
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
        public static void NullPropertiesPrivate<T>(T obj, Type type, Type exclusionType = null)
        {
            NullPropertiesPrivate(obj, type, exclusionType, new List<object>());
        }

        private static void NullPropertiesPrivate<T>(T obj, Type type, Type exclusionType, List<object> visited)
        {
            if (obj == null)
                return;

            // Each reference-type object is walked only once.
            if (!obj.GetType().IsValueType)
            {
                // Linear search by reference, so the cost grows with the square of the number of
                // objects.
                if (visited.Any(v => ReferenceEquals(v, obj)))
                    return;
                visited.Add(obj);
            }

            if (obj.GetType().GetInterface("IEnumerable") != null)
            {
                var enumrable = obj as IEnumerable;
                foreach (var item in enumrable)
                {
                    NullPropertiesPrivate(item, type, exclusionType, visited);
                }
            }

            foreach (PropertyInfo pi in obj.GetType().GetProperties())
            {
                // Indexers are skipped because GetValue without index arguments would throw.
                if (pi.GetIndexParameters().Any())
                {
                    continue;
                }
                object val = pi.GetValue(obj);
                if (val == null)
                {
                    continue;
                }
                if (exclusionType != null && Attribute.IsDefined(pi, exclusionType))
                {
                    continue;
                }
                if (Attribute.IsDefined(pi, type))
                {
                    // Throws if the property has no setter. The recursion below still uses val, so
                    // the contents of the removed value are walked too.
                    pi.SetValue(obj, null);
                    Console.WriteLine(pi.Name+ ", "+ pi.GetValue(obj)?.ToString());
                }

                // Strings are IEnumerable, so string values are walked character by character
                // here.
                if (typeof(IEnumerable).IsAssignableFrom(pi.PropertyType))
                {
                    IEnumerable enumrable = (IEnumerable)val;
                    if (enumrable != null)
                    {
                        foreach (var item in enumrable)
                        {
                            NullPropertiesPrivate(item, type, exclusionType, visited);
                        }
                    }
                }

                else
                {
                    if (val != null && val.GetType().IsPrimitive == false && val.GetType().IsValueType == false)
                        NullPropertiesPrivate(val, type, exclusionType, visited);
                }
            }
        }
    }
}
