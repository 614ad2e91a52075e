using System.Linq;
using System.Reflection;

namespace Crestron.Utilities.Connection.ExtensionMethods
{
    /// <summary>
    /// Util methods to aid in generically getting attributes from fields.
    /// </summary>
    public static class GetAttributeExtensions
    {
        /// <summary>
        /// Get the attribute of the given type from a FieldInfo object.
        /// </summary>
        /// <typeparam name="T">The attribute type.</typeparam>
        /// <param name="fieldInfo">The FieldInfo to get the attribute from.</param>
        /// <returns>The attribute of the given type from the field, null if the attribute is not present.</returns>
        public static T GetAttributeFromField<T>(this FieldInfo fieldInfo)
            where T : System.Attribute
        {
            // Inherited attributes are not searched. If a field carries several T attributes, the
            // first one returned is used.
            return fieldInfo.GetCustomAttributes(typeof(T), false).OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Get the attribute of the given type from a given enum value.
        /// </summary>
        /// <typeparam name="TAttribute">The type of the attribute to get from the enum.</typeparam>
        /// <typeparam name="TEnum">The type of the enum being evaluated.</typeparam>
        /// <param name="value">The enum to get the attribute from.</param>
        /// <returns>The attribute of the given type from the enum passed in, null if the attribute is not present.</returns>
        public static TAttribute GetAttributeFromEnum<TAttribute, TEnum>(this TEnum value)
            where TAttribute : System.Attribute
            where TEnum : struct
        {
            // This relies on ToString giving the member name. An undefined value, such as a cast
            // integer, names no field, so GetField returns null and GetAttributeFromField throws.
            return value.GetType().GetField(value.ToString()).GetAttributeFromField<TAttribute>();
        }
    }
}
