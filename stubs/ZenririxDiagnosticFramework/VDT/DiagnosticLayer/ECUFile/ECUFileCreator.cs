// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: writes .ecu files in the stand-in's own plain format).
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using VDT.BasicApplicationLayer.IO.Logging;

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
        /// bCompress is not applied. False when the file could not be written.
        /// </summary>
        public static bool WriteECUfile(ECUFileContainer objContainer, string strFilename, bool bCompress)
        {
            if (objContainer == null || string.IsNullOrEmpty(strFilename))
            {
                return false;
            }
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ECUFileContainer));
                using (StreamWriter writer = new StreamWriter(strFilename, false, Encoding.Unicode))
                {
                    serializer.Serialize(writer, objContainer);
                }
                return true;
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
                return false;
            }
        }

        /// <summary>
        /// Reads a container written by WriteECUfile; null when the file is missing or is not one.
        /// </summary>
        internal static ECUFileContainer ReadECUfile(string strFilename)
        {
            if (string.IsNullOrEmpty(strFilename) || !File.Exists(strFilename))
            {
                return null;
            }
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ECUFileContainer));
                using (XmlReader reader = XmlReader.Create(strFilename))
                {
                    if (!serializer.CanDeserialize(reader))
                    {
                        return null;
                    }
                    return serializer.Deserialize(reader) as ECUFileContainer;
                }
            }
            catch (Exception)
            {
                // Not XML: the caller tries the older plain INI layout.
                return null;
            }
        }
    }
}
