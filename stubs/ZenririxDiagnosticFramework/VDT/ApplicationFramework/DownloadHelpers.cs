// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: reads data set names in the stand-in's own plain layout, finds data set files).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.RegularExpressions;
using VDT.BasicApplicationLayer.Settings;

namespace VDT.ApplicationFramework
{
    /// <summary>
    /// Reads the parts of a data set name and finds the data set files that fit an ECU.
    /// The maker's naming rules are unknown; the stand-in uses this plain layout of a data set name
    /// (the file name without ".hex"):
    /// <code>Hardware-Software-PartNo[V Version]</code>, e.g. "DW3-K12a-6041234567V03":
    /// hardware "DW3"; software "K12a", whose project is the software without its trailing
    /// lower-case build letters ("K12"); part number "6041234567", version 3. A part number that
    /// begins with "P" marks a prototype; its relevant part number is the part number without the
    /// "P". A part that a name does not hold is "n.a.". This fits the software name the download
    /// pages take from a data set name (the text before its last '-').
    /// </summary>
    public static class DownloadHelpers
    {
        private const string strNotAvailable = "n.a.";
        private const string strPrototypMark = "P";

        private static readonly Regex rxPartNoAndVersion = new Regex(@"^(?<part>.*?)(V(?<version>\d+))?$", RegexOptions.CultureInvariant);

        #region Name parts

        /// <summary>
        /// Hardware of a data set name (the text before the first '-').
        /// </summary>
        public static string GetHardware(string strDataSet)
        {
            string[] strParts = SplitName(strDataSet);
            return strParts == null ? strNotAvailable : strParts[0];
        }

        /// <summary>
        /// Project of a data set name: its software part without the trailing build letters.
        /// </summary>
        public static string GetRelevantProjectIdent(string strDataSet)
        {
            string[] strParts = SplitName(strDataSet);
            if (strParts == null)
            {
                return strNotAvailable;
            }
            string strProject = strParts[1].TrimEnd("abcdefghijklmnopqrstuvwxyz".ToCharArray());
            return strProject.Length == 0 ? strNotAvailable : strProject;
        }

        /// <summary>
        /// Part number of a data set name (its last part without the version).
        /// </summary>
        public static string GetPartNo(string strDataSet)
        {
            string[] strParts = SplitName(strDataSet);
            if (strParts == null)
            {
                return strNotAvailable;
            }
            string strPartNo = rxPartNoAndVersion.Match(strParts[strParts.Length - 1]).Groups["part"].Value;
            return strPartNo.Length == 0 ? strNotAvailable : strPartNo;
        }

        /// <summary>
        /// Relevant part number of a data set name: the part number without the prototype mark, so a
        /// prototype and its released data set share it.
        /// </summary>
        public static string GetRelevantPartNo(string strDataSet)
        {
            string strPartNo = GetPartNo(strDataSet);
            if (CheckPrototypDataSet(strPartNo))
            {
                return strPartNo.Substring(strPrototypMark.Length);
            }
            return strPartNo;
        }

        /// <summary>
        /// Version of a data set name (the digits after the trailing 'V' of its last part), 0 when it has none.
        /// </summary>
        public static int GetDatasetVersion(string strDataSet)
        {
            string[] strParts = SplitName(strDataSet);
            if (strParts == null)
            {
                return 0;
            }
            Group grpVersion = rxPartNoAndVersion.Match(strParts[strParts.Length - 1]).Groups["version"];
            int iVersion;
            if (grpVersion.Success && int.TryParse(grpVersion.Value, out iVersion))
            {
                return iVersion;
            }
            return 0;
        }

        /// <summary>
        /// True when a part number is a prototype's (it begins with "P" and has more after it).
        /// </summary>
        public static bool CheckPrototypDataSet(string strPartNo)
        {
            if (string.IsNullOrEmpty(strPartNo))
            {
                return false;
            }
            string strValue = strPartNo.Trim();
            return strValue.Length > strPrototypMark.Length && strValue.StartsWith(strPrototypMark, StringComparison.Ordinal);
        }

        /// <summary>
        /// True for a data set name of an old ECU that does not have the Hardware-Software-PartNo layout.
        /// </summary>
        public static bool isSpecialCase(string strDataSet)
        {
            string strName = GetName(strDataSet);
            return strName.Length > 0 && strName != strNotAvailable && SplitName(strDataSet) == null;
        }

        #endregion

        #region Data set files

