/*
 * Drives a SORT control unit over KWP diagnostics from a WPF user control. One static state
 * machine runs a background loop that keeps the communication alive and polls measurement blocks
 * F0 and F1. When the UI asks, the loop instead sends start or stop requests for self driving,
 * automatic driving and calibration. Buttons only set ManualResetEventSlim flags on the machine.
 * On each pass the worker checks these flags in a fixed priority, handles at most one of them,
 * resets it, and otherwise polls. Results travel back through BackgroundWorker.ReportProgress,
 * whose progress code selects the typed event that every subscribed control uses to update its
 * measurement windows, calibration buttons and result texts.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer.Converter;
using VDT.DiagnosticLayer.Defines;
using VDT.DiagnosticLayer.ECUFile.SubClasses;
using VDT.DiagnosticLayer.Measurement.KWP;
using VDT.BasicApplicationLayer.IO.Logging;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaktionslogik für VDTSORTDriverKWPControl.xaml
    /// </summary>
    public partial class VDTSORTDriverKWPControl : UserControl
    {
        /// <summary>
        /// Logger for the control's own handlers. It is created in the constructor before the try
        /// block, so the catch there can already use it.
        /// </summary>
        private Logger objLogger;

        #region statemachine
        /// <summary>
        /// Shared by every instance of the control. The first constructor creates it, and later
        /// ones only subscribe their handlers, so all living controls receive the same poll and
        /// result events. StopInternalStateMachine sets it back to null, and the next constructor
        /// then builds a fresh machine.
        /// </summary>
        private static SORTstatemachine internalStateMachine = null;
        /// <summary>
        /// Owns the worker thread and all diagnostic traffic. Its public Start/Stop methods only
        /// set flags from the caller's thread. EndlessWorker_DoWork acts on those flags, and
        /// EndlessWorker_ProgressChanged turns the worker's reports back into typed events for the
        /// controls.
        /// </summary>
        internal class SORTstatemachine
        {
            #region Variablen
            /// <summary>
            /// Handler für endlose Messwertabfrage
            /// </summary>
            private BackgroundWorker EndlessWorker;
            /// <summary>
            /// Loop condition of DoWork. It is cleared only when StopMachineRequested is seen,
            /// which ends the worker after that pass.
            /// </summary>
            private bool EndlessRun = true;
            /// <summary>
            /// Request flags, set by the public methods on the UI thread and read by the worker.
            /// Each flag stays set until the worker has handled it, so a click that arrives between
            /// two passes is not lost.
            /// </summary>
            private ManualResetEventSlim StopMachineRequested = new ManualResetEventSlim(false);
            private ManualResetEventSlim StartSP5Requested = new ManualResetEventSlim(false);
            private ManualResetEventSlim StopSP5Requested = new ManualResetEventSlim(false);
            private ManualResetEventSlim StartAutomatRequested = new ManualResetEventSlim(false);
            private ManualResetEventSlim StopAutomatRequested = new ManualResetEventSlim(false);
            private ManualResetEventSlim StartCalibratingRequested = new ManualResetEventSlim(false);
            private ManualResetEventSlim StopCalibratingRequested = new ManualResetEventSlim(false);
            /// <summary>
            /// Event codes passed as the progress value of ReportProgress.
            /// EndlessWorker_ProgressChanged compares ProgressPercentage against them to pick the
            /// event to raise, so the five values must stay distinct.
            /// </summary>
            private int SendPollEventF0 = 1;
            private int SendPollEventF1 = 2;
            private int RequestEvent = 3;
            private int StartCalibrationEvent = 4;
            private int StopCalibrationEvent = 5;
            /// <summary>
            /// Measurement requests that are polled, F0 then F1, on every pass where no other
            /// request is pending.
            /// </summary>
            private string MeasurementRequestF0 = "21 F0";
            private string MeasurementRequestF1 = "21 F1";
            /// <summary>
            /// Latest poll state and response, overwritten by the worker after each DataPoll.
            /// </summary>
            private int LastMeasurementWindowResultState = 0;
            private string LastMeasurementWindowResult = "";
            /// <summary>
            /// Routine requests as space-separated hex bytes. The worker accepts a reply whose
            /// first five characters are the request with the service byte raised by 0x40. For
            /// example, "31 24" is answered by "71 24" and "32 22" by "72 22".
            /// </summary>
            private string RequestSP5Start = "31 23";
            private string RequestSP5Stop = "32 23";
            private string RequestAutomatStart = "31 24";
            private string RequestAutomatStop = "32 24";
            private string RequestStartCalibration = "31 22";
            private string RequestStopCalibration = "32 22";
            /// <summary>
            /// Calibration distance parts, two characters each. StartCalibration writes them on the
            /// UI thread, and the worker reads them on its own thread when it builds the
            /// calibration start request.
            /// </summary>
            private volatile string CalibrationDistanceByte1 = "";
            private volatile string CalibrationDistanceByte2 = "";
            /// <summary>
            /// Messages sent as UserState with RequestEvent and shown in LastResult. "OK" means the
            /// expected positive reply arrived. "Negative response" means some other reply text
            /// arrived. "Result error" means the result state failed or an exception was thrown.
            /// The stop texts are shared by SP5 stop and automatic stop.
            /// </summary>
            private string TXT_SORT_SP5_Start_OK = "Self driving start: OK";
            private string TXT_SORT_SP5_Start_NotOK = "Self driving start:  negative response";
            private string TXT_SORT_SP5_Start_Error = "Self driving start:  result error";
            private string TXT_SORT_Automat_Start_OK = "Automatic driving start: OK";
            private string TXT_SORT_Automat_NotOK = "Automatic driving:  negative response";
            private string TXT_SORT_Automat_Error = "Automatic driving:  result error";
            private string TXT_SORT_Stop_OK = "SORT stop: OK";
            private string TXT_SORT_Stop_NotOK = "SORT stop:  negative response";
            private string TXT_SORT_Stop_Error = "SORT stop:  result error";

            #endregion

            #region Konstruktoren und Destruktoren
            /// <summary>
            /// Konstruktor
            /// </summary>
            public SORTstatemachine()
            {
                if (EndlessWorker == null)
                {
                    EndlessRun = true;
                    EndlessWorker = new BackgroundWorker();
                    EndlessWorker.WorkerSupportsCancellation = true;
                    // Required, because ReportProgress throws InvalidOperationException unless
                    // this is true, and every result travels through ReportProgress.
                    // RunWorkerAsync captures the caller's synchronization context, so when the
                    // machine is built on the UI thread, ProgressChanged and all events raised
                    // from it run on that thread.
                    EndlessWorker.WorkerReportsProgress = true;
                    EndlessWorker.DoWork += new DoWorkEventHandler(EndlessWorker_DoWork);
                    EndlessWorker.ProgressChanged += new ProgressChangedEventHandler(EndlessWorker_ProgressChanged);
                    // Starts the endless loop at once, so polling begins as soon as the first
                    // control is constructed.
                    EndlessWorker.RunWorkerAsync();
                }
            }
            #endregion

            #region Statemachine
            /// <summary>
            /// DoWork Event für Worker
            /// </summary>
            private void EndlessWorker_DoWork(object sender, DoWorkEventArgs e)
            {
                #region Variablen
                Communication objCommu = null;
                CommunicationResult objResult;
                #endregion

                #region Funktion
                // One Communication object serves the worker for its whole lifetime. Only this
                // thread sends through it, so requests and polls never overlap.
                objCommu = new Communication();
                do
                {
                    // Runs at the top of every pass. A failure is only logged, and the pass
                    // carries on with the branch below, whose request may then fail and be
                    // reported as an error.
                    try
                    {
                        // Kommunikation wiederherstellen wenn nicht mehr aktiv
                        objCommu.StartCommunication();
                    }
                    catch (Exception ex)
                    {
                        new Logger().Log(ex);
                    }
                    // Endlosschleife verlassen wenn gefordert
                    if (StopMachineRequested.IsSet)
                    {
                        // Ends the loop after this pass. No request is sent in this pass; the 80
                        // ms sleep still runs before the while condition exits.
                        EndlessRun = false;
                    }
                    else if (StartCalibratingRequested.IsSet)
                    {
                        // The branches are checked in priority order: machine stop, calibration
                        // start, calibration stop, SP5 start and stop, then automatic start and
                        // stop, with polling as the fallback. Only one branch runs per pass, so
                        // any pending request skips the F0/F1 polling for that pass.
                        BackgroundWorker objWorker = sender as BackgroundWorker;
                        try
                        {
	                        // The calibration start sequence stops automatic mode, waits 1.5 s,
	                        // and restarts it. Only after the "71 24" reply does it wait 4 s and
	                        // send "31 22" with the two distance parts. Every failing step reports
	                        // false under StartCalibrationEvent, and the UI then restores its
	                        // start button.
	                        objResult = objCommu.SendRequest(null, RequestAutomatStop);
	                        Thread.Sleep(1500);
	                        objResult = objCommu.SendRequest(null, RequestAutomatStart);
	                        // A result is usable when its state is POSITIVE or higher, or exactly
	                        // OBDII_NORESPONSE; the reply text then decides. The same test guards
	                        // every request below.
	                        if (objResult.ResultState >= (int)var_code_result.POSITIVE || objResult.ResultState == (int)var_code_result.OBDII_NORESPONSE)
	                        {
	                            // Compares the first five characters, one service byte and one
	                            // routine byte. A reply shorter than five characters makes
	                            // Substring throw; the catch logs this and reports failure, just
	                            // as for a wrong reply.
	                            if (objResult.Result.Substring(0, 5).ToLower() == "71 24")
	                            {
	                                Thread.Sleep(4000);
	                                // Byte2 is sent before Byte1. The click handler passes
	                                // characters 0–1 of the converted distance as Byte1 and
	                                // characters 2–3 as Byte2. A four-character hex string "ABCD"
	                                // therefore yields the request "31 22 CD AB".
	                                objResult = objCommu.SendRequest(null, RequestStartCalibration + " " + CalibrationDistanceByte2 + " " + CalibrationDistanceByte1);
	                                if (objResult.ResultState >= (int)var_code_result.POSITIVE || objResult.ResultState == (int)var_code_result.OBDII_NORESPONSE)
	                                {
	                                    if (objResult.Result.Substring(0, 5).ToLower() == "71 22")
	                                    {
	                                        // True tells the UI that calibration is running. The
	                                        // boxed bool is unpacked again in ProgressChanged.
	                                        objWorker.ReportProgress(StartCalibrationEvent, true);
	                                    }
	                                    else
	                                    {
	                                        objWorker.ReportProgress(StartCalibrationEvent, false);
	                                    }
	                                }
	                                else
	                                {
	                                    objWorker.ReportProgress(StartCalibrationEvent, false);
	                                }
	                            }
	                            else
	                            {
	                                objWorker.ReportProgress(StartCalibrationEvent, false);
	                            }
	                        }
	                        else
	                        {
	                            objWorker.ReportProgress(StartCalibrationEvent, false);
	                        }
                        }
                        catch (Exception ex)
                        {
                            Logger objLogger = new Logger();
                            objLogger.Log(ex);
                            objWorker.ReportProgress(StartCalibrationEvent, false);
                        }
                        // Cleared after the attempt whatever the outcome, so the sequence runs
                        // once per StartCalibration call and the next pass returns to polling.
                        StartCalibratingRequested.Reset();
                    }
                    else if (StopCalibratingRequested.IsSet)
                    {
                        try
                        {
	                        BackgroundWorker objWorker = sender as BackgroundWorker;
	                        // The calibration stop first ends the calibration routine with "32
	                        // 22". Only after its "72 22" reply does it stop automatic mode with
	                        // "32 24". StopCalibrationEvent carries true only when both replies
	                        // match.
	                        objResult = objCommu.SendRequest(null, RequestStopCalibration);
	                        if (objResult.ResultState >= (int)var_code_result.POSITIVE || objResult.ResultState == (int)var_code_result.OBDII_NORESPONSE)
	                        {
	                            if (objResult.Result.Substring(0, 5).ToLower() == "72 22")
	                            {
	                                objResult = objCommu.SendRequest(null, RequestAutomatStop);
	                                if (objResult.ResultState >= (int)var_code_result.POSITIVE || objResult.ResultState == (int)var_code_result.OBDII_NORESPONSE)
	                                {
	                                    if (objResult.Result.Substring(0, 5).ToLower() == "72 24")
	                                    {
	                                        objWorker.ReportProgress(StopCalibrationEvent, true);
	                                    }
	                                    else
	                                    {
	                                        objWorker.ReportProgress(StopCalibrationEvent, false);
	                                    }
	                                }
	                                else
	                                {
	                                    objWorker.ReportProgress(StopCalibrationEvent, false);
	                                }
	                            }
	                            else
	                            {
	                                objWorker.ReportProgress(StopCalibrationEvent, false);
	                            }
	                        }
	                        else
	                        {
	                            objWorker.ReportProgress(StopCalibrationEvent, false);
	                        }
                        }
                        catch (Exception ex)
                        {
                            Logger objLogger = new Logger();
                            objLogger.Log(ex);
                            // Fetched again here because the worker reference declared inside the
                            // try block is out of scope in the catch.
                            BackgroundWorker objWorker = sender as BackgroundWorker;
                            objWorker.ReportProgress(StopCalibrationEvent, false);
                        }
                        // Cleared whatever the outcome, so one StopCalibration call produces
                        // exactly one stop attempt and one StopCalibrationEvent.
                        StopCalibratingRequested.Reset();
                    }
                    else if (StartSP5Requested.IsSet)
                    {
                        // This call is inside the try block, so an exception from SendRequest
                        // here is logged instead of leaving the DoWork loop.
                        BackgroundWorker objWorker = sender as BackgroundWorker;
                        try
                        {
                            // Self driving start expects "71 23". Unlike calibration, the outcome
                            // goes out under RequestEvent as a text for LastResult rather than as
                            // a bool.
                            objResult = objCommu.SendRequest(null, RequestSP5Start);
	                        if (objResult.ResultState >= (int)var_code_result.POSITIVE || objResult.ResultState == (int)var_code_result.OBDII_NORESPONSE)
		                    {
			                    if (objResult.Result.Substring(0, 5).ToLower() == "71 23")
			                    {
			                        objWorker.ReportProgress(RequestEvent, this.TXT_SORT_SP5_Start_OK);
			                    }
			                    else
			                    {
			                    	objWorker.ReportProgress(RequestEvent, this.TXT_SORT_SP5_Start_NotOK);
			                    }
		                    }
		                    else
		                    {
		                        objWorker.ReportProgress(RequestEvent, this.TXT_SORT_SP5_Start_Error);
		                    }
                        }
                        catch (Exception ex)
                        {
                            Logger objLogger = new Logger();
                            objLogger.Log(ex);
                            objWorker.ReportProgress(RequestEvent, this.TXT_SORT_SP5_Start_Error);
                        }
                        StartSP5Requested.Reset();
                    }
                    else if (StopSP5Requested.IsSet)
                    {
                        BackgroundWorker objWorker = sender as BackgroundWorker;
                        try
                        {
                            // Self driving stop expects "72 23" and reports with the shared SORT
                            // stop texts.
                            objResult = objCommu.SendRequest(null, RequestSP5Stop);
	                        if (objResult.ResultState >= (int)var_code_result.POSITIVE || objResult.ResultState == (int)var_code_result.OBDII_NORESPONSE)
		                    {
		                        if (objResult.Result.Substring(0, 5).ToLower() == "72 23")
		                        {
		                            objWorker.ReportProgress(RequestEvent, this.TXT_SORT_Stop_OK);
		                        }
		                        else
		                        {
		                        	objWorker.ReportProgress(RequestEvent, this.TXT_SORT_Stop_NotOK);
		                        }
		                    }
		                    else
		                    {
		                        objWorker.ReportProgress(RequestEvent, this.TXT_SORT_Stop_Error);
		                    }
                        }
                        catch (Exception ex)
                        {
                            Logger objLogger = new Logger();
                            objLogger.Log(ex);
                            objWorker.ReportProgress(RequestEvent, this.TXT_SORT_Stop_Error);
                        }
                        StopSP5Requested.Reset();
                    }
                    else if (StartAutomatRequested.IsSet)
                    {
                        BackgroundWorker objWorker = sender as BackgroundWorker;
                        try
                        {
                            // Expects "71 24", the same reply the calibration start sequence waits
                            // for after its restart.
                            objResult = objCommu.SendRequest(null, RequestAutomatStart);
	                        if (objResult.ResultState >= (int)var_code_result.POSITIVE || objResult.ResultState == (int)var_code_result.OBDII_NORESPONSE)
		                    {
		                        if (objResult.Result.Substring(0, 5).ToLower() == "71 24")
		                        {
		                            objWorker.ReportProgress(RequestEvent, this.TXT_SORT_Automat_Start_OK);
		                        }
		                        else
		                        {
		                        	objWorker.ReportProgress(RequestEvent, this.TXT_SORT_Automat_NotOK);
		                        }
		                    }
		                    else
		                    {
		                    	objWorker.ReportProgress(RequestEvent, this.TXT_SORT_Automat_Error);
		                    }
                        }
                        catch (Exception ex)
                        {
                            Logger objLogger = new Logger();
                            objLogger.Log(ex);
                            objWorker.ReportProgress(RequestEvent, this.TXT_SORT_Automat_Error);
                        }
                        StartAutomatRequested.Reset();
                    }
                    else if (StopAutomatRequested.IsSet)
                    {
                        BackgroundWorker objWorker = sender as BackgroundWorker;
                        try
                        {
                            // Expects "72 24". Because it shares the stop texts with SP5 stop,
                            // LastResult does not show which mode was stopped.
                            objResult = objCommu.SendRequest(null, RequestAutomatStop);
                        	if (objResult.ResultState >= (int)var_code_result.POSITIVE || objResult.ResultState == (int)var_code_result.OBDII_NORESPONSE)
	                        {
	                            if (objResult.Result.Substring(0, 5).ToLower() == "72 24")
	                            {
	                                objWorker.ReportProgress(RequestEvent, this.TXT_SORT_Stop_OK);
	                            }
	                            else
	                            {
	                            	objWorker.ReportProgress(RequestEvent, this.TXT_SORT_Stop_NotOK);
	                            }
	                        }
	                        else
	                        {
	                            objWorker.ReportProgress(RequestEvent, this.TXT_SORT_Stop_Error);
	                        }
                        }
                        catch (Exception ex)
                        {
                            Logger objLogger = new Logger();
                            objLogger.Log(ex);
                            objWorker.ReportProgress(RequestEvent, this.TXT_SORT_Stop_Error);
                        }
                        StopAutomatRequested.Reset();
                    }
                    else
                    {
                        try
                        {
                        #region Request F0
                        // Default work for a pass with no pending request: poll F0, then F1, and
                        // hand each CommunicationResult to the UI thread. If the F0 poll throws,
                        // the F1 poll is skipped for this pass.
                        objResult = objCommu.DataPoll(null, MeasurementRequestF0);
                        LastMeasurementWindowResultState = objResult.ResultState;
                        LastMeasurementWindowResult = objResult.Result;
                        BackgroundWorker objWorker = sender as BackgroundWorker;
                        // The result object itself travels as UserState, and ProgressChanged
                        // decides there whether it is valid.
                        objWorker.ReportProgress(SendPollEventF0, objResult);
                        #endregion
                        #region Request F1
                        objResult = objCommu.DataPoll(null, MeasurementRequestF1);
                        LastMeasurementWindowResultState = objResult.ResultState;
                        LastMeasurementWindowResult = objResult.Result;
                        objWorker.ReportProgress(SendPollEventF1, objResult);
                        #endregion
                        }
                        catch (Exception ex)
                        {
                            Logger objLogger = new Logger();
                            objLogger.Log(ex);
                        }
                    }
                    // System einkurz ausruhen lassen, sonst Problem seriell
                    Thread.Sleep(80);
                } while (EndlessRun == true);
                #endregion
            }

            /// <summary>
            /// ProgressChanged Event für Worker
            /// </summary>
            private void EndlessWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                try
                {
                    // Dispatches on the event code carried in ProgressPercentage. Any exception is
                    // logged and that event is dropped, including one caused by a null or wrongly
                    // typed UserState.
                    if (e.ProgressPercentage == SendPollEventF0)
                    {
                        SORTPollEventF0Args objMetaData;
                        CommunicationResult objResult = e.UserState as CommunicationResult;
                        // Only states of POSITIVE or higher count here; unlike the request
                        // branches, OBDII_NORESPONSE is not accepted. An invalid result still
                        // raises the event, with DataIsValid false and Data null.
                        if (objResult.ResultState >= (int)var_code_result.POSITIVE)
                        {
                            // Ergebniss validieren
                            objMetaData = new SORTPollEventF0Args();
                            objMetaData.Data = new LID_SID_DataValue();
                            // A reply starting with "7F" is stored as a negative response and
                            // anything else as positive. The whole reply text goes into
                            // Data.Response, together with the request that produced it.
                            if (objResult.Result.Substring(0, 2) != "7F")
                            {
                                objMetaData.Data.ResponseTyp = ResponseTyp.POSITIVE;
                            }
                            else
                            {
                                objMetaData.Data.ResponseTyp = ResponseTyp.NEGATIVE;
                            }
                            objMetaData.Data.Response = objResult.Result;
                            objMetaData.Data.Request = this.MeasurementRequestF0;
                            objMetaData.DataIsValid = true;
                        }
                        else
                        {
                            // Ergebnis ist ungültig
                            objMetaData = new SORTPollEventF0Args();
                        }
                        OnPollDataF0Changed(objMetaData);
                    }
                    else if (e.ProgressPercentage == SendPollEventF1)
                    {
                        SORTPollEventF1Args objMetaData;
                        CommunicationResult objResult = e.UserState as CommunicationResult;
                        if (objResult.ResultState >= (int)var_code_result.POSITIVE)
                        {
                            // Ergebniss validieren
                            objMetaData = new SORTPollEventF1Args();
                            objMetaData.Data = new LID_SID_DataValue();
                            // Same classification as F0, recorded against the F1 request string.
                            if (objResult.Result.Substring(0, 2) != "7F")
                            {
                                objMetaData.Data.ResponseTyp = ResponseTyp.POSITIVE;
                            }
                            else
                            {
                                objMetaData.Data.ResponseTyp = ResponseTyp.NEGATIVE;
                            }
                            objMetaData.Data.Response = objResult.Result;
                            objMetaData.Data.Request = this.MeasurementRequestF1;
                            objMetaData.DataIsValid = true;
                        }
                        else
                        {
                            // Ergebnis ist ungültig
                            objMetaData = new SORTPollEventF1Args();
                        }
                        OnPollDataF1Changed(objMetaData);
                    }
                    else if (e.ProgressPercentage == StartCalibrationEvent)
                    {
                        bool bAccepted = false;
                        bool? boolResult;
                        // UserState is a boxed bool from the worker. The as-cast yields null for
                        // anything else, so missing or foreign data counts as not accepted.
                        if (e.UserState != null && (boolResult = e.UserState as bool?) != null)
                        {
                            if (boolResult == true)
                            {
                                bAccepted = true;
                            }
                        }
                        CalibrationStartEventArgs objMetaData = new CalibrationStartEventArgs();
                        // DataIsValid is set true for both outcomes; CalibrationStarted carries
                        // the actual result.
                        objMetaData.DataIsValid = true;
                        objMetaData.CalibrationStarted = bAccepted;
                        OnStartCalibrationChanged(objMetaData);
                    }
                    else if (e.ProgressPercentage == StopCalibrationEvent)
                    {
                        bool bAccepted = false;
                        bool? boolResult;
                        if (e.UserState != null && (boolResult = e.UserState as bool?) != null)
                        {
                            if (boolResult == true)
                            {
                                bAccepted = true;
                            }
                        }
                        CalibrationStopEventArgs objMetaData = new CalibrationStopEventArgs();
                        objMetaData.DataIsValid = true;
                        objMetaData.CalibrationStopped = bAccepted;
                        OnStopCalibrationChanged(objMetaData);
                    }
                    // Text results of the SP5 and automatic requests. A UserState that is not a
                    // string gives a null message.
                    if (e.ProgressPercentage == RequestEvent)
                    {
                        StartSORTEventArgs objMetaData = new StartSORTEventArgs();
                        string strResult = e.UserState as String;
                        objMetaData.Message = strResult;
                        OnRequestResultDataChanged(objMetaData);
                    }
                }
                catch (Exception ex)
                {
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                }
            }

            /// <summary>
            /// Stoptsignal senden
            /// Muss mit über Resetevent abgesichert werden
            /// </summary>
            public void StopMachine()
            {
               // Only sets the flag. The worker leaves its loop on its next check, so a request
               // that is already being sent finishes first. The flag is never reset, so a stopped
               // machine cannot be restarted and must be replaced.
               StopMachineRequested.Set();
            }

            /// <summary>
            /// Each of these methods only sets a flag for the worker. Repeated calls made before
            /// the worker reaches the flag collapse into one request.
            /// </summary>
            public void StartSORTSP5()
            {
                StartSP5Requested.Set();
            }
            public void StartSORTAutomat()
            {
                StartAutomatRequested.Set();
            }
            public void StopSORTSP5()
            {
                StopSP5Requested.Set();

            }
            public void StopSORTAutomat()
            {
                StopAutomatRequested.Set();
            }

            /// <summary>
            /// The distance parts are stored before the flag is set, so the worker reads the new
            /// values when it builds the request. Byte1 and Byte2 go out in reverse order.
            /// </summary>
            public void StartCalibration(string Byte1, string Byte2)
            {
                CalibrationDistanceByte1 = Byte1;
                CalibrationDistanceByte2 = Byte2;
                StartCalibratingRequested.Set();
            }

            /// <summary>
            /// Takes priority over SP5 and automatic requests, but a pending calibration start is
            /// handled before it.
            /// </summary>
            public void StopCalibration()
            {
                StopCalibratingRequested.Set();
            }
            #endregion

            #region PollData F0
            /// <summary>
            /// PollDataF0EventHandler Eventhandler
            /// </summary>
            public event PollDataF0EventHandler event_PollDataF0EventHandler;

            /// <summary>
            /// Event für Messwertrückgabe auslösen F0
            /// </summary>
            protected virtual void OnPollDataF0Changed(SORTPollEventF0Args Args)
            {
                try
                {
                    // Raised from ProgressChanged. A handler that throws is logged here, and any
                    // handlers after it in the invocation list are not called for this event.
                    if (event_PollDataF0EventHandler != null)
                    {
                        event_PollDataF0EventHandler.Invoke(this, Args);
                    }
                }
                catch (Exception ex)
                {
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                }
            }
            #endregion

            #region PollData F1
            /// <summary>
            /// PollDataF1EventHandler Eventhandler
            /// </summary>
            public event PollDataF1EventHandler event_PollDataF1EventHandler;

            /// <summary>
            /// Event für Messwertrückgabe auslösen F1
            /// </summary>
            protected virtual void OnPollDataF1Changed(SORTPollEventF1Args Args)
            {
                try
                {
                    // Same delivery and exception rule as the F0 event, for F1 poll results.
                    if (event_PollDataF1EventHandler != null)
                    {
                        event_PollDataF1EventHandler.Invoke(this, Args);
                    }
                }
                catch (Exception ex)
                {
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                }
            }
            #endregion

            /// <summary>
            /// Carries the text outcome of the SP5 and automatic requests.
            /// </summary>
            public event RequestResultEventHandler event_RequestResultHandler;

            protected virtual void OnRequestResultDataChanged(StartSORTEventArgs Args)
            {
                try
                {
                    if (event_RequestResultHandler != null)
                    {
                        event_RequestResultHandler.Invoke(this, Args);
                    }
                }
                catch (Exception ex)
                {
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                }
            }

            /// <summary>
            /// Raised once per calibration start attempt with its outcome; handlers in the control
            /// swap the start and stop buttons.
            /// </summary>
            public event StartCalibrationEventHandler event_StartCalibrationHandler;
            protected virtual void OnStartCalibrationChanged(CalibrationStartEventArgs Args)
            {
                try
                {
                    if (event_StartCalibrationHandler != null)
                    {
                        event_StartCalibrationHandler.Invoke(this, Args);
                    }
                }
                catch (Exception ex)
                {
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                }
            }
            /// <summary>
            /// Raised once per calibration stop attempt with its outcome.
            /// </summary>
            public event StopCalibrationEventHandler event_StopCalibrationHandler;
            protected virtual void OnStopCalibrationChanged(CalibrationStopEventArgs Args)
            {
                try
                {
                    if (event_StopCalibrationHandler != null)
                    {
                        event_StopCalibrationHandler.Invoke(this, Args);
                    }
                }
                catch (Exception ex)
                {
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                }
            }
        }
        #endregion

        #region Delegatedefinitions
        /// <summary>
        /// PollDataF0EventHandler Delegate Definition
        /// </summary>
        public delegate void PollDataF0EventHandler(object sender, SORTPollEventF0Args e);
        /// <summary>
        /// PollDataF1EventHandler Delegate Definition
        /// </summary>
        public delegate void PollDataF1EventHandler(object sender, SORTPollEventF1Args e);
        /// <summary>
        /// Delegates for the machine's events; sender is always the SORTstatemachine instance.
        /// </summary>
        public delegate void RequestResultEventHandler(object sender, StartSORTEventArgs e);
        public delegate void StartCalibrationEventHandler(object sender, CalibrationStartEventArgs e);
        public delegate void StopCalibrationEventHandler(object sender, CalibrationStopEventArgs e);
        #endregion

        #region Event Classes
        /// <summary>
        /// Klasse für Eventargument
        /// </summary>
        public class CalibrationStartEventArgs : EventArgs
        {
            #region Fields
            /// <summary>
            /// Starts false; the machine sets it true for both outcomes.
            /// </summary>
            private bool bDataIsValid;
            private bool bCalibrationStarted;
            #endregion

            #region Konstruktoren und Destruktoren
            /// <summary>
            /// Both flags start false, so a default instance reads as neither valid nor started.
            /// </summary>
            public CalibrationStartEventArgs() : base()
            {
                bDataIsValid = false;
                bCalibrationStarted = false;
            }
            #endregion

            #region Properties
            /// <summary>
            /// Gefordete Daten validiert
            /// </summary>
            public bool DataIsValid
            {
                get
                {
                    return bDataIsValid;
                }
                set
                {
                    this.bDataIsValid = value;
                }
            }

            public bool CalibrationStarted
            {
                get
                {
                    return bCalibrationStarted;
                }
                set
                {
                    bCalibrationStarted = value;
                }
            }
            #endregion
        }
        /// <summary>
        /// Klasse für Eventargument
        /// </summary>
        public class CalibrationStopEventArgs : EventArgs
        {
            #region Fields
            private bool bDataIsValid;
            private bool bCalibrationStopped;
            #endregion

            #region Konstruktoren und Destruktoren
            /// <summary>
            /// Both flags start false, so a default instance reads as neither valid nor stopped.
            /// </summary>
            public CalibrationStopEventArgs()
                : base()
            {
                bDataIsValid = false;
                bCalibrationStopped = false;
            }
            #endregion

            #region Properties
            /// <summary>
            /// Gefordete Daten validiert
            /// </summary>
            public bool DataIsValid
            {
                get
                {
                    return bDataIsValid;
                }
                set
                {
                    this.bDataIsValid = value;
                }
            }

            public bool CalibrationStopped
            {
                get
                {
                    return bCalibrationStopped;
                }
                set
                {
                    bCalibrationStopped = value;
                }
            }
            #endregion
        }
        /// <summary>
        /// Klasse für Eventargument
        /// </summary>
        public class SORTPollEventF0Args : EventArgs
        {
            #region Fields
            private bool bDataIsValid;
            /// <summary>
            /// Stays null unless the poll result was valid, so handlers that read Data need
            /// DataIsValid to be true.
            /// </summary>
            private LID_SID_DataValue objResult;
            #endregion

            #region Konstruktoren und Destruktoren
            public SORTPollEventF0Args() : base()
            {
                bDataIsValid = false;
                objResult = null;
            }
            #endregion

            #region Properties

            /// <summary>
            /// Gefordete Daten validiert
            /// </summary>
            public bool DataIsValid
            {
                get
                {
                    return bDataIsValid;
                }
                set
                {
                    this.bDataIsValid = value;
                }
            }

            /// <summary>
            /// Property zurückzugebene Daten
            /// </summary>
            public LID_SID_DataValue Data
            {
                get
                {
                    return objResult;
                }
                set
                {
                    objResult = value;
                }
            }
            #endregion
        }

        /// <summary>
        /// Klasse für Eventargument
        /// </summary>
        public class SORTPollEventF1Args : EventArgs
        {
            #region Fields
            private bool bDataIsValid;
            /// <summary>
            /// Same rule as for F0: null unless DataIsValid is true.
            /// </summary>
            private LID_SID_DataValue objResult;
            #endregion

            #region Konstruktoren und Destruktoren
            public SORTPollEventF1Args() : base()
            {
                bDataIsValid = false;
                objResult = null;
            }
            #endregion

            #region Properties

            /// <summary>
            /// Gefordete Daten validiert
            /// </summary>
            public bool DataIsValid
            {
                get
                {
                    return bDataIsValid;
                }
                set
                {
                    this.bDataIsValid = value;
                }
            }

            /// <summary>
            /// Property zurückzugebene Daten
            /// </summary>
            public LID_SID_DataValue Data
            {
                get
                {
                    return objResult;
                }
                set
                {
                    objResult = value;
                }
            }
            #endregion
        }

        /// <summary>
        /// Message text of a request outcome. It is empty by default and null if the worker sent
        /// something other than a string.
        /// </summary>
        public class StartSORTEventArgs : EventArgs
        {
            private string strMessage = "";
            public StartSORTEventArgs()
            {
                strMessage = "";
            }

            public string Message
            {
                get
                {
                    return strMessage;
                }
                set
                {
                    strMessage = value;
                }
            }
        }

        #endregion

        #region Dependency Propertys
        /// <summary>
        /// Registered without metadata, so its default is null; the constructor gives each control
        /// its own instance.
        /// </summary>
        public static readonly DependencyProperty MeasurementWindowF0Property =
            DependencyProperty.Register("MeasurementWindowF0",
                                        typeof(MeasurementWindowF0h),
                                        typeof(VDTSORTDriverKWPControl));

        public MeasurementWindowF0h MeasurementWindowF0
        {
            get
            {
                return (MeasurementWindowF0h)GetValue(MeasurementWindowF0Property);
            }
            set
            {
                SetValue(MeasurementWindowF0Property, value);
            }
        }

        public static readonly DependencyProperty MeasurementWindowF1Property =
            DependencyProperty.Register("MeasurementWindowF1",
                                        typeof(MeasurementWindowF1h),
                                        typeof(VDTSORTDriverKWPControl));

        public MeasurementWindowF1h MeasurementWindowF1
        {
            get
            {
                return (MeasurementWindowF1h)GetValue(MeasurementWindowF1Property);
            }
            set
            {
                SetValue(MeasurementWindowF1Property, value);
            }
        }

        /// <summary>
        /// Calibration state read and written by the click and calibration handlers: distance, the
        /// start-enabled flag and the visibilities of the start and stop buttons.
        /// </summary>
        public static readonly DependencyProperty SORTCalibrationHelpset =
            DependencyProperty.Register("SORTCalibration",
                                        typeof(SORTCalibrationHelpset),
                                        typeof(VDTSORTDriverKWPControl));

        public SORTCalibrationHelpset SORTCalibration
        {
            get
            {
                return (SORTCalibrationHelpset)GetValue(SORTCalibrationHelpset);
            }
            set
            {
                SetValue(SORTCalibrationHelpset, value);
            }
        }

        #endregion

        #region Konstruktor und Destruktor
        /// <summary>
        /// InitializeComponent runs first so that named elements such as LastResult exist before
        /// any handler can fire. Each construction adds another set of handlers to the shared
        /// machine, so every control built while the machine lives receives all its events.
        /// </summary>
        public VDTSORTDriverKWPControl() :
            base()
        {
            InitializeComponent();
            objLogger = new Logger();
            try
            {
                MeasurementWindowF0 = new MeasurementWindowF0h();
                MeasurementWindowF1 = new MeasurementWindowF1h();
                SORTCalibration = new SORTCalibrationHelpset();

                if (internalStateMachine == null)
                {
                    internalStateMachine = new SORTstatemachine();
                }
                internalStateMachine.event_PollDataF0EventHandler += new PollDataF0EventHandler(internalStateMachine_event_PollDataF0EventHandler);
                internalStateMachine.event_PollDataF1EventHandler += new PollDataF1EventHandler(internalStateMachine_event_PollDataF1EventHandler);
                internalStateMachine.event_RequestResultHandler += new RequestResultEventHandler(internalStateMachine_event_RequestResultHandler);
                internalStateMachine.event_StartCalibrationHandler += new StartCalibrationEventHandler(internalStateMachine_event_StartCalibrationHandler);
                internalStateMachine.event_StopCalibrationHandler += new StopCalibrationEventHandler(internalStateMachine_event_StopCalibrationHandler);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Shows the outcome text of an SP5 or automatic request; if that fails, the box is
        /// cleared.
        /// </summary>
        void internalStateMachine_event_RequestResultHandler(object sender, StartSORTEventArgs e)
        {
            try
            {
                LastResult.Text = e.Message;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                LastResult.Text = "";
            }
        }

        /// <summary>
        /// Passes the raw F0 reply to the window. For an invalid poll, Data is null, so the access
        /// throws and is logged, and the window keeps its previous response.
        /// </summary>
        void internalStateMachine_event_PollDataF0EventHandler(object sender, SORTPollEventF0Args e)
        {
            try
            {
                this.MeasurementWindowF0.ECUResponse = e.Data.Response;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }
        void internalStateMachine_event_PollDataF1EventHandler(object sender, SORTPollEventF1Args e)
        {
            try
            {
                this.MeasurementWindowF1.ECUResponse = e.Data.Response;
                // Hides the drive prompt once the F0 speed is above zero. The prompt is shown only
                // by a successful calibration start.
                if (this.MeasurementWindowF0.VehicleActualSpeed.Value > 0)
                {
                    this.TXTDriveNow.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// On success, start is re-enabled and shown and stop is hidden. On failure, the stop
        /// button stays visible so the stop can be retried, and StartEnabled keeps whatever value
        /// it had.
        /// </summary>
        void internalStateMachine_event_StopCalibrationHandler(object sender, CalibrationStopEventArgs e)
        {
            this.TXTDriveNow.Visibility = Visibility.Hidden;
            if (e.CalibrationStopped)
            {
                this.SORTCalibration.StartEnabled = true;
                this.SORTCalibration.StartEnableVisibility = Visibility.Visible;
                this.SORTCalibration.StopEnableVisibility = Visibility.Collapsed;
                this.LastResultCalibration.Text = "Stop Calibration: Done";

            }
            else
            {
                this.SORTCalibration.StartEnableVisibility = Visibility.Collapsed;
                this.SORTCalibration.StopEnableVisibility = Visibility.Visible;
                this.LastResultCalibration.Text = "Stop Calibration: Error";
            }
        }

        /// <summary>
        /// The drive prompt is hidden first and shown again only on success, together with the stop
        /// button. On failure, the start button returns and is re-enabled, which undoes the
        /// disabling done in the click handler.
        /// </summary>
        void internalStateMachine_event_StartCalibrationHandler(object sender, CalibrationStartEventArgs e)
        {
            this.TXTDriveNow.Visibility = Visibility.Hidden;
            if (e.CalibrationStarted)
            {
                this.SORTCalibration.StartEnableVisibility = Visibility.Collapsed;
                this.SORTCalibration.StopEnableVisibility = Visibility.Visible;
                this.LastResultCalibration.Text = "Start Calibration: Started";
                this.TXTDriveNow.Visibility = Visibility.Visible;
            }
            else
            {
                this.SORTCalibration.StartEnabled = true;
                this.SORTCalibration.StartEnableVisibility = Visibility.Visible;
                this.SORTCalibration.StopEnableVisibility = Visibility.Collapsed;
                this.LastResultCalibration.Text = "Start Calibration: Not Started";
            }
        }

        /// <summary>
        /// Ends the worker loop and forgets the shared machine, so the next constructed control
        /// starts a new one. Handlers subscribed to the old machine stay attached to it.
        /// </summary>
        public void StopInternalStateMachine()
        {
            if (internalStateMachine != null)
            {
                internalStateMachine.StopMachine();
                internalStateMachine = null;
            }
        }

        #endregion

        #region Click Events
        /// <summary>
        /// Clears the old text so the next RequestEvent message appears as new; the request itself
        /// runs later on the worker.
        /// </summary>
        private void StartSP5_Click(object sender, RoutedEventArgs e)
        {
            LastResult.Text = "";
            internalStateMachine.StartSORTSP5();
        }

        private void StopSP5_Click(object sender, RoutedEventArgs e)
        {
            LastResult.Text = "";
            internalStateMachine.StopSORTSP5();
        }

        private void StartAutomat_Click(object sender, RoutedEventArgs e)
        {
            LastResult.Text = "";
            internalStateMachine.StartSORTAutomat();
        }

        private void StopAutomat_Click(object sender, RoutedEventArgs e)
        {
            LastResult.Text = "";
            internalStateMachine.StopSORTAutomat();
        }

        /// <summary>
        /// Disables start until a calibration event comes back. The distance is converted with four
        /// hex digits in little-endian order and split into characters 0–1 and 2–3 for
        /// StartCalibration. If conversion throws, a calibration stop is requested instead, and its
        /// event resets the buttons according to the stop outcome.
        /// </summary>
        private void StartCalibration_Click(object sender, RoutedEventArgs e)
        {
            LastResultCalibration.Text = "";
            this.SORTCalibration.StartEnabled = false;
            try
            {
	            string calibDist = Converter.int2Hex(SORTCalibration.CalibrationDistance, 4, Endian.LITTLE);
	            string calibDistHigh = calibDist.Substring(0,2);
	            string calibDistLow = calibDist.Substring(2,2);
	            internalStateMachine.StartCalibration(calibDistHigh, calibDistLow);
	            this.StopCalibration.Focus();
            }
            catch(Exception ex)
            {
                objLogger.Log(ex);
                internalStateMachine.StopCalibration();
                this.StartCalibration.Focus();
            }
        }

        private void StopCalibration_Click(object sender, RoutedEventArgs e)
        {
            // The stop is queued for the worker, and focus returns to the start button; the
            // buttons change only when StopCalibrationEvent arrives.
            LastResultCalibration.Text = "";
            internalStateMachine.StopCalibration();
            this.StartCalibration.Focus();
        }

        private void TXTcalibrationDistance_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled blocks the text from reaching the box, so input passes only when
            // IsTextAllowed finds a digit.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private static bool IsTextAllowed(string text)
        {
            // Matches when the text contains at least one digit anywhere, so for a single typed
            // character only 0–9 gets through.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[0-9]");
            return regex.IsMatch(text);
        }

        private void TXTcalibrationDistance_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox txtBox = sender as TextBox;
            if (txtBox != null)
            {
                // Enter moves focus to the next element, leaving the box the same way Tab would.
                if (e.Key == Key.Return)
	            {
                    txtBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }

        }
        #endregion
    }
}
