/*
 * Holds string key/value pairs in a dictionary and converts the whole object to and from JSON with
 * Json.NET, so the text has the form {"Message":{key:value}}.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;


namespace HuddlyDotNetSlave
{
    class SrvSlvMsg
    {
        public Dictionary<string, string> Message = new Dictionary<string, string>();

        /// <summary>
        /// Dictionary.Add throws on a duplicate or null key; the return value is the new pair
        /// count.
        /// </summary>
        public int AddItem(string s1, string s2)
        {
            Message.Add(s1, s2);
            return Message.Count();
        }

        public void RemoveAll()
        {
            Message.Clear();
        }

        public bool GetValue(string key, out string value)
        {
            value = "n/a";
            bool bRV = false;
            try
            {
                // On a missing key TryGetValue sets value to null, so "n/a" survives only when the
                // lookup throws, as it does for a null key.
                bRV = Message.TryGetValue(key, out value);
                if (bRV)
                {
                    Crestron.Net.Utils.DbgTrace.TraceAlways("[HuddlyDotNet][SrvSlvMsg] key:{0}:value:{1}", key, value);
                }
                else
                {
                    Crestron.Net.Utils.DbgTrace.TraceAlways("[HuddlyDotNet][SrvSlvMsg] value not found for the key:{0}", key);
                }

            }
            catch(Exception ex)
            {
                Crestron.Net.Utils.DbgTrace.TraceAlways("[HuddlyDotNet][SrvSlvMsg] Excpetion error: {0}", ex);
            }

            if (bRV == false)
            {
                return false;
            }
            return true;
        }

        public string SerializeToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Expects the same {"Message":{...}} shape that SerializeToString produces.
        /// </summary>
        public static SrvSlvMsg DesrializeToObject(string jsonText)
        {
            return JsonConvert.DeserializeObject<SrvSlvMsg>(jsonText);
        }
    }
}
