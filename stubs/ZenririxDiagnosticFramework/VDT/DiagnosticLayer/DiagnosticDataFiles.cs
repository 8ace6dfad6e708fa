// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: where the diagnostic data files lie, and reading and writing them as plain XML).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using VDT.BasicApplicationLayer.IO.Logging;

namespace VDT.DiagnosticLayer
{
    /// <summary>
    /// The description files that come with the program (event descriptions, event tables, reset
    /// function definitions, runtime field definitions) lie below "Resources" in the program's
    /// folder, one folder per kind. The stand-in keeps them in its own plain formats (XML written by
    /// XmlSerializer, or INI text); a missing or unreadable file counts as not available.
    /// </summary>
    internal static class DiagnosticDataFiles
    {
        /// <summary>
        /// The folder of one kind of description files, e.g. "Resources\EventTab" in the program's folder.
        /// </summary>
        public static string GetFolder(string strKind)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", strKind);
        }

        /// <summary>
        /// The names (without extension) of the files with the extension in the folder, sorted; none when it is missing.
        /// </summary>
        public static List<string> ListNames(string strFolder, string strExtension)
        {
            List<string> lstNames = new List<string>();
            try
            {
                if (Directory.Exists(strFolder))
                {
                    foreach (string strFile in Directory.GetFiles(strFolder, "*" + strExtension))
                    {
                        lstNames.Add(Path.GetFileNameWithoutExtension(strFile));
                    }
                    lstNames.Sort(StringComparer.OrdinalIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
            return lstNames;
        }

        /// <summary>
        /// Reads an object that XmlSerializer wrote; null when the file is missing or is not one
        /// (logged unless bLogFailure is false).
        /// </summary>
        public static T Load<T>(string strFilename, bool bLogFailure = true) where T : class
        {
            if (string.IsNullOrEmpty(strFilename) || !File.Exists(strFilename))
            {
                return null;
            }
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (XmlReader reader = XmlReader.Create(strFilename))
                {
                    if (!serializer.CanDeserialize(reader))
                    {
                        return null;
                    }
                    return serializer.Deserialize(reader) as T;
                }
            }
            catch (Exception ex)
            {
                if (bLogFailure)
                {
                    new Logger().Log(ex);
                }
                return null;
            }
        }

        /// <summary>
        /// Writes an object as XML (Unicode), creating the folder unless bCreateFolder is false; false when that fails.
        /// </summary>
        public static bool Save<T>(T objData, string strFilename, bool bCreateFolder = true) where T : class
        {
            try
            {
                string strFolder = Path.GetDirectoryName(Path.GetFullPath(strFilename));
                if (bCreateFolder && !string.IsNullOrEmpty(strFolder))
                {
                    Directory.CreateDirectory(strFolder);
                }
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (StreamWriter writer = new StreamWriter(strFilename, false, Encoding.Unicode))
                {
                    serializer.Serialize(writer, objData);
                }
                return true;
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
                return false;
            }
        }
    }
}
