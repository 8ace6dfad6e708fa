// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): one EOL parameter of the ECU's configuration, for display and editing.
using System.ComponentModel;

namespace VDT.DiagnosticLayer.EOL.Observable
{
    /// <summary>
    /// One EOL parameter of the connected ECU. The EOL page shows and edits it in a grid;
    /// setting Value raises PropertyChanged.
    /// </summary>
    public class EOLParameter : INotifyPropertyChanged
    {
        private int iValue;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }

        public int Value
        {
            get { return iValue; }
            set
            {
                iValue = value;
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs("Value"));
                }
            }
        }

        public int Default { get; set; }

        public int Min { get; set; }

        public int Max { get; set; }

        public string Unit { get; set; }

        /// <summary>The value was read and is valid.</summary>
        public bool ParameterIsOK { get; set; }

        public VDT.DiagnosticLayer.EOL.EOLparameterState ValueState { get; set; }

        /// <summary>The parameter belongs to a secure function.</summary>
        public bool ParameterIsSecureFunction { get; set; }

        /// <summary>German description.</summary>
        public string DesciptionDE { get; set; }

        /// <summary>English description.</summary>
        public string DesciptionEN { get; set; }
    }
}
