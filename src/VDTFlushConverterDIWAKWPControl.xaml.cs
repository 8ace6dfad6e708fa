using System;
using System.Text;
using System.ComponentModel;
using System.Resources;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.BasicApplicationLayer.Sound;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.Localization.Resources;

namespace CallaRel.Pages
{
#if DEBUG
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
#endif
    /// <summary>
    /// Interaction logic for VDTFlushConverterDIWAKWPControl.xaml
    /// </summary>
    public partial class VDTFlushConverterDIWAKWPControl : UserControl
    {
        // background worker interface names
        private int ProgressID_CommuncationError = 1;
        private int ProgressID_UnknownError = 2;
        private int ProgressID_NRCServiceNotSupported = 3;
        private int ProgressID_NRCFunctionNotSupported = 4;
        private int ProgressID_NRCConditionsNotCorrect = 5;
        private int ProgressID_NRCUnkown = 6;
        private int ProgressID_NRCConditionsRequest = 7;
        private int ProgressID_FlushItStarted = 8;
        private int ProgressID_FlushItStateUnknown = 9;
        private int ProgressID_FlushItReady = 10;
        private int ProgressID_FlushItInterrupted = 11;
        private int ProgressID_FlushItNotStarted = 12;
        private int ProgressID_FlushItRunning = 13;
        private int ProgressID_FlushItConditions = 14;
        private int ProgressID_FlushItTimeout = 15;

        // Localized strings for message ticker
        private string TXT_CommuncationError;
        private string TXT_UnknownError;
        private string TXT_NRCServiceNotSupported;
        private string TXT_NRCFunctionNotSupported;
        private string TXT_NRCConditionsNotCorrect;
        private string TXT_NRCUnkown;
        private string TXT_NRCConditionsRequest;
        private string TXT_FlushItStarted;
        private string TXT_FlushItStateUnknown;
        private string TXT_FlushItReady;
        private string TXT_FlushItInterrupted;
        private string TXT_FlushItNotStarted;
        private string TXT_FlushItRunning;
        private string TXT_FlushItTimeout;
        private string TXT_Condition93;
        private string TXT_Condition8C;
        private string TXT_ConditionB1;
        private string TXT_Condition84;
        private string TXT_ConditionB2;
        private string TXT_Condition88;
        private string TXT_ConditionB3;
        private string TXT_Condition87;
        private string TXT_ConditionB0;
        private string TXT_ConditionB4;
        private string TXT_ConditionB5;
        private string TXT_ConditionB6;
        private string TXT_ConditionB7;
        private string TXT_ConditionUnknown;

        // background worker (clean flush)
        private BackgroundWorker FlushItWorker;
        private int LastProgressState;

        // IFM commands - KWP
        private string Request_StartFlushing = "31 21";
        private string Request_PollFlushing = "21 21";

        public VDTFlushConverterDIWAKWPControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            GetMessageTexts();
        }

        private void GetMessageTexts()
        {
            ResourceManager rm = new ResourceManager(typeof(Messages));

            TXT_CommuncationError = rm.GetString("ComGeneralError");
            TXT_UnknownError = rm.GetString("OC_ErrUnkown");
            TXT_NRCServiceNotSupported = rm.GetString("OC_NA11");
            TXT_NRCFunctionNotSupported = rm.GetString("OC_NA12");
            TXT_NRCConditionsNotCorrect = rm.GetString("OC_notConditions");
            TXT_NRCUnkown = rm.GetString("OC_UnknownNRC");
            TXT_NRCConditionsRequest = rm.GetString("OC_ErrConditions");
            TXT_FlushItStarted = rm.GetString("OC_Started");
            TXT_FlushItStateUnknown = rm.GetString("OC_InterruptedUnknown");
            TXT_FlushItReady = rm.GetString("OC_Finish");
            TXT_FlushItInterrupted = rm.GetString("OC_Interrupted");
            TXT_FlushItNotStarted = rm.GetString("OC_Cause");
            TXT_FlushItRunning = rm.GetString("OC_Progress");
            TXT_FlushItTimeout = rm.GetString("OC_ErrTimeout");
            TXT_Condition93 = rm.GetString("OC_Voltage");
            TXT_Condition8C = rm.GetString("OC_TransNeutral");
            TXT_ConditionB1 = rm.GetString("OC_DefectSensor");
            TXT_Condition84 = rm.GetString("OC_EngineStop");
            TXT_ConditionB2 = rm.GetString("OC_Standstill");
            TXT_Condition88 = rm.GetString("OC_StandstillCond"); 
            TXT_ConditionB3 = rm.GetString("OC_UnknownTemp");
            TXT_Condition87 = rm.GetString("OC_TempCond");
            TXT_ConditionB0 = rm.GetString("OC_SafetySwitch");
            TXT_ConditionB4 = rm.GetString("OC_DefectPB");
            TXT_ConditionB5 = rm.GetString("OC_DefectWP");
            TXT_ConditionB6 = rm.GetString("OC_PBOff");
            TXT_ConditionB7 = rm.GetString("OC_WPOff");   
            TXT_ConditionUnknown = rm.GetString("OC_UnknownCause");
        }

