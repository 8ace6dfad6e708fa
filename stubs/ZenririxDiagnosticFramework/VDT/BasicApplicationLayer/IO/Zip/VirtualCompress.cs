// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: unpacks zip archives into memory).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using VDT.BasicApplicationLayer.IO.Logging;

namespace VDT.BasicApplicationLayer.IO.Zip
{
    /// <summary>
    /// Unpacks the text files of a zip archive into memory.
    /// </summary>
    public static class VirtualCompress
    {
        /// <summary>
        /// Reads every file of the archive as text (the encoding is taken from a byte order mark,
        /// else UTF-8). Encrypted archives are not supported by this stand-in: the password is
        /// not used, and an archive that cannot be read gives null.
        /// </summary>
        public static List<VirtualTextFile> ZipToVirtual(string strPassword, string strZipFilename)
        {
            try
            {
                List<VirtualTextFile> lstFiles = new List<VirtualTextFile>();
                using (ZipArchive archive = ZipFile.OpenRead(strZipFilename))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // Folder entries have no name.
                        if (string.IsNullOrEmpty(entry.Name))
                        {
                            continue;
                        }
                        using (StreamReader reader = new StreamReader(entry.Open(), System.Text.Encoding.UTF8, true))
                        {
                            lstFiles.Add(new VirtualTextFile { Name = entry.FullName, Content = reader.ReadToEnd() });
                        }
                    }
                }
                return lstFiles;
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
                return null;
            }
        }
    }
}
