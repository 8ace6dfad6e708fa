// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: one value of the transmission identification memory as text and as hex bytes).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using VDT.BasicApplicationLayer.Defines;

namespace VDT.DiagnosticLayer.TIMFunctions
{
    /// <summary>
    /// One value of the transmission identification memory (TIM), as text (FormatedValue) and as
    /// its bytes in hex (HexValue, e.g. "53" or "31 32"). In the stand-in each value is its text in
    /// ASCII, filled up with FF to the value's length; all bytes FF is the empty value "n.a.". A date
    /// is held as the text "yyyyMMdd".
    /// </summary>
    public class TIMDataValue : INotifyPropertyChanged
    {
        private const string strDateFormat = "yyyyMMdd";
        private readonly byte[] arrBytes;

        public TIMDataValue(int iByteCount)
        {
            arrBytes = new byte[iByteCount];
            Reset();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The bytes as hex pairs separated by spaces. Text that is no such value is ignored.</summary>
        public string HexValue
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in arrBytes)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(' ');
                    }
                    sb.Append(b.ToString("X2", CultureInfo.InvariantCulture));
                }
                return sb.ToString();
            }
            set
            {
                string strHex = (value ?? "").Replace(" ", "");
                if (strHex.Length != arrBytes.Length * 2)
                {
                    return;
                }
                byte[] arrNew = new byte[arrBytes.Length];
                for (int i = 0; i < arrNew.Length; i++)
                {
                    if (!byte.TryParse(strHex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out arrNew[i]))
                    {
                        return;
                    }
                }
                Array.Copy(arrNew, arrBytes, arrBytes.Length);
                RaiseChanged();
            }
        }

        /// <summary>The value as text; "n.a." when empty.</summary>
        public string FormatedValue
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in arrBytes)
                {
                    if (b == 0xFF)
                    {
                        break;
                    }
                    sb.Append((char)b);
                }
                return sb.Length == 0 ? Constants.strNotAvailable : sb.ToString();
            }
            set
            {
                string strText = value ?? "";
                if (strText == Constants.strNotAvailable)
                {
                    strText = "";
                }
                for (int i = 0; i < arrBytes.Length; i++)
                {
                    arrBytes[i] = i < strText.Length && strText[i] < 0x80 ? (byte)strText[i] : (byte)0xFF;
                }
                RaiseChanged();
            }
        }

        /// <summary>The texts offered for this value (none are known to the stand-in).</summary>
        public List<string> FormatedValueList { get; } = new List<string>();

        /// <summary>The value as a date; null when it is none.</summary>
        public DateTime? Date
        {
            get
            {
                DateTime dtValue;
                if (DateTime.TryParseExact(FormatedValue, strDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtValue))
                {
                    return dtValue;
                }
                return null;
            }
            set
            {
                FormatedValue = value.HasValue ? value.Value.ToString(strDateFormat, CultureInfo.InvariantCulture) : "";
            }
        }

        /// <summary>The value's length in bytes.</summary>
        internal int ByteCount
        {
            get { return arrBytes.Length; }
        }

        /// <summary>Empties the value (all bytes FF).</summary>
        internal void Reset()
        {
            for (int i = 0; i < arrBytes.Length; i++)
            {
                arrBytes[i] = 0xFF;
            }
            RaiseChanged();
        }

        private void RaiseChanged()
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs("HexValue"));
                handler(this, new PropertyChangedEventArgs("FormatedValue"));
                handler(this, new PropertyChangedEventArgs("Date"));
            }
        }
    }
}
