using System.ComponentModel;
using System.IO;

namespace CallaRel.Pages
{
    /// <summary>
    /// The data set chosen on the DIWA data set selection page; the page shows its file name and
    /// passes it to the download page.
    /// </summary>
    public class SelectedDataSetInformation : INotifyPropertyChanged
    {
        private string strDataSetFullFilename = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the path and file name of the selected data set (empty if none is selected).
        /// </summary>
        public string DataSetFullFilename
        {
            get { return strDataSetFullFilename; }
            private set
            {
                if (value != strDataSetFullFilename)
                {
                    strDataSetFullFilename = value;
                    NotifyPropertyChanged("DataSetFullFilename");
                }
            }
        }

        /// <summary>
        /// Takes a newly selected data set file. A file that does not exist clears the selection;
        /// the ECU identification and the check permission are not needed for that.
        /// </summary>
        /// <param name="FullFilename">Path and file name of the data set.</param>
        /// <param name="actualECUInfo">Identification of the connected ECU.</param>
        /// <param name="UserIsAllowedToIgnorChecks">Whether the user may skip the process checks.</param>
        public void SetNewDataSet(string FullFilename, DownloadECUIdentification actualECUInfo, bool UserIsAllowedToIgnorChecks)
        {
            if (!string.IsNullOrEmpty(FullFilename) && File.Exists(FullFilename))
            {
                DataSetFullFilename = FullFilename;
            }
            else
            {
                DataSetFullFilename = string.Empty;
            }
        }

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
