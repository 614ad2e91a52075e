using System;
using Crestron.Component.Models;
using Crestron.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Crestron.Device.Models
{
    /// <summary>
    /// Preview device properties object class
    /// </summary>
    [DatabaseDocument]
    public class Preview : DevicePropertyDocument
    {
        /// <summary>
        /// Property of Preview object
        /// </summary>
        public bool? IsPreviewOutputEnabled { get; set; }
        /// <summary>
        /// Property of Preview object
        /// </summary>
        public int? StatusCode { get; set; }
        /// <summary>
        /// Property of Preview object
        /// </summary>
        public string StatusMessage { get; set; }
        /// <summary>
        /// Property of Preview object
        /// </summary>
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Property of Preview object
        /// </summary>
        public string BaseFileName { get; set; }
        /// <summary>
        /// Property of Preview object
        /// </summary>
        public string HostPreviewImage { get; set; }
        /// <summary>
        /// Property of Preview object
        /// </summary>
        public Dictionary<string, LocalPreview> LocalPreview { get; set; }
        /// <summary>
        /// Property of Preview object
        /// </summary>
        public Dictionary<string, ImageList> ImageList { get; set; }
        /// <summary>
        /// sanitizes the json dependencies
        /// </summary>
        /// <returns></returns>
        public JObject SanitizeDependencies(JObject originalObject)
        {
            // Dependent fields are cleared unless IsPreviewOutputEnabled is present and not false.
            // A JSON false prints as "False", and the string "FALSE" lowercases to "false", so
            // both clear. Any other value keeps the fields.
            var attribute = originalObject.SelectToken("IsPreviewOutputEnabled");
            if (attribute == null || attribute.Type == JTokenType.Null || attribute.ToString().ToLower() == "false")
            {
                // Fields are set to JSON null rather than removed, so the keys remain in the
                // output. DomainNumber and DomainSlotNumber are cleared even though this class
                // declares no such properties.
                originalObject["StatusCode"] = null;
                originalObject["StatusMessage"] = null;
                originalObject["ErrorMessage"] = null;
                originalObject["BaseFileName"] = null;
                originalObject["HostPreviewImage"] = null;
                originalObject["DomainNumber"] = null;
                originalObject["DomainSlotNumber"] = null;
                originalObject["LocalPreview"] = null;

                // ImageList is not nulled outright. It goes through ImageList's own rule, keyed on
                // IsImageAvailable.
                var imageList = originalObject.SelectToken("ImageList");
                if (imageList != null && imageList.Type != JTokenType.Null)
                {
                    // ImageList is a keyed map, so each entry is sanitized in place.
                    foreach (var entry in imageList.Children<JProperty>())
                    {
                        JObject image = entry.Value as JObject;
                        if (image != null)
                        {
                            new ImageList().SanitizeDependencies(image);
                        }
                    }
                }
                
            }
            // The same JObject is modified in place and returned. Callers holding the input see
            // the changes.
            return originalObject;
        }

        /// <summary>
        /// Schema version for this document shape. Being a private field, it is skipped by default
        /// JSON serialization.
        /// </summary>
        private string CurrentVersion = "2.2.0";
    }

    /// <summary>
     /// Property of Preview object
     /// </summary>
    public class LocalPreview
    {
        /// <summary>
        /// RelativePath property of LocalPreview object
        /// </summary>
        public string RelativePath { get; set; }
        /// <summary>
        /// IPv4Path property of LocalPreview object
        /// </summary>
        public string IPv4Path { get; set; }
        /// <summary>
        /// FQDNPath property of LocalPreview object
        /// </summary>
        public string FQDNPath { get; set; }
    }

    /// <summary>
    /// Property of Preview object
    /// </summary>
    public class ImageList
    {
        /// <summary>
        /// Property of ImageList object
        /// </summary>
        public bool? IsImageAvailable { get; set; }
        /// <summary>
        /// Property of ImageList object
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Property of ImageList object
        /// </summary>
        public string Size { get; set; }
        /// <summary>
        /// Property of ImageList object
        /// </summary>
        public string IPv4Path { get; set; }
        /// <summary>
        /// Property of ImageList object
        /// </summary>
        public string FQDNPath { get; set; }
        /// <summary>
        /// Property of ImageList object
        /// </summary>
        public uint? Width { get; set; }
        /// <summary>
        /// Property of ImageList object
        /// </summary>
        public uint? Height { get; set; }
        /// <summary>
        /// When IsImageAvailable is missing, null or false (in any letter case), the six
        /// descriptive fields become JSON null. IsImageAvailable itself is left untouched, and the
        /// input object is modified in place and returned.
        /// </summary>
        public JObject SanitizeDependencies(JObject originalObject)
        {
            var attribute = originalObject.SelectToken("IsImageAvailable");
            if (attribute == null || attribute.Type == JTokenType.Null || attribute.ToString().ToLower() == "false")
            {
                originalObject["Name"] = null;
                originalObject["Size"] = null;
                originalObject["IPv4Path"] = null;
                originalObject["FQDNPath"] = null;
                originalObject["Width"] = null;
                originalObject["Height"] = null;
            }
            return originalObject;
        }
    }
}
