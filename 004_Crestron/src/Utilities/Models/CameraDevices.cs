/*
 * Holds the cameras attached to a device and their intelligent-video feature maps, and prunes
 * empty entries from a JSON document. SanitizeDependencies is the entry point. It reads the
 * "Cameras" and "CameraIntelligentVideo" tokens and converts each into a typed dictionary. It then
 * runs the matching Sanitize overload and writes the result back, or JSON null when nothing is
 * left. The Sanitize overloads change the dictionaries they are given in place.
 */
using Crestron.Component.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace Crestron.Utilities.Models
{
    [DatabaseDocument]
    public class CameraDevices : DevicePropertyDocument
    {
        /// <summary>
        /// This is a dictionary of cameras that are attached to a device
        /// </summary>
        public Dictionary<string, CameraX> Cameras { get; set; }
        public Dictionary<string, CameraIntelligentVideo> CameraIntelligentVideo { get; set; }

        internal void Sanitize(Dictionary<string, CameraIntelligentVideo> dict)
        {
            // Keys are collected first and removed after the loop, because removing from a
            // Dictionary while enumerating it throws.
            var keysToDelete = new List<string>();
            foreach (var kvp in dict)
            {
                var key = kvp.Key;
                var camIv = kvp.Value;
                if (camIv == null)
                {
                    keysToDelete.Add(key);
                    continue;
                }
                // Null features are stripped first, so a map that held only null values ends up
                // empty and is dropped by the next check.
                Sanitize(camIv);
                if (!camIv.Any())
                {
                    keysToDelete.Add(key);
                }
            }
            foreach (var key in keysToDelete)
            {
                dict.Remove(key);
            }
        }

        internal void Sanitize(Dictionary<string, CameraX> dict)
        {
            // ToArray takes a copy of the keys, so the removal loop does not change the dictionary
            // this query reads.
            var keysToDelete = dict.Where(x => x.Value == null).Select(x => x.Key).ToArray();
            if (keysToDelete.Any())
            {
                foreach (var key in keysToDelete)
                {
                    dict.Remove(key);
                }
            }
            foreach (var camo in dict)
            {
                // If the Occupancy is disabled, then make sure that the mode setting is off
                if (camo.Value?.Occupancy != null && camo.Value.Occupancy.IsEnabled != true)
                {
                    camo.Value.Occupancy.Mode = null;
                }
            }
        }

        internal void Sanitize(CameraIntelligentVideo dict)
        {
            // A feature is dropped when it is null or its Value is null; for example, a map with a
            // = {Value "x"} and b = {Value null} keeps only a.
            var keysToDelete = dict.Where(x => x.Value == null || x.Value.Value == null).Select(x => x.Key).ToArray();
            if (keysToDelete.Any())
            {
                foreach (var key in keysToDelete)
                {
                    dict.Remove(key);
                }
            }
        }

        public JObject SanitizeDependencies(JObject originalObject)
        {
            var odCamera = originalObject.SelectToken("Cameras");
            if (odCamera != null && odCamera.Type != JTokenType.Null)
            {
                var cDc = JsonConvert.DeserializeObject<Dictionary<string, CameraX>>(odCamera.ToString());
                Sanitize(cDc);
                // An empty result becomes JSON null rather than an empty object, so a map whose
                // entries were all pruned is cleared.
                originalObject["Cameras"] = cDc.Any() ? JObject.FromObject(cDc) : null;
            }
            var odCameraIV = originalObject.SelectToken("CameraIntelligentVideo");
            if (odCameraIV != null && odCameraIV.Type != JTokenType.Null)
            {
                var dict = JsonConvert.DeserializeObject<Dictionary<string, CameraIntelligentVideo>>(odCameraIV.ToString());
                Sanitize(dict);
                originalObject["CameraIntelligentVideo"] = dict.Any() ? JObject.FromObject(dict) : null;
            }
            return originalObject;
        }

        private string CurrentVersion = "2.0.0";
    }
}
