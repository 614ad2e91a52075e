/*
 * Holds fixed UDP values: port numbers, byte lengths of CIP message parts, and a send retry count.
 */
using System;

namespace Crestron.Net.Socket
{
    public enum UdpPort
    {
        Default = 41794,
        VMKExternal = 42872,
        VMKInternal = 49500
    }


    public static class UdpCipSize
    {
        public const uint Header = 6;
        public const uint HostName = 256;
        public const uint Flag = 2;
        public const uint IpId = 2;
        public const uint Version = 128;
        /// <summary>
        /// Each message size equals Header plus its data size, e.g. 6 + 260 = 266; query data 260
        /// equals HostName + Flag + IpId.
        /// </summary>
        public const uint AutoDiscoveryQuery = 266;
        public const uint AutoDiscoveryQueryData = 260;
        public const uint AutoDiscoveryQueryResponse = 394;

        /// <summary>
        /// 388 equals query data 260 plus Version 128.
        /// </summary>
        public const uint AutoDiscoveryQueryResponseData = 388;
        public const uint IpAddress = 4;
        public const uint HostNameQuery = 262;
        public const uint HostNameQueryData = HostName;
        public const uint HostNameQueryResponse = 266;
        /// <summary>
        /// 260 equals HostName 256 plus IpAddress 4.
        /// </summary>
        public const uint HostNameQueryResponseData = 260;

        public const uint MasterOperation = 12;
        public const uint MasterOperationData = 6;
    }

    public static class UdpDef
    {
        public const int SendRetrial = 3;
    }
}
