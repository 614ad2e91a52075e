using System;

namespace Crestron.Utilities
{
    /// <summary>
    /// Generic attibute for passwords
    /// </summary>
    public class PasswordAttribute : Attribute { }
}
