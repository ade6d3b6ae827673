using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AAMCSLibrary
{
    /// <summary>
    /// INI file: [section] lines and key=value lines below them. Section and key names ignore
    /// case, as Windows INI files do. ini["Section"]["Key"] reads "" for a missing key, and setting
    /// it adds the section and key.
    /// </summary>
    public class IniFile
    {
        private readonly Dictionary<string, IniSection> m_dicSection = new Dictionary<string, IniSection>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> m_listOrder = new List<string>();

        public IniSection this[string sSection]
        {
            get
            {
                IniSection section;
                if (!m_dicSection.TryGetValue(sSection, out section))
                {
                    section = new IniSection();
                    m_dicSection[sSection] = section;
                    m_listOrder.Add(sSection);
                }
                return section;
            }
        }

        /// <summary>
        /// Reads the file; bAppend keeps what was already loaded, otherwise it is cleared first. A
        /// missing file loads nothing.
        /// </summary>
        public void Load(string sPath, bool bAppend)
        {
            if (!bAppend)
            {
                m_dicSection.Clear();
                m_listOrder.Clear();
            }
            if (!File.Exists(sPath))
                return;

            IniSection section = null;
            foreach (string sRaw in File.ReadAllLines(sPath, Encoding.UTF8))
            {
                string sLine = sRaw.Trim();
                if (sLine.StartsWith("[") && sLine.EndsWith("]"))
                {
                    section = this[sLine.Substring(1, sLine.Length - 2).Trim()];
                    continue;
                }

                int nPos = sLine.IndexOf('=');
                if (section != null && nPos > 0 && !sLine.StartsWith(";"))
                {
                    section[sLine.Substring(0, nPos).Trim()] = sLine.Substring(nPos + 1).Trim();
                }
            }
        }

        public void Save(string sPath, FileMode mode)
        {
            using (StreamWriter sw = new StreamWriter(new FileStream(sPath, mode, FileAccess.Write), new UTF8Encoding(false)))
            {
                foreach (string sSection in m_listOrder)
                {
                    sw.WriteLine("[" + sSection + "]");
                    foreach (KeyValuePair<string, string> pair in m_dicSection[sSection].Items)
                    {
                        sw.WriteLine(pair.Key + "=" + pair.Value);
                    }
                    sw.WriteLine();
                }
            }
        }
    }

    public class IniSection
    {
        private readonly Dictionary<string, string> m_dicValue = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> m_listOrder = new List<string>();

        public string this[string sKey]
        {
            get
            {
                string sValue;
                return m_dicValue.TryGetValue(sKey, out sValue) ? sValue : "";
            }
            set
            {
                if (!m_dicValue.ContainsKey(sKey))
                    m_listOrder.Add(sKey);
                m_dicValue[sKey] = value;
            }
        }

        internal IEnumerable<KeyValuePair<string, string>> Items
        {
            get
            {
                foreach (string sKey in m_listOrder)
                    yield return new KeyValuePair<string, string>(sKey, m_dicValue[sKey]);
            }
        }
    }
}
