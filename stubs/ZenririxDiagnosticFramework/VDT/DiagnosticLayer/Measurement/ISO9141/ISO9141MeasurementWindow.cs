// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): what the E200 measurement windows share.
using System.ComponentModel;

namespace VDT.DiagnosticLayer.Measurement.ISO9141
{
    /// <summary>
    /// Common part of the E200 measurement windows: each keeps the reply text of its window
    /// request ("12 xx") under its own property name; setting it decodes the data bytes after the
    /// positive reply F4 and raises PropertyChanged. A reply that is not positive or shorter than
    /// the window's layout is decoded as no data (null).
    /// </summary>
    public abstract class ISO9141MeasurementWindow : INotifyPropertyChanged
    {
        private readonly int iDataLength;
        private string strReply;

        internal ISO9141MeasurementWindow(int iDataLength)
        {
            this.iDataLength = iDataLength;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The reply text last set.</summary>
        internal string Reply
        {
            get { return strReply; }
        }

        /// <summary>Keeps and decodes the reply text, then raises PropertyChanged for strProperty.</summary>
        internal void SetReply(string strValue, string strProperty)
        {
            strReply = strValue;
            Decode(ReplyDecoder.ISO9141Data(strValue, iDataLength));
            NotifyPropertyChanged(strProperty);
        }

        /// <summary>Takes the data bytes of the reply; null when it is no valid reply.</summary>
        internal abstract void Decode(byte[] data);

        internal void NotifyPropertyChanged(string strProperty)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(strProperty));
            }
        }
    }
}
