// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): result codes of CommunicationResult.ResultState.
namespace VDT.ApplicationFramework.CommunicationLayer
{
    /// <summary>
    /// Codes of CommunicationResult.ResultState: Ok (0) or more is success, negative values are errors.
    /// </summary>
    public static class CommunicationResultState
    {
        /// <summary>Lowest code that counts as success.</summary>
        public const int Ok = 0;

        /// <summary>No answer: the stand-in's code for every request, since no ECU is attached.</summary>
        internal const int NoResponse = -1;

        /// <summary>The EOL read failed (the EOL page's "read error").</summary>
        internal const int EOLReadError = -3;

        /// <summary>The ECU answered with a negative response (7F ...).</summary>
        internal const int NegativeResponse = -100;
    }
}
