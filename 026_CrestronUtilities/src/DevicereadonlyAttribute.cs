using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace Crestron.Utilities
{
  /// <summary>
  /// This is a marker only. The walkers below look for it on public properties alone.
  /// </summary>
  public class DeviceReadonlyAttribute : Attribute
  {
    /// <summary>
    /// Default constructor -- used for identifying readonly properties of an object
    /// </summary>
    public DeviceReadonlyAttribute()
    {
    }

    /// <summary>
    /// Gets properties of the object based on a DeviceReadonlyAttribute annotation instance
    /// </summary>
    /// <typeparam name="T">Type of the object to inspect</typeparam>
    /// <param name="obj">Object to get properties of</param>
    public static void GetProperties<T>(T obj)
    {
      // Generally, you want to pass in a Device object, which contains the base DS905-compliant
      // reporting elements. These elements are needed in order to determine the state of the 
      // device. 
      foreach (var prop in obj.GetType().GetProperties())
      {
        // Indexers need index arguments, and GetValue without them would throw, so they are
        // skipped.
        if (prop.GetIndexParameters().Any())
        {
          continue;
        }

        var value = prop.GetValue(obj);

        if (Attribute.IsDefined(prop, typeof(DeviceReadonlyAttribute)))
        {
          // Prints a list of the DS905-compliant readonly attributes for
          // debugging purposes.
          Console.WriteLine(prop.Name + ", " + value);
        }
        
        // Strings take this branch too, so a string value is walked one char at a time.
        if (typeof(IEnumerable).IsAssignableFrom(prop.PropertyType))
        {
          // The property being iterated over implements
          // the IEnumerable interface -- recursively
          // invoke the GetProperties method on each item
          var enumerableVal = (IEnumerable) value;
          if (enumerableVal != null)
          {
            foreach (var item in enumerableVal)
            {
              // Items whose ToString returns an empty string are skipped along with nulls, so
              // their members are never printed.
              if (item == null || String.IsNullOrEmpty(item.ToString()))
              {
                // Skip items that are null or empty
                continue;
              }
              GetProperties(item);
            }
          }
        }
        else
        {
          // The property being iterated over does not
          // implement the IEnumerable interface
          // recursively invoke the GetProperties method
          if (value != null && !value.GetType().IsValueType)
          {
            // Nothing records visited objects, so the object graph must be acyclic or this
            // recursion never ends.
            GetProperties(value);
          }
        }
      }
    }

    /// <summary>
    /// Nulls properties of the object based on a DeviceReadonlyAttribute annotation instance
    /// </summary>
    /// <typeparam name="T">Type of the object to copy</typeparam>
    /// <param name="obj">Object to set to null</param>
    /// <returns>Returns object with the properties annotated with DeviceReadonlyAttribute set to null</returns>
    public static T NullProperties<T>(T obj)
    {
      // Convert to and from JSON strings in order to create a deep copy heap allocation of the object.
      // This way, the returned object will not have the same reference as the passed object. 
      var result = JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj));

      // Recursively null the annotated properties on the deserialized copy
      NullPropertiesPrivate(result);

      // If obj is null, the JSON is "null" and result is default(T). The copy holds only state
      // that the serializer writes and reads back.
      return result;
    }

    /// <summary>
    /// Implementation of recursive Nulling of properties annotated with a DeviceReadonlyAttribute
    /// </summary>
    /// <typeparam name="T">Type of the object to process</typeparam>
    /// <param name="obj">
    /// Object, of a Device class type, to recursively iterate over and Null properties 
    /// that are annotated with the DeviceReadonlyAttribute
    /// </param>
    private static void NullPropertiesPrivate<T>(T obj)
    {
      if (obj == null)
      {
        // Avoid reflection if object is null since the 
        // properties with in the object cannot contain
        // references.
        return;
      }

      // The interface is matched by name. After the items, the collection's own properties are
      // still walked below.
      if (obj.GetType().GetInterface("IEnumerable") != null)
      {
        // If the object implements the IEnumerable interface,
        // recursively invoke the NullProperties method
        IEnumerable enumerableObj = obj as IEnumerable;
        foreach (var item in enumerableObj)
        {
          NullPropertiesPrivate(item);
        }
      }

      foreach (var prop in obj.GetType().GetProperties())
      {
        if (prop.GetIndexParameters().Any())
        {
          continue;
        }
        var value = prop.GetValue(obj);
        // A marked property that is already null is neither cleared nor printed.
        if (value != null)
        {
          // value was read before the property was cleared, so the branches below still descend
          // into the detached old value.
          if (Attribute.IsDefined(
            prop,
            typeof(DeviceReadonlyAttribute))
          )
          {
            // Null any property that contains the DeviceReadonlyAttribute
            // annotation
            prop.SetValue(obj, null);
            // Prints a list of the DS905-compliant readonly attributes for
            // debugging purposes.
            Console.WriteLine(prop.Name + ", " + prop.GetValue(obj));
          }

          if (typeof(IEnumerable).IsAssignableFrom(prop.PropertyType))
          {
            // If the property being iterated over implements
            // the IEnumerable interface -- recursively
            // invoke the NullProperties method
            var enumerableVal = (IEnumerable)value;
            if (enumerableVal != null)
            {
              foreach (var item in enumerableVal)
              {
                NullPropertiesPrivate(item);
              }
            }
          }
          else if (value != null &&
                   !value.GetType().IsPrimitive &&
                   !value.GetType().IsValueType
          )
          {
            // If the property being iterated over does not
            // implement the IEnumerable interface nor is a primitive
            // or a value type,
            // recursively invoke the NullProperties method
            NullPropertiesPrivate(value);
          }
        }
      }
    }
  }
}
