using System;
using System.IO;
using System.Net;
using System.Net.Security;

namespace Crestron.Net.Utils.Http.Bson
{
    /// <summary>
    /// Sends a BSON document over HTTP(S) and hands back the reply body.
    /// </summary>
    public class BsonHttpClient
    {
        /// <summary>
        /// Returns the status line ("200 OK") or the error text. On success respStream is a new
        /// stream over the reply body, at position 0; when no reply could be had it is null.
        /// </summary>
        public string HttpBsonStream(string url, byte[] body, ref MemoryStream respStream, bool certValidate, string method, bool logStatus)
        {
            string status;
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                if (!certValidate)
                {
                    req.ServerCertificateValidationCallback = delegate { return true; };
                }

                req.Method = method;
                req.ContentType = "application/bson";
                req.ContentLength = body.Length;
                using (Stream rs = req.GetRequestStream())
                {
                    rs.Write(body, 0, body.Length);
                }

                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                {
                    respStream = ReadBody(resp);
                    status = (int)resp.StatusCode + " " + resp.StatusDescription;
                }
            }
            catch (WebException e)
            {
                HttpWebResponse resp = e.Response as HttpWebResponse;
                if (resp != null)
                {
                    respStream = ReadBody(resp);
                    status = (int)resp.StatusCode + " " + resp.StatusDescription;
                    resp.Close();
                }
                else
                {
                    respStream = null;
                    status = e.Message;
                }
            }
            catch (Exception e)
            {
                respStream = null;
                status = e.Message;
            }

            if (logStatus)
            {
                DbgTrace.TraceInformation("BSON {0} {1}: {2}", method, url, status);
            }
            return status;
        }

        private static MemoryStream ReadBody(HttpWebResponse resp)
        {
            MemoryStream ms = new MemoryStream();
            using (Stream s = resp.GetResponseStream())
            {
                s.CopyTo(ms);
            }
            ms.Position = 0;
            return ms;
        }
    }
}
