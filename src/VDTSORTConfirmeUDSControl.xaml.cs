using System.Windows.Controls;

namespace CallaRel.Pages
{
    /// <summary>
    /// Asks the user to confirm the start of the SORT functions for a UDS ECU.
    /// The page hosting it handles the buttons SortConfirmed and SortCancel.
    /// </summary>
    public partial class VDTSORTConfirmeUDSControl : UserControl
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public VDTSORTConfirmeUDSControl()
        {
            InitializeComponent();
        }
    }
}
