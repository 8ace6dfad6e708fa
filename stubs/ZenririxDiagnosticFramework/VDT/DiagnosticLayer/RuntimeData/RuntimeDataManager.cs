// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: reads the runtime field definitions in the stand-in's own plain format).
using System.Collections.Generic;
using System.IO;

namespace VDT.DiagnosticLayer.RuntimeData
{
    /// <summary>
    /// Reads the runtime data field definitions from "Resources\RuntimeData\RuntimeFields.xml" in
    /// the program's folder (a list of RuntimeDataField written by XmlSerializer).
    /// </summary>
    public class RuntimeDataManager
    {
        /// <summary>
        /// All defined fields; empty when the file is missing or is not one.
        /// </summary>
        public List<RuntimeDataField> GetAllRuntimeFieldDefinitions()
        {
            return DiagnosticDataFiles.Load<List<RuntimeDataField>>(
                Path.Combine(DiagnosticDataFiles.GetFolder("RuntimeData"), "RuntimeFields.xml")) ?? new List<RuntimeDataField>();
        }
    }
}
