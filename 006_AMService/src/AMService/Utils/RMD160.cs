/*
 * Computes a file's RIPEMD-160 digest as uppercase hexadecimal text, and returns an empty string
 * if creating the hasher, opening the file or hashing throws.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace AMService.Utils
{
    public static class RMD160
    {
        /// <summary>
        /// RIPEMD160生成 文件Hash值
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string GetFileHash(string filename)
        {

            string GetHash = string.Empty;
            try
            {
                using (RIPEMD160 ripemd160 = RIPEMD160.Create())
                {
                    using (FileStream fileStream = File.OpenRead(filename))
                    {
                        byte[] GetHashByte = ripemd160.ComputeHash(fileStream);
                        // Once the dashes BitConverter inserts are removed, the 20-byte digest
                        // becomes 40 hex characters.
                        GetHash = BitConverter.ToString(GetHashByte).Replace("-", "").ToUpper().Trim();
                    }
                }
            }
            catch (Exception e)
            {
                // The empty string is the only failure signal, because no exception leaves this
                // method.
                GetHash = string.Empty;
            }
            return GetHash;
        }
    }
}
