// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: part of the settings saved as XML).
namespace VDT.BasicApplicationLayer.Settings
{
    /// <summary>
    /// KWP settings: the address ranges of the E3xx and M3xx ECU families.
    /// </summary>
    public class KWPSetting
    {
        public KWPAddressRange E3xx { get; set; } = new KWPAddressRange();

        public KWPAddressRange M3xx { get; set; } = new KWPAddressRange();
    }
}
