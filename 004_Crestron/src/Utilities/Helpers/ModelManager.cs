using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.Utilities.Models;
using Newtonsoft.Json;
using Crestron.Component.Models;

namespace Crestron.Utilities.Helpers
{
    /// <summary>
    /// Model manager relies on <see cref="DeviceModelComponents"/> retrieved from DB or configuration
    /// and translates between DeviceModel, Component List and Component types
    /// for data interpretation on save and retrieve.
    /// </summary>
    /// <example>
    /// model -> {packageSetDef: ["Version","Package","PackageId","Url","RebootRequired","Enabled","fileSize"] }
    /// "packageSetDef": ["Version", "Package", "PackageId", "Url", "RebootRequired", "Enabled", "fileSize"]
    /// typeof(PackageSetDef)
    /// </example>
    public static class ModelManager
    {

        /// <summary>
        /// Keys ignore case, so "ModelA" and "modela" share one entry.
        /// </summary>
        private static Dictionary<String, DeviceModelComponents> dictModelDefinitions = new Dictionary<string, DeviceModelComponents>(StringComparer.InvariantCultureIgnoreCase); // Key: Model name to DeviceModelComponents definition, Value: DeviceModelComponents

        /// <summary>
        /// Get the list of Device Component types for specific Model
        /// </summary>
        /// <param name="model">Model name (case-insensitive).</param>
        /// <param name="deviceModelDefinition">Device Model Definition containing components list.</param>
        /// <returns>Collection of component names for the model.</returns>
        public static IList<string> GetComponentsForModel(string model, DeviceModelComponents deviceModelDefinition)
        {
            // The model argument is not used and components come from the definition alone. A null
            // definition or null Components gives an empty list.
            List<string> components = new List<string>();

            if (deviceModelDefinition != null &&
                deviceModelDefinition.Components != null)
            {
                foreach (string component in deviceModelDefinition.Components.Keys)
                {
                    components.Add(component);
                }
            }

            return components;
        }

        /// <summary>
        /// Get the list nullable types for specific Models
        /// </summary>
        /// <param name="model">Model name (case-insensitive).</param>
        /// <returns>Collection of component types for the model.</returns>
        public static IList<Type> GetTypesForModel(string model)
        {
            List<Type> componentTypes = new List<Type>();
            DeviceModelComponents deviceModelDefinition;

            // Get the DeviceModelComponents for the Model and add the Components to the returned collection of strings
            if (dictModelDefinitions.TryGetValue(model, out deviceModelDefinition))
            {
                // Names without a registered type are dropped, so the result can be shorter than
                // the component list. An unknown model gives an empty list, and a null model
                // throws ArgumentNullException from TryGetValue.
                foreach (string component in deviceModelDefinition.Components.Keys)
                {
                    Type t = ComponentManager.GetTypeForProperty(component);
                    if (t != null) componentTypes.Add(t);
                }
            }
            return componentTypes;
        }
    }
}
