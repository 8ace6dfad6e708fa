// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): the shift program configuration of a DIWA KWP ECU.
using System.Collections.Generic;
using VDT.DiagnosticLayer.ECUFile.SubClasses;

namespace VDT.DiagnosticLayer.SPconfiguration
{
    /// <summary>
    /// The shift program configuration of a DIWA KWP ECU (see DIWASPconfigDP); GetKWPLIDData
    /// gives an empty request.
    /// </summary>
    public class DIWASPKWPconfigDP : DIWASPconfigDP
    {
        public DIWASPConfigurationVariants ConfigurationVariantTyp { get; private set; }

        /// <summary>
        /// Takes the ECU's answers (bFullRead: a full read, else a poll); null clears the data.
        /// </summary>
        public void SetKWPLIDData(List<LID_SID_DataValue> lstData, bool bFullRead)
        {
            SetData();
            ConfigurationVariantTyp = DIWASPConfigurationVariants.Unknown;
        }

        /// <summary>
        /// The request that writes the configuration; empty while no configuration is known.
        /// </summary>
        public string GetKWPLIDData()
        {
            return string.Empty;
        }
    }
}
