// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: no licence file is ever accepted).
namespace VDT.BasicApplicationLayer.Security
{
    /// <summary>
    /// Reader of ALC licence files. The licence format and its key are not part of this
    /// stand-in, so no file can be read: ReadLicenceFile always returns null, which the settings
    /// page reports as an unreadable licence file.
    /// </summary>
    public static class SecurityFileManager
    {
        public static SecurityFileContent ReadLicenceFile(string strFilename)
        {
            return null;
        }
    }
}
