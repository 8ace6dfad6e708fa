// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): one EOL parameter read from an ECU file.
namespace VDT.DiagnosticLayer.EOL
{
    /// <summary>
    /// One EOL parameter with the value stored in an ECU file.
    /// </summary>
    public class EOLParameter
    {
        public string Name { get; set; }

        public int Value { get; set; }

        /// <summary>OK when Value was read from the ECU file's data.</summary>
        public EOLparameterState ValueState { get; set; }

        /// <summary>The parameter belongs to a secure function and is never imported.</summary>
        public bool ParameterIsSecureFunction { get; set; }
    }
}
