/*
 * Scans every assembly loaded in the current AppDomain for types tagged with
 * DatabaseDocumentAttribute and returns each one's attribute instance, keyed by simple type name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Crestron.Utilities
{
    [AttributeUsage(AttributeTargets.All)]
    public class DatabaseDocumentAttribute : Attribute
    {
        
        public DatabaseDocumentAttribute()
        {

        }
        /// <summary>
        /// Gets all database classes in all Assemblys of the AppDomain.
        /// </summary>
        public static Dictionary<string, DatabaseDocumentAttribute> GetDatabseClasses()
        {
            Dictionary<string, DatabaseDocumentAttribute> dbClasses = new Dictionary<string, DatabaseDocumentAttribute>();
            IEnumerable<Type> types;
            DatabaseDocumentAttribute dtp;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Passing false skips inherited attributes, so a subclass of a tagged type is
                // found only if it carries the attribute itself.
                types = from type in assembly.GetTypes()
                        where type.IsDefined(typeof(DatabaseDocumentAttribute), false)
                        select type;

                foreach (var type in types)
                {
                    dtp = type.GetCustomAttributes(typeof(DatabaseDocumentAttribute), false).FirstOrDefault() as DatabaseDocumentAttribute;
                    // Keys are simple names set by indexer, so same-named types from different
                    // namespaces overwrite each other and the last scanned wins.
                    dbClasses[type.Name] = dtp;
                }
            }

            return dbClasses;
        }
    }
}
