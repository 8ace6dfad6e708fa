// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): what Communication.Upload reads.
namespace VDT.ApplicationFramework.CommunicationLayer
{
    public enum UploadVariant
    {
        ServiceData
    }
}
