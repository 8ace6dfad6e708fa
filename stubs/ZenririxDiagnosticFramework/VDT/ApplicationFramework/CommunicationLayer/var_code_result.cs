// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): result codes as the SORT page names them.
namespace VDT.ApplicationFramework.CommunicationLayer
{
    /// <summary>
    /// Result codes of CommunicationResult.ResultState: POSITIVE (0) or more is an answer,
    /// OBDII_NORESPONSE is the code of a request that got no answer.
    /// </summary>
    public enum var_code_result
    {
        OBDII_NORESPONSE = CommunicationResultState.NoResponse,
        POSITIVE = CommunicationResultState.Ok
    }
}
