// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): what the shift program configurations of DIWA KWP and UDS ECUs share.
using System.Windows;

namespace VDT.DiagnosticLayer.SPconfiguration
{
    /// <summary>
    /// The shift program configuration of a DIWA ECU as read from it. The maker's layout of the
    /// ECU's answers is unknown, so the stand-in interprets none: position and configuration stay
    /// unknown, and there is no configuration to write.
    /// </summary>
    public abstract class DIWASPconfigDP
    {
        private DIWASPPosition objSPPosition = DIWASPPosition.Unknown;

        internal DIWASPconfigDP()
        {
        }

        /// <summary>Raised when SPPosition changes.</summary>
        public event RoutedEventHandler SPPositionChanged;

        public DIWASPPosition SPPosition
        {
            get { return objSPPosition; }
            private set
            {
                if (objSPPosition != value)
                {
                    objSPPosition = value;
                    if (SPPositionChanged != null)
                    {
                        SPPositionChanged(this, new RoutedEventArgs());
                    }
                }
            }
        }

        public DIWASPConfigurationV24 ConfigurationV24 { get; private set; } = new DIWASPConfigurationV24();

        /// <summary>
        /// Takes the ECU's answers. They are not interpreted (see the class remarks); any call
        /// leaves the data unknown.
        /// </summary>
        internal void SetData()
        {
            SPPosition = DIWASPPosition.Unknown;
            ConfigurationV24 = new DIWASPConfigurationV24();
        }
    }
}
