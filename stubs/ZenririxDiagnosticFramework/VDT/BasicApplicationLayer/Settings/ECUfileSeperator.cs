// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses).
using System.ComponentModel;

namespace VDT.BasicApplicationLayer.Settings
{
    /// <summary>
    /// Separator between the parts of an .ecu file name. The upload page uses " - " for
    /// SpaceMinusSpace and "_" for every other value.
    /// </summary>
    public enum ECUfileSeperator
    {
        [Description("_")]
        Underscore,

        [Description(" - ")]
        SpaceMinusSpace
    }
}
