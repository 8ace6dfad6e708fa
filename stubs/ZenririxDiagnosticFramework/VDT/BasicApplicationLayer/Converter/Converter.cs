// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: hex, ASCII and bit conversions).
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using VDT.BasicApplicationLayer.Defines;

namespace VDT.BasicApplicationLayer.Converter
{
    /// <summary>
    /// Conversions between numbers and the hex texts of ECU requests and answers.
    /// Hex texts may contain spaces between the bytes ("F0 2E") and may start with "0x".
    /// For little-endian texts the first byte is the least significant one.
    /// </summary>
    public static class Converter
    {
        /// <summary>
        /// Reads a hex text as an unsigned value. Example: "F0 2E" is 0x2EF0 = 12016 little-endian
        /// and 0xF02E big-endian. Returns Constants.i32NotAvailable for an empty text and
        /// Constants.i32Error for a text that is not hex or has more than 4 bytes.
        /// </summary>
        public static int strHex2Int32(string strHex, Endian endian)
        {
            return strHex2Int32(strHex, endian, false);
        }

        /// <summary>
        /// Reads a hex text; with bSigned the value is read as two's complement of its own width
        /// (e.g. "FF" is -1, "7F" is 127).
        /// </summary>
        public static int strHex2Int32(string strHex, Endian endian, bool bSigned)
        {
            byte[] bytes;
            int iResult = ParseHex(strHex, endian, 4, out bytes);
            if (iResult != 0)
            {
                return iResult;
            }

            uint uValue = ToUInt32(bytes);
            if (bSigned && bytes.Length > 0 && bytes.Length < 4 && (bytes[0] & 0x80) != 0)
            {
                // Sign extension from the text's own width.
                uValue |= uint.MaxValue << (8 * bytes.Length);
            }
            return unchecked((int)uValue);
        }

        /// <summary>
        /// Reads a hex text (at most 4 bytes) as unsigned 32-bit value. Throws FormatException for
        /// a text that is empty or not hex.
        /// </summary>
        public static uint sHex2UINT32(string strHex, Endian endian)
        {
            byte[] bytes;
            int iResult = ParseHex(strHex, endian, 4, out bytes);
            if (iResult != 0)
            {
                throw new FormatException("Not a hex value of at most 4 bytes: '" + strHex + "'");
            }
            return ToUInt32(bytes);
        }

        /// <summary>
        /// Writes a value as hex with a fixed number of hex digits, without spaces. With
        /// little-endian order the bytes are reversed: 300 with 4 digits gives "012C" big-endian
        /// and "2C01" little-endian. An odd digit count is allowed only big-endian.
        /// </summary>
        public static string int2Hex(int value, int iDigits, Endian endian)
        {
            string strHex = unchecked((long)value & 0xFFFFFFFFL).ToString("X", CultureInfo.InvariantCulture);
            if (value < 0 && iDigits > 8)
            {
                strHex = strHex.PadLeft(iDigits, 'F');
            }
            strHex = strHex.PadLeft(iDigits, '0');
            if (strHex.Length > iDigits)
            {
                // Only the low-order digits fit.
                strHex = strHex.Substring(strHex.Length - iDigits);
            }
            if (IsLittle(endian))
            {
                if (iDigits % 2 != 0)
                {
                    throw new ArgumentException("Little-endian hex needs an even number of digits.", "iDigits");
                }
                StringBuilder sb = new StringBuilder();
                for (int i = strHex.Length - 2; i >= 0; i -= 2)
                {
                    sb.Append(strHex, i, 2);
                }
                strHex = sb.ToString();
            }
            return strHex;
        }

