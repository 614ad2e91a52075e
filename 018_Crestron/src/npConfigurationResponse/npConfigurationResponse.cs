/*
 * JSON data classes for the host information carried by a configuration response;
 * ParseResponse.ConfigurationResponse deserializes into ConfigurationResponse and reads only
 * information.syncVersion.
 */
namespace npConfigurationResponse
{
    public class ConfigurationResponse
    {
        public Gethostinformationresponse getHostInformationResponse { get; set; }
    }

    public class Gethostinformationresponse
    {
        public Information information { get; set; }
    }

    /// <summary>
    /// A separate type from AllProducts.Information; ParseResponse refers to this namespace by full
    /// name, which keeps the two types apart.
    /// </summary>
    public class Information
    {
        public string hardwareModel { get; set; }
        public string operatingSystemName { get; set; }
        public string operatingSystemVersion { get; set; }
        public string processor { get; set; }
        public string memory { get; set; }
        public Display[] displays { get; set; }
        public string hostName { get; set; }
        public string roomName { get; set; }
        public string syncVersion { get; set; }
        public string syncProxyVersion { get; set; }
        public string syncMiddlewareVersion { get; set; }
        public string syncHandlerVersion { get; set; }
    }

    public class Display
    {
        public string resolution { get; set; }
    }

}
