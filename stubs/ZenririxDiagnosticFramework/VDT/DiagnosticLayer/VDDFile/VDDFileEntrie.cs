// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): one variable of a data-set description (VDD) file.
using VDT.DiagnosticLayer.Defines;

namespace VDT.DiagnosticLayer.VDDFile
{
    /// <summary>
    /// One variable of the ECU's memory as a VDD file describes it.
    /// </summary>
    public class VDDFileEntrie
    {
        /// <summary>Name, e.g. "FLEXI_ABS".</summary>
        public string VariableName { get; set; }

        /// <summary>C type of one element.</summary>
        public CVariables VariablenTyp { get; set; }

        /// <summary>Start address in the ECU's memory.</summary>
        public int VariableStartAdr { get; set; }

        /// <summary>Number of elements (1 for a plain variable).</summary>
        public int ArraySize { get; set; }
    }
}
