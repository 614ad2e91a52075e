using System.Collections.Generic;
using System.Linq;

namespace Crestron.Utilities
{
    /// <summary>
    /// Decrypts the [Password] properties of every document read from the database.
    /// </summary>
    public static class DecryptExtensions
    {
        public static IEnumerable<T> Decrypt<T>(this IEnumerable<T> documents)
        {
            return documents.Select(EncryptPassword.Helpers.Decrypt.DecryptProperties);
        }
    }
}
