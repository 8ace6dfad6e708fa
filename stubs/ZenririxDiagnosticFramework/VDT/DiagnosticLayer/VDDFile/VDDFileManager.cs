// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: reads the stand-in's own XML format of data-set description files).
using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.DiagnosticLayer.Defines;

namespace VDT.DiagnosticLayer.VDDFile
{
    /// <summary>
    /// Finds and reads the data-set description (VDD) file of an ECU software. The maker's VDD
    /// format is unknown; the stand-in reads its own XML files "*.vdd" from the data-set folder
    /// (Settings: PathsAndFilesSets.PathDataSet):
    /// <code>
    /// &lt;VDDFile Software="E300.1-D5.7.3"&gt;
    ///   &lt;Variable Name="FLEXI_ABS" Type="clr08" StartAddress="0x00401234" ArraySize="1" /&gt;
    /// &lt;/VDDFile&gt;
    /// </code>
    /// Type is a <see cref="CVariables"/> name; StartAddress is decimal or hex with "0x".
    /// </summary>
    public class VDDFileManager
    {
        /// <summary>
        /// The VDD data of the software (its identification text, matched against the Software
        /// attribute ignoring case and surrounding blanks). With bSearchSubfolders the data-set
        /// folder's subfolders are searched too. Never null: DataIsOK is false when no file
        /// matches or the matching file is not valid.
        /// </summary>
        public VDDFileData GetVDDData(string strSoftware, bool bSearchSubfolders)
        {
            VDDFileData objData = new VDDFileData();
            try
            {
                string strFolder = VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.PathsAndFilesSets.PathDataSet;
                if (string.IsNullOrWhiteSpace(strSoftware) || string.IsNullOrEmpty(strFolder) || !Directory.Exists(strFolder))
                {
                    return objData;
                }
                SearchOption option = bSearchSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                foreach (string strFile in Directory.GetFiles(strFolder, "*.vdd", option))
                {
                    XDocument doc;
                    try
                    {
                        doc = XDocument.Load(strFile);
                    }
                    catch (Exception)
                    {
                        // not an XML file of this stand-in: not the one looked for
                        continue;
                    }
                    XElement root = doc.Root;
                    if (root == null || root.Name.LocalName != "VDDFile")
                    {
                        continue;
                    }
                    string strFileSoftware = (string)root.Attribute("Software");
                    if (strFileSoftware != null && string.Equals(strFileSoftware.Trim(), strSoftware.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        return ReadEntries(root);
                    }
                }
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
            return objData;
        }

        private static VDDFileData ReadEntries(XElement root)
        {
            VDDFileData objData = new VDDFileData();
            foreach (XElement variable in root.Elements("Variable"))
            {
                CVariables enTyp;
                int iAddress;
                int iArraySize;
                string strName = (string)variable.Attribute("Name");
                if (string.IsNullOrEmpty(strName)
                    || !Enum.TryParse((string)variable.Attribute("Type") ?? "", false, out enTyp)
                    || !Enum.IsDefined(typeof(CVariables), enTyp)
                    || !TryParseNumber((string)variable.Attribute("StartAddress"), out iAddress)
                    || !TryParseNumber((string)variable.Attribute("ArraySize") ?? "1", out iArraySize))
                {
                    objData.VDDDataList.Clear();
                    objData.DataIsOK = false;
                    return objData;
                }
                objData.VDDDataList.Add(new VDDFileEntrie
                {
                    VariableName = strName,
                    VariablenTyp = enTyp,
                    VariableStartAdr = iAddress,
                    ArraySize = iArraySize
                });
            }
            objData.DataIsOK = true;
            return objData;
        }

        private static bool TryParseNumber(string strValue, out int iValue)
        {
            iValue = 0;
            if (string.IsNullOrWhiteSpace(strValue))
            {
                return false;
            }
            strValue = strValue.Trim();
            if (strValue.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return int.TryParse(strValue.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out iValue);
            }
            return int.TryParse(strValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue);
        }
    }
}