        public void ResetControl()
        {
        }

        #region "Button_Click"
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            StartFlushing();
        }
        #endregion

        private void StartFlushing()
        {
            if (FlushItWorker == null)
            {
                FlushItWorker = new BackgroundWorker();
                FlushItWorker.WorkerReportsProgress = true;
                FlushItWorker.WorkerSupportsCancellation = true;
                FlushItWorker.ProgressChanged += new ProgressChangedEventHandler(FlushItWorker_ProgressChanged);
                FlushItWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FlushItWorker_RunWorkerCompleted);
                FlushItWorker.DoWork += new DoWorkEventHandler(FlushItWorker_DoWork);
            }

            if (((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree == true)
            {
                ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = false;
                TheDIWA.FillingLevel = 100;
                TheDIWA.TimeLabel = "120 sec";
                MessageTicker.Clear();
                FlushItWorker.RunWorkerAsync();
            }
        }

        private void FlushItWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            // (v4.4) new CommunicationInterface usage.
            Communication Comm = null;
            Comm = new Communication();
            Comm.StartCommunication();

            // send a start request 31 21 to the IFM
            CommunicationResult res = Comm.DataPoll(worker, Request_StartFlushing);

            // process result of 31 21 request
            if (StartFlushItProgress(worker, res, Comm) == true)
            {
                // IFM confirmed the start of the flushing process
                // send a 21 21 request (read the status progress)
                CommunicationResult res1 = Comm.DataPoll(worker, Request_PollFlushing);

                // process the result of the 21 21 request
                bool bContinue = PollFlushITProgress(worker, res1, 120);
                int LoopCounter = 180;
                int TimeLeft = 120;

                while (bContinue == true && LoopCounter >= 0)
                {
                    TimeLeft--;
                    System.Threading.Thread.Sleep(1000);
                    res1 = Comm.DataPoll(null, Request_PollFlushing);
                    bContinue = PollFlushITProgress(worker, res1, TimeLeft);
                    LoopCounter--;
                    if (LoopCounter < 0)
                    {
                        // timeout
                        worker.ReportProgress(ProgressID_FlushItTimeout);
                    }
                }
            }
            else
            {
                // IFM didn't respond or refused to start flushing.
                e.Result = false;
            }
        }


        private void FlushItWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = true;
            PlaySounds.PlayInform();
        }

        private void FlushItWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if ((e.ProgressPercentage != ProgressID_FlushItRunning) && (LastProgressState == ProgressID_FlushItRunning))
            {
                MessageTicker.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Warning);
            }

            if (e.ProgressPercentage == ProgressID_CommuncationError)
            {
                MessageTicker.NewMessage(TXT_CommuncationError, ZenririxDiagnosticThemes.StateIcons.Error);
                TheDIWA.TimeLabel = "error";
            }

            if (e.ProgressPercentage == ProgressID_UnknownError)
            {
                MessageTicker.NewMessage(TXT_UnknownError, ZenririxDiagnosticThemes.StateIcons.Error);
                TheDIWA.TimeLabel = "error";
            }

            if (e.ProgressPercentage == ProgressID_NRCServiceNotSupported)
            {
                MessageTicker.NewMessage( TXT_NRCServiceNotSupported, ZenririxDiagnosticThemes.StateIcons.Error);
                TheDIWA.TimeLabel = "error";
            }

            if (e.ProgressPercentage == ProgressID_NRCFunctionNotSupported)
            {
                MessageTicker.NewMessage(TXT_NRCFunctionNotSupported, ZenririxDiagnosticThemes.StateIcons.Error);
                TheDIWA.TimeLabel = "error";
            }

            if (e.ProgressPercentage == ProgressID_NRCUnkown)
            {
                MessageTicker.NewMessage( TXT_NRCUnkown, ZenririxDiagnosticThemes.StateIcons.Error);
                TheDIWA.TimeLabel = "error";
            }
                        
            if (e.ProgressPercentage == ProgressID_NRCConditionsNotCorrect)
            {
                MessageTicker.NewMessage( TXT_NRCConditionsNotCorrect, ZenririxDiagnosticThemes.StateIcons.Error);
                TheDIWA.TimeLabel = "error";
            }

            if (e.ProgressPercentage == ProgressID_NRCConditionsRequest)
            {
                MessageTicker.NewMessage( TXT_NRCConditionsRequest, ZenririxDiagnosticThemes.StateIcons.Error);
                TheDIWA.TimeLabel = "error";
            }

            if (e.ProgressPercentage == ProgressID_FlushItStarted)
            {
                MessageTicker.NewMessage(TXT_FlushItStarted, ZenririxDiagnosticThemes.StateIcons.Ok);
                TheDIWA.TimeLabel = "120 sec";
            }

            if (e.ProgressPercentage == ProgressID_FlushItStateUnknown)
            {
                MessageTicker.NewMessage( TXT_FlushItStateUnknown, ZenririxDiagnosticThemes.StateIcons.Ok);
                TheDIWA.TimeLabel = "error";
            }

            if (e.ProgressPercentage == ProgressID_FlushItReady)
            {
                MessageTicker.NewMessage( TXT_FlushItReady, ZenririxDiagnosticThemes.StateIcons.Ok);
                TheDIWA.TimeLabel = "ready";
            }

            if (e.ProgressPercentage == ProgressID_FlushItInterrupted)
            {
                MessageTicker.NewMessage( TXT_FlushItInterrupted, ZenririxDiagnosticThemes.StateIcons.Error);
                TheDIWA.TimeLabel = "stop";
            }

            if (e.ProgressPercentage == ProgressID_FlushItNotStarted)
            {
                MessageTicker.NewMessage( TXT_FlushItNotStarted, ZenririxDiagnosticThemes.StateIcons.Ok);
                TheDIWA.TimeLabel = "stop";
            }

            if (e.ProgressPercentage == ProgressID_FlushItTimeout)
            {
                MessageTicker.NewMessage( TXT_FlushItTimeout, ZenririxDiagnosticThemes.StateIcons.Error);
                TheDIWA.TimeLabel = "stop";
            }

            if (e.ProgressPercentage == ProgressID_FlushItRunning)
            {
                // set counter and progress bar
                string sTimeLabel = "";

                int iFillingLevel = 100;
                try
                {
                    iFillingLevel = (int)e.UserState;
                    sTimeLabel = (int)e.UserState + " sec";
                }
                catch (Exception ex)
                {
                    VDT.BasicApplicationLayer.IO.Logging.Logger objLogger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                    objLogger.Log(ex);
                    sTimeLabel = "? sec";
                    iFillingLevel = 100;
                }
                finally
                {

                }
                /********************************/
                TheDIWA.TimeLabel = sTimeLabel;
                TheDIWA.FillingLevel = iFillingLevel;
                /********************************/

                if (LastProgressState == e.ProgressPercentage)
                {
                    MessageTicker.UpdateMessage(TXT_FlushItRunning + " ... " + sTimeLabel, ZenririxDiagnosticThemes.StateIcons.Info);
                }
                else
                {
                    MessageTicker.NewMessage(TXT_FlushItRunning + " ... " + sTimeLabel, ZenririxDiagnosticThemes.StateIcons.Info);
                }
            }

            if (e.ProgressPercentage == ProgressID_FlushItConditions)
            {
                // if the status of the IFM is "wait" (00) - a flushing conditions message 
                // will be shown

                string sCondition = TXT_ConditionUnknown;

                try
                {
                    string sData = (string)e.UserState;

                    switch (sData)
                    {
                        case "93":
                            sCondition = TXT_Condition93; // "Batteriespannung zu niedrig (24V)";
                            break;

                        case "8C":
                            sCondition = TXT_Condition8C; //"Schaltgetriebe nicht in Neutral";
                            break;

                        case "B1":
                            sCondition = TXT_ConditionB1; // "Defekter Sensor, Ladelufttemperatur";
                            break;

                        case "84":
                            sCondition = TXT_Condition84; // "Triebwerk nicht im Stillstand";
                            break;

                        case "B2":
                            sCondition = TXT_ConditionB2; // "Fahrzeug nicht im Stillstand";
                            break;

                        case "88":
                            sCondition = TXT_Condition88; //"Geforderte Betriebszust√§nde nicht erreicht.";
                            break;

                        case "B3":
                            sCondition = TXT_ConditionB3; // temperature off hydraulic liquid unknown;
                            break;

                        case "87":
                            sCondition = TXT_Condition87; // temperature not within range;
                            break;

                        case "B0":
                            sCondition = TXT_ConditionB0; // safety switch off;
                            break;

                        case "B4":
                            sCondition = TXT_ConditionB4; // pump system defect;
                            break;

                        case "B5":
                            sCondition = TXT_ConditionB5; // wheelprotection system defect;
                            break;

                        case "B6":
                            sCondition = TXT_ConditionB6; // pump system not started;
                            break;

                        case "B7":
                            sCondition = TXT_ConditionB7; // wheel protection sytem not started;
                            break;

                        default:
                            sCondition = TXT_ConditionUnknown; //"no details available";
                            break;
                    }
                }
                catch(Exception e1)
                {
                    VDT.BasicApplicationLayer.IO.Logging.Logger objLogger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                    objLogger.Log(e1);   
                    sCondition = TXT_ConditionUnknown; //"no details available";
                }
                finally
                {

                }

                MessageTicker.NewMessage(sCondition, ZenririxDiagnosticThemes.StateIcons.Ok);
            }

            LastProgressState = e.ProgressPercentage;
        }

        #region "Actions (Hardware Communication)"

        private bool StartFlushItProgress(BackgroundWorker worker, CommunicationResult result, Communication IFM)
        {
            try
            {
                if (result.ResultState >= 0 || result.ResultState == -100)
                {
                    // KWP negative reply
                    if (result.ResultState == -100)
                    {
                        if (result.Result.Substring(6, 2) == "11")
                        {
                            worker.ReportProgress(ProgressID_NRCServiceNotSupported);
                        }
                        else if (result.Result.Substring(6, 2) == "12")
                        {
                            worker.ReportProgress(ProgressID_NRCFunctionNotSupported);
                        }
                        else if (result.Result.Substring(6, 2) == "22")
                        {
                            worker.ReportProgress(ProgressID_NRCConditionsNotCorrect);

                            CommunicationResult res1 = IFM.SendRequest(null, Request_PollFlushing);
                            bool bContinue = PollFlushITProgress(worker, res1, 120);
                        }
                        else
                        {
                            worker.ReportProgress(ProgressID_NRCUnkown);
                        }
                        return false;
                    }
                    worker.ReportProgress(ProgressID_FlushItStarted);
                    return true; // continue with the polling of the status
                }
                else
                {
                    // Communication Error
                    worker.ReportProgress(ProgressID_CommuncationError);
                    return false; // final result                  
                }
            }
            catch (Exception e)
            {
                VDT.BasicApplicationLayer.IO.Logging.Logger objLogger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                objLogger.Log(e);    
                worker.ReportProgress(ProgressID_UnknownError);
                return false; // final result
            }
            finally
            {

            }
        }

        private bool PollFlushITProgress(BackgroundWorker worker, CommunicationResult result, int TimeLeft)
        {
            // returns true, if polling has to be continued
            // returns false, if all steps has finished (flushing ready)
            try
            {
                if (result.ResultState >= 0)
                {
                    string FlushingState = result.Result.Substring(6, 2);
                    string Condition = result.Result.Substring(9, 2);

                    if (FlushingState == "00")
                    {
                        // OptiClear wait
                        // trigger sound here
                        worker.ReportProgress(ProgressID_FlushItNotStarted);
                        worker.ReportProgress(ProgressID_FlushItConditions, Condition);
                        return false;
                    }
                    if (FlushingState == "01")
                    {
                        // OptiClear running
                        worker.ReportProgress(ProgressID_FlushItRunning, TimeLeft);
                        return true;
                    }
                    if (FlushingState == "02")
                    {
                        // OptiClear interrupted
                        // trigger sound here
                        worker.ReportProgress(ProgressID_FlushItInterrupted);
                        worker.ReportProgress(ProgressID_FlushItConditions, Condition);
                        return false;
                    }
                    if (FlushingState == "03")
                    {
                        // OptiClear ready
                        worker.ReportProgress(ProgressID_FlushItReady);
                        return false;
                    }
                    
                    // OptiClear state unknoen
                    worker.ReportProgress(ProgressID_FlushItStateUnknown);
                    return false;
                   
                }
                else
                {
                    // negative response
                    if (result.ResultState == -100)
                    {
                        worker.ReportProgress(ProgressID_NRCConditionsRequest);
                        return false; // final result                        
                    }

                    // Communication Error
                    worker.ReportProgress(ProgressID_CommuncationError);
                    return false; // final result     
                }
            }
            catch (Exception e)
            {

                VDT.BasicApplicationLayer.IO.Logging.Logger objLogger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                objLogger.Log(e);
                worker.ReportProgress(ProgressID_UnknownError);
                return false; // final result
            }
            finally
            {

            }
        }
        #endregion
    }
}