        /// <summary>
        /// The data set files in the data set folder of the settings whose hardware, project and
        /// relevant part number are the given ones, sorted by name.
        /// </summary>
        public static ObservableCollection<DataSetGridclass> GetFittingDatasets(string strHardware, string strRelevantPartNo, string strProject)
        {
            ObservableCollection<DataSetGridclass> objResult = new ObservableCollection<DataSetGridclass>();
            if (!IsKnown(strHardware) || !IsKnown(strRelevantPartNo) || !IsKnown(strProject))
            {
                return objResult;
            }

            foreach (string strFile in GetDataSetFiles())
            {
                if (string.Equals(GetHardware(strFile), strHardware.Trim(), StringComparison.OrdinalIgnoreCase)
                    && string.Equals(GetRelevantProjectIdent(strFile), strProject.Trim(), StringComparison.OrdinalIgnoreCase)
                    && string.Equals(GetRelevantPartNo(strFile), strRelevantPartNo.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    objResult.Add(new DataSetGridclass() { Filename = strFile });
                }
            }
            return objResult;
        }

        /// <summary>
        /// For an old ECU's data set name (see isSpecialCase): the data set files whose names begin
        /// with that name, i.e. the data set itself and its later issues.
        /// </summary>
        public static ObservableCollection<DataSetGridclass> GetSpecialFittingDatasets(string strDataSet)
        {
            ObservableCollection<DataSetGridclass> objResult = new ObservableCollection<DataSetGridclass>();
            string strName = GetName(strDataSet);
            if (!IsKnown(strName))
            {
                return objResult;
            }

            foreach (string strFile in GetDataSetFiles())
            {
                if (GetName(strFile).StartsWith(strName, StringComparison.OrdinalIgnoreCase))
                {
                    objResult.Add(new DataSetGridclass() { Filename = strFile });
                }
            }
            return objResult;
        }

        /// <summary>
        /// True when one of the data sets has a higher version than iVersion.
        /// </summary>
        public static bool NewerVersionAvailable(ObservableCollection<DataSetGridclass> objDataSets, int iVersion)
        {
            if (objDataSets == null)
            {
                return false;
            }
            foreach (DataSetGridclass objDataSet in objDataSets)
            {
                if (objDataSet != null && GetDatasetVersion(objDataSet.Filename) > iVersion)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Software versions

        /// <summary>
        /// Compares two software names by their numbers, so that "E300.1-D9" comes before
        /// "E300.1-D10": runs of digits compare by value, other text without regard to case.
        /// </summary>
        public static int CompareSoftwareVersions(string strA, string strB)
        {
            if (ReferenceEquals(strA, strB))
            {
                return 0;
            }
            if (strA == null)
            {
                return -1;
            }
            if (strB == null)
            {
                return 1;
            }

            int iA = 0;
            int iB = 0;
            while (iA < strA.Length && iB < strB.Length)
            {
                string strRunA = NextRun(strA, ref iA);
                string strRunB = NextRun(strB, ref iB);
                int iResult;
                if (char.IsDigit(strRunA[0]) && char.IsDigit(strRunB[0]))
                {
                    string strNumberA = strRunA.TrimStart('0');
                    string strNumberB = strRunB.TrimStart('0');
                    iResult = strNumberA.Length.CompareTo(strNumberB.Length);
                    if (iResult == 0)
                    {
                        iResult = string.CompareOrdinal(strNumberA, strNumberB);
                    }
                }
                else
                {
                    iResult = string.Compare(strRunA, strRunB, StringComparison.OrdinalIgnoreCase);
                }
                if (iResult != 0)
                {
                    return iResult;
                }
            }
            return (strA.Length - iA).CompareTo(strB.Length - iB);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The next run of digits or of other characters, from iPos on.
        /// </summary>
        private static string NextRun(string strValue, ref int iPos)
        {
            int iStart = iPos;
            bool bDigit = char.IsDigit(strValue[iPos]);
            while (iPos < strValue.Length && char.IsDigit(strValue[iPos]) == bDigit)
            {
                iPos++;
            }
            return strValue.Substring(iStart, iPos - iStart);
        }

        /// <summary>
        /// The data set name of a name or a file path: without folder and without ".hex".
        /// </summary>
        private static string GetName(string strDataSet)
        {
            if (strDataSet == null)
            {
                return string.Empty;
            }
            string strName = strDataSet.Trim();
            int iSlash = strName.LastIndexOfAny(new char[] { '\\', '/' });
            if (iSlash >= 0)
            {
                strName = strName.Substring(iSlash + 1);
            }
            if (strName.EndsWith(".hex", StringComparison.OrdinalIgnoreCase))
            {
                strName = strName.Substring(0, strName.Length - 4);
            }
            return strName.Trim();
        }

        /// <summary>
        /// Hardware, software and part number of a data set name; null when it lacks one of them.
        /// </summary>
        private static string[] SplitName(string strDataSet)
        {
            string[] strParts = GetName(strDataSet).Split('-');
            if (strParts.Length < 3)
            {
                return null;
            }
            foreach (string strPart in strParts)
            {
                if (strPart.Trim().Length == 0)
                {
                    return null;
                }
            }
            string strSoftware = string.Join("-", strParts, 1, strParts.Length - 2);
            return new string[] { strParts[0].Trim(), strSoftware.Trim(), strParts[strParts.Length - 1].Trim() };
        }

        private static bool IsKnown(string strValue)
        {
            return !string.IsNullOrEmpty(strValue) && strValue.Trim().Length > 0 && strValue.Trim() != strNotAvailable;
        }

        /// <summary>
        /// The .hex files of the data set folder set in the settings, sorted by name.
        /// </summary>
        private static List<string> GetDataSetFiles()
        {
            List<string> strFiles = new List<string>();
            string strFolder = Settings.Instance.AllSettings.PathsAndFilesSets.PathDataSet;
            if (!string.IsNullOrEmpty(strFolder) && Directory.Exists(strFolder))
            {
                strFiles.AddRange(Directory.GetFiles(strFolder, "*.hex"));
                strFiles.Sort(StringComparer.OrdinalIgnoreCase);
            }
            return strFiles;
        }

        #endregion
    }
}