        /// <summary>
        /// Writes a value as iBytes bytes in hex, separated by spaces. Example: 0x012345 with
        /// 3 bytes gives "01 23 45" big-endian and "45 23 01" little-endian. Bytes beyond the
        /// value's 4 bytes are 00 (FF for a negative value).
        /// </summary>
        public static string int2HexWithSpaceSeperator(int value, int iBytes, Endian endian)
        {
            if (iBytes <= 0)
            {
                return "";
            }
            long lValue = value;
            string[] parts = new string[iBytes];
            for (int i = 0; i < iBytes; i++)
            {
                // i = 0 is the least significant byte.
                byte b = i < 8 ? (byte)((lValue >> (8 * i)) & 0xFF) : (byte)(value < 0 ? 0xFF : 0x00);
                int iPos = IsLittle(endian) ? i : iBytes - 1 - i;
                parts[iPos] = b.ToString("X2", CultureInfo.InvariantCulture);
            }
            return string.Join(" ", parts);
        }

        /// <summary>
        /// Turns a decimal ASCII code into its character: "65" gives "A". Code 0 (a string
        /// terminator), an empty text and a text that is no code 1..255 give "".
        /// </summary>
        public static string strDezASCII2strChar(string strDez)
        {
            int iCode;
            if (strDez == null || !int.TryParse(strDez.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out iCode))
            {
                return "";
            }
            if (iCode <= 0 || iCode > 255)
            {
                return "";
            }
            return ((char)iCode).ToString();
        }

        /// <summary>
        /// Bits of a value, index 0 is the least significant bit (32 bits).
        /// </summary>
        public static BitArray IntToBitArray(int value)
        {
            return new BitArray(new int[] { value });
        }

        /// <summary>
        /// Value of a bit array, index 0 is the least significant bit. At most 32 bits are used.
        /// </summary>
        public static int BitArrayToInt(BitArray bits)
        {
            int iValue = 0;
            if (bits == null)
            {
                return iValue;
            }
            for (int i = 0; i < bits.Length && i < 32; i++)
            {
                if (bits[i])
                {
                    iValue |= 1 << i;
                }
            }
            return iValue;
        }

        private static bool IsLittle(Endian endian)
        {
            return endian == Endian.LittleEndian;
        }

        private static uint ToUInt32(byte[] bytes)
        {
            uint uValue = 0;
            foreach (byte b in bytes)
            {
                uValue = (uValue << 8) | b;
            }
            return uValue;
        }

        /// <summary>
        /// Splits a hex text into bytes, most significant first. Returns 0 on success, else the
        /// marker Constants.i32NotAvailable (empty) or Constants.i32Error (not hex, too long).
        /// </summary>
        private static int ParseHex(string strHex, Endian endian, int iMaxBytes, out byte[] bytes)
        {
            bytes = new byte[0];
            if (strHex == null)
            {
                return Constants.i32NotAvailable;
            }
            string strText = strHex.Trim();
            if (strText.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                strText = strText.Substring(2);
            }
            if (strText.EndsWith("h", StringComparison.OrdinalIgnoreCase))
            {
                strText = strText.Substring(0, strText.Length - 1);
            }

            // Each space-separated token is one byte; a token without spaces may hold several bytes.
            string[] tokens = strText.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length == 0)
            {
                return Constants.i32NotAvailable;
            }
            System.Collections.Generic.List<byte> list = new System.Collections.Generic.List<byte>();
            foreach (string token in tokens)
            {
                string strToken = token.Length % 2 == 0 ? token : "0" + token;
                for (int i = 0; i < strToken.Length; i += 2)
                {
                    byte b;
                    if (!byte.TryParse(strToken.Substring(i, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out b))
                    {
                        return Constants.i32Error;
                    }
                    list.Add(b);
                }
            }
            // Leading zero bytes do not count against the size.
            while (list.Count > iMaxBytes && (IsLittle(endian) ? list[list.Count - 1] == 0 : list[0] == 0))
            {
                list.RemoveAt(IsLittle(endian) ? list.Count - 1 : 0);
            }
            if (list.Count > iMaxBytes)
            {
                return Constants.i32Error;
            }
            if (IsLittle(endian))
            {
                list.Reverse();
            }
            bytes = list.ToArray();
            return 0;
        }
    }
}
