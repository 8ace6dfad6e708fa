/*
 * Builds the tree-view rows and data holders used to pick and simulate fault events, and carries
 * their results back in event arguments. EventLocationTreeViewItem and EventTreeViewItem each turn
 * their constructor arguments into a header Grid once; changing their properties afterwards does
 * not redraw that header. SelectionEventInformation holds one event's codes, descriptions and
 * priorities. RequestEventInformation adds request bookkeeping, and SimulatedEventMemEntry adds
 * event-memory state. The EventArgs subclasses wrap feature availability, event-memory contents
 * and simulation outcome, each with preset defaults for a caller that fills in only some values.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using System;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using VDT.BasicApplicationLayer.Defines;

namespace CallaRel.Pages
{
    /// <summary>
    /// A tree node for one fault location, shown as a two-column header: a fixed-width hexadecimal
    /// code column and a description column that takes the remaining width.
    /// </summary>
    public class EventLocationTreeViewItem : TreeViewItem
    {
        /// <summary>
        /// Width of the code column in device-independent pixels, as passed to GridLength(double).
        /// </summary>
        private int ColDefCode = 50;
        private int iFehlerort;
        private string strFaultLocationDesciprion;
        private TextBlock TBLocationCode;
        private TextBlock TBLocationDescription;

        /// <summary>
        /// Stores both arguments and builds the header from them. Setting FaultLocation or
        /// FaultLocationDesciption later changes only the stored values, not the displayed text.
        /// </summary>
        public EventLocationTreeViewItem(int LocationCode, string Description)
            : base()
        {
            iFehlerort = LocationCode;
            strFaultLocationDesciprion = Description;

            Grid gridPanel = new Grid();

            ColumnDefinition ColDef = new ColumnDefinition();
            ColDef.Width = new GridLength(ColDefCode);
            gridPanel.ColumnDefinitions.Add(ColDef);
            ColDef = new ColumnDefinition();
            gridPanel.ColumnDefinitions.Add(ColDef);

            TBLocationCode = new TextBlock();
            // Format "X" gives uppercase hex with no padding. For example, 26 becomes "0x1A" and 5
            // becomes "0x5". A negative code is printed as its 32-bit two's complement, so -1
            // becomes "0xFFFFFFFF".
            TBLocationCode.Text = "0x" + LocationCode.ToString("X");
            gridPanel.Children.Add(TBLocationCode);
            Grid.SetColumn(TBLocationCode, 0);

            TBLocationDescription = new TextBlock();
            TBLocationDescription.Text = Description;
            // A description equal to Constants.strError is displayed as "n.a.". The stored
            // strFaultLocationDesciprion still keeps the original value.
            if (TBLocationDescription.Text == Constants.strError)
            {
                TBLocationDescription.Text = "n.a.";
            }
            gridPanel.Children.Add(TBLocationDescription);
            Grid.SetColumn(TBLocationDescription, 1);

            Header = gridPanel;
        }

        /// <summary>
        /// Returns the code stored at construction or by the last set. Assigning a new value does
        /// not refresh the hex text in the header.
        /// </summary>
        public int FaultLocation
        {
            get { return iFehlerort; }
            set { iFehlerort = value; }
        }

        public string FaultLocationDesciption
        {
            get { return strFaultLocationDesciprion; }
            set { strFaultLocationDesciprion = value; }
        }
    }

    /// <summary>
    /// A tree node for one event type. Its header is a four-column grid: hex code (30 px), priority
    /// text (20 px), priority icon (20 px), and a star-sized description column.
    /// </summary>
    public class EventTreeViewItem : TreeViewItem
    {
        private int ColDefCode = 30;
        private int ColDefIcon = 20;
        private int ColDefPrio = 20;
        private SelectionEventInformation objInternalData;
        private Image EventImage;
        private TextBlock TBPrioDescription;
        private TextBlock TBEventCode;
        private TextBlock TBEventDescription;

        /// <summary>
        /// Reads eventInformation right away to fill the header, so passing null raises a
        /// NullReferenceException at the first property access.
        /// </summary>
        public EventTreeViewItem(SelectionEventInformation eventInformation)
            : base()
        {
            objInternalData = eventInformation;

            Grid gridPanel = new Grid();

            ColumnDefinition ColDef = new ColumnDefinition();
            ColDef.Width = new GridLength(ColDefCode);
            gridPanel.ColumnDefinitions.Add(ColDef);
            ColDef = new ColumnDefinition();
            ColDef.Width = new GridLength(ColDefPrio);
            gridPanel.ColumnDefinitions.Add(ColDef);
            ColDef = new ColumnDefinition();
            ColDef.Width = new GridLength(ColDefIcon);
            gridPanel.ColumnDefinitions.Add(ColDef);
            ColDef = new ColumnDefinition();
            gridPanel.ColumnDefinitions.Add(ColDef);

            TBEventCode = new TextBlock();
            // Format "X2" pads to at least two uppercase hex digits but never truncates. For
            // example, 5 becomes "0x05" and 300 becomes "0x12C".
            TBEventCode.Text = "0x" + objInternalData.FaultTyp.ToString("X2");
            gridPanel.Children.Add(TBEventCode);
            Grid.SetColumn(TBEventCode, 0);

            TBPrioDescription = new TextBlock();
            // Only priorities 1 to 8 are shown as text such as "P3". Any other value, including 0
            // and negatives, is shown as "--".
            if ((objInternalData.Priority >= 1) && (objInternalData.Priority <= 8))
            {
                TBPrioDescription.Text = "P" + objInternalData.Priority;
            }
            else
            {
                TBPrioDescription.Text = "--";
            }
            gridPanel.Children.Add(TBPrioDescription);
            Grid.SetColumn(TBPrioDescription, 1);

            // Only priorities 1, 2 and 7 get an icon; every other priority leaves column 2 empty
            // and EventImage null. Priority 1 uses the red image, while 2 and 7 both use the
            // yellow one.
            if ((objInternalData.Priority == 1) || (objInternalData.Priority == 2) || (objInternalData.Priority == 7))
            {
                EventImage = new Image();
                if (objInternalData.Priority == 1)
                {
                    EventImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Images/PrioRed.png", UriKind.Relative));
                }
                else if (objInternalData.Priority == 2)
                {
                    EventImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Images/PrioYellow.png", UriKind.Relative));
                }
                else if (objInternalData.Priority == 7)
                {
                    EventImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Images/PrioYellow.png", UriKind.Relative));
                }
                EventImage.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                EventImage.HorizontalAlignment = HorizontalAlignment.Left;
                // The 12 by 12 icon sits left-aligned and vertically centred inside the 20-pixel
                // icon column.
                EventImage.Width = 12;
                EventImage.Height = 12;

                gridPanel.Children.Add(EventImage);
                Grid.SetColumn(EventImage, 2);
            }

            TBEventDescription = new TextBlock();
            TBEventDescription.Text = objInternalData.FaultTypDescription;
            // Same substitution as the location item: a description equal to Constants.strError is
            // displayed as "n.a.", while objInternalData keeps the original text.
            if (objInternalData.FaultTypDescription == Constants.strError)
            {
                TBEventDescription.Text = "n.a.";
            }
            gridPanel.Children.Add(TBEventDescription);
            Grid.SetColumn(TBEventDescription, 3);

            Header = gridPanel;
        }

        /// <summary>
        /// The setter swaps the backing data object only. The header built in the constructor still
        /// shows the old code, priority and description.
        /// </summary>
        public SelectionEventInformation EventInfo
        {
            get { return objInternalData; }
            set { objInternalData = value; }
        }
    }


    // this class contains all information of one single event entry to simulate
    public class SelectionEventInformation
    {
        /// <summary>
        /// The general location, type, code and priority fields start at Constants.strNotAvailable
        /// or Constants.i32NotAvailable. The per-variant SPN, FMI and priority fields start at
        /// Constants.i32Error instead, so a check for "never filled" must compare against the
        /// matching constant.
        /// </summary>
        private string strFehlerort;
        private string strFehlerart;
        private string strFehlerCode;
        private int iPriority;
        private int iFehlerort;
        private int iFehlerart;
        private int iSPNZenririx;
        private int iSPNMAN;
        private int iSPNTorronix;
        private int iSPNSollaRex;
        private int iFMIZenririx;
        private int iFMIMAN;
        private int iFMITorronix;
        private int iFMISollaRex;
        private int iPriorityZenririx;
        private int iPriorityMAN;
        private int iPriorityTorronix;
        private int iPrioritySollaRex;
        private string strDescriptionMAN;

        /// <summary>
        /// Puts every field into its placeholder state, so a new instance has no null strings in
        /// any description or code field.
        /// </summary>
        public SelectionEventInformation()
            : base()
        {
            strFehlerort = Constants.strNotAvailable;
            strFehlerart = Constants.strNotAvailable;
            strFehlerCode = Constants.strNotAvailable;
            iPriority = Constants.i32NotAvailable;
            iFehlerort = Constants.i32NotAvailable;
            iFehlerart = Constants.i32NotAvailable;
            iSPNZenririx = Constants.i32Error;
            iSPNMAN = Constants.i32Error;
            iSPNTorronix = Constants.i32Error;
            iSPNSollaRex = Constants.i32Error;
            iFMIZenririx = Constants.i32Error;
            iFMIMAN = Constants.i32Error;
            iFMITorronix = Constants.i32Error;
            iFMISollaRex = Constants.i32Error;
            iPriorityZenririx = Constants.i32Error;
            iPriorityMAN = Constants.i32Error;
            iPriorityTorronix = Constants.i32Error;
            iPrioritySollaRex = Constants.i32Error;
            strDescriptionMAN = Constants.strNotAvailable;
        }

        public int SPNZenririx
        {
            get { return iSPNZenririx; }
            set { iSPNZenririx = value; }
        }
        public int SPNMAN
        {
            get { return iSPNMAN; }
            set { iSPNMAN = value; }
        }
        public int SPNTorronix
        {
            get { return iSPNTorronix; }
            set { iSPNTorronix = value; }
        }
        public int SPNSollaRex
        {
            get { return iSPNSollaRex; }
            set { iSPNSollaRex = value; }
        }
        public int FMIZenririx
        {
            get { return iFMIZenririx; }
            set { iFMIZenririx = value; }
        }
        public int FMIMAN
        {
            get { return iFMIMAN; }
            set { iFMIMAN = value; }
        }
        public int FMITorronix
        {
            get { return iFMITorronix; }
            set { iFMITorronix = value; }
        }
        public int FMISollaRex
        {
            get { return iFMISollaRex; }
            set { iFMISollaRex = value; }
        }
        public int PriorityZenririx
        {
            get { return iPriorityZenririx; }
            set { iPriorityZenririx = value; }
        }
        public int PriorityMAN
        {
            get { return iPriorityMAN; }
            set { iPriorityMAN = value; }
        }
        public int PriorityTorronix
        {
            get { return iPriorityTorronix; }
            set { iPriorityTorronix = value; }
        }
        public int PrioritySollaRex
        {
            get { return iPrioritySollaRex; }
            set { iPrioritySollaRex = value; }
        }
        /// <summary>
        /// This is the value EventTreeViewItem reads to choose the "P" text and the coloured icon.
        /// The per-variant priority properties are not consulted there.
        /// </summary>
        public int Priority
        {
            get { return iPriority; }
            set { iPriority = value; }
        }

        /// <summary>
        /// Backed by iFehlerart. EventTreeViewItem renders this value with the "X2" hex format.
        /// </summary>
        public int FaultTyp
        {
            get { return iFehlerart; }
            set { iFehlerart = value; }
        }

        /// <summary>
        /// Backed by iFehlerort, the same role that EventLocationTreeViewItem.FaultLocation plays
        /// for a location node.
        /// </summary>
        public int FaultLocation
        {
            get { return iFehlerort; }
            set { iFehlerort = value; }
        }

        public string FaultLocationDescription
        {
            get { return strFehlerort; }
            set { strFehlerort = value; }
        }

        /// <summary>
        /// Backed by strFehlerart. EventTreeViewItem compares it with Constants.strError to decide
        /// between showing the text and showing "n.a.".
        /// </summary>
        public string FaultTypDescription
        {
            get { return strFehlerart; }
            set { strFehlerart = value; }
        }

        public string FaultCode
        {
            get { return strFehlerCode; }
            set { strFehlerCode = value; }
        }

        public string FaultTypDescriptionMAN
        {
            get { return strDescriptionMAN; }
            set { strDescriptionMAN = value; }
        }
    }


    /// <summary>
    /// Extends one event entry with what a simulation request needs: request identity and counter,
    /// test variant, DM1 source address, and lamp states.
    /// </summary>
    public class RequestEventInformation : SelectionEventInformation
    {
        private int iRequestID; // storage for unique id of the event
        private int iRequestCounter; // storage for increasing counter of one special event - starts by one
        private TestVariants objTestVariant;
        private DM1SourceAddresses objDM1SourceAdr;
        private DiagnosticLampStates objDiagnosticLampState;
        private FlashLampStates objFlashLampState;

        /// <summary>
        /// Each instance gets its own DiagnosticLampStates object, so new requests never share lamp
        /// settings. Assigning the same object to several requests through the setter does make
        /// them share it, because it is a reference type.
        /// </summary>
        public RequestEventInformation()
            : base()
        {
            objFlashLampState = FlashLampStates.NotDefined;
            objTestVariant = TestVariants.EventMemorySimulation;
            objDM1SourceAdr = DM1SourceAddresses.sAdr03h;
            objDiagnosticLampState = new DiagnosticLampStates();
            // RequestID stays -1 until a caller assigns one. RequestCounter starts at 1, not 0.
            iRequestID = -1;
            iRequestCounter = 1;
        }

        public int RequestID
        {
            get { return iRequestID; }
            set { iRequestID = value; }
        }

        public int RequestCounter
        {
            get { return iRequestCounter; }
            set { iRequestCounter = value; }
        }

        public TestVariants TestVariant
        {
            get { return objTestVariant; }
            set { objTestVariant = value; }
        }

        public DM1SourceAddresses DM1SourceAdr
        {
            get { return objDM1SourceAdr; }
            set { objDM1SourceAdr = value; }
        }

        public DiagnosticLampStates DiagnosticLampState
        {
            get { return objDiagnosticLampState; }
            set { objDiagnosticLampState = value; }
        }

        public FlashLampStates FlashLampState
        {
            get { return objFlashLampState; }
            set { objFlashLampState = value; }
        }
    }

    // class to get the event memory information
    public class SimulatedEventMemEntry : SelectionEventInformation
    {
        private EventStates objEventState;
        private int iOccurenceCounter;

        /// <summary>
        /// A new memory entry starts as EventStates.active with an occurrence count of 0. The
        /// inherited fields keep their base-class placeholders.
        /// </summary>
        public SimulatedEventMemEntry()
            : base()
        {
            objEventState = EventStates.active;
            iOccurenceCounter = 0;
        }

        public EventStates EventState
        {
            get { return objEventState; }
            set { objEventState = value; }
        }

        public int OccurenceCounter
        {
            get { return iOccurenceCounter; }
            set { iOccurenceCounter = value; }
        }

    }

    /// <summary>
    /// Groups the four lamp states of one DM1 message. Each state starts as LampStates.NotAvailable
    /// until set.
    /// </summary>
    public class DiagnosticLampStates
    {
        // DiagnosticLampStates is used for J1939 DM1 event simulation
        LampStates objRedStopLampState;
        LampStates objAmberStopLampState;
        LampStates objProtectLampState;
        LampStates objMalfIndicatorLampState;

        public DiagnosticLampStates()
        {
            objRedStopLampState = LampStates.NotAvailable;
            objAmberStopLampState = LampStates.NotAvailable;
            objProtectLampState = LampStates.NotAvailable;
            objMalfIndicatorLampState = LampStates.NotAvailable;
        }

        public LampStates RedStopLampState
        {
            get { return objRedStopLampState; }
            set { objRedStopLampState = value; }
        }

        public LampStates AmberStopLampState
        {
            get { return objAmberStopLampState; }
            set { objAmberStopLampState = value; }
        }


        public LampStates ProtectLampState
        {
            get { return objProtectLampState; }
            set { objProtectLampState = value; }
        }

        public LampStates MalfIndicatorLampState
        {
            get { return objMalfIndicatorLampState; }
            set { objMalfIndicatorLampState = value; }
        }
    }

    // Argument class for event indicating that current simulation is available for the selected test variant
    public class FeatureAvailableEventArgs : EventArgs
    {
        private FeatureAvailable objFeatureAvailability;

        /// <summary>
        /// Without an argument, availability is FeatureAvailable.Unknown. The other constructor
        /// sets it directly.
        /// </summary>
        public FeatureAvailableEventArgs()
            : base()
        {
            objFeatureAvailability = FeatureAvailable.Unknown;
        }

        public FeatureAvailableEventArgs(FeatureAvailable value)
            : base()
        {
            objFeatureAvailability = value;
        }

        public FeatureAvailable FeatureAvailability
        {
            get { return objFeatureAvailability; }
            set { objFeatureAvailability = value; }
        }
    }

    // argument class for event indicating that all information is available to display
    public class EventMemoryAventArgs : EventArgs
    {
        /// <summary>
        /// NrOfEvents is stored separately and is not derived from EventMemoryInformation.Count.
        /// Code that fills or replaces the list must update it too, or the two will disagree.
        /// </summary>
        private bool bSendEvent;
        private bool bDataIsValid;
        private int iNrOfEvents;
        private List<SimulatedEventMemEntry> objEventMemoryInfo;

        /// <summary>
        /// Defaults: the event should be sent, the data is not yet valid, the count is 0, and the
        /// list is empty. The list is non-null unless a caller assigns null through the setter.
        /// </summary>
        public EventMemoryAventArgs()
            : base()
        {
            bSendEvent = true;
            bDataIsValid = false;
            iNrOfEvents = 0;
            objEventMemoryInfo = new List<SimulatedEventMemEntry>();
        }

        public bool SendEvent
        {
            get { return bSendEvent; }
            set { bSendEvent = value; }
        }

        public bool DataIsValid
        {
            get { return bDataIsValid; }
            set { bDataIsValid = value; }
        }

        public int NrOfEvents
        {
            get { return iNrOfEvents; }
            set { iNrOfEvents = value; }
        }

        /// <summary>
        /// The getter returns the live list, so entries a caller adds through it are visible to
        /// every holder of this argument object.
        /// </summary>
        public List<SimulatedEventMemEntry> EventMemoryInformation
        {
            get { return objEventMemoryInfo; }
            set { objEventMemoryInfo = value; }
        }
    }

    // argument class for event indicating the result of a simulation
    public class SimulationResultEventArgs : EventArgs
    {
        private int iSimulationID;
        private bool bSimulationSuccess;

        /// <summary>
        /// SimulationID starts at -1 and SimulationSuccess at false. A result whose fields are
        /// never set therefore reads as an unsuccessful run with no assigned ID.
        /// </summary>
        public SimulationResultEventArgs()
            : base()
        {
            iSimulationID = -1;
            bSimulationSuccess = false;
        }

        public int SimulationID
        {
            get { return iSimulationID; }
            set { iSimulationID = value; }
        }

        public bool SimulationSuccess
        {
            get { return bSimulationSuccess; }
            set { bSimulationSuccess = value; }
        }
    }
}
