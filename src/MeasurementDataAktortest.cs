/*
 * Holds two voltage measurement values and one text value as bindable properties, raising
 * PropertyChanged only when a setter gets a non-null value that differs from the current one. The
 * constructor creates both measurement objects, gives them the unit "V" and sets DS to "n.a.".
 */
using System;
using VDT.DiagnosticLayer.Measurement;
namespace CallaRel.Pages
{
    public class MeasurementDataAktortest : System.ComponentModel.INotifyPropertyChanged
    {
        MeasurementValue objSpannungIntegrierer1;
        MeasurementValue objSpannungIntegrierer2;
        string strDS;

        #region Notify object for Binding
        #region PropertyChange Handle
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when at least one handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }
        /// <summary>
        /// The name passed in must match the property name exactly, or bound views will not
        /// refresh.
        /// </summary>
        private void SendPropertyChanged(string value)
        {
            NotifyPropertyChanged(value);
        }
        #endregion
        #endregion

        #region Bindeable public Attributes
        public MeasurementValue SpannungIntegrierer1
        {
            get { return objSpannungIntegrierer1; }
            set
            {
                // Null is ignored, so once set the property cannot be cleared, and assigning the
                // current value raises no event.
                if (value != null && objSpannungIntegrierer1 != value)
                {
                    objSpannungIntegrierer1 = value;
                    SendPropertyChanged("SpannungIntegrierer1");
                }
            }
        }
        public MeasurementValue SpannungIntegrierer2
        {
            get { return objSpannungIntegrierer2; }
            set
            {
                if (value != null && objSpannungIntegrierer2 != value)
                {
                    objSpannungIntegrierer2 = value;
                    SendPropertyChanged("SpannungIntegrierer2");
                }
            }
        }

        public string DS
        {
            get { return strDS; }
            set
            {
                // String inequality compares content, so assigning equal text raises nothing.
                if (value != null && strDS != value)
                {
                    strDS = value;
                    SendPropertyChanged("DS");
                }
            }
        }

        #endregion

        public MeasurementDataAktortest()
        {
            // No handler can be attached yet inside the constructor, so these assignments raise no
            // events.
            SpannungIntegrierer1 = new MeasurementValue();
            SpannungIntegrierer2 = new MeasurementValue();
            SpannungIntegrierer1.Unit = "V";
            SpannungIntegrierer2.Unit = "V";
            DS = "n.a.";

        }
    }
}
