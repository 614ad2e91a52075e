using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron.Component.Models;
using Crestron.Device.Models;
using System.Reflection;

namespace Crestron.Utilities.Helpers
{
    /// <summary>
    /// Component manager tracks all component names and their model presence.
    /// </summary>
    public static class ComponentManager
    {
        /// <summary>
        /// Maps component name to model type with case-insensitive keys, and SetComponents replaces
        /// it wholesale.
        /// </summary>
        private static Dictionary<string, Type> _ComponentsList;

        static ComponentManager()
        {
            // case-insensitive comparison
            _ComponentsList = new Dictionary<string, Type>(StringComparer.InvariantCultureIgnoreCase);
        }
        /// <summary>
        /// Until this runs the map is empty and every lookup misses. ToDictionary throws if two
        /// Device properties differ only by case.
        /// </summary>
        public static void SetComponents()
        {
            // instance properties for Device Models only
            _ComponentsList = typeof(Crestron.Device.Models.Device).GetProperties().ToDictionary(x => x.Name, x => x.PropertyType,
                StringComparer.InvariantCultureIgnoreCase);

            // Add the base "Device" component
            _ComponentsList[typeof(Crestron.Device.Models.Device).BaseType.Name] = typeof(Crestron.Device.Models.Device).BaseType;
        }

        /// <summary>
        /// Returns a copy, so later changes to the map do not alter an array already handed out.
        /// </summary>
        public static string[] ComponentItems => _ComponentsList.Keys.ToArray();

        // Provides interface to get Device Model component type for data deserialization
        public static Type GetTypeForProperty(String propertyName)
        {
            // getting Device member type by property name
            // for example, Edid.Device.DeviceComponent

            // If the object exists
            Type modelType = null;

            // Unknown names return null instead of throwing.
            if (_ComponentsList.TryGetValue(propertyName, out modelType))
            {
                return modelType;
            }
            else
            {
                // didn't find
                return null;
            }
        }
        /// <summary>
        /// Upscales old data model for this component to new data model.
        /// </summary>
        /// <param name="component"></param>
        /// <param name="originalObject"></param>
        /// <returns>New object.</returns>
        public static JObject Upscale(string component, JObject originalObject)
        {
            // Convert it to the new model
            var modelType = _ComponentsList[component];
            // The indexer above throws KeyNotFoundException for an unregistered name. A type with
            // no public Upscale method returns the input unchanged.
            if (modelType != null)
            {
                MethodInfo method = modelType.GetMethod("Upscale");
                if (method != null)
                {
                    // Creates a new instance per call, so the type needs a parameterless
                    // constructor, and errors inside the method arrive wrapped in
                    // TargetInvocationException.
                    Object obj = Activator.CreateInstance(modelType);
                    return (JObject)method.Invoke(obj, new Object[] { originalObject });
                }
            }
            return originalObject;
        }

        /// <summary>
        /// Translates this component from new data model to backwards-compatibility data model.
        /// </summary>
        /// <param name="component">Component name.</param>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public static JObject Downscale(string component, JObject originalObject)
        {
            // Same lookup and reflection as Upscale, but calls Downscale.
            var modelType = _ComponentsList[component];
            if (modelType != null)
            {
                MethodInfo method = modelType.GetMethod("Downscale");
                if (method != null)
                {
                    Object obj = Activator.CreateInstance(modelType);
                    return (JObject)method.Invoke(obj, new Object[] { originalObject });
                }
            }
            return originalObject;
        }
        /// <summary>
        /// Calls the type's SanitizeDependencies if present and otherwise returns the input, while
        /// unknown names throw on the lookup.
        /// </summary>
        public static JObject SanitizeDependencies(string component, JObject originalObject)
        {
            var modelType = _ComponentsList[component];
            if (modelType != null)
            {
                MethodInfo method = modelType.GetMethod("SanitizeDependencies");
                if (method != null)
                {
                    Object obj = Activator.CreateInstance(modelType);
                    return (JObject)method.Invoke(obj, new Object[] { originalObject });
                }
            }
            return originalObject;
        }
    }
}
