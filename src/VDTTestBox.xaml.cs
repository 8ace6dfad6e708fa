/*
 * A test console: the user types a raw request, sends it with Return or the Send button, and the
 * log box receives a Tx line plus either an Rx line or a red state line. Sending runs
 * Communication.SendRequest on a BackgroundWorker and handles the result in its completion handler
 * on the UI thread. strRequest is captured before the worker starts and read by both the worker
 * and the completion handler, while the disabled Send button and the IsBusy check keep one request
 * in flight. The log can be saved as plain text or cleared.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;
using VDT.ApplicationFramework;
using VDT.ApplicationFramework.CommunicationLayer;

namespace CallaRel.Pages
{
    public partial class VDTTestBox : VDTPage
    {
        /// <summary>
        /// Created on first send and reused for every later request, so the handlers are attached
        /// once.
        /// </summary>
        private BackgroundWorker sendRequestWorker = null;

        /// <summary>
        /// Trimmed request text, set on the UI thread before the worker starts; DoWork sends it and
        /// the completion handler echoes it as the Tx line.
        /// </summary>
        private string strRequest = "";

        public VDTTestBox()
        {
            this.InitializeComponent();
        }

        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.HelpPage = "WindowServiceTestbox.html";
            VDTPage.objGlobalDPLink.HelpPage = this.HelpPage;
            objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + Title;
        }

        private void Request_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Return on key-up sends through the same path as the button.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                this.SendRequestWorker();
            }
        }
        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            this.SendRequestWorker();
        }

        private void SendRequestWorker()
        {
            if (null == this.sendRequestWorker)
            {
                this.sendRequestWorker = new BackgroundWorker();
                this.sendRequestWorker.DoWork += new DoWorkEventHandler(this.sendRequestWorker_DoWork);
                this.sendRequestWorker.WorkerReportsProgress = false;
                this.sendRequestWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.sendRequestWorker_RunWorkerCompleted);
            }
            // A send while a request is running is ignored, not queued.
            if (!this.sendRequestWorker.IsBusy)
            {
                this.SendButton.IsEnabled = false;
                this.strRequest = this.RequestTextbox.Text.Trim();
                // Empty or whitespace-only input appends a prompt and re-enables the button
                // without starting the worker.
                if (this.strRequest != "")
                {
                    this.sendRequestWorker.RunWorkerAsync();
                }
                else
                {
                    // A range from ContentEnd to ContentEnd is empty, so setting its Text appends
                    // at the end of the document.
                    System.Windows.Documents.TextRange objText = new System.Windows.Documents.TextRange(this.ResponseBox.Document.ContentEnd, this.ResponseBox.Document.ContentEnd);
                    objText.Text = "Please enter request! " + Environment.NewLine;
                    this.ResponseBox.ScrollToEnd();
                    this.SendButton.IsEnabled = true;
                }
            }
        }
        private void sendRequestWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // If DoWork threw, reading e.Result throws, which the catch below logs; a
                // non-CommunicationResult value is skipped silently.
                CommunicationResult objResult = e.Result as CommunicationResult;
                if (null != objResult)
                {
                    String sResultText = "";
                    if (null != objResult.Result)
                    {
                        sResultText = objResult.Result;
                    }
                    System.Windows.Documents.TextRange objText = new System.Windows.Documents.TextRange(this.ResponseBox.Document.ContentEnd, this.ResponseBox.Document.ContentEnd);
                    objText.Text = "Tx: "+ this.strRequest.Trim() + Environment.NewLine;                    
                    // States ordered at or above Ok count as success and print the response; lower
                    // states print their message and any response text in red.
                    if (objResult.ResultState >= CommunicationResultState.Ok)
                    {
                        objText = new System.Windows.Documents.TextRange(this.ResponseBox.Document.ContentEnd, this.ResponseBox.Document.ContentEnd);
                        objText.Text = "Rx: " + sResultText.Trim() + Environment.NewLine;
                    }
                    else
                    {
                        objText = new System.Windows.Documents.TextRange(this.ResponseBox.Document.ContentEnd, this.ResponseBox.Document.ContentEnd);
                        objText.Text = "State: " + Transformer.CommunicationResultStateToMessage(objResult.ResultState) + "  :  " + sResultText + Environment.NewLine;
                        objText.ApplyPropertyValue(System.Windows.Documents.TextElement.ForegroundProperty, Brushes.Red);
                    }
                    this.ResponseBox.ScrollToEnd();
                }
            }
            catch (Exception objEx)
            {
                objLogger.Log(objEx);
            }
            // Outside the try so the button comes back even after an exception.
            this.SendButton.IsEnabled = true;
        }

        private void sendRequestWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // A new Communication per request; the worker is passed through to SendRequest.
            Communication objCommunication = new Communication();
            BackgroundWorker objBackgroundWorker = sender as BackgroundWorker;
            e.Result = objCommunication.SendRequest(objBackgroundWorker, this.strRequest);
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Covers the whole log, saved below as plain text without formatting or colors.
                System.Windows.Documents.TextRange objText = new System.Windows.Documents.TextRange(this.ResponseBox.Document.ContentStart, this.ResponseBox.Document.ContentEnd);
                FileStream objFile;
                SaveFileDialog objFileSave = new SaveFileDialog();
                objFileSave.DefaultExt = ".txt";
                objFileSave.Filter = "text documents (.txt)|*.txt";
                objFileSave.FileName = "VDTcommunicationTrace";
                Nullable<bool> result = objFileSave.ShowDialog();
                if (result == true)
                {
                    // FileMode.Create overwrites an existing file of the same name.
                    objFile = new FileStream(objFileSave.FileName, FileMode.Create);
                    objText.Save(objFile, System.Windows.DataFormats.Text);
                    objFile.Close();
               }
            }
            catch (Exception objEx)
            {
                objLogger.Log(objEx);
            }
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            // Empties the log only; strRequest and the request textbox are left unchanged.
            this.ResponseBox.Document.Blocks.Clear();
        }

        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            objGlobalDPLink.NavigateHome();
        }
    }
}
