using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

namespace Crestron.Net.Utils.Http.Bson
{
    /// <summary>
    /// BSON and JSON conversion of the cloud and agent messages.
    /// </summary>
    public static class BSonUtil
    {
        public static byte[] bsonSerialize<T>(T value)
        {
            using (MemoryStream ms = new MemoryStream())
            using (BsonDataWriter writer = new BsonDataWriter(ms))
            {
                new JsonSerializer().Serialize(writer, value);
                writer.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Reads one document from the stream's current position. Where nothing can be read, obj
        /// is a new, empty T and false is returned.
        /// </summary>
        public static bool bsonDeserialize<T>(Stream stream, out T obj) where T : new()
        {
            obj = default(T);
            try
            {
                using (BsonDataReader reader = new BsonDataReader(stream))
                {
                    reader.CloseInput = false;
                    obj = new JsonSerializer().Deserialize<T>(reader);
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Failed to read bson, err={0}", e.Message);
            }

            if (obj == null)
            {
                obj = new T();
                return false;
            }
            return true;
        }

        public static string jsonSerialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
