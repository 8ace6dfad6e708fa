// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): one value of the service data.
using System;
using System.ComponentModel;

namespace VDT.DiagnosticLayer.ServiceData
{
    /// <summary>
    /// One value of the service data (text). Setting it tells the ServiceDataManager, which
    /// reports "ValueChanged", and raises PropertyChanged "Value" for the field bound to it.
    /// </summary>
    public class ServiceDataItem : INotifyPropertyChanged
    {
        private string strValue = string.Empty;
        private readonly Action actChanged;

        internal ServiceDataItem(string strName, ServiceGroups objGroup, Action actValueChanged)
        {
            Name = strName;
            Group = objGroup;
            actChanged = actValueChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Value
        {
            get { return strValue; }
            set
            {
                string strNew = value ?? string.Empty;
                if (strNew != strValue)
                {
                    strValue = strNew;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("Value"));
                    }
                    if (actChanged != null)
                    {
                        actChanged();
                    }
                }
            }
        }

        /// <summary>Sets the value as taken over from elsewhere (an import or the user's settings).</summary>
        public string ValueAutoSet
        {
            get { return Value; }
            set { Value = value; }
        }

        /// <summary>Name of the value in templates and .ecu files.</summary>
        internal string Name { get; private set; }

        internal ServiceGroups Group { get; private set; }
    }
}
