using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Crestron.Component.Models
{
    /// <summary>
    /// This class is meant to be a database document that would store key based configurations of AutoPower Device
    /// </summary>
    [DatabaseDocument]
    public class AutoPowerConfig : DevicePropertyDocument
    {
        /// <summary>
        /// Outputs configuration
        /// Dynamic key as <Guid>
        /// </summary>
        public GenericDictionary<string, Outputs> Outputs { get; set; }

        /// <summary>
        /// Serial Command Setting
        /// </summary>
        public Serial Serial { get; set; }

        /// <summary>
        /// CEC Command Setting
        /// </summary>
        public AutoPowerConfigCec Cec { get; set; }

        /// <summary>
        /// Infrared Command Setting
        /// </summary>
        public Infrared Infrared { get; set; }

        /// <summary>
        /// Current schema Version
        /// </summary>
        private string CurrentVersion = "2.5.0";

        /// <summary>
        /// Sanitizing Dependencies
        /// This method is used for supporting schema dependency 
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public virtual JObject SanitizeDependencies(JObject originalObject)
        {
            // IsEnabled state of the output ports, passed on to the CEC ports
            string tmpCommIdRef = "true";

            // OUTPUTS
            JToken tmpOutputsToken = originalObject.SelectToken("Outputs");
            // A missing or JSON-null Outputs is skipped and the flag stays "true", so CEC commands
            // are then kept.
            if (tmpOutputsToken != null && tmpOutputsToken.Type != JTokenType.Null)
            {
                // Deserialize to Object
                GenericDictionary<string, Outputs> tmpOutputs =
                    JsonConvert.DeserializeObject<GenericDictionary<string, Outputs>>(tmpOutputsToken.ToString());

                GenericDictionary<string, Outputs> tmpOutputsDict = new GenericDictionary<string, Outputs>();
                // Iterate single props

                // Special Case
                foreach (KeyValuePair<string, Outputs> kvp in tmpOutputs)
                {
                    string tmpJson = JsonConvert.SerializeObject(kvp.Value);
                    // The flag goes by ref through every output and port. Each port with an
                    // IsEnabled key overwrites it, so only the last such port in iteration order
                    // counts. Example: ports enabled true then false leave "false".
                    JObject tmpRetValue = kvp.Value.SanitizeDependencies(JObject.Parse(tmpJson.ToString()), ref tmpCommIdRef);
                    Outputs tmpObj = tmpRetValue.ToObject(typeof(Outputs)) as Outputs;

                    // Keys are copied unchanged, and the whole Outputs object is rebuilt from the
                    // sanitized entries.
                    tmpOutputsDict[kvp.Key] = tmpObj;
                }


                JObject tmpRetOutputsValue = JObject.FromObject(tmpOutputsDict);
                originalObject["Outputs"] = tmpRetOutputsValue;
            }

            // CEC
            JToken tmpCECToken = originalObject.SelectToken("Cec");
            // Must run after Outputs, since it reads the flag they left. One value applies to
            // every CEC port, and "false" clears all their Cmds.
            if (tmpCECToken != null && tmpCECToken.Type != JTokenType.Null)
            {
                // Special Case
                var obj = JsonConvert.DeserializeObject<AutoPowerConfigCec>((tmpCECToken).ToString());
                JObject tmpRetValue = obj.SanitizeDependencies(JObject.FromObject(tmpCECToken), tmpCommIdRef);
                originalObject["Cec"] = tmpRetValue;
            }

            // Serial and Infrared are returned as they came. Only Outputs and Cec are sanitized
            // here.
            return originalObject;
        }
    }

    /// <summary>
    /// AutoPowerConfigCec class
    /// </summary>
    [DatabaseDocument]
    public class AutoPowerConfigCec : DevicePropertyDocument
    {
        /// <summary>
        /// This is Device Readonly
        /// </summary>
        [DeviceReadonly]
        public List<string> PortsSupported { get; set; }

        /// <summary>
        /// Port Configuration
        /// Dynamic key as <Guid>
        /// </summary>
        public GenericDictionary<string, CecPorts> Ports { get; set; }

        /// <summary>
        /// Sanitizing Dependencies
        /// This method is used for supporting schema dependency 
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public virtual JObject SanitizeDependencies(JObject originalObject, string isEnabledRef)
        {
            JToken tmpPortsToken = originalObject.SelectToken("Ports");
            // Missing or JSON-null Ports leaves Cec unchanged.
            if (tmpPortsToken != null && tmpPortsToken.Type != JTokenType.Null)
            {
                // Deserialize to Object
                GenericDictionary<string, CecPorts> tmpPortsValue =
                    JsonConvert.DeserializeObject<GenericDictionary<string, CecPorts>>(tmpPortsToken.ToString());

                GenericDictionary<string, CecPorts> tmpPortsDict = new GenericDictionary<string, CecPorts>();
                // Iterate single props

                foreach (KeyValuePair<string, CecPorts> kvp in tmpPortsValue)
                {
                    // Special Case
                    string tmpJson = JsonConvert.SerializeObject(kvp.Value);
                    // Every port gets the same flag. Ports are not matched to outputs by key.
                    JObject tmpRetValue = kvp.Value.SanitizeDependencies(JObject.Parse(tmpJson.ToString()), isEnabledRef);

                    tmpPortsDict[kvp.Key] = tmpRetValue.ToObject(typeof(CecPorts)) as CecPorts;
                }

                JObject tmpRetPortsValue = JObject.FromObject(tmpPortsDict);
                originalObject["Ports"] = tmpRetPortsValue;
            }

            return originalObject;
        }
    }

    /// <summary>
    /// CecPorts class
    /// </summary>
    public class CecPorts : GenericDictionaryEntry
    {
        /// <summary>
        /// This is Device Readonly
        /// </summary>
        [DeviceReadonly]
        public List<string> CmdsSupported { get; set; }

        /// <summary>
        /// CEC Command Config
        /// </summary>
        public CecCmds Cmds { get; set; }

        /// <summary>
        /// Sanitizing Dependencies
        /// This method is used for supporting schema dependency 
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public virtual JObject SanitizeDependencies(JObject originalObject, string isEnabledRef)
        {
            JToken tmpCmdsToken = originalObject.SelectToken("Cmds");
            if (tmpCmdsToken != null && tmpCmdsToken.Type != JTokenType.Null)
            {
                // Only the exact text "false" clears Cmds. "true", an empty string from a
                // JSON-null IsEnabled, or any other text keeps them. CmdsSupported is never
                // cleared.
                if (isEnabledRef == "false")
                    originalObject["Cmds"] = null;
            }

            return originalObject;
        }
    }

    /// <summary>
    /// CecCmds class
    /// </summary>
    public class CecCmds
    {

        /// <summary>
        /// PowerOff class
        /// </summary>
        public CecCmdsPowerOff PowerOff { get; set; }

        /// <summary>
        /// PowerOn class
        /// </summary>
        public CecCmdsPowerOn PowerOn { get; set; }

        /// <summary>
        /// InputControl class
        /// </summary>
        public CecCmdsInputControl InputControl { get; set; }
    }

    /// <summary>
    /// CecCmdsPowerOff class
    /// </summary>
    public class CecCmdsPowerOff
    {
        /// <summary>
        /// Nullable, so a missing key stays null. The same three fields repeat in each CEC command
        /// type.
        /// </summary>
        public bool? IsCustomCmd { get; set; }

        public string TransmitData { get; set; }

        public bool? Test { get; set; }
    }

    /// <summary>
    /// CecCmdsPowerOn class
    /// </summary>
    public class CecCmdsPowerOn
    {
        public bool? IsCustomCmd { get; set; }

        public string TransmitData { get; set; }

        public bool? Test { get; set; }

    }

    /// <summary>
    /// CecCmdsInputControl class
    /// </summary>
    public class CecCmdsInputControl
    {
        public bool? IsCustomCmd { get; set; }

        public string TransmitData { get; set; }

        public bool? Test { get; set; }
    }

}
