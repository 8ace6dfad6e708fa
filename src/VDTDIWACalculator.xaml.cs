/*
 * Code-behind for a page that, once loaded, points the shared help link at its own help file and
 * sets the window title from the application name and the page title; a home button navigates back
 * through the same link.
 */
using System.Windows;
using System.Windows.Controls;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.ApplicationFramework;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTDIWACalculator.xaml
    /// </summary>
    public partial class VDTDIWACalculator : VDTPage
    {

        #region VDT Page


        public VDTDIWACalculator()
        {
            InitializeComponent();
        }

        private void DIWAMileageCalculator_Loaded(object sender, RoutedEventArgs e)
        {
            this.HelpPage = "WindowServiceDiwaCalc.html";

            objGlobalDPLink.HelpPage = this.HelpPage;
            // The caption is the application name, a spaced dash, then the page title, so "App"
            // and "Calc" give "App - Calc".
            objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + this.Title;
        }

        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            objGlobalDPLink.NavigateHome();
        }
        
        #endregion
    }
}
