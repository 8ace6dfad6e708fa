// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: reads values from the data records of a data-set hex file).
using System;
using System.Globalization;
using System.Text;
using VDT.DiagnosticLayer.Defines;

namespace VDT.DiagnosticLayer.VDDFile
{
    /// <summary>
    /// Values read from the data of a data set: the data bytes of its Intel HEX data records
    /// as one hex text, the first byte lying at the base address.
    /// </summary>
    public class ECUData
    {
        private ECUData(string strDataString)
        {
            DataString = strDataString;
        }

        /// <summary>The values read, in decimal, separated by blanks ("" when nothing could be read).</summary>
        public string DataString { get; private set; }

        /// <summary>
        /// Reads iCount elements of the type enTyp from iAddress on. Multi-byte elements are
        /// big-endian; the element size is 1 byte for the 8-bit types (Cbyte, the calibration
        /// data bytes, BYTE, SWORD, clr08, clRo08, CONTROL_BYTE, CONTROL_FLEX), 2 for the 16-bit
        /// and 4 for the 32-bit types. Reading stops at the end of the data; an address below
        /// the base address or data that is not hex give an empty DataString.
        /// </summary>
        public static ECUData GetValues(int iAddress, int iBaseAddress, int iCount, CVariables enTyp, string strCode)
        {
            StringBuilder values = new StringBuilder();
            try
            {
                int iSize = ElementSize(enTyp);
                long lOffset = (long)iAddress - iBaseAddress;
                if (strCode == null || lOffset < 0)
                {
                    return new ECUData("");
                }
                for (int i = 0; i < iCount; i++)
                {
                    long lStart = (lOffset + (long)i * iSize) * 2;
                    if (lStart + iSize * 2 > strCode.Length)
                    {
                        break;
                    }
                    long lValue = long.Parse(strCode.Substring((int)lStart, iSize * 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    if (values.Length > 0)
                    {
                        values.Append(' ');
                    }
                    values.Append(lValue.ToString(CultureInfo.InvariantCulture));
                }
            }
            catch (FormatException)
            {
                return new ECUData("");
            }
            return new ECUData(values.ToString());
        }

        private static int ElementSize(CVariables enTyp)
        {
            switch (enTyp)
            {
                case CVariables.clRo16:
                case CVariables.clr16:
                case CVariables.CONTROL_MEASUREMENT_BYTE:
                case CVariables.CONTROL_SPEED:
                case CVariables.UHWORD:
                case CVariables.UWORD:
                    return 2;
                case CVariables.clRo32:
                case CVariables.clr32:
                case CVariables.CONTROL_TEMP_INT:
                case CVariables.CONTROL_TEMP_SHORT:
                case CVariables.FWORD:
                case CVariables.SLWORD:
                    return 4;
                default:
                    return 1;
            }
        }
    }
}
