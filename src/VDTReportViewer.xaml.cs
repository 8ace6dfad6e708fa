/*
 * Shows generated report files in a browser hosted in a frame, and builds a tree of uploads and
 * their ECUs from which another report can be opened. A real change of Report leads to ShowReport,
 * which first fills the tree through FillNavigationTreeView and then sends the shared VDTBrowser
 * to the report file of the first ECU without an error state. Filling the tree decides whether the
 * navigation row is opened or collapsed. Double-clicking an ECU item, or pressing Return on it,
 * sends the same browser to that item's ReportPath. Errors in these steps are logged, and
 * ShowReport and FillNavigationTreeView also show them in a message box.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using CallaRel.VDTMessageBox;

using VDT.ApplicationFramework;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.ReportingFramework;

namespace CallaRel.Pages
{
   /// <summary>
   /// Displays the generated reports in the browser.
   /// </summary>
   public partial class VDTReportViewer : VDTPage, INotifyPropertyChanged
   {
      /// <summary>
      /// Registered with OnReportChanged, so a real change of the value, whether through the
      /// wrapper below or through SetValue, triggers ShowReport.
      /// </summary>
      public static readonly DependencyProperty ReportProperty = DependencyProperty.Register("Report", typeof(ReportResult), typeof(VDTReportViewer), new PropertyMetadata(OnReportChanged));
      public ReportResult Report
      {
         get { return (ReportResult)this.GetValue(ReportProperty); }
         set
         {
            // OnReportChanged shows a new report, also when ReportProperty is set directly, as a
            // binding does. The same report set again, as VDTReporter does once the view has its
            // layout, raises no change and is shown again here.
            bool bSameReport = (this.Report == value);
            // The comparison must be taken before SetValue, because afterwards Report always
            // equals value; it uses the == operator of ReportResult, which compares references
            // unless the type overloads it.
            this.SetValue(ReportProperty, value);
            if (bSameReport)
               this.ShowReport();
         }
      }

      /// <summary>
      /// Tells listeners whether the tree of uploads and ECUs is in use; ShowReport resets it to
      /// false and FillNavigationTreeView sets it true only when more than one ECU item was added.
      /// </summary>
      public static readonly DependencyProperty NavigationControlAvailableProperty = DependencyProperty.Register("NavigationControlAvailable", typeof(bool), typeof(VDTReportViewer), new PropertyMetadata(OnNavigationControlAvailableChanged));
      public bool NavigationControlAvailable
      {
         get { return (bool)GetValue(NavigationControlAvailableProperty); }
         set
         {
            SetValue(NavigationControlAvailableProperty, value);
            // PropertyChanged is raised on every set through this wrapper, even when the value
            // does not change, and it carries the name "new", which is what a listener filtering
            // on names sees; a SetValue call that bypasses the wrapper raises no PropertyChanged,
            // because the registered callback is empty.
            NotifyNavigationAvailablePropertyChanged("new");
         }
      }

      public event PropertyChangedEventHandler PropertyChanged;
      /// <summary>
      /// Raises PropertyChanged with the given name; with no subscriber nothing happens.
      /// </summary>
      private void NotifyNavigationAvailablePropertyChanged(string propertyName)
      {
         if (PropertyChanged != null)
         {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
         }
      }

      /// <summary>
      /// Property-system callback for Report; it does nothing when the owner is not a
      /// VDTReportViewer.
      /// </summary>
      public static void OnReportChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         VDTReportViewer theViewer = d as VDTReportViewer;
         if (theViewer != null)
            theViewer.ShowReport();
      }

      public static void OnNavigationControlAvailableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
      }


      /// <summary>
      /// Represents a TreeviewItem
      /// </summary>
      public class UploadTreeViewItem : System.Windows.Controls.TreeViewItem
      {
         private Image ECUIconImage;
         private TextBlock TXTFilename;

         /// <summary>
         /// Builds the header as a two-column grid: a fixed 40-pixel column holding a 16 by 16 icon
         /// loaded from a relative image path, and a star column holding the caption text.
         /// </summary>
         public UploadTreeViewItem()
            : base()
         {
            Grid grd = new Grid();

            int iSmallColumnWidth = 40;

            ColumnDefinition colFix = new ColumnDefinition();
            colFix.Width = new GridLength(iSmallColumnWidth);
            grd.ColumnDefinitions.Add(colFix);

            ColumnDefinition colResult = new ColumnDefinition();
            grd.ColumnDefinitions.Add(colResult);

            // Insert the upload icon
            ECUIconImage = new Image();
            ECUIconImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"../Images/Datum.png", UriKind.Relative));
            ECUIconImage.Width = 16;
            ECUIconImage.Height = 16;

            grd.Children.Add(ECUIconImage);
            Grid.SetColumn(ECUIconImage, 0);


            TXTFilename = new TextBlock();
            grd.Children.Add(TXTFilename);
            Grid.SetColumn(TXTFilename, 1);

            this.Header = grd;

         }

         /// <summary>
         /// Reads and writes the TextBlock created in the constructor, so it can be set right after
         /// construction.
         /// </summary>
         public string Text
         {
            get { return TXTFilename.Text; }
            set { TXTFilename.Text = value; }
         }

      }

      /// <summary>
      /// Represents a TreeviewItem
      /// </summary>
      public class ECUUploadTreeViewItem : System.Windows.Controls.TreeViewItem
      {
         /// <summary>
         /// Path of the report file this item opens; FillNavigationTreeView sets it from the ECU
         /// result, and the double-click and Return handlers pass it to VDTBrowser.Navigate.
         /// </summary>
         private string strFilename;
         private Image ECUIconImage;
         private TextBlock TXTFilename;

         /// <summary>
         /// Same header layout as UploadTreeViewItem, with the ECU icon in the fixed column.
         /// </summary>
         public ECUUploadTreeViewItem()
            : base()
         {
            Grid grd = new Grid();

            int iSmallColumnWidth = 40;

            ColumnDefinition colFix = new ColumnDefinition();
            colFix.Width = new GridLength(iSmallColumnWidth);
            grd.ColumnDefinitions.Add(colFix);

            ColumnDefinition colResult = new ColumnDefinition();
            grd.ColumnDefinitions.Add(colResult);

            // Insert the ecu icon
            ECUIconImage = new Image();
            ECUIconImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"../Images/ECU.png", UriKind.Relative));
            ECUIconImage.Width = 16;
            ECUIconImage.Height = 16;

            grd.Children.Add(ECUIconImage);
            Grid.SetColumn(ECUIconImage, 0);


            TXTFilename = new TextBlock();
            grd.Children.Add(TXTFilename);
            Grid.SetColumn(TXTFilename, 1);

            this.Header = grd;

         }

         public string Text
         {
            get { return TXTFilename.Text; }
            set { TXTFilename.Text = value; }
         }

         public string ReportPath
         {
            get { return strFilename; }
            set { strFilename = value; }
         }
      }

      
      /// <summary>
      /// One browser instance shared by ShowReport and the item handlers; it is created on first
      /// need and replaced by a fresh, empty one when ShowReport finds no report to show.
      /// </summary>
      private VDTBrowser theBrowser;

      /// <summary>
      /// True after OpenNavigationGrid and false after CloseNavigationGrid; ToggleNavigationGrid
      /// reads it to choose the opposite action, and since it starts false the first toggle opens
      /// the grid.
      /// </summary>
      private bool bNavigationGridIsOpen;

      public VDTReportViewer()
      {
         this.InitializeComponent();
      }

      /// <summary>
      /// Initializes additional page after load method
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void VDTPage_Loaded(object sender, RoutedEventArgs e)
      {
         // Set up the page help
         this.HelpPage = "WindowReporting.html";

         // The global help window will use this page help
         objGlobalDPLink.HelpPage = this.HelpPage;
      }


      /// <summary>
      /// Rebuilds the navigation tree and shows one report in the frame, or an empty browser when
      /// the report is null, has an error state or contains no usable ECU.
      /// </summary>
      private void ShowReport()
      {
         try
         {
            bool bReportShown = false;

            // Make sure the Navigationcontrol is NOT available since it will created only if multiple ecu's are listed
            this.NavigationControlAvailable = false;

            if (this.Report != null)
            {
               if (this.Report.State != ReportingResultState.Error)
               {
                  // The tree is filled before the report is chosen, so NavigationControlAvailable,
                  // reset just above, ends up true only if the tree gets more than one ECU; when
                  // the report is null or in error this call is skipped and the tree keeps the
                  // items it had.
                  this.FillNavigationTreeView();

                  // For now only the first report is shown but the further reports can be navigated through the navigation tree viewer
                  if (this.Report.UploadList != null && this.Report.UploadList.Count > 0)
                  {
                     bool bBreak = false;

                     // The search stops at the first upload and ECU that both have no error state;
                     // for uploads [Error, OK with ECUs Error and OK], the second ECU of the
                     // second upload is shown.
                     foreach (ReportResult.ReportUploadResult theUpload in this.Report.UploadList)
                     {
                        if (theUpload.State != ReportingResultState.Error)
                        {
                           if (theUpload.ECUList != null && theUpload.ECUList.Count > 0)
                           {
                              foreach (ReportResult.ReportUploadResult.ReportECUResult theEcu in theUpload.ECUList)
                              {
                                 if (theEcu.State != ReportingResultState.Error)
                                 {
                                    if (this.theBrowser == null)
                                       this.theBrowser = new VDTBrowser();

                                    // The frame is pointed at the browser before the browser loads
                                    // the file.
                                    this.TheReportBrowserFrame.Navigate(this.theBrowser);
                                    this.theBrowser.Navigate(theEcu.ReportFilename);

                                    bReportShown = true;
                                    bBreak = true;
                                    break;
                                 }
                              }
                           }
                        }

                        // The inner break only leaves the ECU loop; this flag carries it out of
                        // the upload loop as well.
                        if (bBreak == true)
                           break;
                           
                     }
                  }
               }
            }

            // In case of no report show the empty browser
            if (this.theBrowser == null || !bReportShown)
               this.theBrowser = new VDTBrowser();

            // This runs whether or not a report was found, so after a shown report the frame is
            // navigated to the same browser a second time; Refresh then reloads the page the
            // browser holds.
            this.TheReportBrowserFrame.Navigate(this.theBrowser); //if no report file is available, then the old page gets hidden
            this.theBrowser.Refresh();

         }
         catch (Exception ex)
         {
            // Failures are logged and shown with message and stack trace; the viewer keeps
            // whatever state it reached before the exception.
            this.objLogger.Log(ex);

            // Just show the message
            VDTMessageBox.VDTMessageBox.Show("Error", "Unexpected error!", ex.Message.ToString() + ex.StackTrace.ToString(), VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
         }

      }

      /// <summary>
      /// Replaces the tree content with uploads and their ECUs that have no error state, then opens
      /// or collapses the navigation row depending on how many ECU items were added in total.
      /// </summary>
      private void FillNavigationTreeView()
      {
         try
         {
            int iEcuCount = 0;
            this.ECUSelector.Items.Clear();

            // The treeview will show the uploads and single ecu's
            if (this.Report != null)
            {
               if (this.Report.State != ReportingResultState.Error)
               {
                  if (this.Report.UploadList != null && this.Report.UploadList.Count > 0)
                  {

                     foreach (ReportResult.ReportUploadResult theUpload in this.Report.UploadList)
                     {
                        UploadTreeViewItem theUploadItem = new UploadTreeViewItem();
                        // The header uses the current culture's short date and time formats; the
                        // item is built for every upload but only added below when it got ECU
                        // children.
                        theUploadItem.Text = "Upload " + theUpload.Date.ToShortDateString() + " " + theUpload.Date.ToShortTimeString();

                        if (theUpload.State != ReportingResultState.Error)
                        {
                           if (theUpload.ECUList != null && theUpload.ECUList.Count > 0)
                           {
                              foreach (ReportResult.ReportUploadResult.ReportECUResult theEcu in theUpload.ECUList)
                              {
                                 if (theEcu.State != ReportingResultState.Error)
                                 {
                                    ECUUploadTreeViewItem theEcuItem = new ECUUploadTreeViewItem();
                                    theEcuItem.ReportPath = theEcu.ReportFilename;
                                    // Caption is the hardware name, mileage and operating hours,
                                    // separated by three spaces each.
                                    theEcuItem.Text = Transformer.GetHardwareString(theEcu.HardwareTyp) + "   " + theEcu.Mileage + "   " + theEcu.OperatingHours;

                                    theUploadItem.Items.Add(theEcuItem);
                                    // Handlers are attached to ECU items only, so upload items
                                    // open nothing on double-click or Return.
                                    theEcuItem.MouseDoubleClick += new MouseButtonEventHandler(TempEcuItem_MouseDoubleClick);
                                    theEcuItem.KeyDown += new KeyEventHandler(TempEcuItem_KeyDown);

                                    // Counts ECU items across all uploads, not per upload.
                                    iEcuCount++;
                                 }
                              }

                              if (theUploadItem.Items.Count > 0)
                                 this.ECUSelector.Items.Add(theUploadItem);
                           }
                        }
                     }
                  }
               }
            }

            // Two uploads with one valid ECU each give a count of 2 and open the grid; a single
            // valid ECU in total gives 1 and collapses it, since the one report already fills the
            // frame.
            if (iEcuCount > 1)
            {
               // Open the navigation grid so that the uploads and ecu's can be chosen
               this.OpenNavigationGrid();

               this.NavigationControlAvailable = true;
            }
            else
            {
               // Close the navigation grid so that the report can be shown in the whole frame
               this.CloseNavigationGrid();

               this.NavigationControlAvailable = false;
            }
         }
         catch (Exception ex)
         {
            // Logged and shown the same way as in ShowReport.
            this.objLogger.Log(ex);

            // Just show the message
            VDTMessageBox.VDTMessageBox.Show("Error", "Unexpected error!", ex.Message.ToString() + ex.StackTrace.ToString(), VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
         } 
      }

      /// <summary>
      /// Toggles the navigation grid that is used to select single ecu's and uploads
      /// </summary>
      public void ToggleNavigationGrid()
      {
         // Open or close the navigation grid depending on the bNavigationGridIsOpen flag
         if (this.bNavigationGridIsOpen == true)
         {
            // The grid is open so close it
            this.CloseNavigationGrid();
         }
         else
         {
            // The grid is closed so open it
            this.OpenNavigationGrid();
         }
      }

      private void OpenNavigationGrid()
      {
         try
         {
            // Star heights are taken from pixel amounts, so only their ratio counts: with
            // ActualHeight 500 and a closed splitter row of 0, the rows become 200* and 300*, a 40
            // to 60 split of the space left after the 5-pixel splitter set below; before layout
            // ActualHeight is 0 and both rows get 0*.
            RowNavigationFrame.Height = new GridLength(this.ReportViewerGrid.ActualHeight * 0.4, GridUnitType.Star);
            // The splitter height is read before SetBigColumeSplitter changes it; when 0.6 times
            // ActualHeight is below that height the result is negative, GridLength throws, and the
            // catch only logs it.
            RowReportFrame.Height = new GridLength(this.ReportViewerGrid.ActualHeight - this.RowNavigationFrame.Height.Value - this.RowSplitterFrame.Height.Value, GridUnitType.Star);

            this.SetBigColumeSplitter();

            // Set last, so a failure above leaves the flag as it was.
            this.bNavigationGridIsOpen = true;

         }
         catch (Exception ex)
         {
            this.objLogger.Log(ex);
         }
      }

      private void CloseNavigationGrid()
      {
         try
         {
            // Close the navigation area
            this.RowNavigationFrame.Height = new GridLength(0, GridUnitType.Star);
            // 0* and 1* give the report row all height left after the splitter row.
            this.RowReportFrame.Height = new GridLength(1, GridUnitType.Star);

            this.SetSmallColumeSplitter();

            // Set last for the same reason as in OpenNavigationGrid.
            this.bNavigationGridIsOpen = false;

         }
         catch (Exception ex)
         {
            this.objLogger.Log(ex);
         }
      }

      private void SetBigColumeSplitter()
      {
         // Show the navigation splitter
         this.RowSplitterFrame.Height = new GridLength(5);
         // The row height and the splitter control height are kept equal, 5 pixels while the
         // navigation row is open.
         this.NavSplitter.Height = 5;
      }

      private void SetSmallColumeSplitter()
      {
         // Only a small splitter panel border is needed for avoid resizing effects
         this.RowSplitterFrame.Height = new GridLength(0);
         // Zero height hides the splitter while the navigation row is collapsed.
         this.NavSplitter.Height = 0;
      }

      private void TraceSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
      {
         
      }

      /// <summary>
      /// Called after double clicking an uploadname
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void TempEcuItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
      {
         try
         {
            // The cast relies on the handler being attached only to ECUUploadTreeViewItem, as
            // FillNavigationTreeView does; any other sender throws InvalidCastException, which is
            // logged.
            ECUUploadTreeViewItem theEcuItem = (ECUUploadTreeViewItem)sender;

            if (this.theBrowser == null)
               this.theBrowser = new VDTBrowser();
            // Unlike ShowReport, the browser is pointed at the file before the frame shows it, and
            // no Refresh follows.
            this.theBrowser.Navigate(theEcuItem.ReportPath);
            this.TheReportBrowserFrame.Navigate(this.theBrowser);
         }
         catch (Exception ex)
         {
            // Errors here are only logged; the user sees no message box.
            this.objLogger.Log(ex);
         }
      }

      /// <summary>
      /// Called after pressing an uploadname
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void TempEcuItem_KeyDown(object sender, KeyEventArgs e)
      {
         try
         {
            // Key.Return and Key.Enter are the same value, so this matches the Enter key; other
            // keys are ignored.
            if (e.Key == Key.Return)
            {
               ECUUploadTreeViewItem theEcuItem = (ECUUploadTreeViewItem)sender;

               if (this.theBrowser == null)
                  this.theBrowser = new VDTBrowser();
               // Same navigation as the double-click handler.
               this.theBrowser.Navigate(theEcuItem.ReportPath);
               this.TheReportBrowserFrame.Navigate(this.theBrowser);
            }
         }
         catch (Exception ex)
         {
            // Logged only, as in the double-click handler.
            this.objLogger.Log(ex);
         }
      }


   }
}
