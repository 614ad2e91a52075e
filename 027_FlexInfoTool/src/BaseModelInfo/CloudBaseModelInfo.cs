/*
 * Fetches a JSON array of base device model records from a URL with a blocking GET and
 * deserializes it into a list. Any failure, including a non-success HTTP status that makes
 * GetResponse throw, is written to the console and becomes a null result rather than an exception,
 * so callers must treat null as nothing available.
 */
using static FlexInfoTool.GlobalVars;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace FlexInfoTool.BaseModelInfo
{
    public class CloudBaseModelInfo
    {
        public static List<UceBaseDeviceModelInfo> GetCloudBaseModelInfo(string Url)
        {
            List<UceBaseDeviceModelInfo> uceBaseDeviceModelInfos = null;
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(new Uri(Url));
                req.Method = "GET";

                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();

                string pageContent = string.Empty;
                using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
                {
                    pageContent = sr.ReadToEnd();
                }

                // An empty body is never passed to the deserializer; the method then returns null,
                // the same as on error.
                if (!string.IsNullOrEmpty(pageContent))
                {
                    uceBaseDeviceModelInfos = JsonConvert.DeserializeObject<List<UceBaseDeviceModelInfo>>(pageContent);
                } 

                resp.Close();
                resp.Dispose();
                return uceBaseDeviceModelInfos;
            }
            catch (WebException wex)
            {
                Console.WriteLine(wex.Message);
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }
    }
}
