using System.Windows.Controls;

namespace CallaRel.Pages
{
    /// <summary>
    /// SORT driving automat for UDS ECUs, beside VDTSORTDriverKWPControl.
    /// VDTSORTDriver offers SORT only for KWP ECUs and shows the not-available text for UDS,
    /// so this control holds no functions yet.
    /// </summary>
    public partial class VDTSORTDriverUDSControl : UserControl
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public VDTSORTDriverUDSControl()
        {
            InitializeComponent();
        }
    }
}
