// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work): reads the bytes of an ECU reply for the measurement windows.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace VDT.DiagnosticLayer.Measurement
{
    /// <summary>
    /// Turns the hex text of an ECU reply ("F4 01 2C" or "F4012C") into bytes and reads fields
    /// from them. The maker's byte layouts are unknown; each window documents the stand-in's own
    /// layout. Multi-byte fields are big-endian. The readers of fields take the data null for "no
    /// valid reply" and give then the value of an unread window (Idle, UnknownState, none).
    /// </summary>
    internal static class ReplyDecoder
    {
        /// <summary>Positive reply of an ISO 9141 (E200) measurement window request ("12 xx").</summary>
        internal const byte ISO9141PositiveReply = 0xF4;

        /// <summary>
        /// The bytes of a reply, or null when the text is empty or not hex.
        /// </summary>
        internal static byte[] ToBytes(string strReply)
        {
            if (string.IsNullOrWhiteSpace(strReply))
            {
                return null;
            }
            string strHex = strReply.Replace(" ", "").Replace("\t", "").Replace("\r", "").Replace("\n", "");
            if (strHex.Length == 0 || strHex.Length % 2 != 0)
            {
                return null;
            }
            byte[] data = new byte[strHex.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                if (!byte.TryParse(strHex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out data[i]))
                {
                    return null;
                }
            }
            return data;
        }

        /// <summary>
        /// The data bytes after the F4 of an ISO 9141 measurement window reply, or null when the
        /// reply is not positive or has fewer than iMinLength data bytes.
        /// </summary>
        internal static byte[] ISO9141Data(string strReply, int iMinLength)
        {
            return DataAfterHeader(strReply, new byte[] { ISO9141PositiveReply }, iMinLength);
        }

        /// <summary>
        /// The data bytes after the given header bytes, or null when the reply does not start with
        /// them or has fewer than iMinLength data bytes.
        /// </summary>
        internal static byte[] DataAfterHeader(string strReply, byte[] header, int iMinLength)
        {
            byte[] reply = ToBytes(strReply);
            if (reply == null || reply.Length < header.Length + iMinLength)
            {
                return null;
            }
            for (int i = 0; i < header.Length; i++)
            {
                if (reply[i] != header[i])
                {
                    return null;
                }
            }
            byte[] data = new byte[reply.Length - header.Length];
            Array.Copy(reply, header.Length, data, 0, data.Length);
            return data;
        }

        /// <summary>Unsigned 16-bit value at iIndex.</summary>
        internal static int Word(byte[] data, int iIndex)
        {
            return (data[iIndex] << 8) | data[iIndex + 1];
        }

        /// <summary>Signed 16-bit value at iIndex.</summary>
        internal static int SignedWord(byte[] data, int iIndex)
        {
            return (short)Word(data, iIndex);
        }

        /// <summary>Whether bit iBit (0 = lowest) of byte iIndex is set; false without data.</summary>
        internal static bool Bit(byte[] data, int iIndex, int iBit)
        {
            return data != null && ((data[iIndex] >> iBit) & 0x01) == 0x01;
        }

        /// <summary>TRUE or FALSE from bit iBit of byte iIndex; UnknownState without data.</summary>
        internal static SignalStates Signal(byte[] data, int iIndex, int iBit)
        {
            if (data == null)
            {
                return SignalStates.UnknownState;
            }
            return Bit(data, iIndex, iBit) ? SignalStates.TRUE : SignalStates.FALSE;
        }

        /// <summary>
        /// The numbers of the set bits of iByteCount bytes from iIndex: bit j of the k-th byte is
        /// code 8 * k + j. None without data.
        /// </summary>
        internal static List<int> Codes(byte[] data, int iIndex, int iByteCount)
        {
            List<int> codes = new List<int>();
            for (int k = 0; data != null && k < iByteCount; k++)
            {
                for (int j = 0; j < 8; j++)
                {
                    if (Bit(data, iIndex + k, j))
                    {
                        codes.Add(8 * k + j);
                    }
                }
            }
            return codes;
        }

        /// <summary>A measured value (state Ok) shown as dValue / dScaling in strUnit.</summary>
        internal static MeasurementValue Value(double dValue, double dScaling, string strUnit)
        {
            MeasurementValue value = new MeasurementValue();
            value.Value = dValue;
            value.DisplayScaling = dScaling;
            value.Unit = strUnit;
            value.State = MeasurementValueState.Ok;
            return value;
        }

        /// <summary>The byte at iIndex as a measured value (see Value); Idle without data.</summary>
        internal static MeasurementValue ByteValue(byte[] data, int iIndex, double dScaling, string strUnit)
        {
            return data != null ? Value(data[iIndex], dScaling, strUnit) : new MeasurementValue();
        }

        /// <summary>The unsigned 16-bit value at iIndex as a measured value; Idle without data.</summary>
        internal static MeasurementValue WordValue(byte[] data, int iIndex, double dScaling, string strUnit)
        {
            return data != null ? Value(Word(data, iIndex), dScaling, strUnit) : new MeasurementValue();
        }

        /// <summary>The signed 16-bit value at iIndex as a measured value; Idle without data.</summary>
        internal static MeasurementValue SignedWordValue(byte[] data, int iIndex, double dScaling, string strUnit)
        {
            return data != null ? Value(SignedWord(data, iIndex), dScaling, strUnit) : new MeasurementValue();
        }
    }
}
