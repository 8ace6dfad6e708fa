/*
 * Shows a dialog with a list of imported parameter changes and an optional list of warning
 * messages, and sizes its grid rows to fit. Callers fill it through SetChanges and SetWarnings,
 * and each of these ends by calling SetDimensions. The layout depends only on the stored warnings,
 * so calling SetWarnings last makes sure the sizes match what is shown. Any exception in either
 * setter is logged and swallowed, and the dialog still opens.
 */
using System.Collections.Generic;
#region Using-Declarations

using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using VDT.BasicApplicationLayer.IO.Logging;
#endregion

namespace CallaRel.Pages 
{
    public partial class VDTEOLImportSynchronizingBox : Window
    {
        #region Private Data Members

            /// <summary>
            /// Holds the caller's list reference as passed to SetWarnings; it stays null until
            /// then, which SetDimensions treats as having no warnings.
            /// </summary>
            List<string> objWarningMessages;
        #endregion

        #region CTor
        public VDTEOLImportSynchronizingBox()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handlers
            private void Window_Loaded(object sender, RoutedEventArgs e)
            {
                // Clears any cursor forced app-wide before the dialog opened, such as a wait
                // cursor, so the normal cursor returns.
                Mouse.OverrideCursor = null;
                
            }
        #endregion

        #region Public Methods
            public void SetChanges(List<EOLparamterImportClass> ParamterList)
            {
                try
                {
                    if (ParamterList != null)
                    {
                        ChangesList.ItemsSource = ParamterList;
                    
                    }
                    else
                    {
                        ChangesList.ItemsSource = null;
                    }

                    // Uses whatever warnings are stored at this point, possibly none yet.
                    SetDimensions();

                }
                catch (Exception Ex)
                {
                    Logger objLogger = new Logger();
                    objLogger.Log(Ex);
                }
            }
            public void SetWarnings(List<string> WarningMessages)
            {
                try
                {
                    // Clearing first stops repeated calls from piling up duplicate entries.
                    WarningsList.Items.Clear();
                    objWarningMessages = WarningMessages;
                    if (objWarningMessages != null && objWarningMessages.Count > 0)
                    {
                        foreach (string message in objWarningMessages)
                        {
                            WarningsList.Items.Add(message);
                        }
                        
                    }

                    SetDimensions();


                }
                catch (Exception Ex)
                {
                    Logger objLogger = new Logger();
                    objLogger.Log(Ex);
                }
            }
        #endregion

        #region Event handlers
        private void OKButton_Click(object sender, RoutedEventArgs e)
            {
                // Setting DialogResult closes a window opened with ShowDialog, which then returns
                // true.
                DialogResult = true;
            }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
            {

            }
            #endregion

        private void SetDimensions()
            {
                // Both branches give the rows 540 in total: 240 plus 300 with warnings, or 0 plus
                // 540 without.
                if (objWarningMessages != null && objWarningMessages.Count > 0)
                {
                    this.RowWarnings.Height = new System.Windows.GridLength(240);
                    this.RowChanges.Height = new System.Windows.GridLength(300);
                    
                    // A list's height is its budget minus its vertical margins, so a margin of 10
                    // at the top and 10 at the bottom gives 200 - 20 = 180.
                    this.ChangesList.Height = 200 - ChangesList.Margin.Top - ChangesList.Margin.Bottom;
                    this.WarningsList.Height = 140 - WarningsList.Margin.Top - WarningsList.Margin.Bottom;

                }
                else
                {
                    this.RowWarnings.Height = new System.Windows.GridLength(0);
                    this.RowChanges.Height = new System.Windows.GridLength(540);


                    this.ChangesList.Height = 440 - ChangesList.Margin.Top - ChangesList.Margin.Bottom;


                }

                
            }
    }
}
