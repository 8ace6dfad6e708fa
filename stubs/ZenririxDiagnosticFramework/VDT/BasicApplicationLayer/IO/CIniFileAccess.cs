// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: reads and writes INI text).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace VDT.BasicApplicationLayer.IO
{
    /// <summary>
    /// INI text held in memory ("[Section]" lines followed by "Key=Value" lines; lines starting
    /// with ';' are comments). Section and key names are matched ignoring case; the order of
    /// sections and keys is kept.
    /// </summary>
    public class CIniFileAccess
    {
        private class Section
        {
            public string Name;
            public List<IniItem> Items = new List<IniItem>();
            public List<string> Comments = new List<string>();
        }

        private readonly List<Section> lstSections = new List<Section>();

        /// <summary>
        /// With bIsFilename the source is the name of an INI file, read when it exists (an empty
        /// name gives an empty INI); else the source is the INI text itself.
        /// </summary>
        public CIniFileAccess(string strSource, bool bIsFilename)
        {
            string strContent = "";
            if (bIsFilename)
            {
                if (!string.IsNullOrEmpty(strSource) && File.Exists(strSource))
                {
                    strContent = File.ReadAllText(strSource);
                }
            }
            else
            {
                strContent = strSource ?? "";
            }
            Parse(strContent);
        }

        /// <summary>
        /// Whether the section exists.
        /// </summary>
        public bool CheckSection(string strSection)
        {
            return FindSection(strSection) != null;
        }

        /// <summary>
        /// Value of a key, or strDefault when the section or key is missing.
        /// </summary>
        public string GetValue(string strSection, string strKey, string strDefault)
        {
            Section section = FindSection(strSection);
            if (section != null)
            {
                IniItem item = FindItem(section, strKey);
                if (item != null)
                {
                    return item.Value;
                }
            }
            return strDefault;
        }

        /// <summary>
        /// Value of a key with every text of lstRemove taken out (e.g. brackets and quotes), or
        /// strDefault when the section or key is missing.
        /// </summary>
        public string GetValue(string strSection, string strKey, string strDefault, List<string> lstRemove)
        {
            string strValue = GetValue(strSection, strKey, null);
            if (strValue == null)
            {
                return strDefault;
            }
            if (lstRemove != null)
            {
                foreach (string strRemove in lstRemove)
                {
                    if (!string.IsNullOrEmpty(strRemove))
                    {
                        strValue = strValue.Replace(strRemove, "");
                    }
                }
            }
            return strValue;
        }

        /// <summary>
        /// Sets a key's value; a missing section or key is added at the end.
        /// </summary>
        public void SetValue(string strSection, string strKey, string strValue)
        {
            Section section = FindSection(strSection);
            if (section == null)
            {
                section = new Section { Name = strSection };
                lstSections.Add(section);
            }
            IniItem item = FindItem(section, strKey);
            if (item == null)
            {
                section.Items.Add(new IniItem(strKey, strValue ?? ""));
            }
            else
            {
                item.Value = strValue ?? "";
            }
        }

        /// <summary>
        /// All key/value pairs of a section, in file order (empty when the section is missing).
        /// </summary>
        public List<IniItem> GetAllValues(string strSection)
        {
            List<IniItem> lstItems = new List<IniItem>();
            Section section = FindSection(strSection);
            if (section != null)
            {
                foreach (IniItem item in section.Items)
                {
                    lstItems.Add(new IniItem(item.Key, item.Value));
                }
            }
            return lstItems;
        }

        /// <summary>
        /// Removes a section with all its keys.
        /// </summary>
        public void DeleteSection(string strSection)
        {
            lstSections.RemoveAll(s => string.Equals(s.Name, strSection, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The INI text.
        /// </summary>
        public string GetContent()
        {
            StringBuilder sb = new StringBuilder();
            foreach (Section section in lstSections)
            {
                foreach (string strComment in section.Comments)
                {
                    sb.Append(strComment).Append("\r\n");
                }
                if (section.Name != null)
                {
                    sb.Append('[').Append(section.Name).Append("]\r\n");
                }
                foreach (IniItem item in section.Items)
                {
                    sb.Append(item.Key).Append('=').Append(item.Value).Append("\r\n");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes the INI text to a file (replacing it).
        /// </summary>
        public void SaveCopy(string strFilename)
        {
            File.WriteAllText(strFilename, GetContent(), Encoding.Default);
        }

        private void Parse(string strContent)
        {
            // Lines before the first section header belong to a nameless section.
            Section current = new Section { Name = null };
            lstSections.Add(current);
            List<string> lstPendingComments = new List<string>();

            string[] lines = strContent.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            foreach (string strRawLine in lines)
            {
                string strLine = strRawLine.Trim();
                if (strLine.Length == 0)
                {
                    continue;
                }
                if (strLine.StartsWith(";") || strLine.StartsWith("#"))
                {
                    lstPendingComments.Add(strLine);
                    continue;
                }
                if (strLine.StartsWith("[") && strLine.EndsWith("]"))
                {
                    current = new Section { Name = strLine.Substring(1, strLine.Length - 2).Trim() };
                    current.Comments.AddRange(lstPendingComments);
                    lstPendingComments.Clear();
                    lstSections.Add(current);
                    continue;
                }
                int iPos = strLine.IndexOf('=');
                string strKey = iPos >= 0 ? strLine.Substring(0, iPos).Trim() : strLine;
                string strValue = iPos >= 0 ? strLine.Substring(iPos + 1).Trim() : "";
                IniItem item = FindItem(current, strKey);
                if (item == null)
                {
                    current.Items.Add(new IniItem(strKey, strValue));
                }
                else
                {
                    item.Value = strValue;
                }
            }
            if (lstPendingComments.Count > 0)
            {
                // Trailing comments stay at the end.
                Section tail = new Section { Name = null };
                tail.Comments.AddRange(lstPendingComments);
                lstSections.Add(tail);
            }
        }

        private Section FindSection(string strSection)
        {
            foreach (Section section in lstSections)
            {
                if (section.Name != null && string.Equals(section.Name, strSection, StringComparison.OrdinalIgnoreCase))
                {
                    return section;
                }
            }
            return null;
        }

        private static IniItem FindItem(Section section, string strKey)
        {
            foreach (IniItem item in section.Items)
            {
                if (string.Equals(item.Key, strKey, StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
            }
            return null;
        }
    }
}
