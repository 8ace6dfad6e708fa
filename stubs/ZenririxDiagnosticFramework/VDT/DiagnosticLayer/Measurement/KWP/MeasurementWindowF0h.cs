// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): KWP measurement block F0h of the SORT function.
using System.ComponentModel;

namespace VDT.DiagnosticLayer.Measurement.KWP
{
    /// <summary>
    /// Local identifier F0h (request "21 F0") of a DIWA ECU during SORT. Setting ECUResponse to
    /// the reply text decodes it in the stand-in's own layout: "61 F0 d0 d1", d0-d1 the actual
    /// vehicle speed in km/h (16-bit big-endian). Any other reply leaves the speed Idle at 0.
    /// </summary>
    public class MeasurementWindowF0h : INotifyPropertyChanged
    {
        private static readonly byte[] PositiveReplyHeader = { 0x61, 0xF0 };

        private string strECUResponse;
        private MeasurementValue objVehicleActualSpeed = new MeasurementValue();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Reply text of the block request; setting it decodes the values.</summary>
        public string ECUResponse
        {
            get { return strECUResponse; }
            set
            {
                strECUResponse = value;
                VehicleActualSpeed = ReplyDecoder.WordValue(ReplyDecoder.DataAfterHeader(value, PositiveReplyHeader, 2), 0, 1.0, "km/h");
                NotifyPropertyChanged("ECUResponse");
            }
        }

        public MeasurementValue VehicleActualSpeed
        {
            get { return objVehicleActualSpeed; }
            set { objVehicleActualSpeed = value; NotifyPropertyChanged("VehicleActualSpeed"); }
        }

        private void NotifyPropertyChanged(string strProperty)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(strProperty));
            }
        }
    }
}
