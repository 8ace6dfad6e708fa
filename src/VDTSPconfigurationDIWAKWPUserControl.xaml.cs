/*
 * Shows and edits the shift-program configuration of an ECU over KWP-style requests, with one
 * background state machine doing all ECU traffic. On load, the control refreshes its texts and the
 * user's rights, then asks the machine for a full read. The machine loops every two seconds: it
 * runs a pending read, else a pending write, else a short poll. It reports each result through
 * BackgroundWorker progress, so the nested event-args classes reach the control's handlers on the
 * UI thread. The machine is held in a static field shared by every instance, is stopped and set to
 * null on unload, and is rebuilt on the next load.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using VDT.BasicApplicationLayer.IO.Logging;
using ZenririxDiagnosticThemes;

using VDT.DiagnosticLayer.ECUFile.SubClasses;
using VDT.DiagnosticLayer.SPconfiguration;
using VDT.DiagnosticLayer.Defines;
using VDT.BasicApplicationLayer.Defines;
using VDT.BasicApplicationLayer.Security;
using VDT.ApplicationFramework.CommunicationLayer;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTSPconfigurationDIWAKWPUserControl.xaml
    /// </summary>
    public partial class VDTSPconfigurationDIWAKWPUserControl : UserControl
    {
        #region Dependency Properties
        /// <summary>
        /// Identifies the <see cref="SPObject"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SPObjectProperty =
            DependencyProperty.Register("SPObject", typeof(DIWASPKWPconfigDP), typeof(VDTSPconfigurationDIWAKWPUserControl));

        /// <summary>
        /// Wraps the dependency property holding the data object. The constructor replaces any
        /// bound value with a fresh instance, and every handler below reads and fills that
        /// instance.
        /// </summary>
        public DIWASPKWPconfigDP SPObject
        {
            get { return (DIWASPKWPconfigDP)GetValue(SPObjectProperty); }
            set { SetValue(SPObjectProperty, value); }
        }
        #endregion dependency properties

        /// <summary>
        /// internalStateMachine is a class, which is used to communicate with the ECU.
        /// </summary>
        private static SPstatemachine internalStateMachine = null;
        // Send buffer 
        private string Request = "";
        // Attached language strings
        private string TXTrightRead = "Lesen";
        private string TXTrightReadWrite = "Lesen und Schreiben";

        /// <summary>
        /// These German strings are only defaults: GetMessageTexts overwrites all of them on each
        /// load. If a key is missing from the resources, ResourceManager.GetString returns null,
        /// and the null replaces the default.
        /// </summary>
        private string TXTread_StartRead = "Die Schaltprogrammkonfiguration wird gelesen ...";
        private string TXTread_ReadOK = "Schaltprogrammkonfiguration erfolgreich eingelesen.";
        private string TXTread_ReadNotOK = "Schaltprogrammkonfiguration konnte nicht eingelesen werden!";
        private string TXTread_ReadunknownError = "Schaltprogrammkonfiguration konnte nicht eingelesen werden! Unbekannter Fehler";

        private string TXTwrite_StartWrite = "Die Schaltprogrammkonfiguration wird in die ECU übertragen ...";
        private string TXTwrite_WriteOK = "Die Schaltprogrammkonfiguration wurde erfolgreich durchgeführt.";
        private string TXTwrite_WriteNotOK = "Die Schaltprogrammkonfiguration konnte nicht durchgeführt werden!";
        private string TXTwrite_WriteNotAccepted = "Die Schaltprogrammkonfiguration wurde von der ECU nicht akzeptiert!";
        private string TXTwrite_WriteNegativeResponse = "Die Schaltprogrammkonfiguration wurde von der ECU nicht akzeptiert! Negativ Response!";
        private string TXTwrite_WriteUnknownNotOK = "Die Schaltprogrammkonfiguration wurde von der ECU nicht akzeptiert! Unbekannter Fehler!";
        private string TXTwrite_WriteComError = "Die Schaltprogrammkonfiguration wurde von der ECU nicht akzeptiert! Kommunikations-Fehler!";

        /// <summary>
        /// Order matters. InitializeComponent must create the highlight borders, and SPObject must
        /// exist, before SetBorderFrames reads SPObject.SPPosition. The state machine is created
        /// only if no other instance or earlier load already holds one. Otherwise this instance
        /// subscribes to the shared machine, so every live control receives the same results.
        /// </summary>
        public VDTSPconfigurationDIWAKWPUserControl()
        {
            InitializeComponent();
            // create new SO data transfer object and assign event
            SPObject = new DIWASPKWPconfigDP();
            // Re-highlights the selected border whenever the data object reports that its position
            // value changed.
            SPObject.SPPositionChanged += new RoutedEventHandler(SPObject_SPPositionChanged);
            // Sets the highlight once for the initial position of the freshly created object.
            SetBorderFrames();

            // create new state machine, if not exist
            if (internalStateMachine == null) 
                internalStateMachine = new SPstatemachine();


            // The machine raises these events from its ProgressChanged handler. That handler runs
            // on the thread that created the BackgroundWorker (here the UI thread), so the
            // handlers can touch controls directly.
            internalStateMachine.event_PollDataEventHandler += new PollDataEventHandler(internalStateMachine_event_PollDataEventHandler);
            internalStateMachine.event_ReadDataEventHandler += new ReadDataEventHandler(internalStateMachine_event_ReadDataEventHandler);
            internalStateMachine.event_WriteDataEventHandler += new WriteDataEventHandler(internalStateMachine_event_WriteDataEventHandler);
        }

        /// <summary>
        /// Runs on every load, including each return to this tab. Texts and rights are refreshed
        /// first so that the first ticker message is already localized. Then a full read is queued.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Read attached message Strings
            GetMessageTexts();

            // check user right
            CheckUserLevel();

            // create new state machine again, if it was stopped on unload
            if (internalStateMachine == null)
            {
                // Reached only after WriteSPData_Unloaded has stopped the machine and cleared the
                // static field. The new machine starts its worker loop in its constructor and
                // needs the three handlers attached again.
                internalStateMachine = new SPstatemachine();
                internalStateMachine.event_PollDataEventHandler += new PollDataEventHandler(internalStateMachine_event_PollDataEventHandler);
                internalStateMachine.event_ReadDataEventHandler += new ReadDataEventHandler(internalStateMachine_event_ReadDataEventHandler);
                internalStateMachine.event_WriteDataEventHandler += new WriteDataEventHandler(internalStateMachine_event_WriteDataEventHandler);
            }

            //start reading data
            ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = false;
            // Clears the previous session's messages. The read result arrives later through
            // internalStateMachine_event_ReadDataEventHandler, which frees the
            // BackgroundWorkerLock resource set to busy just above.
            MessageTicker.Clear();
            MessageTicker.NewMessage(TXTread_StartRead, StateIcons.Progress);
            // Only raises the read flag. The worker picks it up at the start of its next loop
            // cycle, which can be up to two seconds away.
            internalStateMachine.ReadData();
        }

        /// <summary>
        /// Loads every user-visible status text from the shared Messages resource set, using the
        /// current UI culture.
        /// </summary>
        private void GetMessageTexts()
        {
            // Looks up the resource base name in the assembly that holds the Messages type, so the
            // satellite assemblies next to that assembly supply the translations.
            System.Resources.ResourceManager rm = new System.Resources.ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);

            TXTrightRead = rm.GetString("SP_Read");
            TXTrightReadWrite = rm.GetString("SP_ReadAndWrite");

            TXTread_StartRead = rm.GetString("SP_Reading");
            TXTread_ReadOK = rm.GetString("SP_ReadingOK");
            TXTread_ReadNotOK = rm.GetString("Sp_Error");
            TXTread_ReadunknownError = rm.GetString("Sp_ErrorUnknown");

            TXTwrite_StartWrite = rm.GetString("Sp_Transmit");
            TXTwrite_WriteOK = rm.GetString("Sp_Success");
            TXTwrite_WriteNotOK = rm.GetString("Sp_WriteError");
            TXTwrite_WriteNotAccepted = rm.GetString("Sp_NotAccepted");
            TXTwrite_WriteNegativeResponse = rm.GetString("Sp_NRC");
            TXTwrite_WriteUnknownNotOK = rm.GetString("Sp_WriteUnknownErrr");
            TXTwrite_WriteComError = rm.GetString("Sp_ComError");
        }

        /// <summary>
        /// Sets the UserLevelIsFree resource to the result of the security check and shows the
        /// matching rights label. This sets only the resource value; the control's code reads it
        /// nowhere else.
        /// </summary>
        private void CheckUserLevel()
        {
            // A new SecurityManager is asked on every load, so a change in the user's rights takes
            // effect the next time the control is shown.
            if (new SecurityManager().AccessSPconfigurationService())
            {
                ((NotifyBool)Resources["UserLevelIsFree"]).Value = true;
                this.RightsLevel.Content = TXTrightReadWrite;
            }
            else
            {
                ((NotifyBool)Resources["UserLevelIsFree"]).Value = false;
                this.RightsLevel.Content = TXTrightRead;
            }
        }
 
        /// <summary>
        /// define the unloaded function. In this case stop internal state machine.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Everytime the user change the tab in diag tool, the unload function is
        /// called to stop internal state machine.
        /// </para>
        /// </remarks>
        private void WriteSPData_Unloaded(object sender, RoutedEventArgs e)
        {
            // After this the static machine is null until the control is loaded again, which
            // creates a new machine.
            StopInternalStateMachine();
        }

        /// <summary>
        /// Safe to call repeatedly: once the field is null, later calls do nothing.
        /// </summary>
        public void StopInternalStateMachine()
        {
            if (internalStateMachine != null)
            {
                // Only sets the stop flag. The worker notices it at the top of its next cycle,
                // after finishing any request in progress and its two-second sleep, so it can
                // still report one last result.
                internalStateMachine.StopMachine();
                // Clearing the shared reference makes the next load, in any instance, build a
                // fresh machine. Handlers attached to the old machine stay attached to it.
                internalStateMachine = null;
            }
        }

        /// <summary>
        /// give users visual feedback about selected SPPosition
        /// </summary>
        private void SPObject_SPPositionChanged(object sender, RoutedEventArgs e)
        {
            SetBorderFrames();
        }
        /// <summary>
        /// Makes exactly one of the three borders opaque for the positions GND, OPEN and 24V. Any
        /// other value hides all three.
        /// </summary>
        private void SetBorderFrames()
        {
            switch (SPObject.SPPosition)
            {
                case DIWASPPosition.SPPosition_GND:
                    HighlightBorder_24V.Opacity = 0;
                    HighlightBorder_GND.Opacity = 1;
                    HighlightBorder_Open.Opacity = 0;
                    break;

                case DIWASPPosition.SPPosition_OPEN:
                    HighlightBorder_24V.Opacity = 0;
                    HighlightBorder_GND.Opacity = 0;
                    HighlightBorder_Open.Opacity = 1;
                    break;

                case DIWASPPosition.SPPosition_24V:
                    HighlightBorder_24V.Opacity = 1;
                    HighlightBorder_GND.Opacity = 0;
                    HighlightBorder_Open.Opacity = 0;
                    break;

                // Covers position values outside the three handled ones, so no stale highlight
                // stays visible.
                default:
                    HighlightBorder_24V.Opacity = 0;
                    HighlightBorder_GND.Opacity = 0;
                    HighlightBorder_Open.Opacity = 0;
                    break;
            }
        }

        /// <summary>
        /// Callback function if write Data is completed 
        /// </summary>
        private void internalStateMachine_event_WriteDataEventHandler(object sender, spWriteEventArgs e)
        {
            // Any exception while checking the result, such as a Substring call on a response that
            // is too short, is logged and reported as an unknown write error.
            try
            {
                ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = true;

                // check result
                if (e.DataIsValid)
                {
                    // A response starting with 7F is treated as a negative response, as the state
                    // machine also does. Comparing in lower case accepts both 7F and 7f.
                    if (e.Response.Substring(0, 2).ToLower() != "7f")
                    {
                        // The write is accepted only if the configuration read back from the ECU
                        // matches what was sent. Which read-back is compared, and from which
                        // offset, depends on the configuration variant.
                        if (SPObject.ConfigurationVariantTyp == DIWASPConfigurationVariants.DIWA_KWP_EOL)
                        {
                            // Drops the first three characters of both strings. For the
                            // space-separated two-character groups used in this file, that is the
                            // leading group and its space: "AA BB CC" becomes "BB CC". The state
                            // machine fills ReadBackEOL with the trimmed response to the 21 4B
                            // request.
                            string strRequest = e.Request.Substring(3, e.Request.Length - 3);
                            string strRead = e.ReadBackEOL.Substring(3, e.ReadBackEOL.Length - 3);
                            // Matching is case-insensitive, so hex digits in upper or lower case
                            // compare equal.
                            if (strRequest.ToLower() == strRead.ToLower())
                                MessageTicker.NewMessage(TXTwrite_WriteOK, StateIcons.OK);
                            else
                                MessageTicker.NewMessage(TXTwrite_WriteNotAccepted, StateIcons.Error);
                        }
                        else if (SPObject.ConfigurationVariantTyp == DIWASPConfigurationVariants.DIWA_KWP_Klassik)
                        {
                            // Drops the first 15 characters, which is five two-character groups
                            // and their spaces in the space-separated format. The state machine
                            // fills ReadBackKlassik with the trimmed response to the 21 0B
                            // request.
                            string strRequest = e.Request.Substring(15, e.Request.Length - 15);
                            // The length taken here comes from the request string, not from the
                            // read-back. A read-back shorter than the request raises an exception,
                            // which the catch below reports as an unknown write error.
                            string strRead = e.ReadBackKlassik.Substring(15, e.Request.Length - 15);
                            if (strRequest.ToLower() == strRead.ToLower())
                                MessageTicker.NewMessage(TXTwrite_WriteOK, StateIcons.OK);
                            else
                                MessageTicker.NewMessage(TXTwrite_WriteNotAccepted, StateIcons.Error);
                        }
                        else
                            MessageTicker.NewMessage(TXTwrite_WriteNotOK, StateIcons.Error);
                    }
                    else
                        MessageTicker.NewMessage(TXTwrite_WriteNegativeResponse, StateIcons.Error);
                }
                else
                    MessageTicker.NewMessage(TXTwrite_WriteComError, StateIcons.Error);
            }
            catch (Exception ex)
            {
                // Frees the lock before reporting, on the error path too, because the lock was
                // already set free at the top of the try block.
                Logger logError = new Logger();
                logError.Log(ex);
                MessageTicker.NewMessage(TXTwrite_WriteUnknownNotOK, StateIcons.Error);
            }

        }

        /// <summary>
        /// Callback function if reading is completed 
        /// </summary>
        private void internalStateMachine_event_ReadDataEventHandler(object sender, spReadEventArgs e)
        {
            // The lock is freed first, so the buttons become usable again even if handling the
            // data throws.
            try
            {
                ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = true;

                // check result
                if (e.DataIsValid)
                {
                    // Passes the six results of the read, in request order, to the data object.
                    // The true argument distinguishes a full read from the polled update, which
                    // passes false.
                    SPObject.SetKWPLIDData(e.DataList, true);
                    // Runs after the data object is filled, so the slider maximum it reads is the
                    // value just received.
                    UpdateSensoTopTXT();
                    MessageTicker.NewMessage(TXTread_ReadOK, StateIcons.OK);
                }
                else
                    MessageTicker.NewMessage(TXTread_ReadNotOK, StateIcons.Error);
            }
            catch (Exception ex)
            {
                Logger logError = new Logger();
                logError.Log(ex);
                MessageTicker.NewMessage(TXTread_ReadunknownError, StateIcons.Error);
            }

        }

        /// <summary>
        /// Callback function if polling is completed 
        /// </summary>
        private void internalStateMachine_event_PollDataEventHandler(object sender, spPollEventArgs e)
        {
            // Invalid polls are ignored silently: no message is shown and the lock is left
            // unchanged, so the next cycle simply tries again.
            if (e.DataIsValid)
            {
                // A poll carries only the 21 0B and 21 3E results, so only that part of the data
                // object is refreshed.
                SPObject.SetKWPLIDData( e.DataList ,false);
                UpdateSensoTopTXT();
            }
        }
        /// <summary>
        /// Replaces the fixed 100 percent in the description with the current slider maximum. For
        /// example, a maximum of 80 turns "bis 100 %" into "bis 80%". After a replacement the text
        /// no longer contains "100%", so later calls with another maximum leave it unchanged. A
        /// maximum of exactly 100 changes nothing.
        /// </summary>
        private void UpdateSensoTopTXT()
        {
            if(SPObject.ConfigurationV24.SensoTopSliderMax!=100)
            {
                  TXTSensoTopdescription.Text = TXTSensoTopdescription.Text.Replace("100%",SPObject.ConfigurationV24.SensoTopSliderMax.ToString()+"%");
                  // The second replacement covers the spelling with a space before the percent
                  // sign. Whichever form appears in the text is rewritten to the form without the
                  // space.
                  TXTSensoTopdescription.Text = TXTSensoTopdescription.Text.Replace("100 %",SPObject.ConfigurationV24.SensoTopSliderMax.ToString()+"%");
            }
        }
        /// <summary>
        /// action handler for reading all data from the ECU
        /// </summary>
        /// <remarks>
        /// <para>
        /// Reset the current data and request a new read from the ECU.
        /// Update the message panel with the latest status.
        /// </para>
        /// </remarks>
        private void ReadSPconfig_Click(object sender, RoutedEventArgs e)
        {
            ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = false;
            // Same start sequence as UserControl_Loaded, triggered by the user.
            MessageTicker.Clear();
            MessageTicker.NewMessage(TXTread_StartRead, StateIcons.Progress);
            // Clears the displayed values before the new read, so values from an earlier read are
            // not shown as current while the request is pending.
            SPObject.SetKWPLIDData(null, true);
            // Assumes the machine exists. It is created on load, so the button is only reachable
            // while the control is loaded.
            internalStateMachine.ReadData();
        }

        /// <summary>
        /// action handler for sending all data to the ECU
        /// </summary>
        /// <remarks>
        /// <para>
        /// Get kwp sendy by type data and send it to the ECU via IP communication.
        /// Update the message panel with the latest status.
        /// The state machine's BackgroundWorker thread performs the write operation.
        /// </para>
        /// </remarks>
        private void WriteSPData_Click(object sender, RoutedEventArgs e)
        {
            ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = false;
            MessageTicker.Clear();
            MessageTicker.NewMessage(TXTwrite_StartWrite, StateIcons.Progress);

            // Stores the built request in the Request field and hands it to the machine. The
            // machine keeps its own copy in WriteDataRequest until the write cycle sends it.
            Request = SPObject.GetKWPLIDData();
            // If a write is already pending, this replaces its request string but raises no second
            // write. The next write cycle sends only the latest string.
            internalStateMachine.WriteData(Request);
        }
        /// <summary>
        /// Define Custom EventArgs for polling event
        /// </summary>
        /// <remarks>
        /// <para>
        /// Custom EventArgs are required to correctly tie the event that
        /// is advertised to the event object that is defined.
        /// </para>
        /// </remarks>  
        public class spPollEventArgs : EventArgs
        {
            private bool bDataIsValid;
            private System.Collections.Generic.List<LID_SID_DataValue> objResultList;

            /// <summary>
            /// Default state means failure: not valid, with an empty list. The machine uses it when
            /// the communication result state is negative.
            /// </summary>
            public spPollEventArgs()
            {
                this.bDataIsValid = false;
                this.objResultList = new System.Collections.Generic.List<LID_SID_DataValue>();
            }

            /// <summary>
            /// Keeps the caller's list reference; the list is not copied.
            /// </summary>
            public spPollEventArgs(bool valid, System.Collections.Generic.List<LID_SID_DataValue> DataList)
            {
                this.bDataIsValid = valid;
                this.objResultList = DataList;
            }

            public bool DataIsValid
            {
                get { return bDataIsValid; }
                set { bDataIsValid = value; }
            }
            public System.Collections.Generic.List<LID_SID_DataValue> DataList
            {
                get { return objResultList; }
                set { objResultList = value; }
            }
        }

        /// <summary>
        /// Define Custom EventArgs for read event
        /// </summary>
        /// <remarks>
        /// <para>
        /// Custom EventArgs are required to correctly tie the event that
        /// is advertised to the event object that is defined below.
        /// </para>
        /// </remarks>  
        public class spReadEventArgs : EventArgs
        {
            private bool bDataIsValid;
            private System.Collections.Generic.List<LID_SID_DataValue> objResultList;

            public spReadEventArgs()
            {
                this.bDataIsValid = false;
                this.objResultList = new System.Collections.Generic.List<LID_SID_DataValue>();
            }

            /// <summary>
            /// Keeps the caller's list reference. For a valid read, the list holds six entries in
            /// the order the worker requested them.
            /// </summary>
            public spReadEventArgs(bool valid, System.Collections.Generic.List<LID_SID_DataValue> DataList)
            {
                this.bDataIsValid = valid;
                this.objResultList = DataList;
            }

            public bool DataIsValid
            {
                get { return bDataIsValid; }
                set { bDataIsValid = value; }
            }
            public System.Collections.Generic.List<LID_SID_DataValue> DataList
            {
                get { return objResultList; }
                set { objResultList = value; }
            }
        }

        // Define Custom events (callbacks)
        public delegate void PollDataEventHandler(object sender, spPollEventArgs e);
        /// <summary>
        /// Used by SPstatemachine.event_ReadDataEventHandler. Like the poll delegate, it is
        /// declared inside the control, so the nested machine can name it directly.
        /// </summary>
        public delegate void ReadDataEventHandler(object sender, spReadEventArgs e);

        /// <summary>
        /// Define Custom EventArgs for write event
        /// </summary>
        /// <remarks>
        /// <para>
        /// Custom EventArgs are required to correctly tie the event that
        /// is advertised to the event object that is defined below.
        /// </para>
        /// </remarks>    
        public class spWriteEventArgs : EventArgs
        {
            private bool bDataIsValid;
            private string strResponse;
            private string strRequest;
            private string strReadBackKWPKlassik;
            private string strReadBackKWPEOL;
            
            /// <summary>
            /// Failure default. Request and the two read-backs stay null, which is why the write
            /// handler checks DataIsValid before touching them.
            /// </summary>
            public spWriteEventArgs()
            {
                this.bDataIsValid = false;
                // Gives Response a placeholder value from Constants instead of null for the
                // failure case.
                this.strResponse = Constants.strNotAvailable;

            }
            /// <summary>
            /// The argument order is request, response, EOL read-back, classic read-back. The
            /// worker's call must follow this order exactly.
            /// </summary>
            public spWriteEventArgs(bool valid, string Request, string Response, string readBackEOL, string readBackclassic)
            {
                this.bDataIsValid = valid;
                this.strResponse = Response;
                this.strRequest = Request;
                this.strReadBackKWPEOL = readBackEOL;
                this.strReadBackKWPKlassik = readBackclassic;

            }

            public bool DataIsValid
            {
                get { return bDataIsValid; }
                set { bDataIsValid = value; }
            }
            public string ReadBackEOL
            {
                get { return strReadBackKWPEOL; }
                set { strReadBackKWPEOL = value; }
            }
            public string ReadBackKlassik
            {
                get { return strReadBackKWPKlassik; }
                set { strReadBackKWPKlassik = value; }
            }
            public string Response
            {
                get { return strResponse; }
                set { strResponse = value; }
            }
            public string Request
            {
                get { return strRequest; }
                set { strRequest = value; }
            }
        }
        public delegate void WriteDataEventHandler(object sender, spWriteEventArgs e);

        /// <summary>
        /// Class definiton of SPstatemachine
        /// </summary>
        /// <remarks>
        /// <para>
        /// The <see cref="SPstatemachine"/> provides the back-end capabilities by performing
        /// the necessary functions to communicate with the ECU.
        ///
        /// SPstatemachine uses a worker thread to poll, read and write the data of the ECU.
        /// When a read or write is requested, the event is fired upon its completion.   
        /// </para>
        /// </remarks>   
        internal class SPstatemachine
        {
            /// <summary>
            /// Runs EndlessWorker_DoWork for the whole lifetime of the machine. Its ProgressChanged
            /// event is the only way results reach the UI.
            /// </summary>
            private BackgroundWorker EndlessWorker = null;
            /// <summary>
            /// These values are not percentages. They are passed as ProgressPercentage to tell the
            /// ProgressChanged handler which kind of result it holds.
            /// </summary>
            private int SendPollEvent = 1;
            private int SendReadEvent = 2;
            private int SendWriteEvent = 3;
            /// <summary>
            /// Used as cross-thread flags, not for waiting. The UI thread sets them and the worker
            /// tests IsSet and resets them after the matching cycle.
            /// </summary>
            private ManualResetEventSlim ReadDataRequested = new ManualResetEventSlim(false);
            private ManualResetEventSlim WriteDataRequested = new ManualResetEventSlim(false);
            private ManualResetEventSlim StopMachineRequested = new ManualResetEventSlim(false);
            /// <summary>
            /// Cleared only by the worker when it sees the stop flag, which ends the do-while loop
            /// and so the DoWork method.
            /// </summary>
            private bool EndlessRun = true;
            /// <summary>
            /// Written on the UI thread by WriteData and read by the worker when it builds the
            /// write request and the write result.
            /// </summary>
            private string WriteDataRequest = "";

            // The event
            public event ReadDataEventHandler event_ReadDataEventHandler;
            public event WriteDataEventHandler event_WriteDataEventHandler;
            public event PollDataEventHandler event_PollDataEventHandler;
            /// <summary>
            /// The worker is always null at this point in a new object, so every constructed
            /// machine starts its own loop immediately.
            /// </summary>
            public SPstatemachine()
            {

                if (EndlessWorker == null)
                {
                    // Prepare internal Endless worker to poll the SP configuration
                    EndlessRun = true;
                    // Progress reporting must be enabled, because results travel as ReportProgress
                    // calls. Cancellation is enabled, but the loop is stopped through
                    // StopMachineRequested.
                    EndlessWorker = new BackgroundWorker();
                    EndlessWorker.WorkerSupportsCancellation = true;
                    EndlessWorker.WorkerReportsProgress = true;
                    EndlessWorker.DoWork += new DoWorkEventHandler(EndlessWorker_DoWork);
                    EndlessWorker.ProgressChanged += new ProgressChangedEventHandler(EndlessWorker_ProgressChanged);

                    // Called from the control's constructor or load handler on the UI thread, so
                    // ProgressChanged is later raised on that thread's dispatcher.
                    EndlessWorker.RunWorkerAsync();
                }
            }

            /// <summary>
            /// external trigger to stop the endless Worker
            /// </summary>
            public void StopMachine()
            {
                // Non-blocking: the worker may still run one more request before it sees the flag.
                StopMachineRequested.Set();
            }

            /// <summary>
            /// external trigger to read the SP configuration
            /// </summary>
            public void ReadData()
            {
                // Setting an already set flag has no effect, so repeated clicks before the next
                // cycle still produce one read.
                if (ReadDataRequested.IsSet == false)
                    ReadDataRequested.Set();
            }
            /// <summary>
            /// external trigger to write SP configuration
            /// </summary>
            public void WriteData(string Request)
            {
                // The request string is stored before the flag is raised, so the worker never
                // sends a write without its data.
                WriteDataRequest = Request;
                if (WriteDataRequested.IsSet == false)
                    WriteDataRequested.Set();
            }


            /// <summary>
            /// Endless Worker will call the event on the caller (ProgressChanged)
            /// </summary>
            private void EndlessWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                try
                {
                    // Carries the CommunicationResult passed by the worker. Its ResultList entries
                    // follow the order of the request list that produced it.
                    CommunicationResult Message = e.UserState as CommunicationResult;
                    // Polling

                    if (e.ProgressPercentage == SendPollEvent)
                    {
                        VDTSPconfigurationDIWAKWPUserControl.spPollEventArgs iArgs;
                        // A ResultState of zero or above counts as success. Every branch then
                        // indexes ResultList directly, so a shorter list throws. The catch at the
                        // end logs the exception, and no event is raised for that cycle.
                        if (Message.ResultState >= 0)
                        {
                            System.Collections.Generic.List<LID_SID_DataValue> iAssemblyList = new System.Collections.Generic.List<LID_SID_DataValue>();
                            LID_SID_DataValue iItemData1 = new LID_SID_DataValue();
                            iItemData1.Request = "21 0B";
                            iItemData1.Response = Message.ResultList[0].Trim();
                            // Classifies each answer by its first two characters, using the 7F
                            // negative-response marker. The comparison is case-sensitive, and a
                            // response shorter than two characters throws.
                            if (Message.ResultList[0].Substring(0, 2) != "7F")
                                iItemData1.ResponseTyp = ResponseTyp.PositiveResponse;
                            else
                                iItemData1.ResponseTyp = ResponseTyp.NegativeResponse;
                            iAssemblyList.Add(iItemData1);

                            LID_SID_DataValue iItemData2 = new LID_SID_DataValue();
                            iItemData2.Request = "21 3E";
                            iItemData2.Response = Message.ResultList[1].Trim();
                            if (Message.ResultList[1].Substring(0, 2) != "7F")
                                iItemData2.ResponseTyp = ResponseTyp.PositiveResponse;
                            else
                                iItemData2.ResponseTyp = ResponseTyp.NegativeResponse;
                            iAssemblyList.Add(iItemData2);

                            // generate callback to gui
                            iArgs = new VDTSPconfigurationDIWAKWPUserControl.spPollEventArgs(true, iAssemblyList);
                        }
                        else
                            iArgs = new VDTSPconfigurationDIWAKWPUserControl.spPollEventArgs();// false value
                        // Raised for failed polls too, with DataIsValid false. The control's poll
                        // handler then ignores the result.
                        OnPollDataChanged(iArgs);

                    }
                    // Read 
                    else if (e.ProgressPercentage == SendReadEvent)
                    {
                        VDTSPconfigurationDIWAKWPUserControl.spReadEventArgs iArgs;
                        // Builds six entries whose request strings and order match the read list
                        // sent in EndlessWorker_DoWork. The receiving data object relies on this
                        // pairing.
                        if (Message.ResultState >= 0)
                        {
                            System.Collections.Generic.List<LID_SID_DataValue> iAssemblyList = new System.Collections.Generic.List<LID_SID_DataValue>();

                            //SPposition
                            LID_SID_DataValue iItemData1 = new LID_SID_DataValue();
                            iItemData1.Request = "21 0B";
                            iItemData1.Response = Message.ResultList[0].Trim();
                            if (Message.ResultList[0].Substring(0, 2) != "7F")
                                iItemData1.ResponseTyp = ResponseTyp.PositiveResponse;
                            else
                                iItemData1.ResponseTyp = ResponseTyp.NegativeResponse;
                            iAssemblyList.Add(iItemData1);

                            // Variant-0
                            LID_SID_DataValue iItemData2 = new LID_SID_DataValue();
                            iItemData2.Request = "21 4B";
                            iItemData2.Response = Message.ResultList[1].Trim();
                            if (Message.ResultList[1].Substring(0, 2) != "7F")
                                iItemData2.ResponseTyp = ResponseTyp.PositiveResponse;
                            else
                                iItemData2.ResponseTyp = ResponseTyp.NegativeResponse;
                            iAssemblyList.Add(iItemData2);

                            // Variant-1
                            LID_SID_DataValue iItemData3 = new LID_SID_DataValue();
                            iItemData3.Request = "BA 4B";
                            iItemData3.Response = Message.ResultList[2].Trim();
                            if (Message.ResultList[2].Substring(0, 2) != "7F")
                                iItemData3.ResponseTyp = ResponseTyp.PositiveResponse;
                            else
                                iItemData3.ResponseTyp = ResponseTyp.NegativeResponse;
                            iAssemblyList.Add(iItemData3);

                            LID_SID_DataValue iItemData4 = new LID_SID_DataValue();
                            iItemData4.Request = "BB 4B";
                            iItemData4.Response = Message.ResultList[3].Trim();
                            if (Message.ResultList[3].Substring(0, 2) != "7F")
                                iItemData4.ResponseTyp = ResponseTyp.PositiveResponse;
                            else
                                iItemData4.ResponseTyp = ResponseTyp.NegativeResponse;
                            iAssemblyList.Add(iItemData4);

                            LID_SID_DataValue iItemData5 = new LID_SID_DataValue();
                            iItemData5.Request = "BC 4B";
                            iItemData5.Response = Message.ResultList[4].Trim();
                            if (Message.ResultList[4].Substring(0, 2) != "7F")
                                iItemData5.ResponseTyp = ResponseTyp.PositiveResponse;
                            else
                                iItemData5.ResponseTyp = ResponseTyp.NegativeResponse;
                            iAssemblyList.Add(iItemData5);

                            LID_SID_DataValue iItemData6 = new LID_SID_DataValue();
                            iItemData6.Request = "21 3E";
                            iItemData6.Response = Message.ResultList[5].Trim();
                            if (Message.ResultList[5].Substring(0, 2) != "7F")
                                iItemData6.ResponseTyp = ResponseTyp.PositiveResponse;
                            else
                                iItemData6.ResponseTyp = ResponseTyp.NegativeResponse;
                            iAssemblyList.Add(iItemData6);


                            // generate callback to gui
                            iArgs = new VDTSPconfigurationDIWAKWPUserControl.spReadEventArgs(true, iAssemblyList);
                        }
                        else
                            iArgs = new VDTSPconfigurationDIWAKWPUserControl.spReadEventArgs();// false value
                        // Raised on both success and failure, so the control can always free its
                        // busy lock after a read.
                        OnReadDataChanged(iArgs);
                    }
                    // Write
                    else if (e.ProgressPercentage == SendWriteEvent)
                    {
                        VDTSPconfigurationDIWAKWPUserControl.spWriteEventArgs iArgs;
                        if (Message.ResultState >= 0)
                        {
                            LID_SID_DataValue iItemData1 = new LID_SID_DataValue();
                            // The write result pairs the sent request with the response at index
                            // 0. Indices 1 and 2 are the read-backs requested right after it in
                            // the same batch.
                            iItemData1.Request = WriteDataRequest;
                            iItemData1.Response = Message.ResultList[0].Trim();
                            if (Message.ResultList[0].Substring(0, 2) != "7F")
                                iItemData1.ResponseTyp = ResponseTyp.PositiveResponse;
                            else
                                iItemData1.ResponseTyp = ResponseTyp.NegativeResponse;

                            LID_SID_DataValue iItemData2 = new LID_SID_DataValue();
                            iItemData2.Request = "21 0B";
                            iItemData2.Response = Message.ResultList[1].Trim();
                            if (Message.ResultList[1].Substring(0, 2) != "7F")
                                iItemData2.ResponseTyp = ResponseTyp.PositiveResponse;
                            else
                                iItemData2.ResponseTyp = ResponseTyp.NegativeResponse;

                            // The event args below receive the response to 21 4B as the EOL
                            // read-back and the response to 21 0B as the classic read-back. The
                            // write handler compares each against the request according to the
                            // configuration variant.
                            LID_SID_DataValue iItemData3 = new LID_SID_DataValue();
                            iItemData3.Request = "21 4B";
                            iItemData3.Response = Message.ResultList[2].Trim();
                            if (Message.ResultList[2].Substring(0, 2) != "7F")
                                iItemData3.ResponseTyp = ResponseTyp.PositiveResponse;
                            else
                                iItemData3.ResponseTyp = ResponseTyp.NegativeResponse;


                            // generate callback to gui
                            iArgs = new VDTSPconfigurationDIWAKWPUserControl.spWriteEventArgs(true, WriteDataRequest.Trim(), iItemData1.Response.Trim(), iItemData3.Response.Trim(), iItemData2.Response.Trim());
                        }
                        else
                            iArgs = new VDTSPconfigurationDIWAKWPUserControl.spWriteEventArgs();// false value
                        // Raised on both success and failure, so the control can always free its
                        // lock and report the outcome.
                        OnWriteDataChanged(iArgs);
                    }
                }
                catch (Exception ex)
                {
                    Logger logError = new Logger();
                    logError.Log(ex);
                }

            }

            /// <summary>
            /// Endless Worker will peform the poll, read or write, then sends a progress change back to caller
            /// </summary>
            private void EndlessWorker_DoWork(object sender, DoWorkEventArgs e)
            {
                // One communication object serves the whole loop. StartCommunication is called on
                // it at the start of every cycle.
                Communication _ZENRIRIX_IPclient = null;
                _ZENRIRIX_IPclient = new Communication();

                // A reference to the invoking BackgroundWorker is required for reporting progress.
                BackgroundWorker iWorker = sender as BackgroundWorker;

                // This is the endless loop
                do
                {
                    // The stop flag is checked only at the top of each cycle, so a cycle already
                    // started finishes first.
                    if (StopMachineRequested.IsSet)
                        EndlessRun = false;
                    else
                    {
                        try
                        {
                            // A failure here or in any request is logged by the catch below, and
                            // no progress is reported for that cycle. The loop retries after the
                            // sleep.
                            _ZENRIRIX_IPclient.StartCommunication();
                            // A pending read takes priority. If a read and a write are both
                            // pending, the write runs in the following cycle, about two seconds
                            // later.
                            if (ReadDataRequested.IsSet)
                            {
                                System.Collections.Generic.List<string> Message = new System.Collections.Generic.List<string>();
                                Message.Add("21 0B");//get SP position V24, OPEN, GND
                                Message.Add("21 4B");// get SP config V24, OPEN
                                Message.Add("BA 4B");// get Klassik config V24
                                Message.Add("BB 4B");// get Klassik config OPEN
                                Message.Add("BC 4B");// get Klassik config GND
                                Message.Add("21 3E");// get SensoTop 
                                // The worker is passed for the read but not for the write or the
                                // poll. The results come back as one CommunicationResult for the
                                // whole batch.
                                CommunicationResult iResults = _ZENRIRIX_IPclient.SendRequest(iWorker, Message);
                                // send a callback of the read event
                                iWorker.ReportProgress(SendReadEvent, iResults);
                                // The flag is reset only after the read has been sent and
                                // reported. A read requested while this one runs is absorbed by
                                // this reset.
                                ReadDataRequested.Reset();
                            }
                            else if (WriteDataRequested.IsSet)
                            {
                                // Sends the write first, then reads back the two values that the
                                // write handler uses to confirm it was accepted.
                                System.Collections.Generic.List<string> Message = new System.Collections.Generic.List<string>();
                                Message.Add(WriteDataRequest);// set SP config
                                Message.Add("21 0B");//get SP position 
                                Message.Add("21 4B");// get SP config
                                CommunicationResult iResults = _ZENRIRIX_IPclient.SendRequest(null, Message);
                                // send a callback of the write event
                                iWorker.ReportProgress(SendWriteEvent, iResults);
                                // Resets after reporting, as for the read, so a write requested
                                // during this cycle is absorbed.
                                WriteDataRequested.Reset();
                            }
                            else
                            {
                                System.Collections.Generic.List<string> Message = new System.Collections.Generic.List<string>();
                                Message.Add("21 0B");//get SP position 
                                Message.Add("21 3E");// get SensoTop 
                                // Polling uses DataPoll rather than SendRequest and fetches only
                                // the position and the SensoTop value. It runs in every cycle with
                                // no pending read or write.
                                CommunicationResult iResults = _ZENRIRIX_IPclient.DataPoll(null, Message);
                                // send a callback of the poll event
                                iWorker.ReportProgress(SendPollEvent, iResults);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger logError = new Logger();
                            logError.Log(ex);
                        }
                        // Fixes the loop period. Polls, and the latency of read, write and stop
                        // requests, are all in steps of about two seconds.
                        System.Threading.Thread.Sleep(2000);
                    }
                } while (EndlessRun);// End of loop
            }

            /// <summary>
            /// function to setup callback on read event
            /// </summary>
            /// <param name="Args"></param>
            protected virtual void OnReadDataChanged(spReadEventArgs Args)
            {
                try
                {
                    // The null check skips raising the event when no handler is attached.
                    // Exceptions thrown inside the handlers are logged here instead of reaching
                    // the progress handler.
                    if (event_ReadDataEventHandler != null)
                        event_ReadDataEventHandler(this, Args);
                }
                catch (Exception ex)
                {
                    Logger logError = new Logger();
                    logError.Log(ex);
                }
            }
            /// <summary>
            /// Raises the write result to the subscribed controls, logging any exception from their
            /// handlers instead of passing it on.
            /// </summary>
            protected virtual void OnWriteDataChanged(spWriteEventArgs Args)
            {
                try
                {
                    if (event_WriteDataEventHandler != null)
                        event_WriteDataEventHandler(this, Args);
                }
                catch (Exception ex)
                {
                    Logger logError = new Logger();
                    logError.Log(ex);
                }
            }

            /// <summary>
            /// function to setup callback on polling event
            /// </summary>
            /// <param name="Args"></param>
            protected virtual void OnPollDataChanged(spPollEventArgs Args)
            {
                try
                {
                    // Unlike the read and write helpers, this has no null check. With no
                    // subscriber, the NullReferenceException is caught and logged.
                    event_PollDataEventHandler(this, Args);
                }
                catch (Exception ex)
                {
                    Logger logError = new Logger();
                    logError.Log(ex);
                }
            }
        };
    }
}
