/*
 * Connected-device link holding a string reference and an optional dictionary flag.
 */
namespace Crestron.Utilities.Models.ObjectComponents.App
{
public class AVFConnectedDevices
    {
        public bool? IsDictionary { get; set; }
        public string Reference { get; set; }
    }
}
