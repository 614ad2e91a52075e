/*
 * Attribute that pairs a status key with a user-facing string; the constructor sets both, and both
 * stay writable afterwards.
 */
using System;

namespace Crestron.Utilities.Connection
{
    public class ConnectionDataAttribute : Attribute
    {
        public ConnectionDataAttribute(string statusKey, string userFacingValue)
        {
            this.StatusKey = statusKey;
            this.UserFacingValue = userFacingValue;
        }

        public string StatusKey { get; set; }

        public string UserFacingValue { get; set; }
    }
}
