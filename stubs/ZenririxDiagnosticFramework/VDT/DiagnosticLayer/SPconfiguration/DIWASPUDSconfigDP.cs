// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): the shift program configuration of a DIWA UDS ECU.
using System.Collections.Generic;
using VDT.DiagnosticLayer.ECUFile.SubClasses;

namespace VDT.DiagnosticLayer.SPconfiguration
{
    /// <summary>
    /// The shift program configuration of a DIWA UDS ECU (see DIWASPconfigDP); GetUDSLIDData
    /// gives an empty request.
    /// </summary>
    public class DIWASPUDSconfigDP : DIWASPconfigDP
    {
        /// <summary>
        /// Takes the ECU's answers (bFullRead: a full read, else a poll); null clears the data.
        /// </summary>
        public void SetUDSLIDData(List<LID_SID_DataValue> lstData, bool bFullRead)
        {
            SetData();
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
