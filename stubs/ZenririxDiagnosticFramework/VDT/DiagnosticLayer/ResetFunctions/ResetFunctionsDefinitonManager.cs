// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: reads the reset function definitions in the stand-in's own plain format).
using System.Collections.Generic;
using System.IO;

namespace VDT.DiagnosticLayer.ResetFunctions
{
    /// <summary>
    /// Reads the reset function definitions from "Resources\ResetFunctions\ResetFunctions.xml" in
    /// the program's folder (a ResetFuntionsObject written by XmlSerializer).
    /// </summary>
    public class ResetFunctionsDefinitonManager
    {
        /// <summary>
        /// The definitions; null when the file is missing or is not one.
        /// </summary>
        public ResetFuntionsObject GetResetFunctionsDefinition()
        {
            ResetFuntionsObject objDefinition = DiagnosticDataFiles.Load<ResetFuntionsObject>(
                Path.Combine(DiagnosticDataFiles.GetFolder("ResetFunctions"), "ResetFunctions.xml"));
            if (objDefinition != null && objDefinition.FunctionsList == null)
            {
                objDefinition.FunctionsList = new List<ResetFunctionDefinition>();
            }
            return objDefinition;
        }
    }
}
