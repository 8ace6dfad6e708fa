// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: reads .afc flash containers in the stand-in's own plain format).
using System;
using System.IO;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.BasicApplicationLayer.Settings;

namespace VDT.DiagnosticLayer.AFCfile
{
    /// <summary>
    /// Opens flash containers (see AFCfileContainer for the format).
    /// </summary>
    public class AFCfileManager
    {
        /// <summary>
        /// Reads a flash container and writes the files it holds to
        /// "&lt;temp folder of the settings&gt;\AFC\&lt;container name&gt;". Null when the file is missing or
        /// is not a flash container.
        /// </summary>
        public AFCfileContainer ExtractAFCFile(string strFilename)
        {
            AFCfileContainer objContainer = DiagnosticDataFiles.Load<AFCfileContainer>(strFilename);
            if (objContainer == null)
            {
                return null;
            }
            try
            {
                string strFolder = Path.Combine(Settings.Instance.AllSettings.PathsAndFilesSets.PathTemp, "AFC", Path.GetFileNameWithoutExtension(strFilename));
                Directory.CreateDirectory(strFolder);
                objContainer.DataSetFullFileName = Extract(strFolder, objContainer.DataSetFileName, objContainer.DataSetContent);
                objContainer.SoftwareFullFileName = Extract(strFolder, objContainer.SoftwareFileName, objContainer.SoftwareContent);
                objContainer.LoaderFullFileName = Extract(strFolder, objContainer.LoaderFileName, objContainer.LoaderContent);
                objContainer.E200DataSetCodFullFileName = Extract(strFolder, objContainer.E200DataSetCodFileName, objContainer.E200DataSetCodContent);
                if (objContainer.UserMailAdr == null)
                {
                    objContainer.UserMailAdr = "";
                }
                return objContainer;
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
                return null;
            }
        }

        /// <summary>
        /// Writes one part; its full name, or "" when the container does not hold it.
        /// </summary>
        private static string Extract(string strFolder, string strName, byte[] arrContent)
        {
            if (string.IsNullOrWhiteSpace(strName) || arrContent == null)
            {
                return "";
            }
            string strFullName = Path.Combine(strFolder, Path.GetFileName(strName.Trim()));
            File.WriteAllBytes(strFullName, arrContent);
            return strFullName;
        }
    }
}
