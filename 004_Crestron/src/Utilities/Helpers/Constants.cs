/*
 * Collection names are read from configuration through ConvertDataModelDIResolver.Config when this
 * class is first used, so Config must be set before then.
 */
using Microsoft.AspNet.SignalR.Client;
using Microsoft.Azure.Devices;
using Microsoft.Azure.Documents;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using System.Net.Http;

namespace Crestron.Utilities.Helpers
{
    public static class Constants
    {
        public static readonly string ComponentsCollection = ConvertDataModelDIResolver.Config["DocumentDBCollectionComponents"];
        
        public static readonly string DeviceModelTypesCollection = ConvertDataModelDIResolver.Config["DocumentDBCollectionDeviceModelTypes"];
    }
}
