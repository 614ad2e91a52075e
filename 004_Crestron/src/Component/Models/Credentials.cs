/*
 * Declares two enums, ProxyType and PresetType, each defaulting to its first member.
 */
namespace Crestron.Component.Models
{
    public enum ProxyType
    {
        None,
        SameCredentials,
        OtherCredentials
    }

    public enum PresetType
    {
        Number,
        Email,
        Url
    }
}
