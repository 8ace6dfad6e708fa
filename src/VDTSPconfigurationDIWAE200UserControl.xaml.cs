/*
 * Hosts a page that reads and writes a measurement-window configuration over diagnostic polling,
 * and keeps the page's bound data object up to date. A static nested state machine runs a
 * background loop. Each pass sends one request chosen by flags set from the UI: a requested read,
 * a requested write followed by a read-back, or otherwise a periodic poll. Each pass returns its
 * result through progress reports tagged 10, 20 or 30, which the machine turns into three events
 * that the page's handlers use to update SPObject and the message ticker. Loaded starts a read and
 * Unloaded stops the shared machine and drops it.
 */
using System;
using System.ComponentModel;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.BasicApplicationLayer.Security;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.DiagnosticLayer.Measurement.ISO9141;
using ZenririxDiagnosticThemes;
using VDT.Localization.Resources;
namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTSPconfigurationDIWAE200UserControl.xaml
    /// </summary>
    public partial class VDTSPconfigurationDIWAE200UserControl : UserControl
    {
        
        /// <summary>
        /// Data object the page binds to; the handlers either copy new data into the current
        /// instance or replace it with a fresh one, and replacing it raises the dependency-property
        /// change.
        /// </summary>
        public MeasurementWindow60h SPObject
        {
            get
            {
                return (MeasurementWindow60h)this.GetValue(SPObjectProperty);

            }
            set
            {
                this.SetValue(SPObjectProperty, value);
            }
        }
        /// <summary>
        /// Registered without metadata, so the default is null until the constructor assigns a
        /// fresh object.
        /// </summary>
        public static readonly DependencyProperty SPObjectProperty =
                                DependencyProperty.Register(
                                        name: "SPObject",
                                        propertyType: typeof(MeasurementWindow60h),
                                        ownerType: typeof(VDTSPconfigurationDIWAE200UserControl)
                                        );




        /// <summary>
        /// German defaults for the access-level label; GetMessageTexts overwrites them on every
        /// Loaded.
        /// </summary>
        string TXTrightRead = "Lesen";
        string TXTrightReadWrite = "Lesen und Schreiben";

        /// <summary>
        /// Read-status texts shown in the message ticker; also overwritten from resources on
        /// Loaded.
        /// </summary>
        string TXTread_StartRead = "Die Schaltprogrammkonfiguration wird gelesen ...";
        string TXTread_ReadOK = "Schaltprogrammkonfiguration erfolgreich eingelesen.";
        string TXTread_ReadNotOK = "Schaltprogrammkonfiguration konnte nicht eingelesen werden!";
        string TXTread_ReadunknownError = "Schaltprogrammkonfiguration konnte nicht eingelesen werden! Unbekannter Fehler";

        /// <summary>
        /// Write-status texts; only the start, success and not-accepted ones are shown by this
        /// page's handlers.
        /// </summary>
        string TXTwrite_StartWrite = "Die Schaltprogrammkonfiguration wird in die ECU übertragen ...";
        string TXTwrite_WriteOK = "Die Schaltprogrammkonfiguration wurde erfolgreich durchgeführt.";
        string TXTwrite_WriteNotOK = "Die Schaltprogrammkonfiguration konnte nicht durchgeführt werden!";
        string TXTwrite_WriteNotAccepted = "Die Schaltprogrammkonfiguration wurde von der ECU nicht akzeptiert!";
        string TXTwrite_WriteNegativeResponse = "Die Schaltprogrammkonfiguration wurde von der ECU nicht akzeptiert! Negativ Response!";
        string TXTwrite_WriteUnknownNotOK = "Die Schaltprogrammkonfiguration wurde von der ECU nicht akzeptiert! Unbekannter Fehler!";
        string TXTwrite_WriteComError = "Die Schaltprogrammkonfiguration wurde von der ECU nicht akzeptiert! Kommunikations-Fehler!";


        /// <summary>
        /// One machine is shared by every instance of the page. Each constructor adds its handlers
        /// to it, and Unloaded stops it and clears the field, so the next constructed page or
        /// the next Loaded starts a fresh worker.
        /// </summary>
        private static SPstatemachine internalStateMachine = null;

        /// <summary>
        /// Runs before Loaded, so Loaded finds the machine already present and does not subscribe
        /// the handlers a second time.
        /// </summary>
        public VDTSPconfigurationDIWAE200UserControl()
        {
            InitializeComponent();
            SPObject = new MeasurementWindow60h();
            if (internalStateMachine == null)
            {
                internalStateMachine = new SPstatemachine();
            }
            // Handlers are added every time a page is constructed while the machine exists, so one
            // machine can end up holding handlers of several page instances.
            internalStateMachine.event_ReadSPDataEventHandler += new ReadSPDataEventHandler(internalStateMachine_event_ReadSPDataEventHandler);
            internalStateMachine.event_ReadPUpositionEventHandler += new ReadPUpositionEventHandler(internalStateMachine_event_ReadPUpositionEventHandler);
            internalStateMachine.event_WriteSPDataEventHandler += new WriteSPDataEventHandler(internalStateMachine_event_WriteSPDataEventHandler);
        }

        /// <summary>
        /// Order matters: texts must be loaded before CheckUserLevel and the start message use
        /// them, and the lock is closed before the read is requested so the handler that reopens it
        /// always runs after.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            GetMessageTexts();
            CheckUserLevel();
            ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = false;
            // Clearing first leaves only the start message, which the read handler's result
            // message then follows.
            MessageTicker.Clear();
            MessageTicker.NewMessage(TXTread_StartRead, StateIcons.Run);
            // An earlier Unloaded stopped and cleared the machine; create it again.
            if (internalStateMachine == null)
            {
                internalStateMachine = new SPstatemachine();
                internalStateMachine.event_ReadSPDataEventHandler += new ReadSPDataEventHandler(internalStateMachine_event_ReadSPDataEventHandler);
                internalStateMachine.event_ReadPUpositionEventHandler += new ReadPUpositionEventHandler(internalStateMachine_event_ReadPUpositionEventHandler);
                internalStateMachine.event_WriteSPDataEventHandler += new WriteSPDataEventHandler(internalStateMachine_event_WriteSPDataEventHandler);
            }
            // Only sets a flag; the worker picks it up on its next pass, at most about one second
            // plus one poll later.
            internalStateMachine.ReadData();
        }

        /// <summary>
        /// Stops the shared machine, so any other instance still using it loses its updates until a
        /// Loaded creates a new one.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            StopInternalStateMachine();
        }

        private void GetMessageTexts()
        {
            // Looks up each text by key; a key that is missing makes GetString return null, and
            // that null replaces the German default.
            ResourceManager messages = new("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);

            TXTrightRead = messages.GetString("SP_Read");
            TXTrightReadWrite = messages.GetString("SP_ReadAndWrite");

            TXTread_StartRead = messages.GetString("SP_Reading");
            TXTread_ReadOK = messages.GetString("SP_ReadingOK");
            TXTread_ReadNotOK = messages.GetString("Sp_Error");
            TXTread_ReadunknownError = messages.GetString("Sp_ErrorUnknown");

            TXTwrite_StartWrite = messages.GetString("Sp_Transmit");
            TXTwrite_WriteOK = messages.GetString("Sp_Success");
            TXTwrite_WriteNotOK = messages.GetString("Sp_WriteError");
            TXTwrite_WriteNotAccepted = messages.GetString("Sp_NotAccepted");
            TXTwrite_WriteNegativeResponse = messages.GetString("Sp_NRC");
            TXTwrite_WriteUnknownNotOK = messages.GetString("Sp_WriteUnknownErrr");
            TXTwrite_WriteComError = messages.GetString("Sp_ComError");
        }

        /// <summary>
        /// Asks the security layer whether write access is allowed and reflects the answer in the
        /// UserLevelIsFree resource and the rights label.
        /// </summary>
        private void CheckUserLevel()
        {
            SecurityManager _checklevel = new();

            if (_checklevel.AccessSPconfigurationService())
            {
                ((NotifyBool)Resources["UserLevelIsFree"]).Value = true;
                RightsLevel.Content = TXTrightReadWrite;
            }
            else
            {
                ((NotifyBool)Resources["UserLevelIsFree"]).Value = false;
                RightsLevel.Content = TXTrightRead;
            }
        }

        /// <summary>
        /// Handles the result of a write and its read-back, tagged 30. It reopens the busy lock and
        /// then updates SPObject and the message from the event data.
        /// </summary>
        void internalStateMachine_event_WriteSPDataEventHandler(object sender, MeasurementWindow_60h_Write_EventArgs e)
        {
            try
            {
                ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = true;
                // Valid read-back data is copied into the existing object; otherwise the object is
                // replaced with an empty one.
                if (e.MeasurementData.DataIsValid == true)
                {
                    SPObject.MeasurementWindow = e.MeasurementData.MeasurementWindow;
                }
                else
                {
                    SPObject = new MeasurementWindow60h();
                }

                // The flag is true only when the read-back matched the written data; see
                // CheckWriteMeasurementResult.
                if (e.ConfigurationSuccessfully)
                {
                    MessageTicker.NewMessage(TXTwrite_WriteOK, StateIcons.Check);
                }
                else
                {
                    MessageTicker.NewMessage(TXTwrite_WriteNotAccepted, StateIcons.Critical);
                }
            }
            catch (Exception _Error)
            {
                // Any exception from the updates above is logged and the page falls back to an
                // empty object with the unknown-error text.
                Logger log = new();
                log.Log(_Error);
                MessageTicker.NewMessage(TXTread_ReadunknownError, StateIcons.Critical);
                SPObject = new MeasurementWindow60h();
            }
        }

        /// <summary>
        /// Handles an explicit read, tagged 10. Invalid data leaves SPObject as it was and shows
        /// the error text.
        /// </summary>
        void internalStateMachine_event_ReadSPDataEventHandler(object sender, MeasurementWindow_60h_EventArgs e)
        {
            try
            {
                ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = true;
                if (e.MeasurementData.DataIsValid == true)
                {
                    SPObject.MeasurementWindow = e.MeasurementData.MeasurementWindow;
                    MessageTicker.NewMessage(TXTread_ReadOK, StateIcons.Check);
                }
                else
                {
                    MessageTicker.NewMessage(TXTread_ReadNotOK, StateIcons.Critical);
                }
            }
            catch (Exception _Error)
            {
                Logger log = new();
                log.Log(_Error);
                MessageTicker.NewMessage(TXTread_ReadunknownError, StateIcons.Critical);
                SPObject = new MeasurementWindow60h();
            }
        }

        /// <summary>
        /// Receives the periodic poll (tag 20) about once per second while no request is pending,
        /// and copies only the switch state. It neither touches the busy lock nor catches
        /// exceptions; the raising method logs them.
        /// </summary>
        void internalStateMachine_event_ReadPUpositionEventHandler(object sender, MeasurementWindow_60h_EventArgs e)
        {
            SPObject.PUSwitchState = e.MeasurementData.PUSwitchState;
        }


        /// <summary>
        /// Safe to call more than once: after the first call the field is null and nothing happens.
        /// </summary>
        public void StopInternalStateMachine()
        {
            if (internalStateMachine != null)
            {
                internalStateMachine.StopMachine();
                // A stopped machine cannot restart, because its stop event is never reset;
                // clearing the field forces a new machine on the next Loaded.
                internalStateMachine = null;
            }
        } //StopInternalStateMachine


        /// <summary>
        /// Closes the lock and shows the start message before the request, matching the order in
        /// Loaded.
        /// </summary>
        private void ReadSPconfig_Click(object sender, RoutedEventArgs e)
        {
            ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = false;
            MessageTicker.Clear();
            MessageTicker.NewMessage(TXTread_StartRead, StateIcons.Run);
            // A fresh object is bound at once, so stale values disappear while the read is
            // running; the read handler fills this new object.
            SPObject = new MeasurementWindow60h();
            internalStateMachine.ReadData();
        }

        private void WriteSPData_Click(object sender, RoutedEventArgs e)
        {
            ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = false;
            MessageTicker.Clear();
            MessageTicker.NewMessage(TXTwrite_StartWrite, StateIcons.Run);
            // The request text comes from the bound object's current state; WriteData stores it
            // and the worker sends it on its next pass.
            String DATAtoWrite = SPObject.GetSPConfigurationWriteRequest();
            internalStateMachine.WriteData(DATAtoWrite);
        }

        #region internal classes
        /* +++++
         Intern Classes
         */

        internal class SPstatemachine
        {
            #region Variablendeklaration
            /// <summary>
            /// The read and write flags are set from the UI thread and reset by the worker after it
            /// handles them; the stop flag is only ever set.
            /// </summary>
            ManualResetEventSlim ReadDataRequested = new(false);
            ManualResetEventSlim WriteDataRequested = new(false);
            ManualResetEventSlim StopMachineRequested = new(false);
            /// <summary>
            /// Loop condition of DoWork; set false only once the stop flag is seen.
            /// </summary>
            bool EndlessRun = true;
            BackgroundWorker EndlessWorker;

            //Diagnosedaten
            string WriteDataRequest = "";
            /// <summary>
            /// Request used for every read, every read-back after a write and every periodic poll.
            /// </summary>
            string MesswertFensterRequest = "12 60";

            #endregion

            #region Events
            // Deklaration
            public event WriteSPDataEventHandler? event_WriteSPDataEventHandler;
            public event ReadSPDataEventHandler? event_ReadSPDataEventHandler;
            public event ReadPUpositionEventHandler? event_ReadPUpositionEventHandler;
            #endregion

            /// <summary>
            /// The field is always null here, so every new machine starts its own worker at once.
            /// If RunWorkerAsync is called on the UI thread, BackgroundWorker raises
            /// ProgressChanged there, so the page's handlers can touch UI elements.
            /// </summary>
            public SPstatemachine()
            {
                if (EndlessWorker == null)
                {
                    EndlessRun = true;
                    EndlessWorker = new BackgroundWorker();
                    EndlessWorker.WorkerSupportsCancellation = true;
                    EndlessWorker.WorkerReportsProgress = true;
                    EndlessWorker.DoWork += new DoWorkEventHandler(EndlessWorker_DoWork);
                    EndlessWorker.ProgressChanged += new ProgressChangedEventHandler(EndlessWorker_ProgressChanged);
                    EndlessWorker.RunWorkerAsync();
                }
            }

            /// <summary>
            /// Worker loop. On each pass it handles at most one request, and a read takes
            /// precedence over a write. The stop flag is checked only at the start of a pass, so
            /// stopping can take up to a poll plus about one second.
            /// </summary>
            private void EndlessWorker_DoWork(object? sender, DoWorkEventArgs e)
            {
                // One communication object is created per worker run and used for all of its
                // polls.
                Communication diag = new();
                if (sender is not BackgroundWorker worker)
                {
                    return;
                }

                do
                {
                    if (StopMachineRequested.IsSet)
                    {
                        EndlessRun = false;
                    }
                    else
                    {
                        try
                        {
                            if (ReadDataRequested.IsSet)
                            {
                                CommunicationResult _err = diag.DataPoll(null, MesswertFensterRequest);
                                Thread.Sleep(10);
                                MeasurementWindow_60h_EventArgs? EventReadSPData = CheckMeasurementResult(_err);
                                Thread.Sleep(10);
                                worker.ReportProgress(10, EventReadSPData);
                                // The flag is reset only after the result has been reported, so a
                                // ReadData call made during this pass is absorbed and is not run
                                // again.
                                ReadDataRequested.Reset();
                            }
                            else if (WriteDataRequested.IsSet)
                            {
                                // The write's own response is discarded; success is decided only
                                // by the read-back that follows.
                                _ = diag.DataPoll(null, WriteDataRequest);
                                Thread.Sleep(10);
                                CommunicationResult _err = diag.DataPoll(null, MesswertFensterRequest);
                                Thread.Sleep(10);
                                // The read-back result is checked against the request just sent.
                                MeasurementWindow_60h_Write_EventArgs? EventReadSPData = CheckWriteMeasurementResult(_err, WriteDataRequest);
                                worker.ReportProgress(30, EventReadSPData);
                                WriteDataRequested.Reset();
                            }
                            else
                            {
                                // Periodic poll while no request is pending; the result goes to
                                // the switch-state handler, whether or not it holds valid data.
                                CommunicationResult _err = diag.DataPoll(null, MesswertFensterRequest);
                                Thread.Sleep(10);
                                MeasurementWindow_60h_EventArgs? EventReadSPData = CheckMeasurementResult(_err);
                                Thread.Sleep(10);
                                worker.ReportProgress(20, EventReadSPData);
                            }
                        }
                        catch (Exception _Error)
                        {
                            Logger log = new();
                            log.Log(_Error);
                        }
                        // Sets the pacing of the loop, about one pass per second plus the poll and
                        // the short pauses.
                        Thread.Sleep(1000);
                    }
                } while (EndlessRun);
            }

            /// <summary>
            /// Turns a poll result into event data. A ResultState of zero or more counts as
            /// success, and the trimmed response text is handed to the measurement object. A
            /// negative state, or any exception (for example a null Result), yields event data with
            /// a fresh, empty object.
            /// </summary>
            private MeasurementWindow_60h_EventArgs CheckMeasurementResult(CommunicationResult result)
            {
                try
                {
                    MeasurementWindow_60h_EventArgs _EventReadSPData = new();
                    if (result.ResultState >= 0)
                    {
                        result.Result = result.Result.Trim();
                        _EventReadSPData.MeasurementData.MeasurementWindow = result.Result;
                        return _EventReadSPData;
                    }
                    else
                    {
                        _EventReadSPData.MeasurementData = new MeasurementWindow60h();
                        return _EventReadSPData;
                    }
                }
                catch (Exception _Error)
                {
                    Logger log = new();
                    log.Log(_Error);
                    return new MeasurementWindow_60h_EventArgs();
                }
            }

            /// <summary>
            /// Like CheckMeasurementResult, but also decides whether the write took effect, by
            /// comparing the read-back with the request. Failure, or any exception, gives
            /// ConfigurationSuccessfully false.
            /// </summary>
            private MeasurementWindow_60h_Write_EventArgs CheckWriteMeasurementResult(CommunicationResult result, string Request)
            {
                try
                {
                    MeasurementWindow_60h_Write_EventArgs _EventWriteSPData = new();
                    if (result.ResultState >= 0)
                    {
                        result.Result = result.Result.Trim();
                        _EventWriteSPData.MeasurementData.MeasurementWindow = result.Result;
                        _EventWriteSPData.ConfigurationSuccessfully = true;
                        // Drops the first six characters of the request and the first three of the
                        // response, then compares the rest. For example, request "AB CD 01 02"
                        // gives "01 02", and response "EF 01 02" gives "01 02", so the write
                        // counts as accepted. Strings shorter than these offsets throw, and the
                        // catch below reports failure.
                        if (Request.Substring(6).Trim() == result.Result.Substring(3).Trim())
                        {
                            _EventWriteSPData.ConfigurationSuccessfully = true;
                        }
                        else
                        {
                            _EventWriteSPData.ConfigurationSuccessfully = false;
                        }
                        return _EventWriteSPData;
                    }
                    else
                    {
                        _EventWriteSPData.MeasurementData = new MeasurementWindow60h();
                        _EventWriteSPData.ConfigurationSuccessfully = false;
                        return _EventWriteSPData;
                    }
                }
                catch (Exception _Error)
                {
                    // The returned default has ConfigurationSuccessfully false and an empty
                    // measurement object.
                    Logger log = new();
                    log.Log(_Error);
                    return new MeasurementWindow_60h_Write_EventArgs();
                }
            }

            /// <summary>
            /// Maps the progress tag to the event: 10 is a read, 20 a periodic poll and 30 a write.
            /// Other tags, and a payload of the wrong type, are ignored.
            /// </summary>
            private void EndlessWorker_ProgressChanged(object? sender, ProgressChangedEventArgs e)
            {
                int p = e.ProgressPercentage;
                switch (p)
                {
                    case 10:
                        if (e.UserState is MeasurementWindow_60h_EventArgs Args) 
                        OnReadSPDataChanged(Args);
                        break;
                    case 20:
                        if (e.UserState is MeasurementWindow_60h_EventArgs _Args)
                        OnReadPUpositionChanged(_Args);
                        break;
                    case 30:
                        if (e.UserState is MeasurementWindow_60h_Write_EventArgs __Args)
                        OnWriteSPDataChanged(__Args);
                        break;
                }
            }

            /// <summary>
            /// Exceptions from subscribers are logged here, so they do not propagate out of the
            /// ProgressChanged dispatch.
            /// </summary>
            protected virtual void OnWriteSPDataChanged(MeasurementWindow_60h_Write_EventArgs Args)
            {
                try
                {
                    if (event_WriteSPDataEventHandler != null) { event_WriteSPDataEventHandler(this, Args); }
                }
                catch (Exception _Error)
                {
                    Logger log = new();
                    log.Log(_Error);
                }
            } //OnWriteSPDataChanged

            protected virtual void OnReadSPDataChanged(MeasurementWindow_60h_EventArgs Args)
            {
                try
                {
                    if (event_ReadSPDataEventHandler != null) { event_ReadSPDataEventHandler(this, Args); }
                }
                catch (Exception _Error)
                {
                    Logger log = new();
                    log.Log(_Error);
                }
            } //OnReadSPDataChanged


            protected virtual void OnReadPUpositionChanged(MeasurementWindow_60h_EventArgs Args)
            {
                try
                {
                    if (event_ReadPUpositionEventHandler != null) { event_ReadPUpositionEventHandler(this, Args); }
                }
                catch (Exception _Error)
                {
                    Logger log = new();
                    log.Log(_Error);
                }
            } //OnReadPUpositionChanged


            /// <summary>
            /// Only signals the worker; the loop exits at the start of its next pass.
            /// </summary>
            public void StopMachine()
            {
                StopMachineRequested.Set();
            }

            /// <summary>
            /// Setting an event that is already set changes nothing, so repeated calls before the
            /// worker handles the first still lead to a single read.
            /// </summary>
            public void ReadData()
            {
                if (!ReadDataRequested.IsSet)
                {
                    ReadDataRequested.Set();
                }
            }

            /// <summary>
            /// The request text is replaced even if an earlier write is still pending, so the
            /// worker sends whichever text is stored when it reaches the write branch.
            /// </summary>
            public void WriteData(string Request)
            {
                WriteDataRequest = Request;
                if (!WriteDataRequested.IsSet)
                {
                    WriteDataRequested.Set();
                }
            }

        } //internalStateMachine



        /// <summary>
        /// Carries one measurement object from the worker to the UI; it is never null after
        /// construction unless a caller sets it so.
        /// </summary>
        public class MeasurementWindow_60h_EventArgs : EventArgs
        {
            MeasurementWindow60h objCalculated;
            public MeasurementWindow_60h_EventArgs()
            {
                objCalculated = new MeasurementWindow60h();
            }
            public MeasurementWindow60h MeasurementData
            {
                get
                {
                    return objCalculated;
                }
                set
                {
                    objCalculated = value;
                }
            }

        }

        /// <summary>
        /// Adds the write verdict to the measurement data; it defaults to false, which is also what
        /// the error paths return.
        /// </summary>
        public class MeasurementWindow_60h_Write_EventArgs : EventArgs
        {
            MeasurementWindow60h objCalculated;
            bool bConfigurationSuccessfully;
            public MeasurementWindow_60h_Write_EventArgs()
            {
                bConfigurationSuccessfully = false;
                objCalculated = new MeasurementWindow60h();
            }
            public MeasurementWindow60h MeasurementData
            {
                get
                {
                    return objCalculated;
                }
                set
                {
                    objCalculated = value;
                }
            }
            public bool ConfigurationSuccessfully
            {
                get
                {
                    return bConfigurationSuccessfully;
                }
                set
                {
                    bConfigurationSuccessfully = value;
                }
            }
        }

        //declarerter the delegates
        public delegate void ReadSPDataEventHandler(object sender, MeasurementWindow_60h_EventArgs e);
        public delegate void WriteSPDataEventHandler(object sender, MeasurementWindow_60h_Write_EventArgs e);
        public delegate void ReadPUpositionEventHandler(object sender, MeasurementWindow_60h_EventArgs e);
        #endregion
    }

}
