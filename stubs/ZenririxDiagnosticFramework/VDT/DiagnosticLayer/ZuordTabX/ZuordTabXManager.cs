// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: the E200 assignment table, kept as XML in the stand-in's own plain format).
using System;
using System.Collections.Generic;
using System.IO;
using VDT.BasicApplicationLayer.Settings;

namespace VDT.DiagnosticLayer.ZuordTabX
{
    /// <summary>
    /// Reads and extends the E200 assignment table. It is kept as "ZuordTabX.xml" (a list of
    /// ObservableZuordEntrie written by XmlSerializer) in the E200 .cod file folder of the settings,
    /// beside the data set files it names. A missing table is an empty one.
    /// </summary>
    public class ZuordTabXManager
    {
        private const string strTableFilename = "ZuordTabX.xml";

        /// <summary>
        /// The table; with bOnlyHalbzeug only the rows of that semi-finished part number (trimmed, ignoring case).
        /// </summary>
        public ObservableZuordTab GetDataSets(string strHalbzeugSachnummer, bool bOnlyHalbzeug)
        {
            ObservableZuordTab objTab = new ObservableZuordTab();
            string strHalbzeug = (strHalbzeugSachnummer ?? "").Trim();
            foreach (ObservableZuordEntrie objEntrie in ReadTable())
            {
                if (!bOnlyHalbzeug || string.Equals((objEntrie.HalbzeugSachnummer ?? "").Trim(), strHalbzeug, StringComparison.OrdinalIgnoreCase))
                {
                    objTab.AddEntrie(objEntrie);
                }
            }
            return objTab;
        }

        /// <summary>
        /// Adds the rows of the table that the stored table does not hold yet and stores it.
        /// </summary>
        public bool SetDataSets(ObservableZuordTab objTab)
        {
            if (objTab == null)
            {
                return false;
            }
            List<ObservableZuordEntrie> lstStored = ReadTable();
            foreach (ObservableZuordEntrie objEntrie in objTab)
            {
                if (objEntrie != null && !lstStored.Exists(s => SameRow(s, objEntrie)))
                {
                    lstStored.Add(objEntrie);
                }
            }
            return DiagnosticDataFiles.Save(lstStored, TableFilename);
        }

        private static string TableFilename
        {
            get { return Path.Combine(Settings.Instance.AllSettings.PathsAndFilesSets.PathUserPathE200CODFiles, strTableFilename); }
        }

        private static List<ObservableZuordEntrie> ReadTable()
        {
            return DiagnosticDataFiles.Load<List<ObservableZuordEntrie>>(TableFilename) ?? new List<ObservableZuordEntrie>();
        }

        private static bool SameRow(ObservableZuordEntrie a, ObservableZuordEntrie b)
        {
            return Same(a.HalbzeugSachnummer, b.HalbzeugSachnummer)
                && Same(a.SteuerungSachnummer, b.SteuerungSachnummer)
                && Same(a.DatensatzSachnummer, b.DatensatzSachnummer)
                && Same(a.SoftwareVersion, b.SoftwareVersion);
        }

        private static bool Same(string a, string b)
        {
            return string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
