using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Threading;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.DiagnosticLayer.Measurement.ISO9141;
using ZenririxDiagnosticThemes.Measurement;

namespace CallaRel.Pages
{
#if DEBUG
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
#endif
    /// <summary>
    /// Interaction logic for VDTGearRangeSelectorTestE200Control.xaml
    /// </summary>
    public partial class VDTGearRangeSelectorTestE200Control : UserControl
    {
        #region "Variables and Objects"

        public MeasurementWindow24h MeasurementWindow
        {
            get { return (MeasurementWindow24h)GetValue(MeasurementWindowProperty); }
            set { SetValue(MeasurementWindowProperty, value); }
        }

        public static readonly DependencyProperty MeasurementWindowProperty =
            DependencyProperty.Register("MeasurementWindow", typeof(MeasurementWindow24h), typeof(VDTGearRangeSelectorTestE200Control));

        private VDT.BasicApplicationLayer.IO.Logging.Logger objLogger;
        private static MonitorStateMachine internalStateMachine = null;

        #endregion
        #region "Events and properties"

        public delegate void ReadMeasurementWindow(object sender, MeasurementWindow_24h_EventArgs e);
        
        public class MeasurementWindow_24h_EventArgs : EventArgs
        {
            private MeasurementWindow24h objCalculated;

            public MeasurementWindow24h MeasurementData
            {
                set { this.objCalculated = value; }
                get { return this.objCalculated; }
            }

            public MeasurementWindow_24h_EventArgs()
            {
                this.objCalculated = new MeasurementWindow24h();
            }

        }

        #endregion

        #region "Constructor of test E200 control"

        public VDTGearRangeSelectorTestE200Control()
        {
            InitializeComponent();

            objLogger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
            try
            {
                MeasurementWindow = new MeasurementWindow24h();
                
                if (internalStateMachine == null)
                {
                    internalStateMachine = new MonitorStateMachine();
                }

                internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);

            }
            catch (Exception e)
            {
                objLogger.Log(e);
            }
        }

        private void internalStateMachine_event_ReadMeasurementWindow_EventHandler(object sender, MeasurementWindow_24h_EventArgs e)
        {
            try
            {
                //Current Gear Range Selector
                MeasurementWindow.GearRangeSelector = e.MeasurementData.GearRangeSelector;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        public void StopInternalStateMachine()
        {
            if (internalStateMachine != null)
            {
                internalStateMachine.StopMachine();
                internalStateMachine = null;
            }
        }

        #endregion
        #region "Collection State Machine class"

        internal class MonitorStateMachine
        {
            public event ReadMeasurementWindow event_ReadMeasurementWindow_EventHandler;

            public void StopMachine()
            {
                StopMachineRequested.Set();
            }

            private ManualResetEventSlim StopMachineRequested = new ManualResetEventSlim(false);

            private BackgroundWorker EndlessWorker;
            private bool EndlessRun = true;
            private int MeasurementFrameRate = 700; //time in [ms]

            private string MesswertFensterRequest = "12 24";

            #region "Constructor of the class"

            public MonitorStateMachine()
            {
                if (EndlessWorker == null)
                {
                    EndlessRun = true;
                    EndlessWorker = new BackgroundWorker();
                    EndlessWorker.WorkerSupportsCancellation = true;
                    EndlessWorker.WorkerReportsProgress = true;
                    EndlessWorker.DoWork += new DoWorkEventHandler(EndlessWorker_DoWork);
                    EndlessWorker.ProgressChanged += new ProgressChangedEventHandler(EndlessWorker_ProgressChanged);
                }
                EndlessWorker.RunWorkerAsync();
            }

            #endregion
            #region "Background workers"

            private void EndlessWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                try
                {
                    MeasurementWindow_24h_EventArgs data = e.UserState as MeasurementWindow_24h_EventArgs;
                    OnReadDataChanged(data);

                }
                catch (Exception objException)
                {
                    VDT.BasicApplicationLayer.IO.Logging.Logger objLogger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                    objLogger.Log(objException);
                }
            }

            private void EndlessWorker_DoWork(object sender, DoWorkEventArgs e)
            {
                // (v4.4) new CommunicationInterface.
                Communication Comm = null;
                Comm = new Communication();
                
                BackgroundWorker worker = sender as BackgroundWorker;
                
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
                            // KWP MeasurmentValue request
                            CommunicationResult res = Comm.DataPoll(null, MesswertFensterRequest);
                            Thread.Sleep(10);
                            MeasurementWindow_24h_EventArgs data = CheckMeasurementResult(res);
                            Thread.Sleep(10);
                            worker.ReportProgress(10, data);
                        }
                        catch (Exception objException)
                        {
                            VDT.BasicApplicationLayer.IO.Logging.Logger objLogger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                            objLogger.Log(objException);
                        }
                        Thread.Sleep(MeasurementFrameRate);

                    }
                    
                }
                while (EndlessRun);

            }
            #endregion
            #region "checkresult, EventReaktion"

            private MeasurementWindow_24h_EventArgs CheckMeasurementResult(CommunicationResult result)
            {
                try
                {
                    MeasurementWindow_24h_EventArgs data = new MeasurementWindow_24h_EventArgs();

                    if (result.ResultState >= 0)
                    {
                        result.Result = result.Result.Trim();
                        if (result.Result.Substring(0, 2) == "F4")
                        {
                            data.MeasurementData.MeasurementWindow = result.Result;
                            return data;
                        }
                        else
                        {
                            data.MeasurementData = new MeasurementWindow24h();
                            return data;
                        }
                    }
                    else
                    {
                        data.MeasurementData = new MeasurementWindow24h();
                        return data;
                    }
                }
                catch (Exception objException)
                {
                    VDT.BasicApplicationLayer.IO.Logging.Logger objLogger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                    objLogger.Log(objException);
                    return new MeasurementWindow_24h_EventArgs();
                }
            }

            protected virtual void OnReadDataChanged(MeasurementWindow_24h_EventArgs Args)
            {
                try
                {
                    if (event_ReadMeasurementWindow_EventHandler != null)
                    {
                        event_ReadMeasurementWindow_EventHandler(this, Args);
                    }
                }
                catch (Exception objException)
                {
                    VDT.BasicApplicationLayer.IO.Logging.Logger objLogger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                    objLogger.Log(objException);
                }
            }

            #endregion
        }
        #endregion
    }
}
