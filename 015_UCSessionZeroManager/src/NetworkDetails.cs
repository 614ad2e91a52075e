using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;

namespace UCSessionZeroManager
{
    /// <summary>
    /// Logs every network adapter with its state and addresses.
    /// </summary>
    public class NetworkDetails
    {
        public void PrintNetworkDetails()
        {
            try
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "NetworkDetails", "###### Network Details ######");
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    IPInterfaceProperties ip = nic.GetIPProperties();
                    TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "NetworkDetails",
                        "Name=" + nic.Name + " Description=" + nic.Description + " Type=" + nic.NetworkInterfaceType +
                        " Status=" + nic.OperationalStatus + " MAC=" + nic.GetPhysicalAddress() +
                        " IP=" + string.Join(",", ip.UnicastAddresses.Select(a => a.Address.ToString())) +
                        " Gateway=" + string.Join(",", ip.GatewayAddresses.Select(a => a.Address.ToString())) +
                        " DNS=" + string.Join(",", ip.DnsAddresses.Select(a => a.ToString())));
                }
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "NetworkDetails", "###### End of Network Details ######");
            }
            catch (Exception ex)
            {
                TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "NetworkDetails", "Exception ex=" + ex.Message);
            }
        }
    }
}
