// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): state of an online update.
namespace VDT.OnlineUpdates
{
    /// <summary>
    /// State of an online update, shown by the update visual. None is the default (no update running).
    /// </summary>
    public enum UpdateState
    {
        None,
        Searching,
        Downloading,
        Unpacking,
        Ready,
        Error,
        Installing
    }
}
