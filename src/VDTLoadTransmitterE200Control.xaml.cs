using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.DiagnosticLayer.Measurement.ISO9141;
using VDT.Localization;
using ZenririxDiagnosticThemes;

namespace CallaRel.Pages
{
	//http://www.codeproject.com/Articles/27415/Understanding-WPF-DependencyProperty

	/// <summary>
	/// Interaction logic for VDTLoadTransmitterE200Control.xaml
	/// </summary>
	public partial class VDTLoadTransmitterE200Control : UserControl
	{
		private Logger objLogger;

		private Dictionary<int, string> TXTLoadTransmitterStates;

		/// <summary>
        /// Set the MeasurementWindow
		/// </summary>
		public VDT.DiagnosticLayer.Measurement.ISO9141.MeasurementWindow20h MeasurementWindow
		{
			get { return (VDT.DiagnosticLayer.Measurement.ISO9141.MeasurementWindow20h)GetValue(MeasurementWindowProperty); }
			set { SetValue(MeasurementWindowProperty, value); }
		}

		/// <summary>
		/// The DependencyProperty for the MeasurementWindow20h
		/// </summary>
		public static readonly DependencyProperty MeasurementWindowProperty =
			DependencyProperty.Register("MeasurementWindow",
			typeof(VDT.DiagnosticLayer.Measurement.ISO9141.MeasurementWindow20h),
			typeof(VDTLoadTransmitterE200Control));

		/// <summary>
		/// A internalStateMachine
		/// 
		/// NOTE1: The UserControl can be loaded this same Object can be unloaded and
		/// loaded again -> e.g. VDTE200 ProcessData was used many times set the the same instance
		/// is loaded again possibly - thats why a static instance was chosen.
		/// </summary>
		private static VDTLoadTransmitterE200Control.MonitorStateMachine internalStateMachine = null;

		/// <summary>
		/// number of currently loaded instances that use the shared state machine
		/// </summary>
		private static int loadedInstanceCount = 0;

		/// <summary>
		/// true while this instance is counted in loadedInstanceCount
		/// </summary>
		private bool isCountedLoaded = false;

		/// <summary>
		/// constructor
		/// </summary>
		public VDTLoadTransmitterE200Control()
		{
			InitializeComponent();
			objLogger = new Logger();
			try
			{
				MeasurementWindow = new VDT.DiagnosticLayer.Measurement.ISO9141.MeasurementWindow20h();
				// The state machine is static, so every instance of this control shares one
				// poller. A control that is created again after an unload builds a new poller,
				// because Unloaded set the field to null.
				if (internalStateMachine == null)
				{
					internalStateMachine = new VDTLoadTransmitterE200Control.MonitorStateMachine();
				}
				// Each construction adds another handler to the shared machine. Handlers are removed
				// only when a control is unloaded.
				internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
			}
			catch (Exception ex)
			{
				objLogger.Log(ex);
			}
		}

		#region Events
		#region User Control Events
		/// <summary>
		/// a key event of the user control
		/// handled when lodaded 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			//Set usercontrol parts visible or invisible at loadtime
			this.MessageTickerLoadTransmitter.Clear();
			// The state row starts collapsed at height 0. It grows only when there are matching
			// state messages.
			this.GridRowLoadTransmitterState.Height = new System.Windows.GridLength(0.0);

			//get the msg texts
			GetMessageTexts();

			if (!isCountedLoaded)
			{
				isCountedLoaded = true;
				loadedInstanceCount++;
			}
			if (internalStateMachine == null)
			{
				internalStateMachine = new VDTLoadTransmitterE200Control.MonitorStateMachine();
			}
			internalStateMachine.event_ReadMeasurementWindow_EventHandler -= new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
			internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
		}

