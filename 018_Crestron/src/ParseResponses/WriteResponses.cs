/*
 * Handlers for the sub-responses of a GarlanixSyncMessage. Each one takes the relevant response
 * message, turns it into text with ToString, which Google.Protobuf formats as JSON, and logs it.
 * The configuration and product handlers then deserialize that JSON into the
 * npConfigurationResponse and AllProducts classes. The message is passed by ref but is never
 * reassigned.
 */
using Crestron.Net.Utils;
using System;
using System.Linq;
using AllProducts; // JSON class definitions
using Garlanix.Proto; // Protobuf request/response classes
using Newtonsoft.Json;

namespace ParseResponses
{
    public class test
    {
    }
    public static class ParseResponse
    {
        public static void PongResponse(ref GarlanixSyncMessage responseMessage)
        {
            DbgTrace.TraceAlways("Garlanix: Received Pong.");
        }

        /// <summary>
        /// Returns the host's syncVersion. The JSON must contain
        /// getHostInformationResponse.information, because nothing here checks for null along that
        /// path.
        /// </summary>
        public static string ConfigurationResponse(ref GarlanixSyncMessage responseMessage)
        {
            // Convert the JSON string into an object
            string host = responseMessage.Response.ConfigurationResponse.ToString();
            npConfigurationResponse.ConfigurationResponse info = JsonConvert.DeserializeObject<npConfigurationResponse.ConfigurationResponse>(host);
            DbgTrace.TraceAlways("Garlanix: Received ConfigurationResponse. Host = {0}", host.ToString());
            return info.getHostInformationResponse.information.syncVersion;
        }

        public static void ProductResponse(ref GarlanixSyncMessage responseMessage)
        {
            string host = responseMessage.Response.ProductResponse.ToString();

            Crestron.Net.Utils.DbgTrace.TraceAlways("Garlanix: Received ProductResponse. Host = {0}", host);

            // Deserialize JSON into your objects
            AllProducts.ProductsObject productsObject = JsonConvert.DeserializeObject<AllProducts.ProductsObject>(host);

            // Safely access nested data
            var products = productsObject?.getAllProductsResponse?.products;
            // A missing or empty products list ends the handler with nothing logged beyond the raw
            // text.
            if (products == null || !products.Any())
            {
                return;
            }
            // Only the first product's devices are logged.
            AllProducts.Device[] devices = products.First()?.devices;
            if (devices == null)
            {
                return;
            }
            foreach (AllProducts.Device device in devices)
            {
                string message = "";
                message = string.Format("\nDevice name: {0} \n formFactor {1}, \n connectionState {2}, \n updateState {3}, ", device.name, device.formFactor, device.connectionState, device.updateState);
                // Each device must carry an information array, because this loop does not check it
                // for null.
                foreach (AllProducts.Information information in device.information)
                {
                    message += string.Format("\n type {0}, \n pid {1}, \n firmwareVersion {2}", information.type, information.pid, information.firmwareVersion);
                }

                Crestron.Net.Utils.DbgTrace.TraceAlways("Garlanix: {0}", message);

            }
        }

        public static bool VideoSettingsResponse(ref GarlanixSyncMessage responseMessage)
        {
            string host = responseMessage.Response.VideoSettingsResponse.ToString();
            DbgTrace.TraceAlways("Garlanix: Received VideoSettingsResponse. Host = {0}", host.ToString());
            // Detects errors only by this exact substring, spacing included, found after the first
            // character; any other layout returns true.
            if (host.IndexOf("\"errors\": [ { \"errorCode\"") > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only logs the firmware response; nothing is parsed or returned.
        /// </summary>
        public static void FirmwareResponse(ref GarlanixSyncMessage responseMessage)
        {
            string host = responseMessage.Response.FirmwareResponse.ToString();
            DbgTrace.TraceAlways("Garlanix: Received FirmwareResponse. Host = {0}", host.ToString());
        }
    }
}
