// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): the shown E200 assignment table with its filters.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;

namespace VDT.DiagnosticLayer.ZuordTabX
{
    /// <summary>
    /// The E200 assignment table as shown: collectionview lists the rows that contain the three
    /// filter texts (ignoring case) in their control unit part number, software and data set part number.
    /// </summary>
    public class ObservableZuordTab : ObservableCollection<ObservableZuordEntrie>
    {
        private string strSteuerungFilter = "";
        private string strSoftwareFilter = "";
        private string strDatensatzFilter = "";
        private ICollectionView objView;

        /// <summary>The filtered rows.</summary>
        public ICollectionView collectionview
        {
            get
            {
                if (objView == null)
                {
                    objView = CreateView();
                }
                return objView;
            }
        }

        public string SteuerungFilter
        {
            get { return strSteuerungFilter; }
            set { SetFilter(ref strSteuerungFilter, value, "SteuerungFilter"); }
        }

        public string SoftwareFilter
        {
            get { return strSoftwareFilter; }
            set { SetFilter(ref strSoftwareFilter, value, "SoftwareFilter"); }
        }

        public string DatensatzFilter
        {
            get { return strDatensatzFilter; }
            set { SetFilter(ref strDatensatzFilter, value, "DatensatzFilter"); }
        }

        public void AddEntrie(ObservableZuordEntrie objEntrie)
        {
            if (objEntrie != null)
            {
                Add(objEntrie);
            }
        }

        private void SetFilter(ref string strField, string strValue, string strName)
        {
            strField = strValue ?? "";
            OnPropertyChanged(new PropertyChangedEventArgs(strName));
            if (objView != null)
            {
                objView.Refresh();
            }
        }

        /// <summary>
        /// The WPF view is made only here, so that the table itself needs no WPF assembly.
        /// </summary>
        private ICollectionView CreateView()
        {
            ListCollectionView objNewView = new ListCollectionView(this);
            objNewView.Filter = Fits;
            return objNewView;
        }

        private bool Fits(object objItem)
        {
            ObservableZuordEntrie objEntrie = objItem as ObservableZuordEntrie;
            return objEntrie != null
                && Contains(objEntrie.SteuerungSachnummer, strSteuerungFilter)
                && Contains(objEntrie.SoftwareVersion, strSoftwareFilter)
                && Contains(objEntrie.DatensatzSachnummer, strDatensatzFilter);
        }

        private static bool Contains(string strValue, string strFilter)
        {
            if (string.IsNullOrWhiteSpace(strFilter))
            {
                return true;
            }
            return (strValue ?? "").IndexOf(strFilter.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
