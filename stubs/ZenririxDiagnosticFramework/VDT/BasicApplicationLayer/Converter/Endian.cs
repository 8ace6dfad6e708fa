// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses).
namespace VDT.BasicApplicationLayer.Converter
{
    /// <summary>
    /// Byte order of a hex string. The callers use several spellings; they are aliases of the
    /// two orders. nondefined reads the text as written (most significant byte first).
    /// </summary>
    public enum Endian
    {
        /// <summary>Most significant byte first.</summary>
        BigEndian = 0,

        /// <summary>Least significant byte first.</summary>
        LittleEndian = 1,

        /// <summary>No order given: read as written, like BigEndian.</summary>
        nondefined = 2,

        Big = BigEndian,
        bigendian = BigEndian,
        MSB2LSB = BigEndian,
        little = LittleEndian,
        littleendian = LittleEndian,
        LITTLE = LittleEndian
    }
}
