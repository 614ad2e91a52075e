/*
 * A typed string value, stored per key in CcdConfig_2_1_2.UserAttributes.
 */
namespace Crestron.Component.Models
{
    public class CcdConfigUserAttributeObject
    {
        public string Type;
        public string Value;
    }
}
