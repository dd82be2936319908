using System;
using System.Security.Cryptography;
using System.Text;

namespace Seldanor.View.Domain.Utilities
{
    public static class Md5Utilities
    {
        /// <summary>
        /// Creates and disposes its own MD5 instance for a single call.
        /// </summary>
        public static string ComputeMd5(string data)
        {
            using(MD5 md5Hash = MD5.Create())
            {
                return GetMd5Hash(md5Hash, data);
            }
        }

        public static string GetMd5Hash(MD5 md5Hash, string input)
        {
            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            foreach(byte b in data)
            {
                // Each of the 16 hash bytes becomes two lowercase hex digits, giving 32
                // characters.
                sBuilder.Append(b.ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        /// <summary>
        /// The comparison ignores case, so an uppercase hex hash also matches.
        /// </summary>
        public static bool VerifyMd5Hash(MD5 md5Hash, string input, string hash)
        {
            // Hash the input.
            string hashOfInput = GetMd5Hash(md5Hash, input);

            // Create a StringComparer an compare the hashes.
            return StringComparer.OrdinalIgnoreCase.Compare(hashOfInput, hash) == 0;
        }
    }
}
