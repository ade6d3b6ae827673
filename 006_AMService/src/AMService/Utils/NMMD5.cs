/*
 * Computes a file's MD5 digest as uppercase hexadecimal text, and returns an empty string when
 * opening or hashing the file throws.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace AMService.Utils
{
    public static class NMMD5
    {
        /// <summary>
        /// MD5生成 文件Hash值
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string GetFileHashMD5(string filename)
        {

            string GetHash = string.Empty;
            try
            {
                using (MD5 md5 = MD5.Create())
                {
                    using (FileStream fileStream = File.OpenRead(filename))
                    {
                        byte[] GetHashByte = md5.ComputeHash(fileStream);
                        // BitConverter gives pairs like "0A-1B", so removing the dashes leaves 32
                        // hex characters for the 16-byte digest.
                        GetHash = BitConverter.ToString(GetHashByte).Replace("-", "").ToUpper().Trim();
                    }
                }
            }
            catch (Exception e)
            {
                // Callers can only detect a failure by the empty result.
                GetHash = string.Empty;
            }
            return GetHash;
        }
    }
}
