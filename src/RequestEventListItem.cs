/*
 * Builds one WPF list row that shows and edits a single RequestEventInformation. The row holds a
 * state icon, the fault code, and a priority text and icon. For the DirectCanMessage and
 * EventMemorySimulation variants it also holds a test-variant combo box, a popup of four lamp
 * radio-button groups and a source-address combo box. The constructor lays out an eight-column
 * grid and seeds every control from the request; from then on the control handlers write each user
 * change straight back into that same request object. Changing the variant re-runs
 * CheckShowCanBoxes, which collapses the lamp and source-address columns for any variant other
 * than DirectCanMessage. Drop-down and popup open/close notifications are re-raised as the item's
 * own events, and drag and mouse-leave events keep a flag the host reads through MouseOver.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using VDT.BasicApplicationLayer.IO.Logging;
using System.Windows;
using System.Windows.Controls;
using ZenririxDiagnosticThemes;

namespace CallaRel.Pages
{
    /// <summary>
    /// A ListBoxItem whose Content is the grid built in the constructor. What it shows depends on
    /// the request's TestVariant at construction time; only the combo-box handler can later change
    /// which columns are visible.
    /// </summary>
    public class RequestEventListItem : ListBoxItem
    {
        #region Member
        /// <summary>
        /// The request this row displays and edits. The constructor reads it to seed the controls,
        /// and every radio-button and combo-box handler writes into it.
        /// </summary>
        private RequestEventInformation objRequestEvent;

        /// <summary>
        /// Set to -1 by the constructor. Within this class it is read and written only through
        /// SequencyID, so its meaning is decided by whoever uses that property.
        /// </summary>
        private int iSequencyID;

        private TextBlock TBFaultCode;
        private TextBlock TBPrioDescription;
        private ComboBox CBTEstVariant;
        private Image EventImage;
        /// <summary>
        /// Sits in grid column 0, starts as StateIcons.Stopped, and is read and replaced through
        /// the RequestState property.
        /// </summary>
        private StateIndicator objRequestState;

        /// <summary>
        /// Static, so it is shared by every row. Each constructor call raises it by one before the
        /// radio group names are built, so the third row created gets names such as "RED3" and
        /// "Amber3". This keeps each row's groups apart from every other row's, so checking a
        /// button in one row does not uncheck buttons in another.
        /// </summary>
        private static int GroupCounter = 0;

        /// <summary>
        /// Fixed widths for grid columns 0 to 6 add up to 25+55+20+20+140+160+120 = 540; the star
        /// column 7 takes whatever is left. CheckShowCanBoxes restores columns 5 and 6 from
        /// ColDeflampStatus and ColDefCanSrc, so changing these two values changes both the initial
        /// and the restored width.
        /// </summary>
        private int ColDefSequenceStatus = 25;
        private int ColDefCode = 55;
        private int ColDefPrioText = 20;
        private int ColDefPrioImage = 20;
        private int ColDefTestVariant = 140;
        private int ColDeflampStatus = 160;
        private int ColDefCanSrc = 120;


        /// <summary>
        /// Holds PopupGrid as its content and sits in column 5. This field and every control field
        /// down to PopupGrid are created only for the DirectCanMessage and EventMemorySimulation
        /// variants, and stay null otherwise.
        /// </summary>
        SelectionBox SLBoxDiagnosticLamp;
        /// <summary>
        /// Sixteen radio buttons form four groups (Red, Amber, Protect, Malf) with one button each
        /// for ON, OFF, n.a. and not used. Each group's Changed handler reads all four of its
        /// buttons to work out the lamp state.
        /// </summary>
        RadioButton RB_Red_ON;
        RadioButton RB_Red_OFF;
        RadioButton RB_Red_NA;
        RadioButton RB_Red_NotUsed;
        RadioButton RB_Amber_ON;
        RadioButton RB_Amber_OFF;
        RadioButton RB_Amber_NA;
        RadioButton RB_Amber_NotUsed;
        RadioButton RB_Protect_ON;
        RadioButton RB_Protect_OFF;
        RadioButton RB_Protect_NA;
        RadioButton RB_Protect_NotUsed;
        RadioButton RB_Malf_ON;
        RadioButton RB_Malf_OFF;
        RadioButton RB_Malf_NA;
        RadioButton RB_Malf_NotUsed;

        /// <summary>
        /// Lists every DM1SourceAddresses value by its description and writes the chosen value into
        /// the request's DM1SourceAdr; it sits in column 6.
        /// </summary>
        ComboBox CBCanSrcAdr;

        /// <summary>
        /// A 5×5 grid of 50×30 cells that becomes the content of SLBoxDiagnosticLamp. Row 0 holds
        /// the state headers, column 0 holds the lamp names, and cell (lamp row, state column)
        /// holds the radio button for that pair.
        /// </summary>
        Grid PopupGrid;
        /// <summary>
        /// The row's layout grid, assigned to Content at the end of the constructor. Its column
        /// indexes 1, 5 and 6 are addressed directly later, so inserting or reordering column
        /// definitions shifts those references.
        /// </summary>
        Grid theGrid;

        /// <summary>
        /// Raised, with this item as sender, whenever either combo box drops down or the lamp popup
        /// opens; event_ComboBoxClose is the matching close notification.
        /// </summary>
        public event RequestEventListItemComboBoxOpen event_ComboBoxOpen;
        public event RequestEventListItemComboBoxClose event_ComboBoxClose;

        /// <summary>
        /// Set true on DragEnter and false on DragLeave or MouseLeave; an ordinary mouse enter does
        /// not set it.
        /// </summary>
        private bool bMouseOver;
        #endregion

        #region ConstructorsDestructors

        /// <summary>
        /// Builds the full row from theRequest in one pass. It lays out the columns, adds the
        /// always-present controls, then branches on TestVariant: the two editable variants get the
        /// combo boxes and lamp popup, while DeleteEventMemory and every other variant get a plain
        /// text row.
        /// </summary>
        public RequestEventListItem(RequestEventInformation theRequest) 
        {
            // Must happen before any GroupName below is built, since every group name of this row
            // uses the new counter value.
            GroupCounter++;
            iSequencyID = -1;

            objRequestEvent = theRequest;

            // A fixed height of 24 leaves room for the 22-pixel-high combo boxes and selection box
            // placed in the row.
            theGrid = new Grid();
            theGrid.Height = 24;
            System.Windows.Controls.ColumnDefinition col = new System.Windows.Controls.ColumnDefinition();
            col.Width = new GridLength(ColDefSequenceStatus);
            theGrid.ColumnDefinitions.Add(col);
            col = new System.Windows.Controls.ColumnDefinition();
            col.Width = new GridLength(ColDefCode);
            theGrid.ColumnDefinitions.Add(col);
            col = new System.Windows.Controls.ColumnDefinition();
            col.Width = new GridLength(ColDefPrioText);
            theGrid.ColumnDefinitions.Add(col);
            col = new System.Windows.Controls.ColumnDefinition();
            col.Width = new GridLength(ColDefPrioImage);
            theGrid.ColumnDefinitions.Add(col);
            col = new System.Windows.Controls.ColumnDefinition();
            col.Width = new GridLength(ColDefTestVariant);
            theGrid.ColumnDefinitions.Add(col);
            col = new System.Windows.Controls.ColumnDefinition();
            col.Width = new GridLength(ColDeflampStatus);
            theGrid.ColumnDefinitions.Add(col);
            col = new System.Windows.Controls.ColumnDefinition();
            col.Width = new GridLength(ColDefCanSrc);
            theGrid.ColumnDefinitions.Add(col);
            col = new System.Windows.Controls.ColumnDefinition();
            // A star column that absorbs the remaining width to the right of the 540 fixed pixels.
            col.Width = new GridLength(20, GridUnitType.Star);
            theGrid.ColumnDefinitions.Add(col);

            // A 15×15 icon in column 0 that starts as Stopped until the host sets RequestState.
            objRequestState = new StateIndicator();
            objRequestState.VerticalAlignment = VerticalAlignment.Center;
            objRequestState.Width = 15;
            objRequestState.Height = 15;
            objRequestState.StateFlag = StateIcons.Stopped;
            theGrid.Children.Add(objRequestState);
            Grid.SetColumn(objRequestState, 0);

            TBFaultCode = new TextBlock();
            TBFaultCode.VerticalAlignment = VerticalAlignment.Center;
            // FaultCode is a string, so a code of "1A2B" is shown as "0x1A2B". The
            // DeleteEventMemory and fallback branches later overwrite this text without the
            // prefix.
            TBFaultCode.Text = "0x" + theRequest.FaultCode;
            // The tooltip puts the location description and the type description on two lines.
            TBFaultCode.ToolTip = objRequestEvent.FaultLocationDescription + Environment.NewLine + objRequestEvent.FaultTypDescription;
            theGrid.Children.Add(TBFaultCode);
            Grid.SetColumn(TBFaultCode, 1);

            TBPrioDescription = new TextBlock();

            // Only priorities 1 through 8 get a label, so 3 shows "P3" while 0 or 9 shows "--".
            if (theRequest.Priority >= 1 && theRequest.Priority <= 8)
            {
                TBPrioDescription.Text = "P" + theRequest.Priority;
            }
            else
            {
                TBPrioDescription.Text = "--";
            }
            theGrid.Children.Add(TBPrioDescription);
            Grid.SetColumn(TBPrioDescription, 2);

            // An icon is added to column 3 only for priorities 1, 2 and 7: 1 uses PrioRed.png, and
            // 2 and 7 both use PrioYellow.png. For any other priority EventImage stays null and
            // column 3 stays empty.
            if (theRequest.Priority == 1 || theRequest.Priority == 2 || theRequest.Priority == 7)
            {
                EventImage = new Image();
                if (theRequest.Priority == 1)
                {
                    // The URI is relative, so WPF resolves it against the base URI of the calling
                    // context.
                    EventImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Images/PrioRed.png", UriKind.Relative));
                }
                else if (theRequest.Priority == 2)
                {
                    EventImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Images/PrioYellow.png", UriKind.Relative));
                }
                else if (theRequest.Priority == 7)
                {
                    EventImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Images/PrioYellow.png", UriKind.Relative));
                }
                EventImage.VerticalAlignment = VerticalAlignment.Center;
                EventImage.HorizontalAlignment = HorizontalAlignment.Left;
                EventImage.Width = 12;
                EventImage.Height = 12;
                theGrid.Children.Add(EventImage);
                Grid.SetColumn(EventImage, 3);
            }


            // Only these two variants get editable controls. The DirectCanMessage check in
            // CheckShowCanBoxes decides separately whether the lamp and source-address columns are
            // actually visible.
            if (theRequest.TestVariant == TestVariants.DirectCanMessage || theRequest.TestVariant == TestVariants.EventMemorySimulation)
            {
                #region TestVariant Combo
                CBTEstVariant = new ComboBox();

                // Builds the combo items from every TestVariants value, labelled with its
                // Description attribute or its name. DeleteEventMemory and ResetECU are filtered
                // out by comparing their names as strings, so renaming those enum members would
                // put them back into the list.
                Array testVarints = Enum.GetValues(typeof(TestVariants));
                List<NameValue> myitemsource = new List<NameValue>();
                foreach (object item in testVarints)
                {
                    if (item.ToString() != "DeleteEventMemory" && item.ToString() != "ResetECU")
                    {
                        myitemsource.Add(new NameValue(GetEnumDescriptionString((Enum)item), item));
                    }
                }
                CBTEstVariant.ItemsSource = myitemsource;
                CBTEstVariant.DisplayMemberPath = "Name";
                CBTEstVariant.SelectedValuePath = "Value";
                // Finds the item whose boxed Value equals the request's variant. Because this
                // branch only runs for DirectCanMessage or EventMemorySimulation, neither of which
                // is filtered out, a match is there.
                NameValue selitem = myitemsource.Find(new Predicate<NameValue>(
                        delegate(NameValue e)
                        {
                            return (TestVariants)e.Value == objRequestEvent.TestVariant;
                        }));
                // SelectedItem is set before SelectionChanged is subscribed, so seeding the combo
                // does not call the handler or write back into the request.
                CBTEstVariant.SelectedItem = selitem;
                CBTEstVariant.SelectionChanged += new SelectionChangedEventHandler(CBTEstVariant_SelectionChanged);
                CBTEstVariant.Height = 22;
                theGrid.Children.Add(CBTEstVariant);
                Grid.SetColumn(CBTEstVariant, 4);
                #endregion

                // Five 50-pixel columns and five 30-pixel rows give a 250×150 popup layout.
                PopupGrid = new Grid();

                System.Windows.Controls.ColumnDefinition popupgridcol = new System.Windows.Controls.ColumnDefinition();
                popupgridcol.Width = new GridLength(50);
                PopupGrid.ColumnDefinitions.Add(popupgridcol);
                popupgridcol = new System.Windows.Controls.ColumnDefinition();
                popupgridcol.Width = new GridLength(50);
                PopupGrid.ColumnDefinitions.Add(popupgridcol);
                popupgridcol = new System.Windows.Controls.ColumnDefinition();
                popupgridcol.Width = new GridLength(50);
                PopupGrid.ColumnDefinitions.Add(popupgridcol);
                popupgridcol = new System.Windows.Controls.ColumnDefinition();
                popupgridcol.Width = new GridLength(50);
                PopupGrid.ColumnDefinitions.Add(popupgridcol);
                popupgridcol = new System.Windows.Controls.ColumnDefinition();
                popupgridcol.Width = new GridLength(50);
                PopupGrid.ColumnDefinitions.Add(popupgridcol);
                RowDefinition popupgridrow = new RowDefinition();
                popupgridrow.Height = new GridLength(30);
                PopupGrid.RowDefinitions.Add(popupgridrow);
                popupgridrow = new RowDefinition();
                popupgridrow.Height = new GridLength(30);
                PopupGrid.RowDefinitions.Add(popupgridrow);
                popupgridrow = new RowDefinition();
                popupgridrow.Height = new GridLength(30);
                PopupGrid.RowDefinitions.Add(popupgridrow);
                popupgridrow = new RowDefinition();
                popupgridrow.Height = new GridLength(30);
                PopupGrid.RowDefinitions.Add(popupgridrow);
                popupgridrow = new RowDefinition();
                popupgridrow.Height = new GridLength(30);
                PopupGrid.RowDefinitions.Add(popupgridrow);

                // Header texts for the state columns 1 to 4; column 0 of row 0 is left empty above
                // the lamp names.
                TextBlock tbon = new TextBlock();
                tbon.Text = "ON";
                tbon.HorizontalAlignment = HorizontalAlignment.Center;
                PopupGrid.Children.Add(tbon);
                Grid.SetColumn(tbon, 1);
                Grid.SetRow(tbon, 0);

                TextBlock tboff = new TextBlock();
                tboff.Text = "OFF";
                tboff.HorizontalAlignment = HorizontalAlignment.Center;
                PopupGrid.Children.Add(tboff);
                Grid.SetColumn(tboff, 2);
                Grid.SetRow(tboff, 0);

                TextBlock tbna = new TextBlock();
                tbna.Text = "n.a.";
                tbna.HorizontalAlignment = HorizontalAlignment.Center;
                PopupGrid.Children.Add(tbna);
                Grid.SetColumn(tbna, 3);
                Grid.SetRow(tbna, 0);

                TextBlock tbnu = new TextBlock();
                tbnu.Text = "not used";
                tbnu.HorizontalAlignment = HorizontalAlignment.Center;
                PopupGrid.Children.Add(tbnu);
                Grid.SetColumn(tbnu, 4);
                Grid.SetRow(tbnu, 0);

                TextBlock tbred = new TextBlock();
                tbred.Text = "Red";
                PopupGrid.Children.Add(tbred);
                Grid.SetRow(tbred, 1);
                Grid.SetColumn(tbred, 0);

                TextBlock tbamber = new TextBlock();
                tbamber.Text = "Amber";
                PopupGrid.Children.Add(tbamber);
                Grid.SetRow(tbamber, 2);
                Grid.SetColumn(tbamber, 0);

                TextBlock tbprot = new TextBlock();
                tbprot.Text = "Protect";
                PopupGrid.Children.Add(tbprot);
                Grid.SetRow(tbprot, 3);
                Grid.SetColumn(tbprot, 0);

                TextBlock tbmalf = new TextBlock();
                tbmalf.Text = "Malf.";
                PopupGrid.Children.Add(tbmalf);
                Grid.SetRow(tbmalf, 4);
                Grid.SetColumn(tbmalf, 0);


                // Every radio button subscribes to both Checked and Unchecked. Either event runs
                // the group handler, which rebuilds the state from all four buttons, so the result
                // does not depend on which event fires first.
                RB_Red_ON = new RadioButton();
                RB_Red_ON.IsChecked = false;
                RB_Red_ON.VerticalAlignment = VerticalAlignment.Center;
                RB_Red_ON.HorizontalAlignment = HorizontalAlignment.Center;
                // The counter suffix keeps this group apart from the Red groups of other rows.
                RB_Red_ON.GroupName = "RED" + GroupCounter.ToString();
                RB_Red_ON.Checked += new RoutedEventHandler(RB_Red_Changed);
                RB_Red_ON.Unchecked += new RoutedEventHandler(RB_Red_Changed);
                PopupGrid.Children.Add(RB_Red_ON);
                Grid.SetRow(RB_Red_ON, 1);
                Grid.SetColumn(RB_Red_ON, 1);

                RB_Red_OFF = new RadioButton();
                RB_Red_OFF.IsChecked = false;
                RB_Red_OFF.VerticalAlignment = VerticalAlignment.Center;
                RB_Red_OFF.HorizontalAlignment = HorizontalAlignment.Center;
                RB_Red_OFF.GroupName = "RED" + GroupCounter.ToString();
                RB_Red_OFF.Checked += new RoutedEventHandler(RB_Red_Changed);
                RB_Red_OFF.Unchecked += new RoutedEventHandler(RB_Red_Changed);
                PopupGrid.Children.Add(RB_Red_OFF);
                Grid.SetRow(RB_Red_OFF, 1);
                Grid.SetColumn(RB_Red_OFF, 2);

                RB_Red_NA = new RadioButton();
                RB_Red_NA.IsChecked = false;
                RB_Red_NA.VerticalAlignment = VerticalAlignment.Center;
                RB_Red_NA.HorizontalAlignment = HorizontalAlignment.Center;
                RB_Red_NA.GroupName = "RED" + GroupCounter.ToString();
                RB_Red_NA.Checked += new RoutedEventHandler(RB_Red_Changed);
                RB_Red_NA.Unchecked += new RoutedEventHandler(RB_Red_Changed);
                PopupGrid.Children.Add(RB_Red_NA);
                Grid.SetRow(RB_Red_NA, 1);
                Grid.SetColumn(RB_Red_NA, 3);

                RB_Red_NotUsed = new RadioButton();
                RB_Red_NotUsed.IsChecked = false;
                RB_Red_NotUsed.VerticalAlignment = VerticalAlignment.Center;
                RB_Red_NotUsed.HorizontalAlignment = HorizontalAlignment.Center;
                RB_Red_NotUsed.GroupName = "RED" + GroupCounter.ToString();
                RB_Red_NotUsed.Checked += new RoutedEventHandler(RB_Red_Changed);
                RB_Red_NotUsed.Unchecked += new RoutedEventHandler(RB_Red_Changed);
                PopupGrid.Children.Add(RB_Red_NotUsed);
                Grid.SetRow(RB_Red_NotUsed, 1);
                Grid.SetColumn(RB_Red_NotUsed, 4);

                // Seeding runs only after all four Red buttons exist, because checking one raises
                // Checked and RB_Red_Changed reads every Red button. That write-back just stores
                // the same state again. If the stored state matches none of the four values, no
                // button is checked and no handler runs.
                if (theRequest.DiagnosticLampState.RedStopLampState == LampStates.LampOff)
                {
                    RB_Red_OFF.IsChecked = true;
                }
                else if (theRequest.DiagnosticLampState.RedStopLampState == LampStates.LampOn)
                {
                    RB_Red_ON.IsChecked = true;
                }
                else if (theRequest.DiagnosticLampState.RedStopLampState == LampStates.NotAvailable)
                {
                    RB_Red_NA.IsChecked = true;
                }
                else if (theRequest.DiagnosticLampState.RedStopLampState == LampStates.NotUsed)
                {
                    RB_Red_NotUsed.IsChecked = true;
                }

                // The Amber group repeats the Red pattern in row 2, with its own group name and
                // handler.
                RB_Amber_ON = new RadioButton();
                RB_Amber_ON.IsChecked = false;
                RB_Amber_ON.VerticalAlignment = VerticalAlignment.Center;
                RB_Amber_ON.HorizontalAlignment = HorizontalAlignment.Center;
                RB_Amber_ON.GroupName = "Amber" + GroupCounter.ToString();
                RB_Amber_ON.Checked += new RoutedEventHandler(RB_Amber_Changed);
                RB_Amber_ON.Unchecked += new RoutedEventHandler(RB_Amber_Changed);
                PopupGrid.Children.Add(RB_Amber_ON);
                Grid.SetRow(RB_Amber_ON, 2);
                Grid.SetColumn(RB_Amber_ON, 1);

                RB_Amber_OFF = new RadioButton();
                RB_Amber_OFF.IsChecked = false;
                RB_Amber_OFF.VerticalAlignment = VerticalAlignment.Center;
                RB_Amber_OFF.HorizontalAlignment = HorizontalAlignment.Center;
                RB_Amber_OFF.GroupName = "Amber" + GroupCounter.ToString();
                RB_Amber_OFF.Checked += new RoutedEventHandler(RB_Amber_Changed);
                RB_Amber_OFF.Unchecked += new RoutedEventHandler(RB_Amber_Changed);
                PopupGrid.Children.Add(RB_Amber_OFF);
                Grid.SetRow(RB_Amber_OFF, 2);
                Grid.SetColumn(RB_Amber_OFF, 2);

                RB_Amber_NA = new RadioButton();
                RB_Amber_NA.IsChecked = false;
                RB_Amber_NA.VerticalAlignment = VerticalAlignment.Center;
                RB_Amber_NA.HorizontalAlignment = HorizontalAlignment.Center;
                RB_Amber_NA.GroupName = "Amber" + GroupCounter.ToString();
                RB_Amber_NA.Checked += new RoutedEventHandler(RB_Amber_Changed);
                RB_Amber_NA.Unchecked += new RoutedEventHandler(RB_Amber_Changed);
                PopupGrid.Children.Add(RB_Amber_NA);
                Grid.SetRow(RB_Amber_NA, 2);
                Grid.SetColumn(RB_Amber_NA, 3);

                RB_Amber_NotUsed = new RadioButton();
                RB_Amber_NotUsed.IsChecked = false;
                RB_Amber_NotUsed.VerticalAlignment = VerticalAlignment.Center;
                RB_Amber_NotUsed.HorizontalAlignment = HorizontalAlignment.Center;
                RB_Amber_NotUsed.GroupName = "Amber" + GroupCounter.ToString();
                RB_Amber_NotUsed.Checked += new RoutedEventHandler(RB_Amber_Changed);
                RB_Amber_NotUsed.Unchecked += new RoutedEventHandler(RB_Amber_Changed);
                PopupGrid.Children.Add(RB_Amber_NotUsed);
                Grid.SetRow(RB_Amber_NotUsed, 2);
                Grid.SetColumn(RB_Amber_NotUsed, 4);

                // Seeded after all four Amber buttons exist, for the same reason as the Red group.
                if (theRequest.DiagnosticLampState.AmberStopLampState == LampStates.LampOff)
                {
                    RB_Amber_OFF.IsChecked = true;
                }
                else if (theRequest.DiagnosticLampState.AmberStopLampState == LampStates.LampOn)
                {
                    RB_Amber_ON.IsChecked = true;
                }
                else if (theRequest.DiagnosticLampState.AmberStopLampState == LampStates.NotAvailable)
                {
                    RB_Amber_NA.IsChecked = true;
                }
                else if (theRequest.DiagnosticLampState.AmberStopLampState == LampStates.NotUsed)
                {
                    RB_Amber_NotUsed.IsChecked = true;
                }

                // The Protect group uses row 3 of the popup.
                RB_Protect_ON = new RadioButton();
                RB_Protect_ON.IsChecked = false;
                RB_Protect_ON.VerticalAlignment = VerticalAlignment.Center;
                RB_Protect_ON.HorizontalAlignment = HorizontalAlignment.Center;
                RB_Protect_ON.GroupName = "Protect" + GroupCounter.ToString();
                RB_Protect_ON.Checked += new RoutedEventHandler(RB_Protect_Changed);
                RB_Protect_ON.Unchecked += new RoutedEventHandler(RB_Protect_Changed);
                PopupGrid.Children.Add(RB_Protect_ON);
                Grid.SetRow(RB_Protect_ON, 3);
                Grid.SetColumn(RB_Protect_ON, 1);

                RB_Protect_OFF = new RadioButton();
                RB_Protect_OFF.IsChecked = false;
                RB_Protect_OFF.VerticalAlignment = VerticalAlignment.Center;
                RB_Protect_OFF.HorizontalAlignment = HorizontalAlignment.Center;
                RB_Protect_OFF.GroupName = "Protect" + GroupCounter.ToString();
                RB_Protect_OFF.Checked += new RoutedEventHandler(RB_Protect_Changed);
                RB_Protect_OFF.Unchecked += new RoutedEventHandler(RB_Protect_Changed);
                PopupGrid.Children.Add(RB_Protect_OFF);
                Grid.SetRow(RB_Protect_OFF, 3);
                Grid.SetColumn(RB_Protect_OFF, 2);

                RB_Protect_NA = new RadioButton();
                RB_Protect_NA.IsChecked = false;
                RB_Protect_NA.VerticalAlignment = VerticalAlignment.Center;
                RB_Protect_NA.HorizontalAlignment = HorizontalAlignment.Center;
                RB_Protect_NA.GroupName = "Protect" + GroupCounter.ToString();
                RB_Protect_NA.Checked += new RoutedEventHandler(RB_Protect_Changed);
                RB_Protect_NA.Unchecked += new RoutedEventHandler(RB_Protect_Changed);
                PopupGrid.Children.Add(RB_Protect_NA);
                Grid.SetRow(RB_Protect_NA, 3);
                Grid.SetColumn(RB_Protect_NA, 3);

                RB_Protect_NotUsed = new RadioButton();
                RB_Protect_NotUsed.IsChecked = false;
                RB_Protect_NotUsed.VerticalAlignment = VerticalAlignment.Center;
                RB_Protect_NotUsed.HorizontalAlignment = HorizontalAlignment.Center;
                RB_Protect_NotUsed.GroupName = "Protect" + GroupCounter.ToString();
                RB_Protect_NotUsed.Checked += new RoutedEventHandler(RB_Protect_Changed);
                RB_Protect_NotUsed.Unchecked += new RoutedEventHandler(RB_Protect_Changed);
                PopupGrid.Children.Add(RB_Protect_NotUsed);
                Grid.SetRow(RB_Protect_NotUsed, 3);
                Grid.SetColumn(RB_Protect_NotUsed, 4);

                // Seeded after all four Protect buttons exist, for the same reason as the Red
                // group.
                if (theRequest.DiagnosticLampState.ProtectLampState == LampStates.LampOff)
                {
                    RB_Protect_OFF.IsChecked = true;
                }
                else if (theRequest.DiagnosticLampState.ProtectLampState == LampStates.LampOn)
                {
                    RB_Protect_ON.IsChecked = true;
                }
                else if (theRequest.DiagnosticLampState.ProtectLampState == LampStates.NotAvailable)
                {
                    RB_Protect_NA.IsChecked = true;
                }
                else if (theRequest.DiagnosticLampState.ProtectLampState == LampStates.NotUsed)
                {
                    RB_Protect_NotUsed.IsChecked = true;
                }

                // The Malf group uses row 4 of the popup and writes MalfIndicatorLampState.
                RB_Malf_ON = new RadioButton();
                RB_Malf_ON.IsChecked = false;
                RB_Malf_ON.VerticalAlignment = VerticalAlignment.Center;
                RB_Malf_ON.HorizontalAlignment = HorizontalAlignment.Center;
                RB_Malf_ON.GroupName = "Malf" + GroupCounter.ToString();
                RB_Malf_ON.Checked += new RoutedEventHandler(RB_Malf_Changed);
                RB_Malf_ON.Unchecked += new RoutedEventHandler(RB_Malf_Changed);
                PopupGrid.Children.Add(RB_Malf_ON);
                Grid.SetRow(RB_Malf_ON, 4);
                Grid.SetColumn(RB_Malf_ON, 1);

                RB_Malf_OFF = new RadioButton();
                RB_Malf_OFF.IsChecked = false;
                RB_Malf_OFF.VerticalAlignment = VerticalAlignment.Center;
                RB_Malf_OFF.HorizontalAlignment = HorizontalAlignment.Center;
                RB_Malf_OFF.GroupName = "Malf" + GroupCounter.ToString();
                RB_Malf_OFF.Checked += new RoutedEventHandler(RB_Malf_Changed);
                RB_Malf_OFF.Unchecked += new RoutedEventHandler(RB_Malf_Changed);
                PopupGrid.Children.Add(RB_Malf_OFF);
                Grid.SetRow(RB_Malf_OFF, 4);
                Grid.SetColumn(RB_Malf_OFF, 2);

                RB_Malf_NA = new RadioButton();
                RB_Malf_NA.IsChecked = false;
                RB_Malf_NA.VerticalAlignment = VerticalAlignment.Center;
                RB_Malf_NA.HorizontalAlignment = HorizontalAlignment.Center;
                RB_Malf_NA.GroupName = "Malf" + GroupCounter.ToString();
                RB_Malf_NA.Checked += new RoutedEventHandler(RB_Malf_Changed);
                RB_Malf_NA.Unchecked += new RoutedEventHandler(RB_Malf_Changed);
                PopupGrid.Children.Add(RB_Malf_NA);
                Grid.SetRow(RB_Malf_NA, 4);
                Grid.SetColumn(RB_Malf_NA, 3);

                RB_Malf_NotUsed = new RadioButton();
                RB_Malf_NotUsed.IsChecked = false;
                RB_Malf_NotUsed.VerticalAlignment = VerticalAlignment.Center;
                RB_Malf_NotUsed.HorizontalAlignment = HorizontalAlignment.Center;
                RB_Malf_NotUsed.GroupName = "Malf" + GroupCounter.ToString();
                RB_Malf_NotUsed.Checked += new RoutedEventHandler(RB_Malf_Changed);
                RB_Malf_NotUsed.Unchecked += new RoutedEventHandler(RB_Malf_Changed);
                PopupGrid.Children.Add(RB_Malf_NotUsed);
                Grid.SetRow(RB_Malf_NotUsed, 4);
                Grid.SetColumn(RB_Malf_NotUsed, 4);

                // Seeded after all four Malf buttons exist, for the same reason as the Red group.
                if (theRequest.DiagnosticLampState.MalfIndicatorLampState == LampStates.LampOff)
                {
                    RB_Malf_OFF.IsChecked = true;
                }
                else if (theRequest.DiagnosticLampState.MalfIndicatorLampState == LampStates.LampOn)
                {
                    RB_Malf_ON.IsChecked = true;
                }
                else if (theRequest.DiagnosticLampState.MalfIndicatorLampState == LampStates.NotAvailable)
                {
                    RB_Malf_NA.IsChecked = true;
                }
                else if (theRequest.DiagnosticLampState.MalfIndicatorLampState == LampStates.NotUsed)
                {
                    RB_Malf_NotUsed.IsChecked = true;
                }
                // Shows PopupGrid inside a 22-pixel-high box with the header "Diagnostic lamp
                // state" in column 5.
                SLBoxDiagnosticLamp = new SelectionBox();
                SLBoxDiagnosticLamp.Header = "Diagnostic lamp state";
                SLBoxDiagnosticLamp.Height = 22;
                SLBoxDiagnosticLamp.TheContent = PopupGrid;
                SLBoxDiagnosticLamp.Margin = new Thickness(2, 0, 2, 0);
                theGrid.Children.Add(SLBoxDiagnosticLamp);
                Grid.SetColumn(SLBoxDiagnosticLamp, 5);



                // Unlike the variant list, every DM1SourceAddresses value is offered, with no
                // filtering.
                CBCanSrcAdr = new ComboBox();
                Array sourceadr = Enum.GetValues(typeof(DM1SourceAddresses));
                List<NameValue> sadritemsource = new List<NameValue>();
                foreach (object item in sourceadr)
                {
                    sadritemsource.Add(new NameValue(GetEnumDescriptionString((Enum)item), item));
                }
                CBCanSrcAdr.ItemsSource = sadritemsource;
                CBCanSrcAdr.DisplayMemberPath = "Name";
                CBCanSrcAdr.SelectedValuePath = "Value";
                // If the request's DM1SourceAdr matches no listed value, Find returns null and the
                // combo starts with nothing selected.
                NameValue sadrselitem = sadritemsource.Find(new Predicate<NameValue>(
                        delegate(NameValue e)
                        {
                            return (DM1SourceAddresses)e.Value == objRequestEvent.DM1SourceAdr;
                        }));
                // Seeded before SelectionChanged is wired, as with the variant combo, so
                // initialization does not write back.
                CBCanSrcAdr.SelectedItem = sadrselitem;
                CBCanSrcAdr.SelectionChanged += new SelectionChangedEventHandler(CBCanSrcAdr_SelectionChanged);
                CBCanSrcAdr.Height = 22;
                theGrid.Children.Add(CBCanSrcAdr);
                Grid.SetColumn(CBCanSrcAdr, 6);

                #region Handling the mouse issues
                // This is necessary for the Combobox handling
                CBTEstVariant.DropDownClosed += new EventHandler(MrComboChangeClose);
                // Both combo boxes and the lamp popup feed the same pair of handlers, so
                // subscribers cannot tell from the event which control opened or closed.
                CBTEstVariant.DropDownOpened += new EventHandler(MrComboChangeOpen);
                CBCanSrcAdr.DropDownClosed += new EventHandler(MrComboChangeClose);
                CBCanSrcAdr.DropDownOpened += new EventHandler(MrComboChangeOpen);

                SLBoxDiagnosticLamp.event_PopupClose += new SelectionBox_PopupClosedEvent(MrComboChangeClose);
                SLBoxDiagnosticLamp.event_PopupOpen += new SelectionBox_PopupOpendEvent(MrComboChangeOpen);
                #endregion

            }
            else if (theRequest.TestVariant == TestVariants.DeleteEventMemory)
            {
                // The fault code is shown without the "0x" prefix, and the priority text is
                // blanked.
                TBFaultCode.Text = theRequest.FaultCode;
                TBFaultCode.ToolTip = "Delete event memory";
                TBPrioDescription.Text = "";
                // Widens column 1 from 55 to 300 pixels so the longer text fits. The other
                // branches leave it at 55.
                theGrid.ColumnDefinitions[1].Width = new GridLength(300);
            }
            else
            {
                // Reached for ResetECU and for any other variant not handled above; no editable
                // controls are created here.
                TBFaultCode.Text = theRequest.FaultCode;
                TBFaultCode.ToolTip = "Reset ECU";
                TBPrioDescription.Text = "";
            }
            // Content is assigned only after all children are in the grid.
            this.Content = theGrid;

            // Runs once at the end for every variant. It collapses columns 5 and 6 unless the
            // variant is DirectCanMessage, so an EventMemorySimulation row builds its lamp and
            // address controls but keeps them at zero width.
            CheckShowCanBoxes();
            this.DragEnter += new DragEventHandler(RequestEventListItem_DragEnter);
            this.DragLeave += new DragEventHandler(RequestEventListItem_DragLeave);
            this.MouseLeave += new System.Windows.Input.MouseEventHandler(RequestEventListItem_MouseLeave);
        }


        #endregion

        #region EventMethods
        /// <summary>
        /// Forwards a combo drop-down or popup opening to OnEvenComboBoxOpen with empty EventArgs,
        /// so subscribers receive this item as sender rather than the inner control.
        /// </summary>
        void MrComboChangeOpen(object sender, EventArgs e)
        {
            OnEvenComboBoxOpen(new EventArgs());
        }
        /// <summary>
        /// The closing counterpart of MrComboChangeOpen.
        /// </summary>
        void MrComboChangeClose(object sender, EventArgs e)
        {
            OnEvenComboBoxClose(new EventArgs());
        }
        /// <summary>
        /// Leaving the row with the mouse clears the flag that DragEnter sets.
        /// </summary>
        void RequestEventListItem_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            bMouseOver = false;
        }
        void RequestEventListItem_DragLeave(object sender, DragEventArgs e)
        {
            bMouseOver = false;
        }
        /// <summary>
        /// The only place bMouseOver becomes true, so MouseOver reports true only after a drag has
        /// entered this row and before it leaves.
        /// </summary>
        void RequestEventListItem_DragEnter(object sender, DragEventArgs e)
        {
            bMouseOver = true;
        }
        /// <summary>
        /// Maps the Red group onto RedStopLampState by checking OFF, then ON, then n.a. When none
        /// of those three is checked, including the moment when every button is unchecked, NotUsed
        /// is stored.
        /// </summary>
        void RB_Red_Changed(object sender, RoutedEventArgs e)
        {
            if (RB_Red_OFF.IsChecked == true)
            {
                objRequestEvent.DiagnosticLampState.RedStopLampState = LampStates.LampOff;
            }
            else if (RB_Red_ON.IsChecked == true)
            {
                objRequestEvent.DiagnosticLampState.RedStopLampState = LampStates.LampOn;
            }
            else if (RB_Red_NA.IsChecked == true)
            {
                objRequestEvent.DiagnosticLampState.RedStopLampState = LampStates.NotAvailable;
            }
            else
            {
                objRequestEvent.DiagnosticLampState.RedStopLampState = LampStates.NotUsed;
            }
        }
        /// <summary>
        /// Same mapping as the Red handler, applied to AmberStopLampState.
        /// </summary>
        void RB_Amber_Changed(object sender, RoutedEventArgs e)
        {
            if (RB_Amber_OFF.IsChecked == true)
            {
                objRequestEvent.DiagnosticLampState.AmberStopLampState = LampStates.LampOff;
            }
            else if (RB_Amber_ON.IsChecked == true)
            {
                objRequestEvent.DiagnosticLampState.AmberStopLampState = LampStates.LampOn;
            }
            else if (RB_Amber_NA.IsChecked == true)
            {
                objRequestEvent.DiagnosticLampState.AmberStopLampState = LampStates.NotAvailable;
            }
            else
            {
                objRequestEvent.DiagnosticLampState.AmberStopLampState = LampStates.NotUsed;
            }
        }
        /// <summary>
        /// Same mapping as the Red handler, applied to ProtectLampState.
        /// </summary>
        void RB_Protect_Changed(object sender, RoutedEventArgs e)
        {
            if (RB_Protect_OFF.IsChecked == true)
            {
                objRequestEvent.DiagnosticLampState.ProtectLampState = LampStates.LampOff;
            }
            else if (RB_Protect_ON.IsChecked == true)
            {
                objRequestEvent.DiagnosticLampState.ProtectLampState = LampStates.LampOn;
            }
            else if (RB_Protect_NA.IsChecked == true)
            {
                objRequestEvent.DiagnosticLampState.ProtectLampState = LampStates.NotAvailable;
            }
            else
            {
                objRequestEvent.DiagnosticLampState.ProtectLampState = LampStates.NotUsed;
            }
        }
        /// <summary>
        /// Same mapping as the Red handler, applied to MalfIndicatorLampState.
        /// </summary>
        void RB_Malf_Changed(object sender, RoutedEventArgs e)
        {
            if (RB_Malf_OFF.IsChecked == true)
            {
                objRequestEvent.DiagnosticLampState.MalfIndicatorLampState = LampStates.LampOff;
            }
            else if (RB_Malf_ON.IsChecked == true)
            {
                objRequestEvent.DiagnosticLampState.MalfIndicatorLampState = LampStates.LampOn;
            }
            else if (RB_Malf_NA.IsChecked == true)
            {
                objRequestEvent.DiagnosticLampState.MalfIndicatorLampState = LampStates.NotAvailable;
            }
            else
            {
                objRequestEvent.DiagnosticLampState.MalfIndicatorLampState = LampStates.NotUsed;
            }
        }
        /// <summary>
        /// Stores the chosen variant in the request, then re-runs CheckShowCanBoxes. Switching to
        /// EventMemorySimulation collapses the lamp and address columns, and switching back to
        /// DirectCanMessage restores them.
        /// </summary>
        void CBTEstVariant_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            objRequestEvent.TestVariant = (TestVariants)((NameValue)CBTEstVariant.SelectedItem).Value;
            CheckShowCanBoxes();
        }
        /// <summary>
        /// Stores the chosen source address in the request; column visibility does not change.
        /// </summary>
        void CBCanSrcAdr_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            objRequestEvent.DM1SourceAdr = (DM1SourceAddresses)((NameValue)CBCanSrcAdr.SelectedItem).Value;
        }
        #endregion // EventHandling

        #region MethodsPrivate
        /// <summary>
        /// Shows or hides the lamp and address columns by width alone: DirectCanMessage restores
        /// 160 and 120 pixels, and every other variant sets both to 0. The controls stay in the
        /// grid with their values while hidden.
        /// </summary>
        private void CheckShowCanBoxes()
        {
            if (objRequestEvent.TestVariant == TestVariants.DirectCanMessage)
            {
                theGrid.ColumnDefinitions[5].Width = new GridLength(ColDeflampStatus);
                theGrid.ColumnDefinitions[6].Width = new GridLength(ColDefCanSrc);
            }
            else
            {
                theGrid.ColumnDefinitions[5].Width = new GridLength(0);
                theGrid.ColumnDefinitions[6].Width = new GridLength(0);
            }
        }
        #endregion // MethodsPrivate

        #region Properties

        /// <summary>
        /// Passes straight through to the state icon; no separate field holds the state.
        /// </summary>
        public StateIcons RequestState
        {
            set
            {
                objRequestState.StateFlag = value;
            }
            get
            {
                return objRequestState.StateFlag;
            }
        }

        /// <summary>
        /// Read-only view of the drag flag kept by the drag and mouse-leave handlers.
        /// </summary>
        public bool MouseOver
        {
            get
            {
                return bMouseOver;
            }
        }

        /// <summary>
        /// A plain stored integer that starts at -1; this class does nothing else with it.
        /// </summary>
        public int SequencyID
        {
            get
            {
                return iSequencyID;
            }
            set
            {
                iSequencyID = value;
            }
        }

        /// <summary>
        /// The setter swaps the object that later handler writes go into, but it does not refresh
        /// any control, so the row keeps showing values read from the original request.
        /// </summary>
        public RequestEventInformation RequestEvent
        {
            get
            {
                return objRequestEvent;
            }
            set
            {
                objRequestEvent = value;
            }
        }

        /// <summary>
        /// Uses reflection to find the enum field named by value.ToString() and returns the
        /// Description of its first DescriptionAttribute. A member without that attribute falls
        /// back to its name, so "ResetECU" with no attribute shows as "ResetECU".
        /// </summary>
        private string GetEnumDescriptionString(Enum value)
        {
            // Get the Description attribute value for the enum value

            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes.Length > 0)
                return attributes[0].Description;
            else
                return value.ToString();
        }

        #endregion // Properties

        #region Events Trigger
        /// <summary>
        /// Raises event_ComboBoxClose when it has subscribers. Any exception a subscriber throws is
        /// logged through a new Logger and not passed back to the control that raised the original
        /// event.
        /// </summary>
        protected virtual void OnEvenComboBoxClose(EventArgs Args)
        {
            try
            {
                if (event_ComboBoxClose != null)
                    event_ComboBoxClose(this, Args);
            }
            catch (Exception ex)
            {
                Logger log = new Logger();
                log.Log(ex);
            }
        }

        /// <summary>
        /// Same pattern as OnEvenComboBoxClose, for event_ComboBoxOpen.
        /// </summary>
        protected virtual void OnEvenComboBoxOpen(EventArgs Args)
        {
            try
            {
                if (event_ComboBoxOpen != null)
                    event_ComboBoxOpen(this, Args);
            }
            catch (Exception ex)
            {
                Logger log = new Logger();
                log.Log(ex);
            }
        }
        #endregion

        /// <summary>
        /// A display label and boxed enum value pair. The combo boxes bind to it through
        /// DisplayMemberPath "Name" and SelectedValuePath "Value", and the handlers cast Value back
        /// to the enum type.
        /// </summary>
        internal class NameValue
        {
            public NameValue()
            {
            }

            public NameValue(string name, object value)
            {
                Name = name;
                Value = value;
            }

            public string Name
            {
                get;
                set;
            }

            public object Value
            {
                get;
                set;
            }
        }
    }
}
