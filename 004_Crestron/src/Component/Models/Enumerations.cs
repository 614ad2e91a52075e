/*
 * Defines two values, Release as 0 and Development as 1.
 */
using Crestron.Utilities;

namespace Crestron.Component.Models
{
    public enum Enumerations
    {
        Release, Development
    }

}