		/// <summary>
		/// when user control is unloaded
		/// -> look at NOTE1 top of code
		/// -> stop communication to interface - otherwise there could be
		/// issues with unsigned frames, etxc.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			if (internalStateMachine != null)
			{
				internalStateMachine.event_ReadMeasurementWindow_EventHandler -= new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
			}
			if (isCountedLoaded)
			{
				isCountedLoaded = false;
				loadedInstanceCount--;
			}
			if (loadedInstanceCount <= 0)
			{
				loadedInstanceCount = 0;
				StopInternalStateMachine();
			}
		}

		/// <summary>
        /// Gets the messages
		/// </summary>
		private void GetMessageTexts()
		{
			System.Resources.ResourceManager tempManager = new System.Resources.ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);
			TXTLoadTransmitterStates = new Dictionary<int, string>();
			{
				string tempKey;
				// Resource keys LoadTrans00 to LoadTrans31 are read. For example, i = 7 gives
				// "LoadTrans07". Missing or empty texts are skipped, so state codes without a text
				// are never shown.
				for (int i = 0; i < 32; i++)
				{
                    tempKey = tempManager.GetString("LoadTrans" + i.ToString("00"));
					if (!string.IsNullOrEmpty(tempKey))
					{
                        TXTLoadTransmitterStates.Add(i, tempKey);
					}
				}
			}
		}
		#endregion User Control Events
		/// <summary>
		/// event from the state machine 
		/// data are very transformer specific
		/// -> windows are filled here
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void internalStateMachine_event_ReadMeasurementWindow_EventHandler(object sender, MeasurementWindow_20h_EventArgs e)
		{
			try
			{
				MeasurementWindow.LoadTransmitterEngineTorque = e.MeasurementData.LoadTransmitterEngineTorque;
				MeasurementWindow.LoadTransmitterKickDown = e.MeasurementData.LoadTransmitterKickDown;
				MeasurementWindow.LoadTransmitterLevel = e.MeasurementData.LoadTransmitterLevel;
				MeasurementWindow.LoadTransmitterPosition = e.MeasurementData.LoadTransmitterPosition;
				MeasurementWindow.LoadTransmitterTyp = e.MeasurementData.LoadTransmitterTyp;

				MeasurementWindow.TransmitterState = e.MeasurementData.TransmitterState;
 
				int anzahlZeilen = 0;
				MessageTickerLoadTransmitter.Clear();
				
				if (MeasurementWindow.TransmitterState.StateList != null && MeasurementWindow.TransmitterState.StateList.Count > 0)
				{
					foreach(int entry in MeasurementWindow.TransmitterState.StateList)
					{
						// State codes that have no localized text are ignored and do not count
						// toward the row height.
						if(TXTLoadTransmitterStates.ContainsKey(entry))
						{
							MessageTickerLoadTransmitter.NewMessage(TXTLoadTransmitterStates[entry], StateIcons.Neutral);
							anzahlZeilen++;
						}
					}
				}

				if (anzahlZeilen > 0)
				{
					// The row height gives each shown message 40 units. For example, 3 messages
					// give a height of 120.
					GridRowLoadTransmitterState.Height = new GridLength(anzahlZeilen * 40);
				}
				else
				{
					MessageTickerLoadTransmitter.Clear();
					GridRowLoadTransmitterState.Height = new System.Windows.GridLength(0.0);
				}
			}
			catch (Exception ex)
			{
				objLogger.Log(ex);
			}	
		}

		#endregion Events

		#region Public
		/// <summary>
		/// Stop the internal StateMachine
		/// -> very important to stop or other calls will rais exceptions in background worker
		/// </summary>
		public void StopInternalStateMachine()
		{
			// After the stop is requested, the static field is cleared so that the next
			// construction builds a fresh machine. The old worker stops on its own loop pass.
			if (internalStateMachine != null)
			{
				internalStateMachine.StopMachine();
				internalStateMachine = null;
			}
		}
		#endregion Public

		#region internal StateMachine
		internal class MonitorStateMachine
		{
			/// <summary>
			/// event to send at fixed time interval a data poll request
			/// </summary>
			private BackgroundWorker EndlessWorker;
			public event ReadMeasurementWindow event_ReadMeasurementWindow_EventHandler;
			public void StopMachine()
			{
				StopMachineRequested.Set();
			}
            private ManualResetEventSlim StopMachineRequested = new ManualResetEventSlim(false);
			private bool EndlessRun = true;
            /// <summary>
            /// This is the pause in milliseconds after each poll. One cycle takes about 720 ms,
            /// including the two 10 ms sleeps.
            /// </summary>
            private int MeasurementFrameRate = 700;
            private string MesswertFensterRequest = "12 20";

            /// <summary>
            /// constructor
            /// </summary>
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
				// Polling starts as soon as the machine is constructed. There is no separate start
				// call.
				EndlessWorker.RunWorkerAsync();
			}

			/// <summary>
			/// Just communce the read event arguments
			/// </summary>
			/// <param name="sender"></param>
			/// <param name="e"></param>
			private void EndlessWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
			{
				try
				{
					// ProgressChanged runs on the thread that created the machine. That is the UI
					// thread here, so the handlers can update controls directly.
					MeasurementWindow_20h_EventArgs Args = e.UserState as MeasurementWindow_20h_EventArgs;
					OnReadDataChanged(Args);
				}
				catch (Exception ex)
				{
					Logger objLogger = new Logger();
					objLogger.Log(ex);
				}
			}

			/// <summary>
			/// endless loop 
			/// calls the data poll to request the 20 measurement window
			/// read, parse the measurement window and gives it back to the 
			/// gui thread
			/// </summary>
			/// <param name="sender"></param>
			/// <param name="e"></param>
			private void EndlessWorker_DoWork(object sender, DoWorkEventArgs e)
			{
				Communication objCommunication = null;
				objCommunication = new Communication();
                BackgroundWorker worker = sender as BackgroundWorker;
				do
				{
					// A stop clears EndlessRun, and continue jumps to the while condition, which
					// ends the loop without another poll. The stop is only seen once per cycle, so
					// it can take up to one full cycle.
					if (StopMachineRequested.IsSet)
					{
						EndlessRun = false;
						continue;
					}
					try
					{
						CommunicationResult objCommunicationResult = objCommunication.DataPoll(null, MesswertFensterRequest);
						Thread.Sleep(10);
						MeasurementWindow_20h_EventArgs objCalculated = CheckMeasurementResult(objCommunicationResult);
						Thread.Sleep(10);
						worker.ReportProgress(10, objCalculated);
					}
					catch (Exception ex)
					{
						Logger objLogger = new Logger();
						objLogger.Log(ex);
					}
					Thread.Sleep(MeasurementFrameRate);
				} while (EndlessRun);
			}

			/// <summary>
			/// checks if messurement 20 finished successfull
			/// if so then give results to caller
			/// if not then dont....
			/// </summary>
			/// <param name="result"></param>
			/// <returns></returns>
			private MeasurementWindow_20h_EventArgs CheckMeasurementResult(CommunicationResult result)
			{
				try
				{
					MeasurementWindow_20h_EventArgs objRes = new MeasurementWindow_20h_EventArgs();
					// A negative ResultState, a reply that does not start with "F4", or an
					// exception all produce an empty MeasurementWindow20h. The GUI therefore
					// always receives an object, never null.
					if (result.ResultState >= 0)
					{
						result.Result = result.Result.Trim();
 
                        // Substring throws if the trimmed reply has fewer than 2 characters. The
                        // catch then returns empty data.
                        if(result.Result.Substring(0, 2) == "F4")
                        {
                            objRes.MeasurementData.MeasurementWindow = result.Result;
                            return objRes;
                        }
                        else
                        {
                            objRes.MeasurementData = new MeasurementWindow20h();
                            return objRes;
                        }
					}
					else
					{
						objRes.MeasurementData = new MeasurementWindow20h();
						return objRes;
					}
				}
				catch (Exception ex)
				{
					Logger objLogger = new Logger();
					objLogger.Log(ex);
					return new MeasurementWindow_20h_EventArgs();
				}
			}

			/// <summary>
			/// event for the GUI - it just gives the message to the gui
			/// </summary>
			/// <param name="Args"></param>
			protected virtual void OnReadDataChanged(MeasurementWindow_20h_EventArgs Args)
			{
				try
				{
					if (event_ReadMeasurementWindow_EventHandler != null)
					{
						event_ReadMeasurementWindow_EventHandler(this, Args);
					}
				}
				catch (Exception ex)
				{
					Logger objLogger = new Logger();
					objLogger.Log(ex);
				}
			}
		}//end internal class

		/// <summary>
		/// An Eventargs for sending measurement results 
		/// </summary>
		public class MeasurementWindow_20h_EventArgs : EventArgs
		{
			private MeasurementWindow20h objCalculated;
			public MeasurementWindow20h MeasurementData
			{
				get { return objCalculated; }
				set { objCalculated = value; }
			}

			public MeasurementWindow_20h_EventArgs()
			{
				objCalculated = new MeasurementWindow20h();
			}
		}

		public delegate void ReadMeasurementWindow(object sender, MeasurementWindow_20h_EventArgs e);
		#endregion Statemachine

	}//end user control class
}//end  namespace
