using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using VDT.BasicApplicationLayer.ApplicationInformation;

namespace CallaRel.Startup
{
    /// <summary>
    /// implemet dependency to bind the Message property.
    /// This mess is because of:
    /// "http://stackoverflow.com/questions/1137932/raising-dependency-property-changed-event"
    /// </summary>
    public partial class SplashScreen : DyncamicSplashScreen
    {
        #region separat dependecy properties

        /// <summary>
        /// Used to get the Appname and set the dependecy here since the OnMessageChange is triggert later
        /// </summary>
        public static readonly DependencyProperty AppNameProperty = DependencyProperty.Register( "AppName", typeof(string), typeof(SplashScreen), new UIPropertyMetadata( null ) );

        ////+ Setting variables
        /// <summary>
        /// Gets or sets the name of the application.
        /// </summary>
        /// <value>The name of the application.</value>
        public string AppName
        {
            get { return (string)GetValue( AppNameProperty ); }
            set { SetValue( AppNameProperty, value ); }
        }

        public static readonly DependencyProperty VersionProperty = DependencyProperty.Register( "Version", typeof(string), typeof(SplashScreen), new UIPropertyMetadata( null ) );
        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version
        {
            get { return (string)GetValue( VersionProperty ); }
            set { SetValue( VersionProperty, value ); }
        }

        /// <summary>
        /// Message for the current process
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register( "Message", typeof(string), typeof(SplashScreen), new UIPropertyMetadata( null, OnMessageChanged ) );
        /// <summary>
        /// message dependency
        /// </summary>
        public string Message
        {
            get { return (string)GetValue( MessageProperty ); }
            // The dependency system calls OnMessageChanged only when the new value differs from
            // the old one, so setting the same text again raises no MessageChanged.
            set { SetValue( MessageProperty, value ); }
        }

        /// <summary>
        /// license for the application
        /// </summary>
        public static readonly DependencyProperty LicenseProperty = DependencyProperty.Register( "License", typeof(string), typeof(SplashScreen), new UIPropertyMetadata( null ) );
        /// <summary>
        /// dependency property for license
        /// </summary>
        public string License
        {
            get { return (string)GetValue( LicenseProperty ); }
            set { SetValue( LicenseProperty, value ); }
        }

        #endregion separat dependecy properties

        #region event for message change

        /// <summary>
        /// add event for the "MessageChanged" to which the DyncamicSplashScreen should be able to register
        /// </summary>
        public new event EventHandler MessageChanged;

        /// <summary>
        /// Raises the <see cref="SplashScreen.MessageChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void RaiseMessageChanged( EventArgs e )
        {
            // The handler is copied first so that an unsubscribe between the null check and the
            // call cannot leave a null delegate to invoke.
            var handler = MessageChanged;
            if ( handler != null )
                handler( this, e );
        }

        /// <summary>
        /// Called when [message changed].
        /// </summary>
        /// <param name="d">The DependencyObject.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnMessageChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            // The property is registered with SplashScreen as owner, so this callback only ever
            // gets a SplashScreen here.
            var source = (SplashScreen)d;
            source.RaiseMessageChanged( EventArgs.Empty );
        }

        #endregion event for message change
        #region Construktor
	/// <summary>
        /// Initializes a new instance of the <see cref="SplashScreen"/> class.
        /// </summary>
        public SplashScreen()
        {
            InitializeComponent();
            var appinfo = new CApplicationInformation();

            // Every occurrence of the vendor prefix is replaced with a space, not only a leading
            // one, and Trim then drops the spaces left at the ends; for example "Zenririx Tool"
            // becomes "Tool".
            AppName = appinfo.ApplicationName.Replace( "Zenririx", " " ).Trim();

            if ( appinfo.IsBetaVersion )
            {
                // With version "1.2.3" this gives "Version: Build: 1.2.3 Beta".
                Version = "Version: Build: " + appinfo.ApplicationVersion + " Beta";
            }
            else
            {
                Version = "Version: Build: " + appinfo.ApplicationVersion;
            }
            License = appinfo.ApplicationCopyright;
            // This first set also raises MessageChanged, but no handler can be attached to the
            // event while the constructor is still running.
            Message = "Loading ...  ";
            
        }
        #endregion Construktor
    }
}
