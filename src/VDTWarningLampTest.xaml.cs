/*
 * Runs the warning lamp test page: while an ECU is connected it builds a WarningTestLampManager,
 * fills the event selector from it and shows the function grid. In every other communication state
 * it tears the manager down and shows a status text instead. The popup's Run button turns the
 * filtered events into a queue of requests, and each queued request is listed with the ID the
 * manager returns. The manager's events later add results under the same IDs and rebuild the event
 * memory list. objManager and objLastConnectedECU are the shared state: Loaded resets them,
 * communication changes rebuild them, and Unloaded or navigating away stops the manager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using VDT.ApplicationFramework;
using VDT.ApplicationFramework.CommunicationLayer;

namespace CallaRel.Pages
{
    /// <summary>
    /// Service page of the warning lamp test: it lists the events of the event table, lets the
    /// user choose which of them the ECU simulates (VDTWarningTestLapContextControl) and hands
    /// the requests to the WarningTestLampManager, which talks to the ECU.
    /// </summary>
    public partial class VDTWarningLampTest : VDTPage
    {
        #region Fields

        /// <summary>
        /// Runs while an ECU is connected and the page is shown; null otherwise.
        /// </summary>
        private WarningTestLampManager objManager = null;

        /// <summary>
        /// The ECU the functions are shown for, so they are not built again on each
        /// communication change.
        /// </summary>
        private ECUinformation objLastConnectedECU = null;

        /// <summary>
        /// Fallback texts, kept when a resource key is missing; GetMessageTexts overwrites them on
        /// each load.
        /// </summary>
        private string TXTComNotStarted = "Communication is not started";
        private string TXTWaitForECU = "Waiting for ECU state";

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Konstruktor
        /// </summary>
        public VDTWarningLampTest()
        {
            InitializeComponent();
            // Wired in the constructor rather than in Loaded, so the handler is attached exactly
            // once however often the page is loaded.
            ContextControl.ButtonRUN.Click += new RoutedEventHandler(ButtonRUN_Click);
        }

        #endregion Constructor

        #region Page events

        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Forgetting the last ECU makes CheckCommunicationState rebuild the manager even
                // when the same ECU is still connected, which is needed because Unloaded stopped
                // the previous manager.
                objLastConnectedECU = null;

                // Runs before CheckCommunicationState so that the status line already gets the
                // localized text.
                GetMessageTexts();

                HelpPage = "WindowWarningLampTest.html";
                objGlobalDPLink.HelpPage = HelpPage;
                objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + Title;
                // Added on every load; the handler removes itself on its first call, so one
                // navigation away consumes one subscription.
                NavigationService.Navigating += new NavigatingCancelEventHandler(NavigationService_Navigating);
                // Paired with the removal in Unloaded. Removing through a new delegate instance
                // works because delegates compare equal by target and method.
                objGlobalDPLink.CommunicationChanged += new RoutedEventHandler(objGlobalDPLink_CommunicationChanged);

                // Evaluates the current state at once instead of waiting for the next change
                // event.
                CheckCommunicationState();
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void VDTPage_Unloaded(object sender, RoutedEventArgs e)
        {
            objGlobalDPLink.CommunicationChanged -= new RoutedEventHandler(objGlobalDPLink_CommunicationChanged);
            StopManager();
        }

        private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Removing the handler first keeps it from running again on later navigations of the
            // same service.
            NavigationService.Navigating -= new NavigatingCancelEventHandler(NavigationService_Navigating);
            StopManager();
        }

        private void objGlobalDPLink_CommunicationChanged(object sender, RoutedEventArgs e)
        {
            CheckCommunicationState();
        }

        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            objGlobalDPLink.NavigateHome();
        }

        private void GetMessageTexts()
        {
            // GetString uses the current UI culture and returns null for an unknown key, so the ??
            // keeps the fallback text. If the resource itself cannot be found, the exception
            // reaches the catch in VDTPage_Loaded.
            System.Resources.ResourceManager rm = new System.Resources.ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);
            TXTComNotStarted = rm.GetString("ComNotStarted") ?? TXTComNotStarted;
            TXTWaitForECU = rm.GetString("ComWaitStatus") ?? TXTWaitForECU;
        }

        #endregion Page events

        #region Communication state

        /// <summary>
        /// Shows the functions only while an ECU is connected; otherwise the state text.
        /// </summary>
        private void CheckCommunicationState()
        {
            try
            {
                // Rebuilds only when the reported ECU differs from the one last shown, so repeated
                // change events for the same ECU keep the running manager and its queued requests.
                if (objGlobalDPLink.CommunicationState == CommunicationState.ConnectedECU)
                {
                    if (objLastConnectedECU == null || objLastConnectedECU != objGlobalDPLink.CommunicationEcuInformation)
                    {
                        ShowFunctions();
                        // Stored only after ShowFunctions succeeds; if it throws, the old value
                        // stays and the next change event tries again.
                        objLastConnectedECU = objGlobalDPLink.CommunicationEcuInformation;
                    }
                }
                else if (objGlobalDPLink.CommunicationState == CommunicationState.NotOpened
                         || objGlobalDPLink.CommunicationState == CommunicationState.Opened
                         || objGlobalDPLink.CommunicationState == CommunicationState.NotAvailable)
                {
                    // NotOpened, Opened and NotAvailable count as "not started". Any other state
                    // that is not ConnectedECU falls to the waiting text below.
                    HideFunctions();
                    ComChecker.Text = TXTComNotStarted;
                }
                else
                {
                    HideFunctions();
                    ComChecker.Text = TXTWaitForECU;
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void ShowFunctions()
        {
            // The previous manager is stopped and detached before a new one is created, so two
            // managers never feed the same lists.
            StopManager();

            objManager = new WarningTestLampManager();
            objManager.event_SimulatedHandler += new WarningTestLampManager.EventSimulatedEventHandler(Manager_event_SimulatedHandler);
            objManager.PropertyChanged += new PropertyChangedEventHandler(Manager_PropertyChanged);

            // All lists are cleared before refilling, so switching to another ECU does not mix its
            // events or results with the previous ones.
            EventSelector.Items.Clear();
            foreach (EventLocationTreeViewItem objLocation in objManager.GetEventSelectionList())
            {
                EventSelector.Items.Add(objLocation);
            }
            EventMemoryList.Items.Clear();
            SimulationResults.Items.Clear();
            TXTFeatureState.Text = "";

            ComChecker.Text = "";
            // A height of 0 hides the status row; HideFunctions restores it to 30.
            ComCheckerRow.Height = new GridLength(0);
            FunctionsGrid.Visibility = Visibility.Visible;
        }

        private void HideFunctions()
        {
            StopManager();
            // Cleared so that reconnecting to the same ECU later rebuilds the functions.
            objLastConnectedECU = null;
            // Closing the popup keeps Run from being pressed while the functions are hidden.
            ContextControl.ThePopup.IsOpen = false;
            ComCheckerRow.Height = new GridLength(30);
            FunctionsGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Stops the manager's worker; on its last pass it switches the lamps back.
        /// </summary>
        private void StopManager()
        {
            try
            {
                if (objManager != null)
                {
                    // Handlers are removed before the stop, so events raised during
                    // StopInternalMachine no longer reach this page.
                    objManager.event_SimulatedHandler -= new WarningTestLampManager.EventSimulatedEventHandler(Manager_event_SimulatedHandler);
                    objManager.PropertyChanged -= new PropertyChangedEventHandler(Manager_PropertyChanged);
                    objManager.StopInternalMachine();
                    // Setting the field to null makes later calls do nothing; Unloaded and
                    // Navigating can both call this method.
                    objManager = null;
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        #endregion Communication state

        #region Simulation

        /// <summary>
        /// Opens the selection popup for the chosen fault location, or for the complete list.
        /// </summary>
        private void ButtonSimulate_Click(object sender, RoutedEventArgs e)
        {
            // The as-cast yields null when nothing is selected or an event rather than a location
            // is selected. In that case ButtonRUN_Click runs every location in the selector.
            ContextControl.Source = EventSelector.SelectedItem as EventLocationTreeViewItem;
            ContextControl.ThePopup.PlacementTarget = ButtonSimulate;
            ContextControl.ThePopup.Placement = PlacementMode.Bottom;
            ContextControl.ThePopup.IsOpen = true;
        }

        /// <summary>
        /// Queues a request for each event that passes the popup's filters, with the event memory
        /// deletes and ECU resets it asks for after each event and each location.
        /// </summary>
        private void ButtonRUN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ContextControl.ThePopup.IsOpen = false;
                // Without a manager (no ECU connected) nothing can be queued, so the click only
                // closes the popup.
                if (objManager == null)
                {
                    return;
                }

                List<EventLocationTreeViewItem> objLocations = new List<EventLocationTreeViewItem>();
                if (ContextControl.Source != null)
                {
                    objLocations.Add(ContextControl.Source);
                }
                else
                {
                    foreach (object objItem in EventSelector.Items)
                    {
                        EventLocationTreeViewItem objLocation = objItem as EventLocationTreeViewItem;
                        if (objLocation != null)
                        {
                            objLocations.Add(objLocation);
                        }
                    }
                }

                foreach (EventLocationTreeViewItem objLocation in objLocations)
                {
                    // Per-location deletes and resets are queued only for locations that queued at
                    // least one event. Example: 3 events with 2 selected and all four options set
                    // gives simulation, delete, reset, simulation, delete, reset, then delete and
                    // reset for the location, which is 8 requests.
                    bool bEventQueued = false;
                    foreach (object objItem in objLocation.Items)
                    {
                        EventTreeViewItem objEvent = objItem as EventTreeViewItem;
                        // Skips child items that are not events, and events the popup's filters
                        // exclude.
                        if (objEvent == null || !IsSelected(objEvent.EventInfo))
                        {
                            continue;
                        }

                        QueueRequest(CreateRequest(objEvent.EventInfo, TestVariants.EventMemorySimulation));
                        bEventQueued = true;

                        if (ContextControl.PutEventMemDeleteAfterEvent)
                        {
                            QueueRequest(CreateRequest(null, TestVariants.DeleteEventMemory));
                        }
                        if (ContextControl.PutECUResetAfterEvent)
                        {
                            QueueRequest(CreateRequest(null, TestVariants.ResetECU));
                        }
                    }

                    if (bEventQueued)
                    {
                        if (ContextControl.PutEventMemDeleteAfterGroup)
                        {
                            QueueRequest(CreateRequest(null, TestVariants.DeleteEventMemory));
                        }
                        if (ContextControl.PutECUResetAfterGroup)
                        {
                            QueueRequest(CreateRequest(null, TestVariants.ResetECU));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// The popup's filters: the reset entry (type 0) counts as an inactive event, priorities
        /// 1 to 8 follow their boxes and any other priority counts as not available.
        /// </summary>
        private bool IsSelected(SelectionEventInformation objInfo)
        {
            if (objInfo == null)
            {
                return false;
            }
            // Checking ExportNoNAInactiveEvents excludes the type 0 entry; leaving it unchecked
            // includes it.
            if (objInfo.FaultTyp == 0)
            {
                return !ContextControl.ExportNoNAInactiveEvents;
            }

            // Example: priority 3 returns ExportPrio3. Priority 0 or 9 takes the default branch
            // and is excluded only when ExportNoNAEvents is checked.
            switch (objInfo.Priority)
            {
                case 1: return ContextControl.ExportPrio1;
                case 2: return ContextControl.ExportPrio2;
                case 3: return ContextControl.ExportPrio3;
                case 4: return ContextControl.ExportPrio4;
                case 5: return ContextControl.ExportPrio5;
                case 6: return ContextControl.ExportPrio6;
                case 7: return ContextControl.ExportPrio7;
                case 8: return ContextControl.ExportPrio8;
                default: return !ContextControl.ExportNoNAEvents;
            }
        }

        /// <summary>
        /// With null info, the request carries only the variant; this form is used for the delete
        /// and reset steps.
        /// </summary>
        private RequestEventInformation CreateRequest(SelectionEventInformation objInfo, TestVariants objVariant)
        {
            RequestEventInformation objRequest = new RequestEventInformation();
            objRequest.TestVariant = objVariant;
            if (objInfo != null)
            {
                objRequest.FaultCode = objInfo.FaultCode;
                objRequest.FaultLocation = objInfo.FaultLocation;
                objRequest.FaultLocationDescription = objInfo.FaultLocationDescription;
                objRequest.FaultTyp = objInfo.FaultTyp;
                objRequest.FaultTypDescription = objInfo.FaultTypDescription;
                objRequest.Priority = objInfo.Priority;
            }
            return objRequest;
        }

        private void QueueRequest(RequestEventInformation objRequest)
        {
            // The ID the manager returns is shown with the queued line, so the result line added
            // later under the same ID can be matched to it. Requests without a fault code show an
            // empty code through the ?? operator.
            int iID = objManager.RequestSimulatedEventAsynch(objRequest);
            SimulationResults.Items.Add(iID + ": " + objRequest.TestVariant + " " + (objRequest.FaultCode ?? ""));
        }

        #endregion Simulation

        #region Manager events

        private void Manager_event_SimulatedHandler(object sender, SimulationResultEventArgs e)
        {
            SimulationResults.Items.Add(e.SimulationID + ": " + (e.SimulationSuccess ? "OK" : "failed"));
            // Scrolls to the newest line; the Add just before it guarantees the list is not empty.
            SimulationResults.ScrollIntoView(SimulationResults.Items[SimulationResults.Items.Count - 1]);
        }

        private void Manager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                WarningTestLampManager objSender = sender as WarningTestLampManager;
                if (objSender == null)
                {
                    return;
                }

                // Property names are compared as plain strings; any other property change is
                // ignored.
                if (e.PropertyName == "FeatureAvailableInECU")
                {
                    TXTFeatureState.Text = "Feature: " + objSender.FeatureAvailableInECU;
                }
                else if (e.PropertyName == "EventMemoryInfo")
                {
                    // The list is rebuilt in full on each change; a null EventMemoryInfo leaves it
                    // empty.
                    EventMemoryList.Items.Clear();
                    if (objSender.EventMemoryInfo != null)
                    {
                        foreach (SimulatedEventMemEntry objEntry in objSender.EventMemoryInfo)
                        {
                            // The "0x" prefix is put before FaultCode text as it is, with two
                            // spaces between the columns.
                            EventMemoryList.Items.Add("0x" + objEntry.FaultCode + "  " + objEntry.FaultLocationDescription + "  "
                                                      + objEntry.FaultTypDescription + "  " + objEntry.EventState + "  " + objEntry.OccurenceCounter);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        #endregion Manager events
    }
}
