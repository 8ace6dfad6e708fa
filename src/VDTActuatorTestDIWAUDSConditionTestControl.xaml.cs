/*
 * WPF user control with no behaviour of its own beyond building its visual content from the
 * markup.
 */
using System.Windows;
using System.Windows.Controls;


namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTActuatorTestDIWAUDSConditionTestControl.xaml
    /// </summary>
    public partial class VDTActuatorTestDIWAUDSConditionTestControl : UserControl
    {
        public VDTActuatorTestDIWAUDSConditionTestControl()
        {
            // Named elements from the markup stay null until this call returns.
            InitializeComponent();
        }
    }
}
