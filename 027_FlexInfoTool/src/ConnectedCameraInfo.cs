/*
 * Plain data holder for a connected camera's name, serial number, version and framing value.
 */
using System;

namespace FlexInfoTool
{
    public class ConnectedCameraInfo
    {
        public ConnectedCameraInfo(){}
        public string Name { get; set; }
        public string SerialNo { get; set; }
        public string Version { get; set; }
        public string GeniusFraming { get; set; }
    }
}
