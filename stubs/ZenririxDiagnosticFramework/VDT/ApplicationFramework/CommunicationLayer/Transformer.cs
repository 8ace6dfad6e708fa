// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): display texts of layer values.
using VDT.DiagnosticLayer.Defines;

namespace VDT.ApplicationFramework.CommunicationLayer
{
    /// <summary>
    /// Turns values of the communication layer into display texts.
    /// </summary>
    public static class Transformer
    {
        /// <summary>Name of the project type; TIMdata is not needed for the name.</summary>
        public static string GetProjektString(ProjectTyp projecttyp, string TIMdata)
        {
            return projecttyp.ToString();
        }

        /// <summary>Name of the hardware type.</summary>
        public static string GetHardwareString(ECUHardwareTyp hardware)
        {
            return hardware.ToString();
        }

        /// <summary>Text for a CommunicationResult.ResultState code.</summary>
        public static string CommunicationResultStateToMessage(int resultState)
        {
            if (resultState >= CommunicationResultState.Ok)
            {
                return "OK";
            }
            if (resultState == CommunicationResultState.NegativeResponse)
            {
                return "Negative response from the ECU";
            }
            if (resultState == CommunicationResultState.NoResponse || resultState == CommunicationResultState.EOLReadError)
            {
                return "No response: no ECU connected";
            }
            return "Communication error";
        }
    }
}
