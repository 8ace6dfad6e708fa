// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): an entry of the E200 assignment table.
namespace VDT.DiagnosticLayer.ZuordTabX
{
    /// <summary>
    /// An entry of the E200 assignment table (see ObservableZuordEntrie for its values).
    /// </summary>
    public class ZuordTabEntrie
    {
        /// <summary>
        /// Where an entry comes from: the stored table, or a file such as a flash container.
        /// </summary>
        public enum Source
        {
            Table,
            File
        }
    }
}
