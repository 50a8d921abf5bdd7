/*
 * Hashes a string's UTF-8 bytes with SHA-512 and returns the digest as Base64; the + "" makes a
 * null input hash the same as empty text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Views
{
    internal class HashHelper
    {
        public static string ComputeSha512Base64(string text)
        {
            byte[] hash;
            using (var sha = new SHA512Managed())
            {
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text + ""));
                sha.Clear();
            }
            return Convert.ToBase64String(hash);
        }
    }
}
