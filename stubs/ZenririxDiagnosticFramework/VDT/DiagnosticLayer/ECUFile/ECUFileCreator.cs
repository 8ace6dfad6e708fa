// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: writes .ecu files in the stand-in's own plain format).
namespace VDT.DiagnosticLayer.ECUFile
{
    /// <summary>
    /// Writes and reads .ecu files: the ECUFileContainer as XML in Unicode.
    /// </summary>
    public static class ECUFileCreator
    {
        /// <summary>
        /// Password of compressed .ecu files. The stand-in writes no compressed files, so there is none.
        /// </summary>
        public static readonly string ECUFilePasswort = string.Empty;

        /// <summary>
        /// Writes the container to the file (replacing it). The stand-in always writes plain XML;
        /// bCompress is not applied. False when the file could not be written (also when its folder is missing).
        /// </summary>
        public static bool WriteECUfile(ECUFileContainer objContainer, string strFilename, bool bCompress)
        {
            return objContainer != null && !string.IsNullOrEmpty(strFilename) && DiagnosticDataFiles.Save(objContainer, strFilename, false);
        }

        /// <summary>
        /// Reads a container written by WriteECUfile; null when the file is missing or is not one.
        /// A file that is no XML is not logged: the caller tries the older plain INI layout.
        /// </summary>
        internal static ECUFileContainer ReadECUfile(string strFilename)
        {
            return DiagnosticDataFiles.Load<ECUFileContainer>(strFilename, false);
        }
    }
}
