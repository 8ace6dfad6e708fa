// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): handler of Communication.CommunicationStateChanged.
namespace VDT.ApplicationFramework.CommunicationLayer
{
    public delegate void CommunicationStateEventHandler(object sender, StateEventArgs e);
}
