/*
 * Shows an ECU's diagnostic event memory in a WPF data grid and lets the user reset the ECU, clear
 * the whole memory or delete one entry. A single static EventMonitorStateMachine runs a
 * BackgroundWorker loop that sleeps 500 ms per pass and serves at most one pending reset or delete
 * request per pass. On every fourth pass, and right after a request, the loop also reads and
 * parses the event memory. Results and completions travel back as ReportProgress tags that become
 * four events, and the control handles them by redrawing the grid or message panel through
 * CheckEventStatus. Button and key handlers only set flags on the state machine and lock the
 * BackgroundWorkerLock resource until the matching completion event frees it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Diagnostics.CodeAnalysis;
using VDT.ApplicationFramework.CommunicationLayer;
using System.ComponentModel;
using VDT.BasicApplicationLayer.Converter;
using System.Collections;
using VDT.ApplicationFramework;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.DiagnosticLayer.EventINIFile;
using VDT.DiagnosticLayer.Defines;
using Settings = VDT.BasicApplicationLayer.Settings;

namespace CallaRel.Pages
{
	/// <summary>
	/// Interaction logic for VDTEventMonitorUDSControl.xaml
	/// </summary>
	public partial class VDTEventMonitorUDSControl : UserControl
	{
		#region Variable declaration

		/// <summary>
		/// Created in the constructor and used for exceptions caught in the control's own handlers;
		/// the nested state machine creates a new Logger for each exception it catches.
		/// </summary>
		protected Logger objLogger;

		/// <summary>
		/// Global object from ApplicationFramework, used to provide a datalink
		/// between classes.
		/// </summary>
		public static Global objGlobalDPLink;

		//variable for state machine
		private static EventMonitorStateMachine internalStateMachine;

		/// <summary>
		/// Mirrors the grid's SelectedIndex through EventDataGrid_SelectionChanged;
		/// DeleteSingleEvent checks it against objEventMemory before using it.
		/// </summary>
		int ActualEventSelection = -1;
		/// <summary>
		/// True from the moment ResetECU hands the request to the state machine until the reset
		/// completion event arrives.
		/// </summary>
		public bool ResetInProgress = false;

		/// <summary>
		/// Null means no poll result has arrived yet or the last read failed, while an empty list
		/// means the ECU reported no entries; CheckEventStatus picks its message from that
		/// difference.
		/// </summary>
		List<EventInformation> objEventMemory = null;

		/// <summary>
		/// Default texts, used only until GetMessageTexts overwrites all four from the localized
		/// resources when the control loads.
		/// </summary>
		private string strTXTNoEventEntry = "Kein Eintrag im Ereignisspeicher";
		private string strTXTErrorEventMemory = "Der Ereignisspeicher konnte nicht ausgewertet werden";
		private string strTXTStartUpEventMemory = "Warte auf Ereignisspeicher ...";
		private string strTXTResetECU = "Bitte warten ... Die ECU führt einen REST durch.";


		#endregion

		#region Public & internal functions

		/// <summary>
		/// Every instance shares the one static state machine, which is created here only if none
		/// exists, and adds its own four handlers to it. The state machine starts polling as soon
		/// as it is constructed.
		/// </summary>
		public VDTEventMonitorUDSControl()
		{
			InitializeComponent();
			objLogger = new Logger();

			if (internalStateMachine == null)
			{
				internalStateMachine = new EventMonitorStateMachine();
			}
			//register event handler
			internalStateMachine.event_PollDataEventHandler += new PollDataEventhandler(internalStateMachine_event_PollDataEventHandler);
			internalStateMachine.event_DeleteEventMemHandler += new DeleteEventMemoryEventHandler(internalStateMachine_event_DeleteEventMemHandler);
			internalStateMachine.event_DeleteSingleEventHandler+=new DeleteSingleEventEventHandler(internalStateMachine_event_DeleteSingleEventHandler);
			internalStateMachine.event_ResetECUEventHandler+=new ResetECUEventHandler(internalStateMachine_event_ResetECUEventHandler);
		}

		/// <summary>
		/// Fetches localized texts and makes sure the shared Global link exists. It then shows the
		/// waiting message for as long as no poll result has set objEventMemory.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				GetMessageTexts();

				//Init Global
				if (objGlobalDPLink == null)
				{
					objGlobalDPLink = new Global();
				}

				((NotifyBool)(this.Resources["EventMemoryIsFull"])).Value = false;
				
				CheckEventStatus(true);
			}
			catch (Exception ex)
			{
				objLogger.Log(ex);
			}
		}

		/// <summary>
		/// ResourceManager.GetString returns null for a key it cannot find, so a missing key leaves
		/// that message header empty.
		/// </summary>
		private void GetMessageTexts()
		{
			System.Resources.ResourceManager rm = new System.Resources.ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);

			strTXTNoEventEntry = rm.GetString("EM_NoEntry");
			strTXTErrorEventMemory = rm.GetString("EM_ReadError");
			strTXTResetECU = rm.GetString("EM_Reset");
			strTXTStartUpEventMemory = rm.GetString("EM_Wait");
		}

		/// <summary>
		/// If called, context will stop the internal state machine.
		/// </summary>
		public void StopInternalStateMachine()
		{
			//stops the background worker for endless poll cmd
			try
			{
				// Stopping only sets a flag: the worker sees it at the top of its next pass and
				// leaves the loop after one more sleep. Clearing the static field lets the next
				// control constructor build a fresh state machine.
				if (internalStateMachine != null)
				{
					internalStateMachine.StopMachine();
					internalStateMachine = null;
				}
			}
			catch (Exception ex)
			{
				objLogger.Log(ex);
			}
		}

		#endregion

		#region background worker events

		/// <summary>
		/// The worker is started from the control's constructor, so BackgroundWorker raises its
		/// progress, and thus this handler, through that thread's synchronization context, and the
		/// grid can be touched directly.
		/// </summary>
		private void internalStateMachine_event_PollDataEventHandler(object sender, EventPollEventArgs e)
		{
			FillEventGridData(e);
		}

		/// <summary>
		/// Unlocks the buttons and redraws from the current list. The worker forces a fresh read in
		/// the same pass as the reset, and that read arrives as a separate poll event.
		/// </summary>
		private void internalStateMachine_event_ResetECUEventHandler(object sender, EventArgs e)
		{
			((BackgroundWorkerIsBusy)(this.Resources["BackgroundWorkerLock"])).IsFree = true;
			ResetInProgress = false;
			CheckEventStatus(false);
		}

		/// <summary>
		/// Same completion pattern as the reset handler, for a single-entry delete.
		/// </summary>
		private void internalStateMachine_event_DeleteSingleEventHandler(object sender, EventArgs e)
		{
			((BackgroundWorkerIsBusy)(this.Resources["BackgroundWorkerLock"])).IsFree = true;
			CheckEventStatus(false);
		}

		private void internalStateMachine_event_DeleteEventMemHandler(object sender, EventArgs e)
		{
			((BackgroundWorkerIsBusy)(this.Resources["BackgroundWorkerLock"])).IsFree = true;
			CheckEventStatus(false);
		}

		#endregion

		#region Private functions


		/// <summary>
		/// Valid positive data replaces the list and becomes the grid's source. Invalid or negative
		/// data sets the list to null, which CheckEventStatus shows as the read-error text.
		/// </summary>
		private void FillEventGridData(EventPollEventArgs e)
		{
			((NotifyBool)(this.Resources["EventMemoryIsFull"])).Value = false;
			
			// The full flag was cleared above and is set again only by CheckEventStatus, when the
			// new list has entries.
			if (e.EventData.DataIsValid)
			{
				if (e.EventData.ECUresponseIsPositive)
				{
					objEventMemory = e.EventData.EventMemoryInformation;
					EventDataGrid.ItemsSource = objEventMemory;

					//select the first item of the datagrid (So, that the user wil notice and hvae his arrow indicator
					if (objEventMemory.Count > 0)
					{
						// Selecting row 0 and starting an edit in column index 3 puts focus on the
						// first entry; this needs the grid to define at least four columns.
						EventDataGrid.SelectedIndex = 0;
						EventDataGrid.CurrentCell = new DataGridCellInfo(EventDataGrid.Items[0], EventDataGrid.Columns[3]);
						EventDataGrid.BeginEdit();
					}
				}
				else
				{
					objEventMemory = null;
				}
			}
			else
			{
				objEventMemory = null;
			}

			CheckEventStatus(false);
		}

		/// <summary>
		/// Picks one of four views: the waiting text on first start with no data, the grid when the
		/// list has entries, the no-entry text for an empty list, and the read-error text for a
		/// null list after start-up. Only the grid view sets EventMemoryIsFull to true.
		/// </summary>
		private void CheckEventStatus(bool firstStart)
		{
			try
			{
				if ((firstStart) && (objEventMemory == null))
				{
					MessageBox.Header = strTXTStartUpEventMemory;
					((NotifyBool)(this.Resources["EventMemoryIsFull"])).Value = false;
					EventDataGrid.Visibility = Visibility.Collapsed;
					EventMessageGrid.Visibility = Visibility.Visible;
				}
				else if (objEventMemory != null)
				{
					if (objEventMemory.Count > 0)
					{
						((NotifyBool)(this.Resources["EventMemoryIsFull"])).Value = true;
						EventDataGrid.Visibility = Visibility.Visible;
						EventMessageGrid.Visibility = Visibility.Collapsed;
					}
					else
					{
						MessageBox.Header = strTXTNoEventEntry;
						((NotifyBool)(this.Resources["EventMemoryIsFull"])).Value = false;
						EventDataGrid.Visibility = Visibility.Collapsed;
						EventMessageGrid.Visibility = Visibility.Visible;
					}
				}
				else
				{
					MessageBox.Header = strTXTErrorEventMemory;
					((NotifyBool)(this.Resources["EventMemoryIsFull"])).Value = false;
					EventDataGrid.Visibility = Visibility.Collapsed;
					EventMessageGrid.Visibility = Visibility.Visible;
				}
			}
			catch (Exception ex)
			{
				objLogger.Log(ex);
			}
		}

		/// <summary>
		/// Shows the reset text at once and locks the buttons. The worker performs the reset on its
		/// next pass, and the completion event undoes both.
		/// </summary>
		private void ResetECU()
		{
			MessageBox.Header = strTXTResetECU;
			EventDataGrid.Visibility = Visibility.Collapsed;
			EventMessageGrid.Visibility = Visibility.Visible;

			ResetInProgress = true;
			((BackgroundWorkerIsBusy)(this.Resources["BackgroundWorkerLock"])).IsFree = false;
			internalStateMachine.ResetECU();
		}

		/// <summary>
		/// Only locks the buttons and sets the flag. The clear runs on the worker, which raises the
		/// completion event after sending the request.
		/// </summary>
		private void DeleteEventMemory()
		{
			((BackgroundWorkerIsBusy)(this.Resources["BackgroundWorkerLock"])).IsFree = false;
			internalStateMachine.DeleteEventMemory();
		}

		/// <summary>
		/// The bounds check also covers a null list and an index left over after the list shrank.
		/// The request sent is the one the worker stored on the entry while parsing it.
		/// </summary>
		private void DeleteSingleEvent()
		{
			//if no events in list, don't try to delete them :-)
			//added, if the click was on the header (system gives back a selection of -1)
			if (objEventMemory != null && (ActualEventSelection <= (objEventMemory.Count - 1)) && (ActualEventSelection >= 0))
			{
				((BackgroundWorkerIsBusy)(this.Resources["BackgroundWorkerLock"])).IsFree = false;
				internalStateMachine.DeleteSingleEvent(objEventMemory[ActualEventSelection].UDSRequestForDelete);
			}
		}

		#endregion

		#region navigation handler

		/// <summary>
		/// objGlobalDPLink is assigned in UserControl_Loaded, so this handler relies on the control
		/// having loaded first.
		/// </summary>
		private void NavigateHome_Click(object sender, RoutedEventArgs e)
		{
			objGlobalDPLink.NavigateHome();
		}

		#endregion

		#region other

		private void ResetECU_Click(object sender, RoutedEventArgs e)
		{
			ResetECU();
		}

		private void DeleteEventMemory_Click(object sender, RoutedEventArgs e)
		{
			DeleteEventMemory();
		}

		private void DeleteSingleEvent_Click(object sender, RoutedEventArgs e)
		{
			DeleteSingleEvent();
		}

		#endregion

		#region non Code behind

		private void EventDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ActualEventSelection = EventDataGrid.SelectedIndex;
		}

		/// <summary>
		/// The Delete key goes through the same guarded path as the button. The key is not marked
		/// handled, so the grid still receives it.
		/// </summary>
		private void EventDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Delete)
			{
				DeleteSingleEvent();
			}
		}

		#endregion


		#region  event memory polling code

		#region annonymous classes needed for the state machine

		/// <summary>
		/// Owns the worker loop and the request flags. Its public methods only set
		/// ManualResetEventSlim flags, which the loop reads through IsSet and never waits on, so
		/// callers return at once; results come back through the four events.
		/// </summary>
		internal class EventMonitorStateMachine
		{
			#region variable declaration

			// Occurs when data we want to recive (by encapsulation) is available
			public event PollDataEventhandler event_PollDataEventHandler;
			public event DeleteEventMemoryEventHandler event_DeleteEventMemHandler;
			public event DeleteSingleEventEventHandler event_DeleteSingleEventHandler;
			public event ResetECUEventHandler event_ResetECUEventHandler;

			//a counter, used for a sub cycle. Not all commands shall be executed in the 500ms
			//poll cycle. So, this counter shall make comamnds execution every x * 500ms.
			int PollCounter = 0;

			/// <summary>
			/// Created and started once in the constructor; it runs until StopMachine and is not
			/// restarted by this class.
			/// </summary>
			BackgroundWorker EndlessWorker;

			//the request to clear the event memory
			string Reqeust_DeletEventMem = "14 FF FF FF";
			//the request to retrieve the event memory status (which events are active)
			string Request_ReadEventStatus = "19 02 08";

			//this is the time in [ms],  data has to be read from the ecu
			int PollingCycle = 500;

			//this parameter defines, how often should the data be read (
			//a counter, used for a sub cycle. Not all commands shall be executed in the 500ms
			//poll cycle. So, this counter shall make comamnds execution every x * 500ms.
			int PollingScaler = 4;

			//other variables for internal purposes
			VDT.DiagnosticLayer.Defines.ECUHardwareTyp objActualHardware;
			/// <summary>
			/// Passed to the INI lookup. Both start with fixed defaults and are replaced by the
			/// Communication object's answers during each read, before parsing.
			/// </summary>
			VDT.DiagnosticLayer.Defines.ProjectTyp objActualProjekt;

			/// <summary>
			/// Each flag is set by a public method and reset by the worker after it has acted. If
			/// the action throws before the reset, the flag stays set and the request is tried
			/// again on the next pass.
			/// </summary>
			ManualResetEventSlim StopMachineRequested = new ManualResetEventSlim(false);
			ManualResetEventSlim ResetECURequested = new ManualResetEventSlim(false);
			ManualResetEventSlim DeleteAllEventsRequested = new ManualResetEventSlim(false);
			ManualResetEventSlim DeleteSingleEventRequested = new ManualResetEventSlim(false);

			/// <summary>
			/// Loop condition of DoWork; it is cleared only when the stop flag is seen.
			/// </summary>
			bool EndlessRun = true;

			/// <summary>
			/// Written by DeleteSingleEvent just before its flag is set, and read by the worker
			/// when it sees that flag.
			/// </summary>
			string DeleteSingleEventRequest = "";

			//used for progressChange
			int PollEventProgressID = 58;
			/// <summary>
			/// Distinct values passed as ReportProgress percentages so ProgressChanged can tell the
			/// four messages apart; they are not progress figures.
			/// </summary>
			int DeleteEventMemProgressID = 68;
			int DeleteSingleEventProgressID = 78;
			int ResetECUProgressID =88;

			/// <summary>
			/// Holds the raw record text of the last reported read, and a read is reported only
			/// when its text differs. Every request and every failed read clears it, so the next
			/// valid read is always reported.
			/// </summary>
			string LastEventMemResult = "";

			EventINIManager eventINImanager;

			#endregion

			#region EventMonitor StateMachine public and internal functions 

			/// <summary>
			/// Starts the worker here, so the first read happens on the worker's first pass without
			/// any outside call.
			/// </summary>
			public EventMonitorStateMachine()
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
				eventINImanager = new EventINIManager();

				objActualProjekt = ProjectTyp.Echtdaten;
				objActualHardware = ECUHardwareTyp.DIM51_VDTexpert;
			}

			public void StopMachine()
			{
				StopMachineRequested.Set();
			}

			public void ResetECU()
			{
				ResetECURequested.Set();
			}

			public void DeleteEventMemory()
			{
				DeleteAllEventsRequested.Set();
			}

			public void DeleteSingleEvent(string Request)
			{
				DeleteSingleEventRequest = Request;
				DeleteSingleEventRequested.Set();
			}

			#endregion


			#region Endless  Worker event handler

			/// <summary>
			/// Turns each tag into the matching event. The poll tag carries, as UserState, the
			/// EventMemory that the worker built.
			/// </summary>
			private void EndlessWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
			{
				try
				{
					if (e.ProgressPercentage == PollEventProgressID)
					{
						EventMemory ev = (EventMemory)e.UserState;
						EventPollEventArgs args = new EventPollEventArgs();
						args.EventData = ev;
						OnEventMemoryChanged(args);
					}
					if (e.ProgressPercentage == DeleteEventMemProgressID)
					{
						OnDeleteEventMemory(null);
					}
					if (e.ProgressPercentage == DeleteSingleEventProgressID)
					{
						OnDeleteSingleEvent(null);
					}
					if (e.ProgressPercentage == ResetECUProgressID)
					{
						OnResetECUEvent(null);
					}
				}
				catch (Exception ex)
				{
					Logger objLogger = new Logger();
					objLogger.Log(ex);
				}
			}


			/// <summary>
			/// One pass checks stop, then serves at most one request (reset before clear-all before
			/// single delete), then reads the memory if PollCounter is 0, advances the counter and
			/// sleeps. A request sets the counter to 0, so the read follows in the same pass.
			/// </summary>
			private void EndlessWorker_DoWork(object sender, DoWorkEventArgs e)
			{
				Communication objCom = null;
				objCom = new Communication();
				BackgroundWorker worker = sender as BackgroundWorker;

				do
				{
					//check cancel before anything else happens
					if (StopMachineRequested.IsSet == true)
					{
						// No request or read is handled on this pass; the loop ends after the
						// sleep.
						EndlessRun = false;
					}
					else
					{
						//check for reset
						try
						{
						if (ResetECURequested.IsSet == true)
						{
							objCom.ResetECU();
							ResetECURequested.Reset();
							// Clearing the counter and the last result makes the read below run
							// now and be reported even if the memory text is unchanged.
							this.PollCounter = 0;
							LastEventMemResult = "";
							worker.ReportProgress(ResetECUProgressID);
						}
						else if (DeleteAllEventsRequested.IsSet == true)
						{
							objCom.SendRequest(worker, Reqeust_DeletEventMem);
							DeleteAllEventsRequested.Reset();
							this.PollCounter = 0;
							LastEventMemResult = "";
							worker.ReportProgress(DeleteEventMemProgressID);
						}
						else if (DeleteSingleEventRequested.IsSet == true)
						{
							objCom.SendRequest(worker, this.DeleteSingleEventRequest);
							DeleteSingleEventRequested.Reset();
							this.PollCounter = 0;
							LastEventMemResult = "";
							worker.ReportProgress(DeleteSingleEventProgressID);
						}

						//if the poll counter reached the poll scaler, read the event memory
						if (this.PollCounter == 0)
						{
							// With PollingScaler 4 and a 500 ms sleep, reads happen on passes 0,
							// 4, 8 and so on: about every 2 s plus the time the requests take,
							// unless a request forces an earlier read.
							EventMemory ev = new EventMemory();

							CommunicationResult objComResult = objCom.DataPoll(worker, Request_ReadEventStatus);

							objActualHardware = objCom.GetHardwareInfo();
							objActualProjekt = objCom.GetProjectInfo();
							
							//basic communication was o.k, try to convert event memory response
							if (objComResult.ResultState >= 0)
							{
								// A null Result, or one shorter than two characters, throws in the
								// check below; the catch then reports the read as invalid.
								try
								{
									ev.DataIsValid = true;

									//the first byte in the response needs to be a positive answer
									if (objComResult.Result.Substring(0, 2) == "59")
									{
										objComResult.Result = objComResult.Result.Trim();

										//the response shall not consist of an empty array because the ECU returned negative.
										if (objComResult.Result.Length > 8)
										{
											// Skipping 9 characters drops the first three
											// space-separated two-digit bytes and leaves the
											// records. For example, a trimmed response of 59 02 FF
											// 12 34 56 2F leaves 12 34 56 2F, one record.
											string strTemp = objComResult.Result.Substring(9, objComResult.Result.Length - 9).Trim();

											//it is necessary that the response consists of sub triples. Otherwise something is wrong with the message
											string[] strTripels = strTemp.Split(' ');
											// Each record is four bytes, so a token count not
											// divisible by 4 rejects the whole response as
											// invalid.
											if ((strTripels.Length % 4) == 0)
											{
												// Counts only entries that pass the priority filter,
												// so kept entries are numbered 1, 2, 3 with no gaps.
												int iEventCounter = 1;
												for (int i = 0; i < strTripels.Length; i = i + 4)
												{

													string strA = strTripels[i];
													string strB = strTripels[i + 1];
													string strC = strTripels[i + 2];
													string strD = strTripels[i + 3];

													// The first two bytes form a 16-bit value and the
													// third is one byte, so iFMI is the three bytes as
													// one number. For 12 34 56, FMI_A is 0x1234 = 4660,
													// FMI_B is 0x56 = 86, and iFMI is 4660 * 256 + 86 =
													// 1193046 = 0x123456.
													uint FMI_A = Converter.sHex2UINT32(strA + strB, Endian.Big);
													int FMI_B = (int)Converter.sHex2UINT32(strC, Endian.Big);
													// The fourth byte is turned into bits, and the first
													// eight entries are copied into an eight-entry array
													// whose indexes 0 to 7 set the eight status
													// properties below, in order.
													BitArray FMI_C = Converter.IntToBitArray((int)Converter.sHex2UINT32(strD, Endian.Big));
													BitArray FMI_C_referenced = new BitArray(8);
													FMI_C_referenced.Set(0, FMI_C[0]);
													FMI_C_referenced.Set(1, FMI_C[1]);
													FMI_C_referenced.Set(2, FMI_C[2]);
													FMI_C_referenced.Set(3, FMI_C[3]);
													FMI_C_referenced.Set(4, FMI_C[4]);
													FMI_C_referenced.Set(5, FMI_C[5]);
													FMI_C_referenced.Set(6, FMI_C[6]);
													FMI_C_referenced.Set(7, FMI_C[7]);

													int iFMI = (int)(FMI_A * 256) + FMI_B;

													//get event info from ini file
													EventINIDesciprtionData objEventINIData = eventINImanager.GetEventINIData(iFMI, objActualHardware, objActualProjekt);

													EventInformation objEventInfo = new EventInformation();

													objEventInfo.EventNumber = iEventCounter;
													
													objEventInfo.UDSresponse = strA + " " + strB + " " + strC + " " + strD;

													// Built from the same three bytes that were read
													// above; DeleteSingleEvent later sends it unchanged.
													objEventInfo.UDSRequestForDelete = "14 " + strA + " " + strB + " " + strC;

													//currently not usefull...will return "no valid data"
													objEventInfo.OccurenceCounter = -1;

													// Fault code, type and location come from the INI
													// lookup for iFMI, using the hardware and project
													// read in this pass.
													objEventInfo.FaultCode = "0x" + objEventINIData.FaultCodeHex + "h";
													objEventInfo.FaultTyp = objEventINIData.FaultType;
													objEventInfo.FaultLocation = objEventINIData.FaultLocation;
													objEventInfo.FMI = iFMI;

													if (FMI_C_referenced[0])
													{
														objEventInfo.CurrentlyActive = true;
													}
													else
													{
														objEventInfo.CurrentlyActive = false;
													}

													if (FMI_C_referenced[1])
													{
														objEventInfo.ActiveInCurrentOperationalCycle = true;
													}
													else
													{
														objEventInfo.ActiveInCurrentOperationalCycle = false;
													}

													if (FMI_C_referenced[2])
													{
														objEventInfo.FailedInCurrentOperationalCycle = true;
													}
													else
													{
														objEventInfo.FailedInCurrentOperationalCycle = false;
													}

													if (FMI_C_referenced[3])
													{
														objEventInfo.Confirmed = true;
													}
													else
													{
														objEventInfo.Confirmed = false;
													}

													if (FMI_C_referenced[4])
													{
														objEventInfo.TestWasRunSinceLastDeletion = true;
													}
													else
													{
														objEventInfo.TestWasRunSinceLastDeletion = false;
													}

													if (FMI_C_referenced[5])
													{
														objEventInfo.WasActiveSinceLastDeletion = true;
													}
													else
													{
														objEventInfo.WasActiveSinceLastDeletion = false;
													}

													if (FMI_C_referenced[6])
													{
														objEventInfo.TestWasRunInCurrentCycle = true;
													}
													else
													{
														objEventInfo.TestWasRunInCurrentCycle = false;
													}

													if (FMI_C_referenced[7])
													{
														objEventInfo.SupportsWarningBit = true;
													}
													else
													{
														objEventInfo.SupportsWarningBit = false;
													}

													//now, as we have all necessarie variables, we try to get the priority too.
													//only if we have time for that at 500ms polling cycle

													string strCommandEvent = "19 06 " + strA + " " + strB + " " + strC + " 01" ;
													// A second request for each record, so every parsed
													// record adds one more round trip to the pass.
													CommunicationResult objCommuResult = objCom.DataPoll(worker, strCommandEvent);
													if ((objCommuResult.ResultState >= 0) && (objCommuResult.Result != null))
													{
														string response = objCommuResult.Result.Trim();
														if (response != VDT.BasicApplicationLayer.Defines.Constants.strError && response != VDT.BasicApplicationLayer.Defines.Constants.strNotAvailable)
														{
															// Only answers of at least 225 characters are split,
															// and their token at index 10 is parsed as the
															// priority; shorter, error or not-available answers
															// give -1.
															if (response.Length >= 225)
															{
																string[] responseByte = new string[(response.Length + 1) / 3];
																responseByte = response.Split(' ');
																objEventInfo.Priority = Converter.strHex2Int32(responseByte[10], Endian.Big);
															}
															else
															{
																objEventInfo.Priority = -1;
															}
														}
														else
														{
															objEventInfo.Priority = -1;
														}
													}
													else
													{
														objEventInfo.Priority = -1;
													}

													objEventInfo.ECUresponseIsPositive = true;
													objEventInfo.DataIsValid = true;

													// An entry is kept when its priority is 1 to 8 and
													// the matching EventMemoryFilter setting is on, or
													// when its priority could not be read (-1). Any
													// other value, such as 0 or 9, drops it, and a
													// dropped entry does not use up a number.
													if (
															(objEventInfo.Priority == 1 && Settings.Settings.Instance.AllSettings.ReportingSets.EventMemoryFilter.Prio1) ||
															(objEventInfo.Priority == 2 && Settings.Settings.Instance.AllSettings.ReportingSets.EventMemoryFilter.Prio2) ||
															(objEventInfo.Priority == 3 && Settings.Settings.Instance.AllSettings.ReportingSets.EventMemoryFilter.Prio3) ||
															(objEventInfo.Priority == 4 && Settings.Settings.Instance.AllSettings.ReportingSets.EventMemoryFilter.Prio4) ||
															(objEventInfo.Priority == 5 && Settings.Settings.Instance.AllSettings.ReportingSets.EventMemoryFilter.Prio5) ||
															(objEventInfo.Priority == 6 && Settings.Settings.Instance.AllSettings.ReportingSets.EventMemoryFilter.Prio6) ||
															(objEventInfo.Priority == 7 && Settings.Settings.Instance.AllSettings.ReportingSets.EventMemoryFilter.Prio7) ||
															(objEventInfo.Priority == 8 && Settings.Settings.Instance.AllSettings.ReportingSets.EventMemoryFilter.Prio8) ||
															(objEventInfo.Priority == -1)
														)
													{
														//renumerate the Events (for removing single events from list)
														objEventInfo.EventNumber = iEventCounter;
														iEventCounter = iEventCounter + 1;
														//remap the items to the memory object
														ev.EventMemoryInformation.Add(objEventInfo);
													}
												}
												//count the found conversion operations to get the count of the events
												ev.ECUresponseIsPositive = true;
												// Counts kept entries only, after filtering.
												ev.NrOfEvents = ev.EventMemoryInformation.Count;
												// The comparison uses the raw record text from
												// before filtering, so a changed filter setting
												// shows up only after the memory text changes or a
												// request clears LastEventMemResult.
												if (LastEventMemResult != strTemp)
												{
													//report that something has changed and that the event memory info needs to be filled into screen
													worker.ReportProgress(PollEventProgressID, ev);

													LastEventMemResult = strTemp;
												}
											}
											else
											{
												//something is wrong with the result (not 4 triple characters)
												ev.DataIsValid = false;
												LastEventMemResult = "";
												worker.ReportProgress(PollEventProgressID, ev);
											}
										}
										else
										{
											//ECU returned negative, but OBDII TestProcessor (?) responses with atomatik 00 at the beginning (length = 5).
											ev.ECUresponseIsPositive = true;
											// A positive answer of 8 characters or fewer is shown
											// as an empty memory rather than an error. This branch
											// has no change check, so it reports on every read.
											ev.DataIsValid = true;
											ev.NrOfEvents = 0;
											ev.EventMemoryInformation = new List<EventInformation>();
											LastEventMemResult = "";
											worker.ReportProgress(PollEventProgressID, ev);
										}
									}
									else
									{
										//something is wrong with the result (not positive)
										ev.DataIsValid = false;
										LastEventMemResult = "";
										worker.ReportProgress(PollEventProgressID, ev);
									}
								}
								catch (Exception ex)
								{
									Logger objLogger = new Logger();
									objLogger.Log(ex);

									ev.DataIsValid = false;
									LastEventMemResult = "";
									worker.ReportProgress(PollEventProgressID, ev);
								}
							}
							else
							{
								//something is wrong with the result (pure disconnect...)
								ev.DataIsValid = false;
								LastEventMemResult = "";
								worker.ReportProgress(PollEventProgressID, ev);
							}
						}
						}
						catch (Exception ex)
						{
							// Errors from a reset or delete request land here. The counter still
							// advances below, and the request flag stays set for the next pass.
							Logger objLogger = new Logger();
							objLogger.Log(ex);
						}

						// The counter runs 0, 1, 2, 3 and then wraps to 0, which is what schedules
						// the read.
						this.PollCounter = this.PollCounter + 1;
						if (this.PollCounter >= PollingScaler)
						{
							this.PollCounter = 0;
						}
					}
					// The sleep runs on every pass, including the stop pass, so a stop takes
					// effect within one cycle plus the work of the current pass.
					System.Threading.Thread.Sleep(PollingCycle);
				}
				while (EndlessRun);
			}

			#endregion

			#region local protected functions


			/// <summary>
			/// Exceptions thrown by subscribers are logged here and do not reach ProgressChanged;
			/// the three raisers below follow the same pattern.
			/// </summary>
			protected virtual void OnEventMemoryChanged(EventPollEventArgs Args)
			{
				try
				{
					if (event_PollDataEventHandler != null)
					{
						event_PollDataEventHandler(this, Args);
					}
				}
				catch (Exception ex)
				{
					Logger objLogger = new Logger();
					objLogger.Log(ex);
				}
			}

			/// <summary>
			/// Raised with null args; the control's handlers do not read them.
			/// </summary>
			protected virtual void OnDeleteEventMemory(EventArgs Args)
			{
				try
				{
					if (event_DeleteEventMemHandler != null)
					{
						event_DeleteEventMemHandler(this, Args);
					}
				}
				catch (Exception ex)
				{
					Logger objLogger = new Logger();
					objLogger.Log(ex);
				}

			}

			protected virtual void OnDeleteSingleEvent(EventArgs Args)
			{
				try
				{
					if (event_DeleteSingleEventHandler != null)
					{
						event_DeleteSingleEventHandler(this, Args);
					}
				}
				catch (Exception ex)
				{
					Logger objLogger = new Logger();
					objLogger.Log(ex);
				}
			}

			protected virtual void OnResetECUEvent(EventArgs Args)
			{
				try
				{
					if (event_ResetECUEventHandler != null)
					{
						event_ResetECUEventHandler(this, Args);
					}
				}
				catch (Exception ex)
				{
					Logger objLogger = new Logger();
					objLogger.Log(ex);
				}
			}

			#endregion
		}

		#endregion


		#region annonymous classes

		/// <summary>
		/// Carries one EventMemory from the worker to the control. The parameterless constructor
		/// starts with an empty, invalid EventMemory, which ProgressChanged then replaces.
		/// </summary>
		public class EventPollEventArgs : EventArgs
		{
			EventMemory objEventMemory;

			public EventPollEventArgs()
			{
				objEventMemory = new EventMemory();
			}

			public EventPollEventArgs(bool valid, EventMemory eventData)
			{
				objEventMemory = eventData;
			}

			public EventMemory EventData
			{
				get
				{
					return objEventMemory;
				}
				set
				{
					objEventMemory = value;
				}
			}
		}


		/// <summary>
		/// Result of one read. FillEventGridData shows EventMemoryInformation only when both
		/// DataIsValid and ECUresponseIsPositive are true, and otherwise treats the read as failed.
		/// </summary>
		public class EventMemory
		{
			#region variable declaration

			//is everything ok with that memory object
			bool bDataIsValid;

			//was the response on the request ECU or error?
			bool bECUresponseIsPositive;

			//how much events are within the event memory
			int iNrOfEvents;

			//all the meta information per event within the event memory
			List<EventInformation> objEventMemoryInfo;

			#endregion

			#region constructors

			/// <summary>
			/// The defaults describe a failed read with an empty list, so a report built without
			/// setting the flags shows the error text.
			/// </summary>
			public EventMemory()
			{
				bDataIsValid = false;
				bECUresponseIsPositive = false;
				iNrOfEvents = 0;
				objEventMemoryInfo = new List<EventInformation>();
			}

			#endregion

			#region public properties

			public bool DataIsValid
			{
				get
				{
					return bDataIsValid;
				}
				set
				{
					bDataIsValid = value;
				}
			}

			public bool ECUresponseIsPositive
			{
				get
				{
					return bECUresponseIsPositive;
				}
				set
				{
					bECUresponseIsPositive = value;
				}
			}

			public int NrOfEvents
			{
				get
				{
					return iNrOfEvents;
				}
				set
				{
					iNrOfEvents = value;
				}
			}

			public List<EventInformation> EventMemoryInformation
			{
				get
				{
					return objEventMemoryInfo;
				}
				set
				{
					objEventMemoryInfo = value;
				}
			}

			#endregion

		}


		/// <summary>
		/// One parsed record as a grid row, including the delete request for that record. The eight
		/// status flags mirror the status byte, and the strFehler fields back FaultLocation,
		/// FaultTyp and FaultCode.
		/// </summary>
		public class EventInformation
		{
			#region variable declaration

			bool bDataIsValid;
			bool bECUresponseIsPositive;

			int iEventNumber;
			int iOccurenceCounter;
			int iFMI;
			int iPriority;

			string strUDSresponse;

			//variables to show we have all information..currently not usefull as we don't show all
			//bits in the screen
			bool objCurrentlyActive;
			bool objActiveInCurrentOperationalCycle;
			bool objFailedInCurrentOperationalCycle;
			bool objConfirmed;
			bool objTestWasRunSinceLastDeletion;
			bool objTestWasRunInCurrentCycle;
			bool objWasActiveSinceLastDeletion;
			bool objSupportsWarningBit;

			//variables mentioned from ecu group
			string strFehlerort;
			string strFehlerart;
			string strFehlerCode;

			string strUDSRequestForDelete;

			#endregion


			#region constructors

			public EventInformation()
			{
				bDataIsValid = false;
				bECUresponseIsPositive = false;
				iEventNumber = 0;
				iFMI = 0;
				strUDSresponse = "";
				objCurrentlyActive = false;
				objActiveInCurrentOperationalCycle = false;
				objFailedInCurrentOperationalCycle = false;
				objConfirmed = false;
				objTestWasRunSinceLastDeletion = false;
				objTestWasRunInCurrentCycle = false;
				objSupportsWarningBit = false;
				objWasActiveSinceLastDeletion = false;
				strFehlerart = "";
				strFehlerort = "";
				strFehlerCode = "";
				iOccurenceCounter = 0;
				strUDSRequestForDelete = "";
				// The worker overwrites this with a read value or -1 before the priority filter,
				// and it sets OccurenceCounter to -1.
				iPriority = 8;
			}

			#endregion

			#region public properties


			public bool DataIsValid
			{
				get
				{
					return bDataIsValid;
				}
				set
				{
					bDataIsValid = value;
				}
			}

			public bool ECUresponseIsPositive
			{
				get
				{
					return bECUresponseIsPositive;
				}
				set
				{
					bECUresponseIsPositive = value;
				}
			}

			public int OccurenceCounter
			{
				get
				{
					return iOccurenceCounter;
				}
				set
				{
					iOccurenceCounter = value;
				}
			}

			public int EventNumber
			{
				get
				{
					return iEventNumber;
				}
				set
				{
					iEventNumber = value;
				}
			}

			public int Priority
			{
				get
				{
					return iPriority;
				}
				set
				{
					iPriority = value;
				}
			}

			public int FMI
			{
				get
				{
					return iFMI;
				}
				set
				{
					iFMI = value;
				}
			}

			public string UDSresponse
			{
				get
				{
					return strUDSresponse;
				}
				set
				{
					strUDSresponse = value;
				}
			}

			public string FaultLocation
			{
				get
				{
					return strFehlerort;
				}
				set
				{
					strFehlerort = value;
				}
			}

			public string UDSRequestForDelete
			{
				get
				{
					return strUDSRequestForDelete;
				}
				set
				{
					strUDSRequestForDelete = value;
				}
			}

			public string FaultTyp
			{
				get
				{
					return strFehlerart;
				}
				set
				{
					strFehlerart = value;
				}
			}

			public string FaultCode
			{
				get
				{
					return strFehlerCode;
				}
				set
				{
					strFehlerCode = value;
				}
			}

			public bool CurrentlyActive
			{
				get
				{
					return objCurrentlyActive;
				}
				set
				{
					objCurrentlyActive = value;
				}
			}

			public bool ActiveInCurrentOperationalCycle
			{
				get
				{
					return objActiveInCurrentOperationalCycle;
				}
				set
				{
					objActiveInCurrentOperationalCycle = value;
				}
			}

			public bool FailedInCurrentOperationalCycle
			{
				get
				{
					return objFailedInCurrentOperationalCycle;
				}
				set
				{
					objFailedInCurrentOperationalCycle = value;
				}
			}

			public bool Confirmed
			{
				get
				{
					return objConfirmed;
				}
				set
				{
					objConfirmed = value;
				}
			}

			public bool TestWasRunSinceLastDeletion
			{
				get
				{
					return objTestWasRunSinceLastDeletion;
				}
				set
				{
					objTestWasRunSinceLastDeletion = value;
				}
			}

			public bool TestWasRunInCurrentCycle
			{
				get
				{
					return objTestWasRunInCurrentCycle;
				}
				set
				{
					objTestWasRunInCurrentCycle = value;
				}
			}

			public bool SupportsWarningBit
			{
				get
				{
					return objSupportsWarningBit;
				}
				set
				{
					objSupportsWarningBit = value;
				}
			}

			public bool WasActiveSinceLastDeletion
			{
				get
				{
					return objWasActiveSinceLastDeletion;
				}
				set
				{
					objWasActiveSinceLastDeletion = value;
				}
			}

			#endregion
		}

		#endregion

		/// <summary>
		/// Delegate types for the state machine's four events; only the poll event carries data,
		/// and the other three are raised with null EventArgs.
		/// </summary>
		public delegate void PollDataEventhandler(object sender, EventPollEventArgs e);
		public delegate void DeleteEventMemoryEventHandler(object sender, EventArgs e);
		public delegate void DeleteSingleEventEventHandler(object sender, EventArgs e);
		public delegate void ResetECUEventHandler(object sender, EventArgs e);
		#endregion
	}
}
