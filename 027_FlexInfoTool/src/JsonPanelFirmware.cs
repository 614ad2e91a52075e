/*
 * Holds firmware entries as an ordered list of strings, duplicates allowed.
 */
using System.Collections.Generic;

namespace FlexInfoTool
{
    public class JsonPanelFirmware
    {
       public List<string> PanelFirmware { get; set; }
    }
}
