// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): one digital input or output of a DIWA measurement window.
using VDT.DiagnosticLayer.Measurement;

namespace VDT.ApplicationFramework.CommunicationLayer
{
    /// <summary>
    /// One digital input or output of the ECU with the port it is wired to.
    /// </summary>
    public class DigitalIOSignal
    {
        public DigitalIOSignal()
        {
            Port = new FLEXport();
        }

        /// <summary>Port (plug, pin, electrical mode) of the signal.</summary>
        public FLEXport Port { get; set; }
    }
}
