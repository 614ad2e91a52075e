/*
 * Declares five access levels numbered 0 to 4, internal because no modifier is given.
 */
namespace Crestron.Utilities.Models.AccessLevel
{
    enum AccessLevel
    {
        Viewer,
        Tech,
        Administrator,
        Inherit,
        Hidden
    }
}
