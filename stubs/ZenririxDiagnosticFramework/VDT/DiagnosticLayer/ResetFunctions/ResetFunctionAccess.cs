// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): how a reset function is reached over one protocol.
using System.Collections.Generic;
using VDT.DiagnosticLayer.Defines;

namespace VDT.DiagnosticLayer.ResetFunctions
{
    /// <summary>
    /// How a reset function is reached over one protocol: its SID and the projects that have it.
    /// </summary>
    public class ResetFunctionAccess
    {
        public int SID { get; set; }

        public List<ProjectTyp> ValidProjectList { get; set; } = new List<ProjectTyp>();
    }
}
