// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: the reset function definitions, kept as XML in the stand-in's own plain format).
using System.Collections.Generic;

namespace VDT.DiagnosticLayer.ResetFunctions
{
    /// <summary>
    /// The reset function definitions with their revision; written and read as XML by XmlSerializer.
    /// </summary>
    public class ResetFuntionsObject
    {
        public int MajorRevisionNumber { get; set; }

        public int MinorRevisionNumber { get; set; }

        public List<ResetFunctionDefinition> FunctionsList { get; set; } = new List<ResetFunctionDefinition>();
    }
}
