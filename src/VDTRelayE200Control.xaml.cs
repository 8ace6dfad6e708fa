namespace CallaRel.Pages
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for RelayControl.xaml
    /// </summary>
    public partial class VDTRelayE200Control : UserControl
    {
        #region Menu Property
        /// <summary>
        /// SignalName Dependency Property
        /// </summary>
        public static readonly DependencyProperty SignalNameProperty = DependencyProperty.Register("SignalName", typeof(string), typeof(VDTRelayE200Control), new PropertyMetadata(new PropertyChangedCallback(VDTRelayE200Control.OnNameChanged)));

        /// <summary>
        /// Pin number Dependency Property 
        /// </summary>
        public static readonly DependencyProperty PinProperty = DependencyProperty.Register("Pin", typeof(string), typeof(VDTRelayE200Control), new PropertyMetadata(new PropertyChangedCallback(VDTRelayE200Control.OnPinChanged)));

        /// <summary>
        /// Port number Dependency Property 
        /// </summary>
        public static readonly DependencyProperty PortProperty = DependencyProperty.Register("Port", typeof(string), typeof(VDTRelayE200Control), new PropertyMetadata(new PropertyChangedCallback(VDTRelayE200Control.OnPortChanged)));

        /// <summary>
        /// IsInverted Dependency Property 
        /// </summary>
        public static readonly DependencyProperty IsInvertedProperty = DependencyProperty.Register("IsInverted", typeof(bool), typeof(VDTRelayE200Control), new PropertyMetadata(new PropertyChangedCallback(VDTRelayE200Control.OnIsInvertedChanged)));

        /// <summary>
        /// The is switched on property
        /// </summary>
        public static readonly DependencyProperty IsSwitchedOnProperty = DependencyProperty.Register("IsSwitchedOn", typeof(bool), typeof(VDTRelayE200Control), new PropertyMetadata(new PropertyChangedCallback(VDTRelayE200Control.OnIsSwitchedOnChanged)));

        /// <summary>
        /// The relay state property
        /// </summary>
        public static readonly DependencyProperty RelayStateProperty = DependencyProperty.Register("RelayState", typeof(RelaisState), typeof(VDTRelayE200Control), new PropertyMetadata(new PropertyChangedCallback(VDTRelayE200Control.OnRelayStateChanged)));

        /// <summary>
        /// The tester request property
        /// </summary>
        public static readonly DependencyProperty TesterRequestProperty = DependencyProperty.Register("TesterRequest", typeof(string), typeof(VDTRelayE200Control), new PropertyMetadata(new PropertyChangedCallback(VDTRelayE200Control.OnTesterRequestChanged)));

        /// <summary>
        /// The is click enable property
        /// </summary>
        public static readonly DependencyProperty IsClickEnableProperty = DependencyProperty.Register("IsClickEnable", typeof(bool), typeof(VDTRelayE200Control), new PropertyMetadata(new PropertyChangedCallback(VDTRelayE200Control.OnIsClickEnableChanged)));
        #endregion

        /// <summary>
        /// Event to signalize a click to start actuator test
        /// </summary>
        public event ClickRelayTest ClickRelay;

        #region Events
        /// <summary>
        /// Called when [click].
        /// </summary>
        /// <param name="Args">The arguments.</param>
        protected virtual void OnClick(RelayClick_EventArgs Args)
        {
            // Exceptions thrown by subscribers are logged here and never reach the button's Click
            // handler.
            try
            {
                // The null check covers a control that has no listener, in which case a click does
                // nothing.
                if (this.ClickRelay != null)
                    this.ClickRelay(this, Args);
            }
            catch (Exception ex)
            {
                // A new Logger is created per failure because this control holds no logger of its
                // own.
                new VDT.BasicApplicationLayer.IO.Logging.Logger().Log(ex);
            }
        }
        #endregion Events

        #region Properties
        /// <summary>
        /// Gets or sets the name of the signal.
        /// </summary>
        /// <value>The name of the signal.</value>
        public string SignalName
        {
            get
            {
                return (string)this.GetValue(VDTRelayE200Control.SignalNameProperty);
            }

            set
            {
                // WPF bindings and styles call SetValue directly and skip this setter, so
                // OnNameChanged keeps the button text in sync on that path.
                this.SetValue(VDTRelayE200Control.SignalNameProperty, value);
                this.RelayButton.Content = value;
            }
        }

        /// <summary>
        /// Called when [signal name changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        public static void OnNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as VDTRelayE200Control).RelayButton.Content = e.NewValue;
        }

        /// <summary>
        /// Gets or sets the pin.
        /// </summary>
        /// <value>The pin.</value>
        public string Pin
        {
            get
            {
                return (string)this.GetValue(VDTRelayE200Control.PinProperty);
            }

            set
            {
                // The setter and OnPinChanged both write the label. A CLR set therefore updates it
                // twice, with the same value.
                this.SetValue(VDTRelayE200Control.PinProperty, value);
                this.TXTPin.Content = value;
            }
        }

        /// <summary>
        /// Called when [pin changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        public static void OnPinChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as VDTRelayE200Control).TXTPin.Content = e.NewValue;
        }

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>The port.</value>
        public string Port
        {
            get
            {
                return (string)this.GetValue(VDTRelayE200Control.PortProperty);
            }

            set
            {
                // The port value is shown in the TXTPlug label, while TXTPin shows the pin.
                this.SetValue(VDTRelayE200Control.PortProperty, value);
                this.TXTPlug.Content = value;
            }
        }

        /// <summary>
        /// Called when [port changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        public static void OnPortChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as VDTRelayE200Control).TXTPlug.Content = e.NewValue;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is inverted.
        /// </summary>
        /// <value><c>true</c>if this instance is inverted; otherwise, <c>false</c>.</value>
        public bool IsInverted
        {
            get
            {
                return (bool)this.GetValue(VDTRelayE200Control.IsInvertedProperty);
            }

            set
            {
                // The visibility update here repeats what OnIsInvertedChanged does, so setting the
                // value in code and through a binding behave alike.
                this.SetValue(VDTRelayE200Control.IsInvertedProperty, value);

                if (value)
                {
                    this.InvertedBlock.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden rather than Collapsed keeps column 5 at its size, so the layout does
                    // not shift when the flag toggles.
                    this.InvertedBlock.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Called when [is inverted changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        public static void OnIsInvertedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                (d as VDTRelayE200Control).InvertedBlock.Visibility = Visibility.Visible;
            }
            else
            {
                (d as VDTRelayE200Control).InvertedBlock.Visibility = Visibility.Hidden;
            }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether this instance is switched on.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is switched on; otherwise, <c>false</c>.
        /// </value>
        public bool IsSwitchedOn
        {
            get
            {
                return (bool)this.GetValue(VDTRelayE200Control.IsSwitchedOnProperty);
            }

            set
            {
                this.SetValue(VDTRelayE200Control.IsSwitchedOnProperty, value);
                // Both this setter and the change callback forward the value to the animated
                // relay.
                this.Relay.IsSwitchedOn = value;
            }
        }

        /// <summary>
        /// Called when [is switched on changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        public static void OnIsSwitchedOnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as VDTRelayE200Control).Relay.IsSwitchedOn = (bool)e.NewValue;
        }

        /// <summary>
        /// Gets or sets the relay state.
        /// </summary>
        /// <value>
        /// The state of the relay.
        /// </value>
        public RelaisState RelayState
        {
            get
            {
                return (RelaisState)this.GetValue(VDTRelayE200Control.RelayStateProperty);
            }

            set
            {
                this.SetValue(VDTRelayE200Control.RelayStateProperty, value);

                // Exactly one of the three icons is visible for each known state. Any other value
                // leaves the icons as they were.
                switch (value)
                {
                    case RelaisState.OK:
                        this.IconBlueOK.Visibility = Visibility.Visible;
                        this.IconEmpty.Visibility = Visibility.Hidden;
                        this.IconError.Visibility = Visibility.Hidden;
                        break;
                    case RelaisState.NotEvaluated:
                        this.IconBlueOK.Visibility = Visibility.Hidden;
                        this.IconEmpty.Visibility = Visibility.Visible;
                        this.IconError.Visibility = Visibility.Hidden;
                        break;
                    case RelaisState.ERROR:
                        this.IconBlueOK.Visibility = Visibility.Hidden;
                        this.IconEmpty.Visibility = Visibility.Hidden;
                        this.IconError.Visibility = Visibility.Visible;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Called when [relay state changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        public static void OnRelayStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // This repeats the setter's mapping for values that come through bindings, which never
            // run the CLR setter.
            switch ((RelaisState)e.NewValue)
            {
                case RelaisState.OK:
                    (d as VDTRelayE200Control).IconBlueOK.Visibility = Visibility.Visible;
                    (d as VDTRelayE200Control).IconEmpty.Visibility = Visibility.Hidden;
                    (d as VDTRelayE200Control).IconError.Visibility = Visibility.Hidden;
                    break;
                case RelaisState.NotEvaluated:
                    (d as VDTRelayE200Control).IconBlueOK.Visibility = Visibility.Hidden;
                    (d as VDTRelayE200Control).IconEmpty.Visibility = Visibility.Visible;
                    (d as VDTRelayE200Control).IconError.Visibility = Visibility.Hidden;
                    break;
                case RelaisState.ERROR:
                    (d as VDTRelayE200Control).IconBlueOK.Visibility = Visibility.Hidden;
                    (d as VDTRelayE200Control).IconEmpty.Visibility = Visibility.Hidden;
                    (d as VDTRelayE200Control).IconError.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Gets or sets the tester request.
        /// </summary>
        /// <value>
        /// The tester request.
        /// </value>
        public string TesterRequest
        {
            get
            {
                return (string)this.GetValue(VDTRelayE200Control.TesterRequestProperty);
            }

            set
            {
                // Unlike the other properties, this one has no visible effect because its callback
                // is empty.
                this.SetValue(VDTRelayE200Control.TesterRequestProperty, value);
            }
        }
        
        /// <summary>
        /// Called when [tester request changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        public static void OnTesterRequestChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is click enable.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is click enable; otherwise, <c>false</c>.
        /// </value>
        public bool IsClickEnable
        {
            get
            {
                return (bool)this.GetValue(VDTRelayE200Control.IsClickEnableProperty);
            }

            set
            {
                this.SetValue(VDTRelayE200Control.IsClickEnableProperty, value);
                // Setting this false greys out the button, so no ClickRelay event can be raised.
                this.RelayButton.IsEnabled = value;
            }
        }
        
        /// <summary>
        /// Called when [is click enable changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        public static void OnIsClickEnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as VDTRelayE200Control).RelayButton.IsEnabled = (bool)e.NewValue;
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="VDTRelayE200Control"/> class.
        /// </summary>
        public VDTRelayE200Control()
        {
            this.InitializeComponent();
            // These defaults show placeholder text until the owner sets the real signal, pin and
            // port.
            this.SignalName = "n.a.";
            this.Pin = "Pinning";
            this.Port = "Arxx";
            this.IsInverted = false;
            this.IsSwitchedOn = false;
            // NotEvaluated matches the XAML's initial icons, where only IconEmpty is visible.
            this.RelayState = RelaisState.NotEvaluated;
            this.IsClickEnable = true;
        }
        
        /// <summary>
        /// Handles the Click event of the RelayButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void RelayButton_Click(object sender, RoutedEventArgs e)
        {
            // Invoke Event to ask application for actuator test
            this.OnClick(new RelayClick_EventArgs());
        }
    }
}
