/*
 * Code-behind for a WPF user control whose constructor only loads its markup-defined layout.
 */
namespace CallaRel.Pages {
    
    /// <summary>
    /// VDTActuatorTestDIWAKWPConditionTestControl
    /// </summary>
    public partial class VDTActuatorTestDIWAKWPConditionTestControl : System.Windows.Controls.UserControl {
        
        public VDTActuatorTestDIWAKWPConditionTestControl() {
            // Skipping InitializeComponent leaves the control without its markup-defined content.
            InitializeComponent();
        }
    }
}
