/*
 * Shows an SP configuration page that reads, polls and writes an ECU's SP configuration through
 * diagnostic requests and reports each outcome in a message ticker. A nested state machine runs a
 * background loop. On each pass it sends a queued four-identifier read, a queued write followed by
 * a read-back, or else a single poll request, then pauses two seconds. Each CommunicationResult
 * goes back through ReportProgress, where ProgressChanged turns the raw responses into
 * LID_SID_DataValue lists or request/response strings and raises a read, write or poll event; the
 * control's handlers feed these into SPObject and the ticker. The machine lives in a static field
 * shared by every instance: Loaded creates it when missing and queues a read, the two buttons
 * queue a read or a write, and Unloaded stops it and clears the field.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.DiagnosticLayer.SPconfiguration;
using VDT.BasicApplicationLayer.Security;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.BasicApplicationLayer.Defines;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTSPconfigurationDIWAUDSUserControl.xaml
    /// </summary>
    public partial class VDTSPconfigurationDIWAUDSUserControl : UserControl
    {
        /// <summary>
        /// Creates the data object first because SetBorderFrames reads SPObject.SPPosition. It then
        /// subscribes this instance's three handlers to the shared machine, whether that machine
        /// was just created here or already existed.
        /// </summary>
        public VDTSPconfigurationDIWAUDSUserControl()
        {
            InitializeComponent();
            SPObject = new DIWASPUDSconfigDP();
            SPObject.SPPositionChanged += new RoutedEventHandler(SPObject_SPPositionChanged);
            // Matches the highlight borders to the starting position; later changes arrive through
            // SPPositionChanged.
            SetBorderFrames();

            // The machine is static, so a second instance reuses the first one's machine and adds
            // its own handlers next to the existing ones.
            if (internalStateMachine == null)
            {
                internalStateMachine = new SPstatemachine();
            }
            internalStateMachine.event_PollDataEventHandler += new PollDataEventHandler(internalStateMachine_event_PollDataEventHandler);
            internalStateMachine.event_ReadDataEventHandler += new ReadDataEventHandler(internalStateMachine_event_ReadDataEventHandler);
            internalStateMachine.event_WriteDataEventHandler += new WriteDataEventHandler(internalStateMachine_event_WriteDataEventHandler);

        }
        /// <summary>
        /// Wraps the SPObjectProperty dependency property, so XAML bindings and this code-behind
        /// share the same data object.
        /// </summary>
        public DIWASPUDSconfigDP SPObject
        {
            get { return (DIWASPUDSconfigDP)GetValue(SPObjectProperty); }
            set { SetValue(SPObjectProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SPObject.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SPObjectProperty =
            DependencyProperty.Register("SPObject", typeof(DIWASPUDSconfigDP), typeof(VDTSPconfigurationDIWAUDSUserControl));

        /// <summary>
        /// Holds the last request string built from SPObject for a write; it is only assigned,
        /// right before being queued on the machine.
        /// </summary>
        String Request = "";

        /// <summary>
        /// German defaults that GetMessageTexts overwrites with localized resource strings when the
        /// control loads.
        /// </summary>
        String TXTrightRead = "Lesen";
        String TXTrightReadWrite = "Lesen und Schreiben";
        String TXTread_StartRead = "Die Schaltprogrammkonfiguration wird gelesen ...";
        String TXTread_ReadOK = "Schaltprogrammkonfiguration erfolgreich eingelesen.";
        String TXTread_ReadNotOK = "Schaltprogrammkonfiguration konnte nicht eingelesen werden!";
        String TXTread_ReadunknownError = "Schaltprogrammkonfiguration konnte nicht eingelesen werden! Unbekannter Fehler";
        String TXTwrite_StartWrite = "Die Schaltprogrammkonfiguration wird in die ECU übertragen ...";
        String TXTwrite_WriteOK = "Die Schaltprogrammkonfiguration wurde erfolgreich durchgeführt.";
        String TXTwrite_WriteNotOK = "Die Schaltprogrammkonfiguration konnte nicht durchgeführt werden!";
        String TXTwrite_WriteNotAccepted = "Die Schaltprogrammkonfiguration wurde von der ECU nicht akzeptiert!";
        String TXTwrite_WriteNegativeResponse = "Die Schaltprogrammkonfiguration wurde von der ECU nicht akzeptiert! Negativ Response!";
        String TXTwrite_WriteUnknownNotOK = "Die Schaltprogrammkonfiguration wurde von der ECU nicht akzeptiert! Unbekannter Fehler!";
        String TXTwrite_WriteComError = "Die Schaltprogrammkonfiguration wurde von der ECU nicht akzeptiert! Kommunikations-Fehler!";

        #region UserControl events

        /// <summary>
        /// Runs each time the control enters the visual tree. Texts are loaded before
        /// CheckUserLevel and the ticker message so that both show localized strings.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            GetMessageTexts();
            CheckUserLevel();

            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = false;                //Don't allow next BackgroundWorker
            MessageTicker.Clear();
            MessageTicker.NewMessage(TXTread_StartRead, ZenririxDiagnosticThemes.StateIcons.Yellow);
            // An earlier Unloaded stopped and cleared the machine; create it again.
            if (internalStateMachine == null)
            {
                internalStateMachine = new SPstatemachine();
                internalStateMachine.event_PollDataEventHandler += new PollDataEventHandler(internalStateMachine_event_PollDataEventHandler);
                internalStateMachine.event_ReadDataEventHandler += new ReadDataEventHandler(internalStateMachine_event_ReadDataEventHandler);
                internalStateMachine.event_WriteDataEventHandler += new WriteDataEventHandler(internalStateMachine_event_WriteDataEventHandler);
            }
            // Only raises the read flag; the background loop picks it up on its next pass, and the
            // result returns through internalStateMachine_event_ReadDataEventHandler, which frees
            // the lock again.
            internalStateMachine.ReadData();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            StopInternalStateMachine();
        }

        /// <summary>
        /// After this call the field is null until UserControl_Loaded creates a new machine.
        /// ReadSPconfig_Click and WriteSPData_Click run only while the control is loaded.
        /// </summary>
        public void StopInternalStateMachine()
        {
            if (internalStateMachine != null)
            {
                // StopMachine only sets a flag, so the worker can still finish the transfer it is
                // running and report it before its loop ends.
                internalStateMachine.StopMachine();
                internalStateMachine = null;
            }
        }

        /// <summary>
        /// Raised by SPObject when its position changes, for example after a read or poll fills it,
        /// so the highlighted border stays in step with the data.
        /// </summary>
        private void SPObject_SPPositionChanged(object sender, RoutedEventArgs e)
        {
            SetBorderFrames();
        }

        #endregion UserControl events

        #region MessageTicker setup

        /// <summary>
        /// Replaces every message field from the Messages resource set for the current UI culture.
        /// ResourceManager.GetString returns null for a missing key, and the field then becomes
        /// null instead of keeping its default.
        /// </summary>
        private void GetMessageTexts()
        {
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

        #endregion

        #region Private variables

        /// <summary>
        /// The field is static, so every instance of this control shares one machine. Unloading any
        /// instance stops that machine and clears the field, and the next constructor call or
        /// Loaded creates a fresh one.
        /// </summary>
        private static SPstatemachine internalStateMachine = null;

        #endregion

        #region private methods

        /// <summary>
        /// Sets the UserLevelIsFree resource flag and the rights label from a single
        /// SecurityManager check; read access is always shown, and write access depends on the
        /// result.
        /// </summary>
        private void CheckUserLevel()
        {
            SecurityManager SecMan = new SecurityManager();
            if (SecMan.AccessSPconfigurationService())
            {
                ((NotifyBool)this.Resources["UserLevelIsFree"]).Value = true;                               //Login in ok
                RightsLevel.Content = TXTrightReadWrite;
            }
            else
            {
                ((NotifyBool)this.Resources["UserLevelIsFree"]).Value = false;                              //No login permissions
                RightsLevel.Content = TXTrightRead;
            }

        }

        /// <summary>
        /// Makes exactly one of the three highlight borders opaque for a known position; any other
        /// value hides all three.
        /// </summary>
        private void SetBorderFrames()
        {
            switch (SPObject.SPPosition)
            {
                case DIWASPPosition.GND:
                    HighlightBorder_24V.Opacity = 0.0;
                    HighlightBorder_GND.Opacity = 1.0;
                    HighlightBorder_Open.Opacity = 0.0;
                    break;
                case DIWASPPosition.OPEN:
                    HighlightBorder_24V.Opacity = 0.0;
                    HighlightBorder_GND.Opacity = 0.0;
                    HighlightBorder_Open.Opacity = 1.0;
                    break;
                case DIWASPPosition.V24:
                    HighlightBorder_24V.Opacity = 1.0;
                    HighlightBorder_GND.Opacity = 0.0;
                    HighlightBorder_Open.Opacity = 0.0;
                    break;
                default:
                    HighlightBorder_24V.Opacity = 0.0;
                    HighlightBorder_GND.Opacity = 0.0;
                    HighlightBorder_Open.Opacity = 0.0;
                    break;
            }
        }

        #endregion

        #region UDS
        #region GUI Event Handler UDS

        /// <summary>
        /// Needs a non-null internalStateMachine, which holds only while the control is loaded. The
        /// result arrives through internalStateMachine_event_ReadDataEventHandler, which frees the
        /// lock again.
        /// </summary>
        private void ReadSPconfig_Click(object sender, RoutedEventArgs e)
        {
            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = false;                //Don't allow next BackgroundWorker
            MessageTicker.Clear();
            MessageTicker.NewMessage(TXTread_StartRead, ZenririxDiagnosticThemes.StateIcons.Yellow);

            // Passes a null list with the same true flag used for read results, so SPObject gets
            // this call before fresh data arrives.
            SPObject.SetUDSLIDData(null, true);
            internalStateMachine.ReadData();
        }

        /// <summary>
        /// Queues one write. The machine sends the request followed by a read of identifier "22 20
        /// 0B", and the write handler compares the two answers.
        /// </summary>
        private void WriteSPData_Click(object sender, RoutedEventArgs e)
        {
            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = false;                //Don't allow next BackgroundWorker
            MessageTicker.Clear();
            MessageTicker.NewMessage(TXTwrite_StartWrite, ZenririxDiagnosticThemes.StateIcons.Yellow);

            // The string from SPObject is sent unchanged as the first request. The write handler
            // later drops its first three characters before comparing, so the request is expected
            // to begin with a two-character code and a space.
            Request = SPObject.GetUDSLIDData();
            internalStateMachine.WriteData(Request);
        }

        #endregion GUI Event Handler

        private void internalStateMachine_event_WriteDataEventHandler(object sender, spWriteEventArgs e)
        {
            // Any exception in this block, such as from Substring on a short string, falls to the
            // catch, which logs it and shows the unknown-error text; the lock has already been
            // freed by then.
            try
            {
                ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = true;
                // DataIsValid is false only when the communication result state was negative, and
                // the ticker then reports a communication error.
                if (e.DataIsValid)
                {
                    // A response starting with "7f" in any letter case is the UDS
                    // negative-response code, so the ECU rejected the write itself.
                    if (e.Response.Substring(0, 2).ToLower() != "7f")
                    {
                        // Drops the first byte and its space from the write request and from the
                        // read-back response. For example, request "XX 20 0B 01" and read-back "YY
                        // 20 0B 01" both become "20 0B 01", so only the identifier and data are
                        // compared.
                        string Block1Request = e.Request.Substring(3, e.Request.Length - 3);
                        string Block1Response = e.ReadBackEOL.Substring(3, e.ReadBackEOL.Length - 3);
                        // The comparison ignores letter case. A mismatch means the ECU answered
                        // positively but returns different data on read-back, and the ticker
                        // reports this as not accepted.
                        if (Block1Request.ToLower() == Block1Response.ToLower())
                        {
                            MessageTicker.NewMessage(TXTwrite_WriteOK, ZenririxDiagnosticThemes.StateIcons.Green);
                        }
                        else
                        {
                            MessageTicker.NewMessage(TXTwrite_WriteNotAccepted, ZenririxDiagnosticThemes.StateIcons.Red);
                        }
                    }
                    else
                    {
                        MessageTicker.NewMessage(TXTwrite_WriteNegativeResponse, ZenririxDiagnosticThemes.StateIcons.Red);
                    }
                }
                else
                {
                    MessageTicker.NewMessage(TXTwrite_WriteComError, ZenririxDiagnosticThemes.StateIcons.Red);
                }
            }
            catch (Exception ex)
            {
                // Logs with a new Logger each time, here and in every other catch block.
                Logger LoggerInstance = new Logger();
                LoggerInstance.Log(ex);
                MessageTicker.NewMessage(TXTwrite_WriteUnknownNotOK, ZenririxDiagnosticThemes.StateIcons.Red);
            }
        }

        /// <summary>
        /// Receives the read result on the thread that created the machine, which is why it can
        /// touch the ticker and SPObject directly when that thread is the UI thread.
        /// </summary>
        private void internalStateMachine_event_ReadDataEventHandler(object sender, spReadEventArgs e)
        {
            try
            {
                ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = true;
                // On success, DataList holds four entries in the fixed order "22 20 0B", "22 21
                // 0B", "22 22 0B", "22 23 0B", as built in EndlessWorker_ProgressChanged.
                if (e.DataIsValid)
                {
                    // The true flag separates a user-started read from the poll path, which passes
                    // false with a single entry.
                    SPObject.SetUDSLIDData(e.DataList, true);
                    UpdateSensoTopTXT();
                    MessageTicker.NewMessage(TXTread_ReadOK, ZenririxDiagnosticThemes.StateIcons.Green);
                }
                else
                {
                    MessageTicker.NewMessage(TXTread_ReadNotOK, ZenririxDiagnosticThemes.StateIcons.Red);
                }
            }
            catch (Exception ex)
            {
                Logger LoggerInstance = new Logger();
                LoggerInstance.Log(ex);
                MessageTicker.NewMessage(TXTread_ReadunknownError, ZenririxDiagnosticThemes.StateIcons.Red);
            }
        }

        /// <summary>
        /// Polls leave the BackgroundWorkerLock and the ticker alone, so background refreshes
        /// neither enable nor disable the read and write actions. An invalid poll is ignored
        /// silently.
        /// </summary>
        private void internalStateMachine_event_PollDataEventHandler(object sender, spPollEventArgs e)
        {
            try
            {
                if (e.DataIsValid)
                {
                    // Passes the one-entry list for "22 20 0B" with the false flag; any exception
                    // is logged and nothing is shown to the user.
                    SPObject.SetUDSLIDData(e.DataList, false);
                    UpdateSensoTopTXT();
                }
            }
            catch (Exception ex)
            {
                Logger LoggerInstance = new Logger();
                LoggerInstance.Log(ex);
            }
        }

        /// <summary>
        /// Rewrites the description only when the slider maximum from the ECU data differs from
        /// 100.
        /// </summary>
        private void UpdateSensoTopTXT()
        {
            if (SPObject.ConfigurationV24.SensoTopSliderMax != 100)          //Value is not default, so may varianc has a restriction
            {
                // Both spellings are replaced and the space is dropped: with a maximum of 80, "bis
                // 100 %" becomes "bis 80%". Because the text itself is rewritten, a later call
                // finds no "100" left to replace.
                TXTSensoTopdescription.Text = TXTSensoTopdescription.Text.Replace("100%", SPObject.ConfigurationV24.SensoTopSliderMax.ToString() + "%");
                TXTSensoTopdescription.Text = TXTSensoTopdescription.Text.Replace("100 %", SPObject.ConfigurationV24.SensoTopSliderMax.ToString() + "%");
            }
        }
        #endregion UDS

        #region internal helper class
        /// <summary>
        /// Runs one BackgroundWorker loop per instance and accepts requests through three flags:
        /// ReadData, WriteData and StopMachine set them from the caller's thread, and the loop
        /// reads them on the worker thread. Results come back through ReportProgress, so the three
        /// events are raised in ProgressChanged on the thread that created the machine.
        /// </summary>
        internal class SPstatemachine
        {
            /// <summary>
            /// Takes effect only at the top of the next loop pass, after any running transfer and
            /// the two-second pause; the instance cannot be restarted afterwards.
            /// </summary>
            public void StopMachine()
            {
                StopMachineRequested.Set();
            }

            /// <summary>
            /// Calling this while a read is already pending has no effect, so repeated clicks add
            /// up to one read.
            /// </summary>
            public void ReadData()
            {
                if (!ReadDataRequested.IsSet)
                {
                    ReadDataRequested.Set();
                }
            }

            /// <summary>
            /// The request string is stored before the flag is set, so the loop never sees the flag
            /// without a request. A second call before the loop handles the first replaces the
            /// stored request.
            /// </summary>
            public void WriteData(String Request)
            {
                WriteDataRequest = Request;
                if (!WriteDataRequested.IsSet)
                {
                    WriteDataRequested.Set();
                }
            }

            /// <summary>
            /// EndlessWorker is an instance field and still null at this point, so every new
            /// machine starts its own worker. RunWorkerAsync captures the current synchronization
            /// context, and this is why progress reports reach the thread that built the machine.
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
            /// The ProgressPercentage value is used only as an event code (1 poll, 2 read, 3
            /// write), not as a percentage. UserState carries the CommunicationResult that DoWork
            /// passed in.
            /// </summary>
            private void EndlessWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                try
                {
                    if (e.ProgressPercentage == SendReadEvent)
                    {
                        CommunicationResult result = e.UserState as CommunicationResult;
                        spReadEventArgs args;
                        // A negative ResultState counts as a failed transfer and produces default
                        // arguments with DataIsValid false.
                        if (result.ResultState >= 0)
                        {
                            List<VDT.DiagnosticLayer.ECUFile.SubClasses.LID_SID_DataValue> ResultList = new List<VDT.DiagnosticLayer.ECUFile.SubClasses.LID_SID_DataValue>();
                            VDT.DiagnosticLayer.ECUFile.SubClasses.LID_SID_DataValue data0 = new VDT.DiagnosticLayer.ECUFile.SubClasses.LID_SID_DataValue();
                            // The indexes 0 to 3 match the order of the four requests that DoWork
                            // queues for a read; changing one list without the other mixes up
                            // identifiers and responses.
                            data0.Request = "22 20 0B";
                            data0.Response = result.ResultList[0].Trim();
                            // The "7F" check runs on the untrimmed response and is case-sensitive,
                            // while the stored response is trimmed. A response shorter than two
                            // characters throws, and the exception is logged with no event raised
                            // this time.
                            if (result.ResultList[0].Substring(0, 2) != "7F")
                            {
                                data0.ResponseTyp = VDT.DiagnosticLayer.Defines.ResponseTyp.Positiv;
                            }
                            else
                            {
                                data0.ResponseTyp = VDT.DiagnosticLayer.Defines.ResponseTyp.Negaitv;
                            }
                            ResultList.Add(data0);

                            VDT.DiagnosticLayer.ECUFile.SubClasses.LID_SID_DataValue data1 = new VDT.DiagnosticLayer.ECUFile.SubClasses.LID_SID_DataValue();
                            data1.Request = "22 21 0B";
                            data1.Response = result.ResultList[1].Trim();
                            if (result.ResultList[1].Substring(0, 2) != "7F")
                            {
                                data1.ResponseTyp = VDT.DiagnosticLayer.Defines.ResponseTyp.Positiv;
                            }
                            else
                            {
                                data1.ResponseTyp = VDT.DiagnosticLayer.Defines.ResponseTyp.Negaitv;
                            }
                            ResultList.Add(data1);

                            VDT.DiagnosticLayer.ECUFile.SubClasses.LID_SID_DataValue data2 = new VDT.DiagnosticLayer.ECUFile.SubClasses.LID_SID_DataValue();
                            data2.Request = "22 22 0B";
                            data2.Response = result.ResultList[2].Trim();
                            if (result.ResultList[2].Substring(0, 2) != "7F")
                            {
                                data2.ResponseTyp = VDT.DiagnosticLayer.Defines.ResponseTyp.Positiv;
                            }
                            else
                            {
                                data2.ResponseTyp = VDT.DiagnosticLayer.Defines.ResponseTyp.Negaitv;
                            }
                            ResultList.Add(data2);


                            VDT.DiagnosticLayer.ECUFile.SubClasses.LID_SID_DataValue data3 = new VDT.DiagnosticLayer.ECUFile.SubClasses.LID_SID_DataValue();
                            data3.Request = "22 23 0B";
                            data3.Response = result.ResultList[3].Trim();
                            if (result.ResultList[3].Substring(0, 2) != "7F")
                            {
                                data3.ResponseTyp = VDT.DiagnosticLayer.Defines.ResponseTyp.Positiv;
                            }
                            else
                            {
                                data3.ResponseTyp = VDT.DiagnosticLayer.Defines.ResponseTyp.Negaitv;
                            }
                            ResultList.Add(data3);

                            // Any element of ResultList that is missing throws here or above and
                            // ends in the catch, so a valid read event always carries exactly four
                            // entries.
                            args = new spReadEventArgs(true, ResultList);
                        }
                        else
                        {
                            args = new spReadEventArgs();
                        }
                        OnReadDataChanged(args);
                    }

                    // The branches are separate if statements, but each report carries just one
                    // code, so only one of them runs.
                    if (e.ProgressPercentage == SendWriteEvent)
                    {
                        CommunicationResult result = e.UserState as CommunicationResult;
                        spWriteEventArgs args;
                        if (result.ResultState >= 0)
                        {
                            VDT.DiagnosticLayer.ECUFile.SubClasses.LID_SID_DataValue dataWrite = new VDT.DiagnosticLayer.ECUFile.SubClasses.LID_SID_DataValue();
                            // Reads the stored WriteDataRequest when the report arrives, so a
                            // WriteData call made in between changes the request sent in the
                            // event.
                            dataWrite.Request = WriteDataRequest;
                            dataWrite.Response = result.ResultList[0].Trim();
                            if (result.ResultList[0].Substring(0, 2) != "7F")
                            {
                                dataWrite.ResponseTyp = VDT.DiagnosticLayer.Defines.ResponseTyp.Positiv;
                            }
                            else
                            {
                                dataWrite.ResponseTyp = VDT.DiagnosticLayer.Defines.ResponseTyp.Negaitv;
                            }

                            // Index 1 is the read-back of "22 20 0B" that DoWork queues right
                            // after the write request.
                            VDT.DiagnosticLayer.ECUFile.SubClasses.LID_SID_DataValue dataReadback = new VDT.DiagnosticLayer.ECUFile.SubClasses.LID_SID_DataValue();
                            dataReadback.Request = "22 20 0B";
                            dataReadback.Response = result.ResultList[1].Trim();
                            if (result.ResultList[1].Substring(0, 2) != "7F")
                            {
                                dataReadback.ResponseTyp = VDT.DiagnosticLayer.Defines.ResponseTyp.Positiv;
                            }
                            else
                            {
                                dataReadback.ResponseTyp = VDT.DiagnosticLayer.Defines.ResponseTyp.Negaitv;
                            }

                            // Passes trimmed strings so that the handler's Substring(3) cuts at
                            // the same spot in both the request and the read-back.
                            args = new spWriteEventArgs(true, WriteDataRequest.Trim(), dataWrite.Response.Trim(), dataReadback.Response.Trim());
                        }
                        else
                        {
                            args = new spWriteEventArgs();
                        }
                        OnWriteDataChanged(args);
                    }

                    // A poll sends only "22 20 0B", so only index 0 is read.
                    if (e.ProgressPercentage == SendPollEvent)
                    {
                        // The single poll request "22 20 0B" answers at index 0.
                        CommunicationResult result = e.UserState as CommunicationResult;
                        spPollEventArgs args;
                        if (result.ResultState >= 0)
                        {
                            List<VDT.DiagnosticLayer.ECUFile.SubClasses.LID_SID_DataValue> ResultList = new List<VDT.DiagnosticLayer.ECUFile.SubClasses.LID_SID_DataValue>();
                            VDT.DiagnosticLayer.ECUFile.SubClasses.LID_SID_DataValue data0 = new VDT.DiagnosticLayer.ECUFile.SubClasses.LID_SID_DataValue();
                            data0.Request = "22 20 0B";
                            data0.Response = result.ResultList[0].Trim();
                            if (result.ResultList[0].Substring(0, 2) != "7F")
                            {
                                data0.ResponseTyp = VDT.DiagnosticLayer.Defines.ResponseTyp.Positiv;
                            }
                            else
                            {
                                data0.ResponseTyp = VDT.DiagnosticLayer.Defines.ResponseTyp.Negaitv;
                            }
                            ResultList.Add(data0);

                            args = new spPollEventArgs(true, ResultList);
                        }
                        else
                        {
                            args = new spPollEventArgs();
                        }
                        OnPollDataChanged(args);
                    }
                }
                catch (Exception ex)
                {
                    Logger LoggerInstance = new Logger();
                    LoggerInstance.Log(ex);
                }

            }

            /// <summary>
            /// Loops on the worker thread until StopMachineRequested is seen. On each pass it calls
            /// StartCommunication, and a pending read wins over a pending write; with neither, it
            /// polls.
            /// </summary>
            private void EndlessWorker_DoWork(object sender, DoWorkEventArgs e)
            {
                Communication comm = null;
                // One Communication object serves the whole life of the loop and is used only from
                // this thread.
                comm = new Communication();
                BackgroundWorker worker = sender as BackgroundWorker;

                do
                {
                    // Setting EndlessRun here ends the do-while after this pass, with no
                    // communication and no pause.
                    if (StopMachineRequested.IsSet)
                    {
                        EndlessRun = false;
                    }
                    else
                    {
                        try
                        {
                            // Called on every pass, before whichever request is chosen.
                            comm.StartCommunication();

                            // When both flags are set, the read goes first and the write waits for
                            // a later pass.
                            if (ReadDataRequested.IsSet)
                            {
                                List<String> RequestList = new List<string>();
                                RequestList.Add("22 20 0B");
                                RequestList.Add("22 21 0B");
                                RequestList.Add("22 22 0B");
                                RequestList.Add("22 23 0B");

                                // The worker is passed only for reads; writes and polls pass null.
                                CommunicationResult tempResult = comm.SendRequest(worker, RequestList);
                                worker.ReportProgress(SendReadEvent, tempResult);
                                // The flag is cleared after the transfer and report, so a ReadData
                                // call made during the transfer finds it still set and is absorbed
                                // into this read.
                                ReadDataRequested.Reset();
                            }

                            else if (WriteDataRequested.IsSet)
                            {
                                // Write first, then read back "22 20 0B"; ProgressChanged expects
                                // the answers at indexes 0 and 1.
                                List<String> RequestList = new List<string>();
                                RequestList.Add(WriteDataRequest);
                                RequestList.Add("22 20 0B");

                                // A write request in progress cannot be stopped before it
                                // completes, because only the stop flag at the top of the loop
                                // ends the work.
                                CommunicationResult tempResult = comm.SendRequest(null, RequestList);
                                worker.ReportProgress(SendWriteEvent, tempResult);
                                WriteDataRequested.Reset();
                            }
                            else
                            {
                                List<String> RequestList = new List<string>();
                                RequestList.Add("22 20 0B");

                                // Polls go through DataPoll, not SendRequest, and do not clear any
                                // flag.
                                CommunicationResult tempResult = comm.DataPoll(null, RequestList);
                                worker.ReportProgress(SendPollEvent, tempResult);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger LoggerInstance = new Logger();
                            LoggerInstance.Log(ex);
                        }
                        // Runs after every pass that was not stopped, including ones that threw,
                        // so requests and polls are handled about every two seconds plus transfer
                        // time.
                        Thread.Sleep(2000);
                    }
                } while (EndlessRun == true);
            }

            /// <summary>
            /// Raised from ProgressChanged on the thread that created the machine; several control
            /// instances may be subscribed at once.
            /// </summary>
            public event ReadDataEventHandler event_ReadDataEventHandler;
            public event WriteDataEventHandler event_WriteDataEventHandler;
            public event PollDataEventHandler event_PollDataEventHandler;

            /// <summary>
            /// Each On method catches exceptions thrown by subscribers, so a failing handler is
            /// logged and does not reach ProgressChanged.
            /// </summary>
            protected virtual void OnReadDataChanged(spReadEventArgs Args)
            {
                try
                {
                    if (event_ReadDataEventHandler != null)
                    {
                        event_ReadDataEventHandler(this, (spReadEventArgs)Args);
                    }
                }
                catch (Exception ex)
                {
                    Logger LoggerInstance = new Logger();
                    LoggerInstance.Log(ex);
                }
            }

            protected virtual void OnWriteDataChanged(spWriteEventArgs Args)
            {
                try
                {
                    if (event_WriteDataEventHandler != null)
                    {
                        event_WriteDataEventHandler(this, (spWriteEventArgs)Args);
                    }
                }
                catch (Exception ex)
                {
                    Logger LoggerInstance = new Logger();
                    LoggerInstance.Log(ex);
                }
            }

            protected virtual void OnPollDataChanged(spPollEventArgs Args)
            {
                try
                {
                    if (event_PollDataEventHandler != null)
                    {
                        event_PollDataEventHandler(this, (spPollEventArgs)Args);
                    }
                }
                catch (Exception ex)
                {
                    Logger LoggerInstance = new Logger();
                    LoggerInstance.Log(ex);
                }
            }

            /// <summary>
            /// The three codes must differ, because ProgressChanged uses them to tell which request
            /// produced a result.
            /// </summary>
            int SendPollEvent = 1;
            int SendReadEvent = 2;
            int SendWriteEvent = 3;
            /// <summary>
            /// Used only as thread-safe flags through IsSet, Set and Reset; nothing waits on them.
            /// </summary>
            ManualResetEventSlim ReadDataRequested = new ManualResetEventSlim(false);
            ManualResetEventSlim WriteDataRequested = new ManualResetEventSlim(false);
            ManualResetEventSlim StopMachineRequested = new ManualResetEventSlim(false);
            /// <summary>
            /// Read only by the loop condition and set to false once a stop is seen.
            /// </summary>
            bool EndlessRun = true;
            /// <summary>
            /// Written by WriteData on the caller's thread and read by DoWork and ProgressChanged.
            /// </summary>
            String WriteDataRequest = "";
            private BackgroundWorker EndlessWorker;
        }
        /// <summary>
        /// Handler signatures for the machine's three events, one per argument type.
        /// </summary>
        public delegate void ReadDataEventHandler(object sender, spReadEventArgs e);
        public delegate void WriteDataEventHandler(object sender, spWriteEventArgs e);
        public delegate void PollDataEventHandler(object sender, spPollEventArgs e);

        /// <summary>
        /// Carries a read result. The default constructor marks a failure with an empty list, and
        /// the other one takes the four-entry list built in ProgressChanged.
        /// </summary>
        public class spReadEventArgs : EventArgs
        {
            public spReadEventArgs()
            {
                bDataIsValid = false;
                objResultList = new List<VDT.DiagnosticLayer.ECUFile.SubClasses.LID_SID_DataValue>();
            }

            public spReadEventArgs(bool valid, List<VDT.DiagnosticLayer.ECUFile.SubClasses.LID_SID_DataValue> DataList)
            {
                bDataIsValid = valid;
                objResultList = DataList;
            }

            private bool bDataIsValid;
            private List<VDT.DiagnosticLayer.ECUFile.SubClasses.LID_SID_DataValue> objResultList;

            public bool DataIsValid
            {
                get { return bDataIsValid; }
                set { this.bDataIsValid = value; }
            }

            public List<VDT.DiagnosticLayer.ECUFile.SubClasses.LID_SID_DataValue> DataList
            {
                get { return objResultList; }
                set { this.objResultList = value; }
            }
        }

        /// <summary>
        /// Carries a write result as three strings: the request sent, the ECU's answer, and the
        /// read-back response.
        /// </summary>
        public class spWriteEventArgs : EventArgs
        {
            public spWriteEventArgs()
            {
                bDataIsValid = false;
                // Only Response gets a placeholder here, and Request and ReadBackEOL stay null;
                // the write handler reads them only when DataIsValid is true.
                strResponse = Constants.strNotAvailable;
            }

            public spWriteEventArgs(bool valid, String Request, String Response, String readBackEOL)
            {
                bDataIsValid = valid;
                strResponse = Response;
                strRequest = Request;
                strReadBackKWPEOL = readBackEOL;
            }

            private bool bDataIsValid;
            private String strResponse;
            private String strRequest;
            private String strReadBackKWPEOL;

            public bool DataIsValid
            {
                get { return bDataIsValid; }
                set { this.bDataIsValid = value; }
            }
            public String ReadBackEOL
            {
                get { return this.strReadBackKWPEOL; }
                set { this.strReadBackKWPEOL = value; }
            }

            public String Response
            {
                get { return this.strResponse; }
                set { this.strResponse = value; }
            }
            public String Request
            {
                get { return this.strRequest; }
                set { this.strRequest = value; }
            }
        }

        /// <summary>
        /// Same shape as spReadEventArgs, but a valid poll carries a single entry for "22 20 0B".
        /// </summary>
        public class spPollEventArgs : EventArgs
        {
            public spPollEventArgs()
            {
                bDataIsValid = false;
                objResultList = new List<VDT.DiagnosticLayer.ECUFile.SubClasses.LID_SID_DataValue>();
            }

            public spPollEventArgs(bool valid, List<VDT.DiagnosticLayer.ECUFile.SubClasses.LID_SID_DataValue> DataList)
            {
                bDataIsValid = valid;
                objResultList = DataList;
            }

            private bool bDataIsValid;
            private List<VDT.DiagnosticLayer.ECUFile.SubClasses.LID_SID_DataValue> objResultList;

            public bool DataIsValid
            {
                get { return bDataIsValid; }
                set { this.bDataIsValid = value; }
            }

            public List<VDT.DiagnosticLayer.ECUFile.SubClasses.LID_SID_DataValue> DataList
            {
                get { return objResultList; }
                set { this.objResultList = value; }
            }
        }


        #endregion internal helper class

    }
}
