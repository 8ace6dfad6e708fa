// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): reasons that prevent a function (gear acceptance, ANS, retarder braking).
using System.Collections.Generic;
using System.ComponentModel;

namespace VDT.ApplicationFramework.CommunicationLayer
{
    /// <summary>
    /// Reason numbers that currently prevent a function. Setting PreventativeList raises PropertyChanged.
    /// </summary>
    public class PreventativeReasons : INotifyPropertyChanged
    {
        private List<int> lstPreventative = new List<int>();

        public event PropertyChangedEventHandler PropertyChanged;

        public List<int> PreventativeList
        {
            get { return lstPreventative; }
            set
            {
                lstPreventative = value;
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs("PreventativeList"));
                }
            }
        }
    }
}
