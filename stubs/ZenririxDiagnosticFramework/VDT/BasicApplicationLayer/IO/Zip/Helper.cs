// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: recognises zip files).
using System.IO;

namespace VDT.BasicApplicationLayer.IO.Zip
{
    /// <summary>
    /// Zip helpers.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Whether the file is a zip archive (starts with the local file header "PK\x03\x04",
        /// or is an empty archive "PK\x05\x06").
        /// </summary>
        public static bool IsZipFormat(string strFilename)
        {
            try
            {
                if (string.IsNullOrEmpty(strFilename) || !File.Exists(strFilename))
                {
                    return false;
                }
                byte[] header = new byte[4];
                using (FileStream stream = File.OpenRead(strFilename))
                {
                    if (stream.Read(header, 0, 4) != 4)
                    {
                        return false;
                    }
                }
                return header[0] == 0x50 && header[1] == 0x4B && ((header[2] == 0x03 && header[3] == 0x04) || (header[2] == 0x05 && header[3] == 0x06));
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
