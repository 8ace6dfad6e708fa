// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): KWP measurement block F1h of the SORT function.
using System.ComponentModel;

namespace VDT.DiagnosticLayer.Measurement.KWP
{
    /// <summary>
    /// Local identifier F1h (request "21 F1") of a DIWA ECU during SORT. Holds the reply text;
    /// CallaRel reads no value of it.
    /// </summary>
    public class MeasurementWindowF1h : INotifyPropertyChanged
    {
        private string strECUResponse;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Reply text of the block request.</summary>
        public string ECUResponse
        {
            get { return strECUResponse; }
            set
            {
                strECUResponse = value;
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs("ECUResponse"));
                }
            }
        }
    }
}
