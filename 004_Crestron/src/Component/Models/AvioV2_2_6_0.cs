/*
 * Prunes AvioV2 device JSON. Each section is read from the JObject and deserialized into the typed
 * model. Each entry is then passed to its own sanitizer, converted back, and written over the
 * original token. SanitizeDependencies does this for Outputs. SanitizeSpecialCaseEdid runs only
 * when GlobalConfig.GlobalEdid is non-empty. It walks Inputs, then each input's InputInfo, then
 * each port, and clears a set CurrentEdid together with its CurrentEdidType. The two public walks
 * touch different top-level sections.
 */
using System;
using Crestron.Utilities;
using Crestron.Utilities.VersionComparison;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Crestron.Component.Models
{
    /// <summary>
    /// AvioV2 class
    /// </summary>
    [DatabaseDocument]
    public class AvioV2 : DevicePropertyDocument
    {
        /// <summary>
        /// GlobalConfig property
        /// </summary>
        public GlobalConfig GlobalConfig { get; set; }

        /// <summary>
        /// Inputs property
        /// </summary>
        public GenericDictionary<string, AvioV2Input> Inputs { get; set; }

        /// <summary>
        /// Output property
        /// </summary>
        public GenericDictionary<string, AvioV2Output> Outputs { get; set; }

        /// <summary>
        /// Sanitizing Dependencies
        /// This method is used for supporting schema dependency
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public virtual JObject SanitizeDependencies(JObject originalObject)
        {
            // A missing Outputs key or a JSON null leaves the document unchanged, and an empty
            // Outputs object comes back as an empty object.
            JToken tmpOutputsToken = originalObject.SelectToken("Outputs");
            if (tmpOutputsToken != null && tmpOutputsToken.Type != JTokenType.Null)
            {
                // deserialize to Object
                GenericDictionary<string, AvioV2Output> tmpOutputsDic =
                   JsonConvert.DeserializeObject<GenericDictionary<string, AvioV2Output>>(tmpOutputsToken.ToString());

                // Results go into a fresh dictionary, so the dictionary being enumerated is never
                // modified inside the loop, and every key is kept as it was.
                GenericDictionary<string, AvioV2Output> tmpOutputsValue = new GenericDictionary<string, AvioV2Output>();
                // iterate single props

                foreach (KeyValuePair<string, AvioV2Output> kvp in tmpOutputsDic)
                {
                    // Each entry is serialized into a standalone JObject so its sanitizer can edit
                    // JSON properties. Every entry value must be non-null, because the method is
                    // called on it.
                    string tmpJson = JsonConvert.SerializeObject(kvp.Value);
                    JObject tmpRetValue = kvp.Value.SanitizeDependencies(JObject.Parse(tmpJson.ToString()));
                    // The edited JSON is converted back into a typed AvioV2Output before storing,
                    // so the rebuilt section comes from typed values rather than from the edited
                    // tokens directly.
                    AvioV2Output tmpObj = tmpRetValue.ToObject(typeof(AvioV2Output)) as AvioV2Output;

                    tmpOutputsValue[kvp.Key] = tmpObj;

                }

                JObject tmpRetOutputsValue = JObject.FromObject(tmpOutputsValue);
                // The whole Outputs token is replaced, and the caller receives the same JObject
                // instance it passed in, modified in place.
                originalObject["Outputs"] = tmpRetOutputsValue;
            }


            return originalObject;
        }

        /// <summary>
        /// SanitizeSpecialCaseEdid method
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        public virtual JObject SanitizeSpecialCaseEdid(JObject originalObject)
        {
            JToken tmpGlobalConfigToken = originalObject.SelectToken("GlobalConfig");

            if (tmpGlobalConfigToken != null && tmpGlobalConfigToken.Type != JTokenType.Null)
            {
                GlobalConfig tmpGlobalConfigValue = tmpGlobalConfigToken.ToObject(typeof(GlobalConfig)) as GlobalConfig;

                // Nothing is cleared unless GlobalConfig exists and has a non-empty GlobalEdid.
                // The null-conditional also covers a conversion that yields no GlobalConfig.
                if (!String.IsNullOrEmpty(tmpGlobalConfigValue?.GlobalEdid))
                {
                    var tmpInputsToken = originalObject.SelectToken("Inputs");
                    // When Inputs is missing or JSON null, the walk is skipped even though a
                    // global EDID is set.
                    if (tmpInputsToken != null && tmpInputsToken.Type != JTokenType.Null)
                    {
                        // desirialize to Object
                        GenericDictionary<string, AvioV2Input> tmpInputsDic =
                           JsonConvert.DeserializeObject<GenericDictionary<string, AvioV2Input>>(tmpInputsToken.ToString());

                        GenericDictionary<string, AvioV2Input> tmpInputsValue = new GenericDictionary<string, AvioV2Input>();

                        foreach (KeyValuePair<string, AvioV2Input> kvp in tmpInputsDic)
                        {
                            string tmpJson = JsonConvert.SerializeObject(kvp.Value);
                            // The same serialize, sanitize and convert-back round trip is used as
                            // for Outputs, one level deeper.
                            JObject tmpRetValue = kvp.Value.SanitizeSpecialCaseEdid(JObject.Parse(tmpJson.ToString()));
                            AvioV2Input tmpObj = tmpRetValue.ToObject(typeof(AvioV2Input)) as AvioV2Input;

                            tmpInputsValue[kvp.Key] = tmpObj;
                        }

                        JObject tmpRetInputsValue = JObject.FromObject(tmpInputsValue);
                        // Writing the rebuilt map back is what makes the port-level clearing
                        // visible in the returned document.
                        originalObject["Inputs"] = tmpRetInputsValue;
                    }
                }
            }

            return originalObject;
        }
    }

    /// <summary>
    /// AvioV2Input class
    /// </summary>
    public class AvioV2Input : GenericDictionaryEntry
    {
        public string Id { get; set; }

        public string UserSpecifiedName { get; set; }

        public string FriendlyName { get; set; }

        public Capabilities Capabilities { get; set; }

        public InputInfo InputInfo { get; set; }

        public string AudioSource { get; set; }

        public string VideoSource { get; set; }

        public string ActiveAudioSource { get; set; }

        public string ActiveVideoSource { get; set; }

        /// <summary>
        /// Has an effect only when GlobalConfig.GlobalEdid is non-empty, because only then does
        /// AvioV2.SanitizeSpecialCaseEdid call it.
        /// </summary>
        public virtual JObject SanitizeSpecialCaseEdid(JObject originalObject)
        {
            var tmpInputInfoToken = originalObject.SelectToken("InputInfo");
            if (tmpInputInfoToken != null && tmpInputInfoToken.Type != JTokenType.Null)
            {
                // The deserialized InputInfo serves only as the receiver, because its sanitizer
                // reads and edits only the JObject it is handed.
                InputInfo tmpInputInfoValue = JsonConvert.DeserializeObject<InputInfo>(tmpInputInfoToken.ToString());

                // JObject.FromObject builds a separate JObject from the token, and the result
                // replaces the InputInfo property.
                JObject tmpRetValue = tmpInputInfoValue.SanitizeSpecialCaseEdid(JObject.FromObject(tmpInputInfoToken));
                originalObject["InputInfo"] = tmpRetValue;
            }

            return originalObject;
        }
    }

    /// <summary>
    /// InputInfo class
    /// </summary>
    public class InputInfo
    {
        [DeviceReadonly]
        public string Id { get; set; }


        public GenericDictionary<string, AvioV2InputPort> Ports { get; set; }

        public virtual JObject SanitizeSpecialCaseEdid(JObject originalObject)
        {
            // Missing or null Ports leaves InputInfo untouched, and an empty Ports object is
            // rebuilt as an empty object.
            JToken tmpPortsToken = originalObject.SelectToken("Ports");
            if (tmpPortsToken != null && tmpPortsToken.Type != JTokenType.Null)
            {
                GenericDictionary<string, AvioV2InputPort> tmpPortsDic =
                    JsonConvert.DeserializeObject<GenericDictionary<string, AvioV2InputPort>>(tmpPortsToken.ToString());

                GenericDictionary<string, AvioV2InputPort> tmpPortsValue = new GenericDictionary<string, AvioV2InputPort>();

                foreach (KeyValuePair<string, AvioV2InputPort> kvp in tmpPortsDic)
                {
                    // Special Case

                    string tmpJson = JsonConvert.SerializeObject(kvp.Value);
                    // Each port is sanitized on its own JSON copy, so one port's clearing cannot
                    // affect another port.
                    JObject tmpRetValue = kvp.Value.SanitizeSpecialCaseEdid(JObject.Parse(tmpJson.ToString()));

                    // The port is stored back under its original key after conversion to
                    // AvioV2InputPort.
                    tmpPortsValue[kvp.Key] = tmpRetValue.ToObject(typeof(AvioV2InputPort)) as AvioV2InputPort;

                }

                JObject tmpRetPortsValue = JObject.FromObject(tmpPortsValue);
                originalObject["Ports"] = tmpRetPortsValue;
            }

            return originalObject;
        }
    }

    /// <summary>
    /// AvioV2InputPort class
    /// </summary>
    public class AvioV2InputPort : GenericDictionaryEntry
    {
        [DeviceReadonly]
        public string PortType { get; set; }

        public uint? Priority { get; set; }

        [DeviceReadonly]
        public string EndpointId { get; set; }

        [DeviceReadonly]
        public bool? EndpointOnline { get; set; }

        public string UserFriendlyName { get; set; }

        [DeviceReadonly]
        public bool? IsSyncDetected { get; set; }

        [DeviceReadonly]
        public bool? IsSourceDetected { get; set; }

        [DeviceReadonly]
        public bool? IsInterlacedDetected { get; set; }

        [DeviceReadonly]
        public uint? HorizontalResolution { get; set; }

        [DeviceReadonly]
        public uint? VerticalResolution { get; set; }

        [DeviceReadonly]
        public uint? FramesPerSecond { get; set; }

        [DeviceReadonly]
        public string AspectRatio { get; set; }

        [DeviceReadonly]
        public string CurrentResolution { get; set; }

        public string CurrentEdid { get; set; }

        public string CurrentEdidType { get; set; }

        public AvioV2InputPortDigital Digital { get; set; }

        public AvioV2InputPortAudio Audio { get; set; }

        public AvioV2InputPortPower Power { get; set; }

        public virtual JObject SanitizeSpecialCaseEdid(JObject originalObject)
        {
            // Example: a port with CurrentEdid "A" and CurrentEdidType "B" comes back with both
            // set to null. A port whose CurrentEdid is missing or already null keeps its
            // CurrentEdidType untouched.
            JToken tmpCurrentEdidToken = originalObject.SelectToken("CurrentEdid");
            if (tmpCurrentEdidToken != null && tmpCurrentEdidToken.Type != JTokenType.Null)
            {
                // The keys stay in the object with null values rather than being removed, and
                // CurrentEdidType is cleared even if it was absent.
                originalObject["CurrentEdid"] = null;
                originalObject["CurrentEdidType"] = null;
            }

            return originalObject;
        }
    }
}
