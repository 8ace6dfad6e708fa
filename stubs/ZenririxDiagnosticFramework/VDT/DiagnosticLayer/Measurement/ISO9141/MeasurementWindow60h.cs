// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): E200 measurement window 60h, the SP configuration.
using System;

namespace VDT.DiagnosticLayer.Measurement.ISO9141
{
    /// <summary>
    /// Measurement window 60h (request "12 60") of an E200 ECU: the SP configuration. Setting
    /// MeasurementWindow to the reply text decodes it in the stand-in's own layout: "F4" and at
    /// least one configuration byte, bit 0 of the first one being the PU switch. Any other reply
    /// gives DataIsValid false and PUSwitchState UnknownState.
    /// </summary>
    public class MeasurementWindow60h : ISO9141MeasurementWindow
    {
        /// <summary>
        /// Header of the write request. The maker's write service is unknown; the stand-in writes
        /// with "13 60", followed by the configuration bytes as read, which is what the page
        /// compares with the window read back after the write.
        /// </summary>
        private const string strWriteRequestHeader = "13 60";

        private bool bDataIsValid;
        private SignalStates enPUSwitchState;
        private byte[] configuration;

        public MeasurementWindow60h()
            : base(1)
        {
        }

        /// <summary>Reply text of the window request; setting it decodes the configuration.</summary>
        public string MeasurementWindow
        {
            get { return Reply; }
            set { SetReply(value, "MeasurementWindow"); }
        }

        /// <summary>The last reply was a positive window reply that was long enough.</summary>
        public bool DataIsValid
        {
            get { return bDataIsValid; }
            private set { bDataIsValid = value; NotifyPropertyChanged("DataIsValid"); }
        }

        /// <summary>Position of the PU switch.</summary>
        public SignalStates PUSwitchState
        {
            get { return enPUSwitchState; }
            set { enPUSwitchState = value; NotifyPropertyChanged("PUSwitchState"); }
        }

        /// <summary>
        /// The request that writes the configuration held here: the write header and the
        /// configuration bytes, e.g. "13 60 01 2C". Empty when no valid configuration was read.
        /// </summary>
        public string GetSPConfigurationWriteRequest()
        {
            if (!DataIsValid || configuration == null)
            {
                return "";
            }
            return strWriteRequestHeader + " " + BitConverter.ToString(configuration).Replace("-", " ");
        }

        internal override void Decode(byte[] data)
        {
            configuration = data;
            PUSwitchState = ReplyDecoder.Signal(data, 0, 0);
            DataIsValid = data != null;
        }
    }
}
