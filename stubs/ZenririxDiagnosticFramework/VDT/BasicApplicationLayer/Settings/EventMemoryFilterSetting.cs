// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: part of the settings saved as XML).
namespace VDT.BasicApplicationLayer.Settings
{
    /// <summary>
    /// Which event priorities (1..8) the event monitors show; all by default.
    /// </summary>
    public class EventMemoryFilterSetting
    {
        public bool Prio1 { get; set; } = true;

        public bool Prio2 { get; set; } = true;

        public bool Prio3 { get; set; } = true;

        public bool Prio4 { get; set; } = true;

        public bool Prio5 { get; set; } = true;

        public bool Prio6 { get; set; } = true;

        public bool Prio7 { get; set; } = true;

        public bool Prio8 { get; set; } = true;
    }
}
