using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Fingerprint
{
    /// <summary>
    /// Plain stand-in for the fingerprint reader device and its driver, with only the calls
    /// AAMAgent's FingerprintVM makes. A reader is always there; enrolling a finger always
    /// succeeds and is remembered per user in a file in the temporary folder, so that a later
    /// run can delete it.
    /// </summary>
    public static class FingerprintReader
    {
        private static readonly string m_sStore = Path.Combine(Path.GetTempPath(), "fingerprint-standin.txt");

        public static bool IsReaderPresent()
        {
            return true;
        }

        public static bool Enroll(string sUserID)
        {
            List<string> users = Load();
            if (!users.Contains(sUserID))
                users.Add(sUserID);
            File.WriteAllLines(m_sStore, users);
            return true;
        }

        /// <summary>
        /// False when the user has no enrolled finger.
        /// </summary>
        public static bool Delete(string sUserID)
        {
            List<string> users = Load();
            if (!users.Remove(sUserID))
                return false;
            File.WriteAllLines(m_sStore, users);
            return true;
        }

        private static List<string> Load()
        {
            return File.Exists(m_sStore) ? File.ReadAllLines(m_sStore).Where(s => s != "").ToList() : new List<string>();
        }
    }
}
