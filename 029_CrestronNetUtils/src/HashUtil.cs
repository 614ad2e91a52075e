/*
 * Returns the SHA-256 digest of the text's UTF-8 bytes as Base64; the 32-byte digest always
 * encodes to 44 characters.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Crestron.Net.Utils
{
    public class HashUtil
    {
        public static string GetHashSha256(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            var hashstring = new SHA256Managed();
            return Convert.ToBase64String(hashstring.ComputeHash(bytes));
        }
    }
}
