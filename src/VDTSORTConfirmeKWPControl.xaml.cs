using System.Windows.Controls;

namespace CallaRel.Pages
{
    /// <summary>
    /// Asks the user to confirm the start of the SORT functions for a KWP ECU.
    /// The page hosting it handles the buttons SortConfirmed and SortCancel.
    /// </summary>
    public partial class VDTSORTConfirmeKWPControl : UserControl
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public VDTSORTConfirmeKWPControl()
        {
            InitializeComponent();
        }
    }
}
