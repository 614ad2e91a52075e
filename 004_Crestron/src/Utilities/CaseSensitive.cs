/*
 * Declares an attribute with no members, so it only marks code.
 */
using System;

namespace Crestron.Utilities
{
    public class CaseSensitive : System.Attribute
    {

    }
}
