/*
 * Holds two bounded integer settings, Rdyn and Axle, for a dialog page and reports their changes
 * through property-change events. Each setting is an IntValue built from a default, a minimum and
 * a maximum. The page exposes these objects through read-only properties, so callers edit the
 * inner Value rather than replacing the object. IntValue checks each assignment against its range,
 * then raises change events for Value and Changed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using VDT.ApplicationFramework;

namespace CallaRel.Pages
{
    public partial class VDTBDSDialog : VDTPage, INotifyPropertyChanged
    {
        private String strFilename;

        #region safty net constants
        /// <summary>
        /// IntValue treats each pair of limits as exclusive, so Rdyn accepts 301 to 689 and Axle
        /// accepts 3001 to 8999; both defaults lie inside these ranges.
        /// </summary>
        static int iRdynDefault = 466;
        static int iRdynMin = 300;
        static int iRdynMax = 690;

        static int iAxleDefault = 5866;
        static int iAxleMin = 3000;
        static int iAxleMax = 9000;
        #endregion

        readonly IntValue iRdyn = new IntValue(iRdynDefault, iRdynMin, iRdynMax);
        readonly IntValue iAxle = new IntValue(iAxleDefault, iAxleMin, iAxleMax);
        
        public string Filename
        {
            get { return strFilename; }
            set { strFilename = value; }
        }

        public VDTBDSDialog()
        {
            InitializeComponent();
        }

        private void DiagBox_Loaded_1(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Notifies CLR that the value of the property changed
        /// </summary>
        /// <param name="propertyName"></param>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        
        public IntValue Rdyn 
        {
            get { return iRdyn; }
        }
        
        public IntValue Axle
        {
            get { return iAxle; }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {

        }
    }

    public class IntValue : INotifyPropertyChanged
    {
        private int value;
        private int Minvalue;
        private bool changed;
        private int Maxvalue = 10000;
        /// <summary>
        /// Without arguments the range is 0 to 10000, exclusive, and the value starts at 0.
        /// </summary>
        public IntValue()
        {
        }

        /// <summary>
        /// The initial value is stored without a range check, unlike assignments made through
        /// Value.
        /// </summary>
        public IntValue(int value, int MinVal, int MaxVal)
        {
            this.value = value;
            this.Minvalue = MinVal;
            this.Maxvalue = MaxVal;
        }

        public int Value
        {
            get { return value; }
            set
            {
                // An out-of-range value is dropped silently; for example, setting Rdyn to 700
                // keeps 466, yet the notifications below still fire, so listeners re-read the
                // value that was kept.
                if (value < Maxvalue && value > Minvalue)
                {
                    this.value = value;
                }
                NotifyPropertyChanged("Value");
                // Changed becomes true on every assignment attempt, including rejected values and
                // values equal to the current one.
                Changed = true;
            }
        }
        public int MinValue
        {
            get { return Minvalue; }
            set { this.Minvalue = value; }
        }
        public int MaxValue
        {
            get { return Maxvalue; }
            set { this.Maxvalue = value; }
        }
        public bool Changed
        {
            get { return changed; }
            set
            {
                changed = value;
                NotifyPropertyChanged("Changed");
            }
        }
        /// <summary>
        /// Notifies CLR that the value of the property changed
        /// </summary>
        /// <param name="propertyName"></param>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
