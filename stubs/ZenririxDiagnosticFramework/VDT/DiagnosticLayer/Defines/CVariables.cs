// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): C variable types of the ECU data.
namespace VDT.DiagnosticLayer.Defines
{
    /// <summary>
    /// Type of a variable in the ECU's memory or data set, as named in the data-set description
    /// (VDD) files. Cbyte is 0 because CallaRel reads text bytes with (CVariables)0. The element
    /// size of each type is the one the pages use: 1 byte for the 8-bit types (and SWORD, as the
    /// transmission monitor counts it), 2 for the 16-bit types, 4 for the 32-bit types.
    /// </summary>
    public enum CVariables
    {
        Cbyte = 0,
        VARIABLE_CALIBRATION_DATA,
        clRo08,
        clr08,
        clRo16,
        clr16,
        clRo32,
        clr32,
        CONTROL_BYTE,
        CONTROL_FLEX,
        CONTROL_MEASUREMENT_BYTE,
        CONTROL_SPEED,
        CONTROL_TEMP_INT,
        CONTROL_TEMP_SHORT,
        SWORD,
        BYTE,
        UHWORD,
        UWORD,
        FWORD,
        SLWORD
    }
}
