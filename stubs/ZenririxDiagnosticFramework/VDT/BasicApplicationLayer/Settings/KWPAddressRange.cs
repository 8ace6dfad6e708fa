// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: part of the settings saved as XML).
namespace VDT.BasicApplicationLayer.Settings
{
    /// <summary>
    /// A range of KWP addresses; by default the whole byte range.
    /// </summary>
    public class KWPAddressRange
    {
        public int KWPadr_start { get; set; } = 0x00;

        public int KWPadr_end { get; set; } = 0xFF;
    }
}
