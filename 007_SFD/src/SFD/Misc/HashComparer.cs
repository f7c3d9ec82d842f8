/*
 * Produces a SHA-1 digest of a string's UTF-8 bytes, encoded as Base64, and compares a string
 * against such a hash with an exact, case-sensitive match.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace SFD
{
    public static class HashComparer
    {
        private static HashAlgorithm m_sha1;

        public static bool CompareStringHash(string input, string hash)
        {
            string a = GetStringHash(input);
            return a.Equals(hash);
        }

        public static string GetStringHash(string input)
        {
            if (HashComparer.m_sha1 == null)
            {
                // The provider is created on first use and reused for all later calls.
                HashComparer.m_sha1 = new SHA1CryptoServiceProvider();
            }

            byte[] bytes = Encoding.UTF8.GetBytes(input);
            bytes = m_sha1.ComputeHash(bytes);
            return Convert.ToBase64String(bytes);
        }
    }
}
