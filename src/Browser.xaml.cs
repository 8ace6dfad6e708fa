/*
 * Shows web pages in a hosted browser control and keeps it on the page that was asked for.
 * Navigate remembers the requested URL. Each Navigated event checks the folder part of the page
 * that actually loaded against that URL, and re-navigates when they differ. The URL and the retry
 * counter carry this state from one event to the next. The same zoom sum (shared zoom plus
 * extraZoom) is applied when the page loads, when the shared zoom changes, and after each document
 * finishes loading.
 */
using System;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Shapes;
using VDT.ApplicationFramework;
using VDT.BasicApplicationLayer.ApplicationInformation;
using System.Windows.Forms;
using System.IO;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTBrowser.xaml
    /// </summary>
    public partial class VDTBrowser : VDTPage
    {
        private string lastURL = "";
        private double extraZoom = 0;
        private int NrOfWrongBrowsings = 0;
        public VDTBrowser()
        {
            // Used only to build the window title from the application name and this page's title.
            VDT.BasicApplicationLayer.ApplicationInformation.CApplicationInformation uIApplicationInformation = new VDT.BasicApplicationLayer.ApplicationInformation.CApplicationInformation();

            this.InitializeComponent();

            objGlobalDPLink.ZoomChanged += new RoutedEventHandler(objGlobalDPLink_ZoomChanged);
            TheBrowser.Navigated += new WebBrowserNavigatedEventHandler(TheBrowser_Navigated);
            objGlobalDPLink.HelpPage = this.HelpPage;
            objGlobalDPLink.WindowTitle = uIApplicationInformation.ApplicationName + " - " + this.Title;
        }
        private void objGlobalDPLink_ZoomChanged(object sender, RoutedEventArgs e)
        {
            Zoom(objGlobalDPLink.ActualZoom + this.extraZoom);
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Zoom(objGlobalDPLink.ActualZoom + this.extraZoom);
        }

        public void Navigate(String value)
        {
            try
            {
                // Stored before the empty check so that the Navigated handler compares against
                // this request. An empty or null value does not navigate, and it also turns the
                // redirect check off.
                lastURL = value;
                if (value != "" && value != null) TheBrowser.Navigate(value);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                // Clearing the URL after a failure stops the Navigated handler from retrying a
                // request that never started.
                lastURL = "";
            }
        }

        void TheBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            try
            {
                // When the URL is empty, such as after a successful match or after giving up,
                // later navigations from links inside the page are accepted without any check.
                if (lastURL != "" && lastURL != null)
                {
                    Uri first = new Uri(lastURL);

                    if (System.IO.Path.GetDirectoryName(first.ToString().Trim().ToLower()) != System.IO.Path.GetDirectoryName(e.Url.ToString().Trim().ToLower()))
                    {
                        NrOfWrongBrowsings++;
                        // Each retry raises Navigated again while the URL is still kept, so this
                        // loops. The first nine mismatches re-navigate, and the tenth gives up and
                        // resets the state.
                        if (NrOfWrongBrowsings < 10)
                        {
                            TheBrowser.Navigate(lastURL);
                            objLogger.Log("Browser Navigating: Restart Navigating: " + NrOfWrongBrowsings.ToString() + "  : URL soll: " + first.ToString() + " URL ist: " + e.Url.ToString() + " Soll Path: " + System.IO.Path.GetDirectoryName(first.ToString()) + " Ist Path: " + System.IO.Path.GetDirectoryName(e.Url.ToString()));
                        }
                        else
                        {
                            lastURL = "";
                            NrOfWrongBrowsings = 0;
                        }
                    }
                    else
                    {
                        // A match ends the check and resets the counter for the next request.
                        NrOfWrongBrowsings = 0;
                        lastURL = "";
                    }

                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                System.Windows.MessageBox.Show("Navigation Error " + ex.Message + ex.StackTrace);
            }

        }
        public void Refresh()
        {
            try
            {
                TheBrowser.Refresh();
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        #region Zoom
        private void Zoom(double value)
        {
            // The shared zoom is a factor, and the integer cast truncates it: 1.255 becomes 125.
            int zoom = (int)(value * 100);
            TheBrowser.Zoom(zoom); // notwendig weil das WebControl selber eine interg in %%%%% als ist
        }
        #endregion
        private void TheBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            Zoom(objGlobalDPLink.ActualZoom + this.extraZoom);
        }

    }
}
