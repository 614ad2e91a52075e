/*
 * Holds a list of display strings; a null list serializes as null.
 */
using System.Collections.Generic;

namespace FlexInfoTool
{
    public class JsonDisplays
    {
        public List<string> Displays { get; set; }
    }
}
