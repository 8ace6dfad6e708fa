/*
 * Holds the state of one relay signal (availability, validity, inversion, on/off type, PIN, name,
 * port, test request, relay state and single-test-mode flag) as bindable properties that raise
 * PropertyChanged when a value actually changes. Every setter writes its private field and then
 * notifies through SendPropertyChanged, which goes to NotifyPropertyChanged. String properties
 * trim their input and ignore null. The constructor and Reset put every property back to its
 * default through those same setters.
 */
using System;
using System.ComponentModel;


namespace CallaRel.Pages
{
    public class RelaisData : INotifyPropertyChanged
    {
        // Relay is available for relay test
        private bool bRelaisIsAvailable;
        // Signal data is valid
        private bool bDataIsValid;
        // Signal is inverted
        private bool bSignalIsInverted;
        // Type of signal: Lamp is switched ON or OFF
        private bool bIsSwitchedON;
        // The PIN field
        private string strPIN;
        // The name of the signal
        private string strSignalName;
        // The onboard port
        private string strPort;
        // The test request
        private string strTestRequest;
        // Holds the relay state
        private RelaisState objRelayState;
        // Are we in the single test mode
        private bool bInSingleTestMode;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given property name only when at least one handler is
        /// attached; with no subscribers, as during construction, a setter just updates the field.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        /// <summary>
        /// Every setter routes its notification through here, so both methods get the same property
        /// name string.
        /// </summary>
        private void SendPropertyChanged(String value)
        {
            NotifyPropertyChanged(value);
        }        

        #region W/R Properties
        public bool DataIsValid
        {
            get { return bDataIsValid; }
            // Setting the same value again is a no-op with no event, so bindings see one
            // notification per real change; the other bool properties and RelayState follow the
            // same pattern.
            set
            {
                if (bDataIsValid != value)
                {
                    bDataIsValid = value;
                    SendPropertyChanged("DataIsValid");
                }
            }
        }

        public bool InSingleTestMode
        {
            get { return bInSingleTestMode; }
            set
            {
                if (bInSingleTestMode != value)
                {
                    bInSingleTestMode = value;
                    SendPropertyChanged("InSingleTestMode");
                }
            }
        }

        public bool RelaisIsAvailable
        {
            get { return bRelaisIsAvailable; }
            set
            {
                if (bRelaisIsAvailable != value)
                {
                    bRelaisIsAvailable = value;
                    SendPropertyChanged("RelaisIsAvailable");
                }
            }
        }

        public bool SignalIsInverted
        {
            get { return bSignalIsInverted; }
            set
            {
                if (bSignalIsInverted != value)
                {
                    bSignalIsInverted = value;
                    SendPropertyChanged("SignalIsInverted");
                }
            }
        }

        public bool IsSwitchedON
        {
            get { return bIsSwitchedON; }
            set
            {
                if (bIsSwitchedON != value)
                {
                    bIsSwitchedON = value;
                    SendPropertyChanged("IsSwitchedON");
                }
            }
        }

        public string PIN
        {
            get { return strPIN; }
            set
            {
                // A null assignment is silently dropped and the previous value is kept, so after
                // construction this property is never null.
                if (value != null)
                {
                    // The untrimmed input is compared with the stored trimmed text, so setting "
                    // 12 " when "12" is stored still stores "12" and raises PropertyChanged again;
                    // the same holds for SignalName, Port and TestRequest.
                    if(strPIN != value)
                    {
                        strPIN = value.Trim();
                        SendPropertyChanged("PIN");
                    }
                }
            }
        }

        public string SignalName
        {
            get { return strSignalName; }
            set
            {
                if (value != null)
                {
                    if (strSignalName != value)
                    {
                        strSignalName = value.Trim();
                        SendPropertyChanged("SignalName");
                    }
                }
            }
        }

        public string Port
        {
            get { return strPort; }
            set
            {
                if (value != null)
                {
                    if (strPort != value)
                    {
                        strPort = value.Trim();
                        SendPropertyChanged("Port");
                    }
                }
            }
        }

        public string TestRequest
        {
            get { return strTestRequest; }
            set
            {
                if (value != null)
                {
                    if (strTestRequest != value)
                    {
                        strTestRequest = value.Trim();
                        SendPropertyChanged("TestRequest");
                    }
                }
            }
        }

        public RelaisState RelayState
        {
            get { return objRelayState; }
            set
            {
                if (objRelayState != value)
                {
                    objRelayState = value;
                    SendPropertyChanged("RelayState");
                }
            }
        }
        #endregion

        #region Public Interface
        public RelaisData()
        {
            // The fields start at their language defaults, so Reset is what turns the null strings
            // into empty strings and sets RelayState to NotEvaluated.
            Reset();
        }

        public void Reset()
        {
            // Each assignment goes through its setter, so on a populated object only the
            // properties that really change raise PropertyChanged, in this order. For example, if
            // only PIN and Port hold text, Reset raises exactly two notifications: PIN, then Port.
            RelaisIsAvailable = false;
            DataIsValid = false;
            SignalIsInverted = false;
            IsSwitchedON = false;
            PIN = String.Empty;
            SignalName = String.Empty;
            Port = String.Empty;
            TestRequest = String.Empty;
            RelayState = RelaisState.NotEvaluated;
            InSingleTestMode = false;
        }
        #endregion
    }
}
