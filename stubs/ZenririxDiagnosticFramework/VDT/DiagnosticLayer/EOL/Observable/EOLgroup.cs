// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): one EOL parameter group of the ECU's configuration.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace VDT.DiagnosticLayer.EOL.Observable
{
    /// <summary>
    /// One group (EOL page) of parameters of the connected ECU. PropertyChanged is raised when
    /// IsConfigurated changes.
    /// </summary>
    public class EOLgroup : INotifyPropertyChanged
    {
        private readonly ObservableCollection<EOLParameter> colParameters = new ObservableCollection<EOLParameter>();
        private bool bIsConfigurated;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>German name.</summary>
        public string Name { get; set; }

        public string NameEN { get; set; }

        public string NameES { get; set; }

        public string NameIT { get; set; }

        public string NamePL { get; set; }

        /// <summary>The ECU has this group.</summary>
        public bool IsAvailable { get; set; }

        /// <summary>A later configuration does not overwrite the group.</summary>
        public bool IsOverwriteSafe { get; set; }

        /// <summary>The group may not be written.</summary>
        public bool IsReadOnly { get; set; }

        /// <summary>At least one parameter differs from its default (see CheckConfigurated).</summary>
        public bool IsConfigurated
        {
            get { return bIsConfigurated; }
            set
            {
                if (bIsConfigurated != value)
                {
                    bIsConfigurated = value;
                    PropertyChangedEventHandler handler = PropertyChanged;
                    if (handler != null)
                    {
                        handler(this, new PropertyChangedEventArgs("IsConfigurated"));
                    }
                }
            }
        }

        /// <summary>The parameters, for the grid.</summary>
        public ObservableCollection<EOLParameter> parameters
        {
            get { return colParameters; }
        }

        /// <summary>The same parameters as <see cref="parameters"/>.</summary>
        public ObservableCollection<EOLParameter> EOLParameters
        {
            get { return colParameters; }
        }

        /// <summary>
        /// Sets IsConfigurated: true when a valid parameter's value differs from its default.
        /// </summary>
        public void CheckConfigurated()
        {
            IsConfigurated = colParameters.Any(p => p.ParameterIsOK && p.Value != p.Default);
        }

        /// <summary>
        /// Resets every parameter to its default value and updates IsConfigurated.
        /// </summary>
        public void RestGroup()
        {
            foreach (EOLParameter parameter in colParameters)
            {
                parameter.Value = parameter.Default;
            }
            CheckConfigurated();
        }
    }
}
