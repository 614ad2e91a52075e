/*
 * Clears auto-power output port settings that depend on whether a port is enabled and which
 * interface it uses. Outputs.SanitizeDependencies rebuilds its Ports map by round-tripping each
 * AutoPowerConfigOutputPorts entry through that port's sanitizer. One ref string is threaded
 * through every call. Each port overwrites the string with its own IsEnabled value when that key
 * exists, so the caller ends with the value from the last such port. AutoPowerConfig seeds the
 * string with "true" and hands the result to the CEC ports, which drop Cmds when it is "false".
 */
using Crestron.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Crestron.Component.Models
{
    /// <summary>
    /// Outputs class
    /// </summary>
    [DatabaseDocument]
    public class Outputs : GenericDictionaryEntry
    {
        /// <summary>
        /// OccupancySource
        /// Dynamic key as <Guid>
        /// </summary>
        public GenericDictionary<string, OccupancySource> OccupancySource { get; set; }

        /// <summary>
        /// Ports
        /// Dynamic key as <String>
        /// Note: This property is only need to be filled on Driver Side 
        /// Dynamic key as <Guid>
        /// </summary>
        public GenericDictionary<string, AutoPowerConfigOutputPorts> Ports { get; set; }

        /// <summary>
        /// PowerScheduleSource
        /// </summary>
        public string PowerScheduleSource { get; set; }

        /// <summary>
        /// isEnabledRef is in and out. It comes back unchanged when Ports is missing, null or
        /// empty, or when no port has an IsEnabled key.
        /// </summary>
        public virtual JObject SanitizeDependencies(JObject originalObject, ref string isEnabledRef)
        {
            JToken tmpPortsToken = originalObject.SelectToken("Ports");
            if (tmpPortsToken != null && tmpPortsToken.Type != JTokenType.Null)
            {
                // Deserialize to Object
                GenericDictionary<string, AutoPowerConfigOutputPorts> tmpPortsValue =
                    JsonConvert.DeserializeObject<GenericDictionary<string, AutoPowerConfigOutputPorts>>(tmpPortsToken.ToString());

                // A fresh dictionary receives the sanitized ports, so the map being enumerated is
                // never modified, and every key is kept.
                GenericDictionary<string, AutoPowerConfigOutputPorts> tmpPortsDict = new GenericDictionary<string, AutoPowerConfigOutputPorts>();
                // Iterate single props
                
                foreach (KeyValuePair<string, AutoPowerConfigOutputPorts> kvp in tmpPortsValue)
                {
                    // Special Case
                    string tmpJson = JsonConvert.SerializeObject(kvp.Value);
                    // Ports are visited in the dictionary's enumeration order, and that order
                    // decides which port's IsEnabled the caller finally sees. Every port value
                    // must be non-null, because its method is called.
                    JObject tmpRetValue = kvp.Value.SanitizeDependencies(JObject.Parse(tmpJson.ToString()), ref isEnabledRef);

                    tmpPortsDict[kvp.Key] = tmpRetValue.ToObject(typeof(AutoPowerConfigOutputPorts)) as AutoPowerConfigOutputPorts;
                }

                // The rebuilt map replaces the whole Ports token, and the same JObject instance is
                // returned.
                JObject tmpRetPortsValue = JObject.FromObject(tmpPortsDict);
                originalObject["Ports"] = tmpRetPortsValue;
            }

            return originalObject;
        }
    }

    /// <summary>
    /// OccupancySource
    /// </summary>
    public class OccupancySource : GenericDictionaryEntry
    {
        public string Name { get; set; }

    }

    /// <summary>
    /// AutoPowerConfigOutputPorts
    /// </summary>
    public class AutoPowerConfigOutputPorts : GenericDictionaryEntry
    {
        public bool? IsEnabled { get; set; }

        public string Trigger { get; set; }

        public RelayControl RelayControl { get; set; }

        public string CurrentInterfaceType { get; set; }

        public string CurrentInterfacePort { get; set; }

        public string CustomCommandFormat { get; set; }

        public string CustomCommandTerminator { get; set; }

        public string DriverMgmntKey { get; set; }

        public string CcdDeviceKey { get; set; }

        public bool? IsTurnOffOutputEnabled { get; set; }

        public bool? IsCustomTimeout { get; set; }

        public uint? OutputTimeoutSeconds { get; set; }

        public AutoPowerConfigInputControl InputControl { get; set; }

        public virtual JObject SanitizeDependencies(JObject originalObject, ref string isEnabledRef)
        {
            var isEnabledToken = originalObject.SelectToken("IsEnabled");
            // Example: IsEnabled true gives "true", and false gives "false". A key holding JSON
            // null gives an empty string, which is not "false", so the CEC ports keep their Cmds.
            isEnabledRef = isEnabledToken != null ? isEnabledToken.ToString().ToLower() : isEnabledRef;

            // Both tokens are read before any clearing, so the interface check below sees the
            // original CurrentInterfaceType.
            var tmpCurrentInterfaceTypeToken = originalObject.SelectToken("CurrentInterfaceType");
            var tmpInputControlToken = originalObject.SelectToken("InputControl");
            // A port that is disabled, or whose IsEnabled is missing or null, loses its interface,
            // command formatting, timeout and input control settings. These properties are written
            // as null rather than removed.
            if (isEnabledToken == null || isEnabledToken.Type == JTokenType.Null || isEnabledToken.ToString().ToLower() == "false")
            {
                originalObject["CurrentInterfaceType"] = null;
                originalObject["CustomCommandFormat"] = null;
                originalObject["CustomCommandTerminator"] = null;
                originalObject["IsCustomTimeout"] = null;
                originalObject["OutputTimeoutSeconds"] = null;
                originalObject["InputControl"] = null;
            }

            // Command format, terminator and input control are kept only for the CEC interface,
            // matched case-insensitively. For example, an enabled port with interface "Serial"
            // keeps IsCustomTimeout and OutputTimeoutSeconds but loses those three.
            if (tmpCurrentInterfaceTypeToken == null || tmpCurrentInterfaceTypeToken.Type == JTokenType.Null ||
                 tmpCurrentInterfaceTypeToken.ToString().ToLower() != "cec")
            {
                originalObject["CustomCommandTerminator"] = null;
                originalObject["CustomCommandFormat"] = null;
                originalObject["InputControl"] = null;
            }

            return originalObject;
        }
    }

    /// <summary>
    /// RelayControl
    /// </summary>
    public class RelayControl
    {
        public string ActiveGroup { get; set; }

        public string Method { get; set; }

        public uint? HoldTime { get; set; }

        public bool? IsCustomHoldTime { get; set; }
    }

    public class AutoPowerConfigInputControl
    {

        public bool? IsEnabled { get; set; }

        public uint? DelayInSec { get; set; }

    }
}
