// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): the shift program configuration of a DIWA UDS ECU.
using System.Collections.Generic;
using System.Windows;
using VDT.DiagnosticLayer.ECUFile.SubClasses;

namespace VDT.DiagnosticLayer.SPconfiguration
{
    /// <summary>
    /// The shift program configuration of a DIWA UDS ECU as read from it. The maker's layout of the
    /// ECU's answers is unknown, so the stand-in interprets none: position and configuration stay
    /// unknown, and there is no configuration to write (GetUDSLIDData gives an empty request).
    /// </summary>
    public class DIWASPUDSconfigDP
    {
        private DIWASPPosition objSPPosition = DIWASPPosition.Unknown;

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
        /// Takes the ECU's answers (bFullRead: a full read, else a poll); null clears the data.
        /// </summary>
        public void SetUDSLIDData(List<LID_SID_DataValue> lstData, bool bFullRead)
        {
            // Answers are not interpreted (see the class remarks); any call leaves the data unknown.
            SPPosition = DIWASPPosition.Unknown;
            ConfigurationV24 = new DIWASPConfigurationV24();
        }

        /// <summary>
        /// The request that writes the configuration; empty while no configuration is known.
        /// </summary>
        public string GetUDSLIDData()
        {
            return string.Empty;
        }
    }
}
