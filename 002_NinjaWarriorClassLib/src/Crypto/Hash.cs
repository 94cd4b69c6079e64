using System;
using System.Security.Cryptography;
using System.Text;

namespace Crypto
{
    public static class Hash
    {
        // Lower-case hex of the SHA-256 of the UTF-8 text.
        public static string Encrypt(string toHash)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(toHash))).ToLowerInvariant();
        }
    }
}
