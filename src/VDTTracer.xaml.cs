/*
 * Shows a live trace of the diagnostic communication in a rich text box. Loading the page starts a
 * background worker that creates a Communication object, attaches handlers to its information,
 * state and trace events, reports once that it is ready, and then idles until cancellation is
 * requested. The event handlers forward each payload to the UI thread through the dispatcher.
 * There the Receive methods append formatted lines, insert separator lines between blocks and,
 * when auto-delete is on, clear the document after 100 counted entries. Buttons clear the document
 * or save it as a text file.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using VDT.ApplicationFramework;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.ApplicationFramework.CommunicationLayer;
using System.Threading;
using System.IO;
using System.Windows.Threading;
using VDT.BasicApplicationLayer.Threading;

namespace CallaRel.Pages
{
	/// <summary>
	/// Interaktionslogik für VDTTracer.xaml
	/// </summary>
	public partial class VDTTRacer : VDTPage
    {
        /// <summary>
        /// Prefixes and separator written into the trace document; strLines divides blocks of
        /// state, information and trace output.
        /// </summary>
        private string strStateMachine = "Zenririx Diagnostic Communication state machine: ";
        private string strGeneralInformation = "General information: ";
        private string strLines = "-------------------------------------------------------------------------------------------------------------------------------------------------------------------";
        /// <summary>
        /// bAutoDelete mirrors CBAutoDelete. iLineCounter counts received entries while it is on,
        /// and bPrintLine asks the next trace entry to start with a separator.
        /// </summary>
        private bool bAutoDelete = false;
        private int iLineCounter = 0;
        private bool bPrintLine = false;
        /// <summary>
        /// Last state written to the document; because it starts at TERMINATED, a first TERMINATED
        /// event prints no state line.
        /// </summary>
        private CommunicationState LastState = CommunicationState.TERMINATED;

        public VDTTRacer()
        {
            this.InitializeComponent();
        }

        #region communicationthread

        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.TraceDocumentBox.AppendText("Start communication thread ...");
                CBAutoDelete.IsChecked = bAutoDelete;

                // starte die Kommunikation
                BackgroundWorker worker = new BackgroundWorker();               
                // Progress reporting lets the worker signal, through ProgressChanged, that its
                // handlers are attached. The wait loop in EndlessWorker_DoWork ends only once
                // cancellation is requested.
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;
                new BackgroundworkerObserver().AddBackgroundWorker(worker);
                worker.ProgressChanged += new ProgressChangedEventHandler(EndlessWorker_ProgressChanged);
                worker.DoWork += new DoWorkEventHandler(EndlessWorker_DoWork);
                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void EndlessWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs for the single ReportProgress call made after the handlers are attached, and
            // completes the "Start communication thread ..." line.
            this.TraceDocumentBox.AppendText(" Done" + Environment.NewLine + Environment.NewLine);
        }

        private void EndlessWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The Communication instance is held only in this local variable while the loop below
            // runs. Its handlers forward every event to the dispatcher, because only the UI thread
            // may touch TraceDocumentBox.
            Communication myCommunicator = new Communication();
            myCommunicator.CommunicationInformationReceived += new Communication.CommunicationInformationEventHandler(objCommunicator_CommunicationInformationReceived);
            myCommunicator.CommunicationStateChanged += new CommunicationStateEventHandler(objCommunicator_CommunicationStateChanged);
            myCommunicator.CommunicationTraceChanged += new Communication.CommunicationTraceEventHandler(objCommunicator_CommunicationTraceChanged);

            // Kommunikation übernimmt jetzt das Senden per Event => der Thread wartet nur noch auf sein Abbruchsignal
            BackgroundWorker worker = sender as BackgroundWorker;
            worker.ReportProgress(99);
            // After the handlers are attached the thread only idles, waking every 2000 ms to check
            // CancellationPending, so a cancel request takes effect within about two seconds.
            do
            {
                Thread.Sleep(2000);
            }
            while (!worker.CancellationPending);
        }

        void objCommunicator_CommunicationTraceChanged(object sender, TraceEventArgs e)
        {
            try
            {
                // auf die GUI darf nur der UI-Thread zugreifen => Delegate
                CommunicationTraceDelegate loDelegate = Receive_CommunicationTrace;
                // BeginInvoke queues the call and returns at once, so the raising thread does not
                // wait for the document update; the array carries the single delegate argument.
                this.Dispatcher.BeginInvoke(loDelegate, new CommunicationTrace[] { e.Trace });
            }
            catch (Exception err)
            {
                objLogger.Log(err);
            }
        }

        void objCommunicator_CommunicationStateChanged(object sender, StateEventArgs e)
        {
            try
            {
                CommunicationStateDelegate loDelegate = Receive_CommunicationState;
                // State and ECU information are sent as two separate queued calls.
                this.Dispatcher.BeginInvoke(loDelegate, new object[] { e.communicationState });
                CommunicationECUinformationDelegate loDelegate2 = Receive_CommunicationECUinformation;
                this.Dispatcher.BeginInvoke(loDelegate2, new ECUinformation[] { e.ECUinfo });
            }
            catch (Exception err)
            {
                objLogger.Log(err);
            }
        }

        void objCommunicator_CommunicationInformationReceived(object sender, InformationEventArgs e)
        {
            try
            {
                CommunicationInformationDelegate loDelegate = Receive_CommunicationInfo;
                this.Dispatcher.BeginInvoke(loDelegate, new string[] { e.Info });
            }
            catch (Exception err)
            {
                objLogger.Log(err);
            }
        }

        private void Receive_CommunicationState(CommunicationState state)
        {
            try
            {
                // With auto-delete on, each received state, information and trace entry counts.
                // The 101st entry clears the document before its own text is written: the counter
                // goes from 100 to 101, which is above 100, and is reset to 0.
                if (bAutoDelete)
                {
                    iLineCounter++;
                    if (iLineCounter > 100)
                    {
                        TraceDocumentBox.Document.Blocks.Clear();
                        iLineCounter = 0;
                    }
                }

                // A state line is written only when the trace-only box is checked and the state
                // differs from the last written one. LastState is updated only here, so a repeated
                // state prints once.
                if ((CBOnlyTrace.IsChecked == true) && (state != LastState))
                {
                    LastState = state;
                    TextRange tr = new TextRange(TraceDocumentBox.Document.ContentEnd, TraceDocumentBox.Document.ContentEnd);
                    tr.Text = this.strLines + Environment.NewLine + this.strStateMachine + state.ToString() + Environment.NewLine;
                    tr.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Black);
                    TraceDocumentBox.ScrollToEnd();
                }
                // Set even when nothing was written, so the next trace entry opens with a
                // separator line.
                bPrintLine = true;
            }
            catch (Exception err)
            {
                objLogger.Log(err);
            }
        }

        private void Receive_CommunicationInfo(string info)
        {
            try
            {
                if (bAutoDelete)
                {
                    iLineCounter++;
                    if (iLineCounter > 100)
                    {
                        TraceDocumentBox.Document.Blocks.Clear();
                        iLineCounter = 0;
                    }
                }

                // Information text is written for every event while the box is checked, with no
                // filtering of repeats.
                if (CBOnlyTrace.IsChecked == true)
                {
                    TextRange tr = new TextRange(TraceDocumentBox.Document.ContentEnd, TraceDocumentBox.Document.ContentEnd);
                    tr.Text = this.strLines + Environment.NewLine + this.strGeneralInformation + info + Environment.NewLine;
                    tr.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Black);
                    TraceDocumentBox.ScrollToEnd();
                }
                bPrintLine = true;
            }
            catch (Exception err)
            {
                objLogger.Log(err);
            }
        }

        private void Receive_CommunicationECUinformation(ECUinformation ecuInfo)
        {
        }

        private void Receive_CommunicationTrace(CommunicationTrace trace)
        {
            try
            {
                if (bAutoDelete)
                {
                    iLineCounter++;
                    if (iLineCounter > 100)
                    {
                        TraceDocumentBox.Document.Blocks.Clear();
                        iLineCounter = 0;
                    }
                }

                // The separator is printed once before the run of trace entries that follows a
                // state or information event, and then bPrintLine is cleared.
                if (bPrintLine)
                {
                    TraceDocumentBox.AppendText(this.strLines + Environment.NewLine);
                }
                bPrintLine = false;

                // Trace text is split on '|' into transfer, Tx and Rx parts, and any further parts
                // are ignored. Split returns at least one element, so the data-transfer line is
                // always written; "X | 22 01 | 7F 22" gives three lines, with the Rx line in red.
                string[] split = trace.Trace.Split(new Char[] { '|' });

                if (split.Length >= 1)
                {
                    TextRange tr1 = new TextRange(TraceDocumentBox.Document.ContentEnd, TraceDocumentBox.Document.ContentEnd);
                    tr1.Text = "Data transfer: " + split[0].Trim() + Environment.NewLine;
                    tr1.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Black);
                }
                if (split.Length >= 2)
                {
                    TextRange tr2 = new TextRange(TraceDocumentBox.Document.ContentEnd, TraceDocumentBox.Document.ContentEnd);
                    tr2.Text = "Tx: " + split[1].Trim() + Environment.NewLine;
                    tr2.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Black);
                }
                if (split.Length >= 3)
                {
                    TextRange tr3 = new TextRange(TraceDocumentBox.Document.ContentEnd, TraceDocumentBox.Document.ContentEnd);
                    tr3.Text = "Rx: " + split[2].Trim() + Environment.NewLine;

                    try
                    {

                        // An Rx part starting with 7F is coloured red, and other Rx lines get no
                        // colour here. A trimmed Rx shorter than two characters makes Substring
                        // throw; that is logged and the line is set black.
                        if (split[2].Trim().Substring(0, 2) == "7F")
                        {
                            tr3.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Red);
                        }
                    }
                    catch (Exception err)
                    {
                        objLogger.Log(err);
                        tr3.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Black);
                    }
                }

                TraceDocumentBox.ScrollToEnd();
            }
            catch (Exception err)
            {
                objLogger.Log(err);
            }
        }

        #endregion
      

        #region Buttons
        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears the document but not iLineCounter, so auto-delete counting continues from
                // its current value.
                TraceDocumentBox.Document.Blocks.Clear();
            }
            catch (Exception err)
            {
                objLogger.Log(err);
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Covers the whole document; it is saved as DataFormats.Text, so colours are not
                // kept in the file.
                TextRange documentTextRange = new TextRange(TraceDocumentBox.Document.ContentStart, TraceDocumentBox.Document.ContentEnd);

                // Configure save file dialog box
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.DefaultExt = ".txt"; // Default file extension
                dlg.Filter = "text documents (.txt)|*.txt"; // Filter files by extension
                dlg.FileName = "VDTcommunicationTrace"; // Default file name
                // Show save file dialog box
                Nullable<bool> result = dlg.ShowDialog();
                // ShowDialog returns a nullable bool, and only an explicit true writes the file.
                // FileMode.Create overwrites an existing file of that name.
                if (result == true)
                {
                    // Save document
                    FileStream fs = new FileStream(dlg.FileName, FileMode.Create); // the desired file
                    documentTextRange.Save(fs, DataFormats.Text); // the serialization format
                    fs.Close();
                }
            }
            catch (Exception err)
            {
                objLogger.Log(err);
            }
        }

        private void CBAutoDelete_Click(object sender, RoutedEventArgs e)
        {
            // The counter is not reset on toggle, so switching auto-delete off and on again
            // resumes counting from the earlier value.
            bAutoDelete = (bool)CBAutoDelete.IsChecked;
        }


       

        #endregion
    }
}
