/*
 * Plain shapes for a command document: Root holds one Action, whose Operations list, untyped
 * Message and Version string carry the command.
 */
using System.Collections.Generic;

namespace Net.IOTHUB.Hydrogen.Devices
{
    public class Action
    {
        public List<Operation> Operations { get; set; }
        public object Message { get; set; }
        public string Version { get; set; }
    }

    public class Root
    {
        public Action Action { get; set; }
    }
}
