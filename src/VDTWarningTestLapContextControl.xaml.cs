namespace CallaRel.Pages
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// The control that lists the additional selections.
    /// </summary>
    public partial class VDTWarningTestLapContextControl : UserControl
    {
        /// <summary>
        /// The current event display object.
        /// </summary>
        private EventLocationTreeViewItem sourceItem = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="VDTWarningTestLapContextControl" /> class.
        /// </summary>
        public VDTWarningTestLapContextControl()
        {
            // The XAML marks every check box as checked, so the defaults below are all true to
            // match what the popup shows when it first opens.
            this.InitializeComponent();

            // Set the default values.
            this.ExportPrio1 = true;
            // The same kind of default applies to priorities 2 to 8: each property starts true and
            // must stay in step with the IsChecked value of its box in the XAML.
            this.ExportPrio2 = true;
            this.ExportPrio3 = true;
            this.ExportPrio4 = true;
            this.ExportPrio5 = true;
            this.ExportPrio6 = true;
            this.ExportPrio7 = true;
            this.ExportPrio8 = true;
            // This default belongs to the "No N/A events" box.
            this.ExportNoNAEvents = true;
            // This default belongs to the "No inactive events" box, not to a second N/A option.
            this.ExportNoNAInactiveEvents = true;
            // The four event memory and ECU reset defaults match the four check boxes at the
            // bottom of the popup, which are also checked at start.
            this.PutEventMemDeleteAfterEvent = true;
            this.PutEventMemDeleteAfterGroup = true;
            this.PutECUResetAfterEvent = true;
            this.PutECUResetAfterGroup = true;
        }

        /// <summary>
        /// Gets or sets the prio1 export value.
        /// </summary>
        /// <value>
        /// The prio1 export value.
        /// </value>
        public bool ExportPrio1 { get; set; }

        /// <summary>
        /// Gets or sets the prio2 export value.
        /// </summary>
        /// <value>
        /// The prio2 export value.
        /// </value>
        public bool ExportPrio2 { get; set; }

        /// <summary>
        /// Gets or sets the prio3 export value.
        /// </summary>
        /// <value>
        /// The prio3 export value.
        /// </value>
        public bool ExportPrio3 { get; set; }

        /// <summary>
        /// Gets or sets the prio4 export value.
        /// </summary>
        /// <value>
        /// The prio4 export value.
        /// </value>
        public bool ExportPrio4 { get; set; }

        /// <summary>
        /// Gets or sets the prio5 export value.
        /// </summary>
        /// <value>
        /// The prio5 export value.
        /// </value>
        public bool ExportPrio5 { get; set; }

        /// <summary>
        /// Gets or sets the prio6 export value.
        /// </summary>
        /// <value>
        /// The prio6 export value.
        /// </value>
        public bool ExportPrio6 { get; set; }

        /// <summary>
        /// Gets or sets the prio7 export value.
        /// </summary>
        /// <value>
        /// The prio7 export value.
        /// </value>
        public bool ExportPrio7 { get; set; }

        /// <summary>
        /// Gets or sets the prio8 export value.
        /// </summary>
        /// <value>
        /// The prio8 export value.
        /// </value>
        public bool ExportPrio8 { get; set; }

        /// <summary>
        /// Gets or sets the export non active items value.
        /// </summary>
        /// <value>
        /// The non active items export value.
        /// </value>
        public bool ExportNoNAEvents { get; set; }

        /// <summary>
        /// Gets or sets the export non active items that are also inactive.
        /// </summary>
        /// <value>
        /// The complete non active export value.
        /// </value>
        public bool ExportNoNAInactiveEvents { get; set; }

        /// <summary>
        /// Gets or sets the calling item from the context menu. Is used as filter reference.
        /// </summary>
        /// <value>The source.</value>
        public EventLocationTreeViewItem Source
        {
            // Returns the item last assigned, or null when the run covers the whole list.
            get
            {
                return this.sourceItem;
            }

            // Setting this also changes the caption at the top of the popup, so callers should
            // assign it before showing the popup.
            set
            {
                // The field is stored first because the next branch reads the value back through
                // the getter.
                this.sourceItem = value;

                // A non-null item narrows the run to that item, and its fault location description
                // becomes the caption.
                if (value != null)
                {
                    // The caption text comes straight from the item, so whatever it holds,
                    // including an empty string, is shown as is.
                    this.TXTSource.Text = this.Source.FaultLocationDesciption;
                    // Returning here keeps the fallback caption below from replacing the item's
                    // description.
                    return;
                }

                // Null means no filter item, and the caption says the run covers the complete
                // list.
                this.TXTSource.Text = "The complete list";
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the event memory is deleted after every single event.
        /// </summary>
        /// <value>
        /// <c>true</c> if [put event mem delete after event]; otherwise, <c>false</c>.
        /// </value>
        public bool PutEventMemDeleteAfterEvent { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [put event mem delete after group].
        /// </summary>
        /// <value>
        /// <c>true</c> if [put event mem delete after group]; otherwise, <c>false</c>.
        /// </value>
        public bool PutEventMemDeleteAfterGroup { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether put the ECU in reset after every single event.
        /// </summary>
        /// <value>
        /// <c>true</c> if [put ECU reset after event]; otherwise, <c>false</c>.
        /// </value>
        public bool PutECUResetAfterEvent { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [put ECU reset after group].
        /// </summary>
        /// <value>
        /// <c>true</c> if [put ECU reset after group]; otherwise, <c>false</c>.
        /// </value>
        public bool PutECUResetAfterGroup { get; set; }

        /// <summary>
        /// Handles the Checked event of the Prio1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Prio1_Checked(object sender, RoutedEventArgs e)
        {
            // The handlers only copy the box state into the property. Assigning ExportPrio1 from
            // code does not change the check box, so the two can drift apart if callers set the
            // property directly.
            this.ExportPrio1 = true;
        }

        /// <summary>
        /// Handles the Unchecked event of the Prio1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Prio1_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking leaves priority 1 out of the run. All eight priorities may be unchecked
            // at the same time, because nothing here requires at least one.
            this.ExportPrio1 = false;
        }

        /// <summary>
        /// Handles the Checked event of the Prio2 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Prio2_Checked(object sender, RoutedEventArgs e)
        {
            // Priorities 2 to 8 follow the same one-way pattern as priority 1: box to property,
            // never property to box.
            this.ExportPrio2 = true;
        }

        /// <summary>
        /// Handles the Unchecked event of the Prio2 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Prio2_Unchecked(object sender, RoutedEventArgs e)
        {
            this.ExportPrio2 = false;
        }

        /// <summary>
        /// Handles the Checked event of the Prio3 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Prio3_Checked(object sender, RoutedEventArgs e)
        {
            this.ExportPrio3 = true;
        }

        /// <summary>
        /// Handles the Unchecked event of the Prio3 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Prio3_Unchecked(object sender, RoutedEventArgs e)
        {
            this.ExportPrio3 = false;
        }

        /// <summary>
        /// Handles the Checked event of the Prio4 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Prio4_Checked(object sender, RoutedEventArgs e)
        {
            this.ExportPrio4 = true;
        }

        /// <summary>
        /// Handles the Unchecked event of the Prio4 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Prio4_Unchecked(object sender, RoutedEventArgs e)
        {
            this.ExportPrio4 = false;
        }

        /// <summary>
        /// Handles the Checked event of the Prio5 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Prio5_Checked(object sender, RoutedEventArgs e)
        {
            this.ExportPrio5 = true;
        }

        /// <summary>
        /// Handles the Unchecked event of the Prio5 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Prio5_Unchecked(object sender, RoutedEventArgs e)
        {
            this.ExportPrio5 = false;
        }

        /// <summary>
        /// Handles the Checked event of the Prio6 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Prio6_Checked(object sender, RoutedEventArgs e)
        {
            this.ExportPrio6 = true;
        }

        /// <summary>
        /// Handles the Unchecked event of the Prio6 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Prio6_Unchecked(object sender, RoutedEventArgs e)
        {
            this.ExportPrio6 = false;
        }

        /// <summary>
        /// Handles the Checked event of the Prio7 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Prio7_Checked(object sender, RoutedEventArgs e)
        {
            this.ExportPrio7 = true;
        }

        /// <summary>
        /// Handles the Unchecked event of the Prio7 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Prio7_Unchecked(object sender, RoutedEventArgs e)
        {
            this.ExportPrio7 = false;
        }

        /// <summary>
        /// Handles the Checked event of the Prio8 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Prio8_Checked(object sender, RoutedEventArgs e)
        {
            this.ExportPrio8 = true;
        }

        /// <summary>
        /// Handles the Unchecked event of the Prio8 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Prio8_Unchecked(object sender, RoutedEventArgs e)
        {
            this.ExportPrio8 = false;
        }

        /// <summary>
        /// Handles the Checked event of the NoNAEvents control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void NoNAEvents_Checked(object sender, RoutedEventArgs e)
        {
            // Checking "No N/A events" sets the property to true, so true means unavailable events
            // are skipped, not included.
            this.ExportNoNAEvents = true;
        }

        /// <summary>
        /// Handles the Unchecked event of the NoNAEvents control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void NoNAEvents_Unchecked(object sender, RoutedEventArgs e)
        {
            // False here means events marked N/A are allowed into the run.
            this.ExportNoNAEvents = false;
        }

        /// <summary>
        /// Handles the Checked event of the NoInactiveEvents control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void NoInactiveEvents_Checked(object sender, RoutedEventArgs e)
        {
            // This handler belongs to the "No inactive events" box. Despite the property name, it
            // is the only place that box's state is stored.
            this.ExportNoNAInactiveEvents = true;
        }

        /// <summary>
        /// Handles the Unchecked event of the NoInactiveEvents control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void NoInactiveEvents_Unchecked(object sender, RoutedEventArgs e)
        {
            // False lets inactive events into the run.
            this.ExportNoNAInactiveEvents = false;
        }

        /// <summary>
        /// Handles the Checked event of the PutEventDeleteAfterEvent control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void PutEventDeleteAfterEvent_Checked(object sender, RoutedEventArgs e)
        {
            // The four event memory and ECU reset options are independent of each other. Both
            // "after event" and "after group" can be on at the same time, and nothing here makes
            // them exclusive.
            this.PutEventMemDeleteAfterEvent = true;
        }

        /// <summary>
        /// Handles the Unchecked event of the PutEventDeleteAfterEvent control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void PutEventDeleteAfterEvent_Unchecked(object sender, RoutedEventArgs e)
        {
            this.PutEventMemDeleteAfterEvent = false;
        }

        /// <summary>
        /// Handles the Checked event of the PutEventDeleteAfterGroup control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void PutEventDeleteAfterGroup_Checked(object sender, RoutedEventArgs e)
        {
            // This only records the choice; when the event memory is actually deleted is decided
            // by whatever reads this property.
            this.PutEventMemDeleteAfterGroup = true;
        }

        /// <summary>
        /// Handles the Unchecked event of the PutEventDeleteAfterGroup control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void PutEventDeleteAfterGroup_Unchecked(object sender, RoutedEventArgs e)
        {
            this.PutEventMemDeleteAfterGroup = false;
        }

        /// <summary>
        /// Handles the Checked event of the PutResetAfterEvent control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void PutResetAfterEvent_Checked(object sender, RoutedEventArgs e)
        {
            // Like the other options, this value is read by the caller after the popup closes;
            // changing the box does not start anything by itself.
            this.PutECUResetAfterEvent = true;
        }

        /// <summary>
        /// Handles the Unchecked event of the PutResetAfterEvent control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void PutResetAfterEvent_Unchecked(object sender, RoutedEventArgs e)
        {
            this.PutECUResetAfterEvent = false;
        }

        /// <summary>
        /// Handles the Checked event of the PutResetAfterGroup control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void PutResetAfterGroup_Checked(object sender, RoutedEventArgs e)
        {
            // Unchecking the group reset does not turn off the per-event reset.
            this.PutECUResetAfterGroup = true;
        }

        /// <summary>
        /// Handles the Unchecked event of the PutResetAfterGroup control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void PutResetAfterGroup_Unchecked(object sender, RoutedEventArgs e)
        {
            this.PutECUResetAfterGroup = false;
        }
    }
}
