/*
 * A setting path paired with a flag saying whether it is enforced.
 */
using Crestron.Component.Models;

namespace Crestron.Utilities.Models.EnforcableSettings
{
	public class EnforceableSetting
    {
        public string Path { get; set; }

        public bool Enforced { get; set; }
    }
}
