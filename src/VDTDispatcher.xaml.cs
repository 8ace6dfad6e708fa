/*
 * Provides the main menu page, plus a converter that maps a bool to a red or gray brush. On load
 * the page reads localized texts, sets the window title and version line, and picks a background
 * from settings. It then shows or collapses each tile: Download by server mode, the others by
 * feature access. Last, it warns at most once across all instances about ALC files that expire
 * soon. A class-wide routed command moves keyboard focus through the list items' buttons, keeping
 * its position in a static index. The reporter and service pages come in through the constructor,
 * are stored statically and are reused by the click handlers, while other target pages are built
 * new per click.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZenririxDiagnosticThemes;
using CallaRel.Pages;
using CallaRel.VDTMessageBox;
using VDT.ApplicationFramework;
using VDT.BasicApplicationLayer.ApplicationInformation;
using VDT.BasicApplicationLayer.Security;
using VDT.BasicApplicationLayer.Settings;
using System.Windows.Controls;
using System.Resources;
using VDT.Localization.Resources;
using System.Windows.Media.Effects;
using System.Windows.Markup;

#endregion // Using Directives

namespace CallaRel.Pages
{
    [ValueConversion(typeof(bool), typeof(System.Windows.Media.Brush))]
    public class BoolToBrushConverter : IValueConverter
    {
        /// <summary>
        /// True becomes Brushes.Red and false becomes Brushes.Gray; a null or non-bool value makes
        /// the unboxing cast throw.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((bool)value) ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.Gray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns false for every input, so a two-way binding writes false back to its source.
            return false;
        }
    }

    /// <summary>
    /// Interaction logic for VDTDispatcher.xaml
    /// </summary>
    public partial class VDTDispatcher : VDTPage
    {
        #region Class - Data Objects

        /// <summary>
        /// Shared by every instance; each constructor call replaces them, and the click handlers
        /// navigate to or pass on whichever pages were set last.
        /// </summary>
        private static VDTReporter Reporterpage = null;
        private static VDTDispatcherService ServiceDispatcherpage = null;

        /// <summary>
        /// Created on the first load with the aurora setting on, then kept for later loads and for
        /// the removals in the other background branches.
        /// </summary>
        private ZenririxAurora objAurora;

        #endregion // Class - Data Objects

        #region CommonRoutedCommand

        /// <summary>
        /// Static, so the expiry box appears at most once across all instances, even though the
        /// check runs on every load.
        /// </summary>
        private static bool ALCInfoShown = false;

        /// <summary>
        /// Index of the list item whose button the next command focuses; static, so it persists
        /// across instances and loads.
        /// </summary>
        private static int iActualListBoxItem = 0;

        public static readonly RoutedCommand TheNextButtonCommand = new RoutedCommand("TheNextButton", typeof(VDTDispatcher));
        public static RoutedCommand TheNextButton
        {
            get
            {
                return TheNextButtonCommand;
            }
        }

        /// <summary>
        /// Registers the binding once for the type, so every instance handles TheNextButton without
        /// its own CommandBindings; the lambdas cast the sender back to the page and forward to its
        /// private handlers.
        /// </summary>
        static VDTDispatcher()
        {
            // register a class command binding for the next button
            CommandManager.RegisterClassCommandBinding(typeof(VDTDispatcher), new CommandBinding(TheNextButton, (s, e) => ((VDTDispatcher)s).NextButton_Executed(s, e),
                (s, ce) => ((VDTDispatcher)s).NextButton_CanExecute(s, ce)));
        }

        /// <summary>
        /// Focuses the button inside the container at the current index, then advances the index.
        /// With three items the index runs 0, 1, 2, then back to 0. If no container or Button is
        /// found, the exception is logged and the index still advances. Marking the event handled
        /// stops further routing.
        /// </summary>
        private void NextButton_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                Button b = FindVisualChild<Button>(this.TheDispatcher.ItemContainerGenerator.ContainerFromIndex(iActualListBoxItem));
                b.Focus();
                Keyboard.Focus(b);
            }
            catch (Exception Ex)
            {
                objLogger.Log(Ex);
            }

            if (iActualListBoxItem < TheDispatcher.Items.Count - 1)
            {
                iActualListBoxItem++;
            }
            else
            {
                iActualListBoxItem = 0;
            }

            e.Handled = true;
        }

        private void NextButton_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always true, so anything bound to the command stays enabled even when the list has
            // no items.
            e.CanExecute = true;
        }

        /// <summary>
        /// Depth-first, pre-order search: each child is tested before its own descendants and
        /// before later siblings, so the first match in that order wins. Returns null when nothing
        /// in the subtree matches.
        /// </summary>
        public static childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(obj, i);

                if (child is childItem)
                {
                    return (childItem)child;
                }
                childItem childOfChild = FindVisualChild<childItem>(child);

                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }
            return null;
        }
        #endregion // CommonRoutedCommand

        /// <summary>
        /// Fallback texts, used only until GetMessageTexts replaces them from resources on load;
        /// the details string collects one line per soon-expiring file.
        /// </summary>
        private string TXTLicenceExpiresTitel = "ALADIN ALC-File";
        private string TXTLicenceExpires = "Ihre erweiterten Zugriffs-Rechte (ALC-Datei) werden innerhalb der nächsten 14 Tage ablaufen! ";
        private string TXTLicenceExpiresDetails = "";


        /// <summary>
        /// Both pages are passed by ref but only read and stored in the static fields, replacing
        /// those of any earlier instance.
        /// </summary>
        public VDTDispatcher(ref VDTReporter theReporterHandle, ref VDTDispatcherService theServiceDispatcherHadnle)
        {
            #region Application Startup

            InitializeComponent();
            Reporterpage = theReporterHandle;
            ServiceDispatcherpage = theServiceDispatcherHadnle;

            #endregion // Application Startup
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            #region Load Properties and Settings

            CApplicationInformation appInfo = new CApplicationInformation();
            // Must run before InformUserViaALC, because it resets the details text that the check
            // appends to; without the reset, lines from an earlier load would repeat.
            GetMessageTexts();
            ResourceManager rmMsg = new ResourceManager("VDT.Localization.Resources.Messages", typeof(Messages).Assembly);
            objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + rmMsg.GetString("MainMenu");
            if (appInfo.IsBetaVersion == true)
            {
                VersionTXT.Text = "Version: " + appInfo.ApplicationVersion + " Beta";
            }
            else
            {
                VersionTXT.Text = "Version: " + appInfo.ApplicationVersion;
            }

            #endregion // Load Properties and Settings

            #region Update Style and Background

            // Aurora takes priority over the user image; the other two branches remove the aurora
            // control so one inserted on an earlier load does not stay behind.
            if (VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.ActivateAurora == true)
            {
                try
                {
                    if (objAurora == null)
                    {
                        objAurora = new ZenririxAurora();
                    }
                    // Index 0 puts it first in the panel's drawing order, beneath the other
                    // children of TheBackground.
                    TheBackground.Children.Insert(0, objAurora);
                }
                catch (Exception Ex)
                {
                    objLogger.Log(Ex);
                }
            }
            else
            {
                if (VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.ActivateUserImage == true)
                {
                    try
                    {
                        // If the path is not a valid URI, the Uri constructor throws; the
                        // exception is logged and both the background and the aurora stay as they
                        // were.
                        ImageBrush myImageBrushBackGround = new ImageBrush(
                            new BitmapImage(new System.Uri(VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.UserImagePath))
                        );
                        TheBackground.Background = myImageBrushBackGround;
                        TheBackground.Children.Remove(objAurora);
                    }
                    catch (Exception Ex)
                    {
                        objLogger.Log(Ex);
                    }
                }
                else
                {
                    try
                    {
                        TheBackground.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                        TheBackground.Children.Remove(objAurora);
                    }
                    catch (Exception Ex)
                    {
                        objLogger.Log(Ex);
                        TheBackground.Children.Remove(objAurora);
                    }
                }
            }

            #endregion // Update Style and Background

            #region Update TileButtons/Dispatcher

            #region Download-Button

            // Unlike the other tiles, this one depends on server mode, not on feature access.
            if (objSecurityManager.ServerMode == false)
            {
                Download.IsEnabled = true;
                Download.Visibility = Visibility.Visible;
            }
            else
            {
                Download.IsEnabled = false;
                Download.Visibility = Visibility.Collapsed;
            }

            #endregion // Download-Button

            #region Service-Button

            // Each remaining tile follows one pattern: a granted feature makes it enabled and
            // visible, otherwise it is disabled and collapsed so it takes no layout space.
            if (objSecurityManager.AccessFeature(ALADINMainFeatures.FEATURE_SERVICE) == true)
            {
                Service.IsEnabled = true;
                Service.Visibility = Visibility.Visible;
            }
            else
            {
                Service.IsEnabled = false;
                Service.Visibility = Visibility.Collapsed;
            }

            #endregion // Service-Button

            #region Settings-Button

            if (objSecurityManager.AccessFeature(ALADINMainFeatures.FEATURE_SETTINGS) == true)
            {
                Settings.IsEnabled = true;
                Settings.Visibility = Visibility.Visible;
            }
            else
            {
                Settings.IsEnabled = false;
                Settings.Visibility = Visibility.Collapsed;
            }

            #endregion // Settings-Button

            #region Upload-Button

            if (objSecurityManager.AccessFeature(ALADINMainFeatures.FEATURE_UPLOAD) == true)
            {
                Upload.IsEnabled = true;
                Upload.Visibility = Visibility.Visible;
            }
            else
            {
                Upload.IsEnabled = false;
                Upload.Visibility = Visibility.Collapsed;
            }

            #endregion // Upload-Button

            #region Reporting-Button

            if (objSecurityManager.AccessFeature(ALADINMainFeatures.FEATURE_REPORTING) == true)
            {
                Reporting.IsEnabled = true;
                Reporting.Visibility = Visibility.Visible;
            }
            else
            {
                Reporting.IsEnabled = false;
                Reporting.Visibility = Visibility.Collapsed;
            }

            #endregion // Reporting-Button

            // Easter Egg
            if (objSecurityManager.UserMailAdr.ToLower() == "jane.doe@company.example")
            {
                this.TheLogo.Visibility = Visibility.Collapsed;
                this.TheEasterEgg.Visibility = Visibility.Visible;
            }

            #endregion // Update TileButtons/Dispatcher

            #region Check ALC-Files and Inform

            // Runs last, after GetMessageTexts has loaded the title and message and cleared the
            // details.
            this.InformUserViaALC();

            #endregion // Check ALC-Files and Inform
        }

        /// <summary>
        /// Looks up the Messages resources in the assembly of Messages; the current UI culture
        /// selects the language, and a missing key yields null.
        /// </summary>
        public void GetMessageTexts()
        {
            ResourceManager rmMsg = new ResourceManager("VDT.Localization.Resources.Messages", typeof(Messages).Assembly);
            TXTLicenceExpiresTitel = rmMsg.GetString("ALC");
            TXTLicenceExpires = rmMsg.GetString("ALCend");
            TXTLicenceExpiresDetails = "";
        }

        /// <summary>
        /// Adds one line per ALC entry whose date is set and lies before now plus 14 days, so dates
        /// already past count too. The comparison uses 100-ns ticks: 14 × 864,000,000,000 =
        /// 12,096,000,000,000. Any exception is logged and suppressed.
        /// </summary>
        private void InformUserViaALC()
        {
            try
            {
                if (objSecurityManager.ALCFiles != null)
                {
                    if (objSecurityManager.ALCFiles.Count > 0)
                    {
                        foreach (string s in objSecurityManager.ALCFiles.Keys)
                        {
                            // Entries holding the zero-tick DateTime count as having no expiry and
                            // are skipped.
                            if (objSecurityManager.ALCFiles[s].Ticks != (new DateTime(0)).Ticks)
                            {
                                if (objSecurityManager.ALCFiles[s].Ticks < DateTime.Now.Ticks + 12096000000000)  // 12096000000000 = 14 Days
                                {
                                    TXTLicenceExpiresDetails = TXTLicenceExpiresDetails + s + " expires at: " + objSecurityManager.ALCFiles[s].ToShortDateString() + Environment.NewLine;
                                }
                            }
                        }

                        // When no entry qualifies, the details stay empty, so no box is shown and
                        // the flag stays false, letting a later load still warn.
                        if (TXTLicenceExpiresDetails != "" && ALCInfoShown == false)
                        {
                            VDTMessageBox.VDTMessageBox.Show(TXTLicenceExpiresTitel, TXTLicenceExpires,
                                                                     TXTLicenceExpiresDetails, VDTMessageBoxButtons.OK,
                                                                     VDTMessageBoxImage.Default);
                            ALCInfoShown = true;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                objLogger.Log(Ex);
            }
        }

        private void Configuration_Click(object sender, RoutedEventArgs e)
        {
            // Builds a new settings page on each click.
            VDTSettings configurationForm = new VDTSettings();
            NavigationService.Navigate(configurationForm);
        }

        private void Upload_Click(object sender, RoutedEventArgs e)
        {
            // The upload page receives the shared reporter page by ref.
            VDTUpload uploadForm = new VDTUpload(ref Reporterpage);
            NavigationService.Navigate(uploadForm);
        }

        private void Reporting_Click(object sender, RoutedEventArgs e)
        {
            // Reuses the stored reporter page and passes the string as navigation state.
            NavigationService.Navigate(Reporterpage, "The ECU File from Dispatcher");
        }

        private void Service_Click(object sender, RoutedEventArgs e)
        {
            // Reuses the service page handed to the constructor instead of building a new one.
            NavigationService.Navigate(ServiceDispatcherpage);
        }

        private void Download_Click(object sender, RoutedEventArgs e)
        {
            // Builds a new download page on each click.
            VDTDownloadMainPage dlForm = new VDTDownloadMainPage();
            NavigationService.Navigate(dlForm);
        }
    }
}
