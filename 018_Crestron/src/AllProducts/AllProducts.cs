/*
 * JSON data classes that Newtonsoft.Json fills from the product response text;
 * ParseResponse.ProductResponse reads them as ProductsObject, then getAllProductsResponse, then
 * the products array. Each Product carries its own devices, and each Device carries an array of
 * Information entries. ParseResponse logs only some of these fields: name, formFactor,
 * connectionState and updateState for each device, and type, pid and firmwareVersion for each
 * information entry.
 */
namespace AllProducts
{

    public class ProductsObject
    {
        public Getallproductsresponse getAllProductsResponse { get; set; }
    }
    public class Getallproductsresponse
    {
        public Product[] products { get; set; }
    }

    public class Product
    {
        public string uuid { get; set; }
        public string model { get; set; }
        public string name { get; set; }
        public string firmwarePackageVersion { get; set; }
        public Device[] devices { get; set; }
        public string serialNumber { get; set; }
        public string connectionState { get; set; }
        public string updateState { get; set; }
        public Scheduledupdate scheduledUpdate { get; set; }
        public Rightsightconfiguration rightSightConfiguration { get; set; }
    }

    /// <summary>
    /// Has no members, so with default Newtonsoft settings anything under the scheduledUpdate key
    /// is dropped and only an empty object, or null, is kept.
    /// </summary>
    public class Scheduledupdate
    {
    }

    public class Rightsightconfiguration
    {
        public bool enabled { get; set; }
        public string status { get; set; }
        public string lastModified { get; set; }
    }

    public class Device
    {
        public string uuid { get; set; }
        public string name { get; set; }
        public string formFactor { get; set; }
        public bool isConnectedToHost { get; set; }
        public Properties properties { get; set; }
        public Information[] information { get; set; }
        public string updateState { get; set; }
        public string connectionState { get; set; }
    }

    public class Properties
    {
        public string _2 { get; set; }
        public string _1 { get; set; }
    }

    public class Information
    {
        public string type { get; set; }
        /// <summary>
        /// Declared as int, unlike the other fields, so the JSON value must convert to a number or
        /// deserialization of the whole response fails.
        /// </summary>
        public int pid { get; set; }
        public string firmwareVersion { get; set; }
    }

}
