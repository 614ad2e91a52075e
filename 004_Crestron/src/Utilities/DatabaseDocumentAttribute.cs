/*
 * Marker attribute for document classes, with a lookup that finds every type marked with it across
 * the assemblies loaded in the current app domain.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Crestron.Utilities
{
    [AttributeUsage(AttributeTargets.All)]
    public class DatabaseDocumentAttribute : System.Attribute
    {

        public DatabaseDocumentAttribute()
        {
        }

        public static Dictionary<string, DatabaseDocumentAttribute> GetDatabseClasses()
        {
            Dictionary<string, DatabaseDocumentAttribute> typeCollections = new Dictionary<string, DatabaseDocumentAttribute>();

            foreach (System.Reflection.Assembly currentassembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Only attributes declared directly on a type count (inherit is false). Results
                // are keyed by simple type name, so two marked types with the same name in
                // different namespaces leave only the last one found.
                IEnumerable<Type> types = currentassembly.GetTypes().Where(xtype => xtype.IsDefined(typeof(DatabaseDocumentAttribute), false));
                foreach (var type in types)
                {
                    DatabaseDocumentAttribute att = (DatabaseDocumentAttribute)type.GetCustomAttributes(typeof(DatabaseDocumentAttribute), false).FirstOrDefault();
                    typeCollections[type.Name] = att;
                }
            }
            return typeCollections;
        }
    }
}
