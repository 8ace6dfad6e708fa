// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: part of the settings saved as XML).
namespace VDT.BasicApplicationLayer.Settings
{
    /// <summary>
    /// Reporting settings.
    /// </summary>
    public class ReportingSetting
    {
        public EventMemoryFilterSetting EventMemoryFilter { get; set; } = new EventMemoryFilterSetting();
    }
}
