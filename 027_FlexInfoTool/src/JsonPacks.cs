/*
 * Maps string keys to string values, each key appearing at most once.
 */
using System.Collections.Generic;

namespace FlexInfoTool
{
    public class JsonPacks
    {
        public Dictionary<string, string> Packs { get; set; }
    }
}
