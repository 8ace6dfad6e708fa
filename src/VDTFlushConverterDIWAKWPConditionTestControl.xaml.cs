/*
 * Holds the condition prompt for draining the converter: a header, four preconditions and a
 * confirm request. The hosting page hooks its ConditionsConfirmed button to move on to the flush
 * control.
 */
using System.Windows;
using System.Windows.Controls;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTFlushConverterDIWAKWPConditionTestControl.xaml
    /// </summary>
    public partial class VDTFlushConverterDIWAKWPConditionTestControl : UserControl
    {
        /// <summary>
        /// German texts for the header, the four conditions and the OK confirmation prompt.
        /// </summary>
        string strTXTConditionHeader = "Zur Durchführung der Wandlerentleerung müssen folgende Bedingungen erfüllt sein:";
        string strTXTCondition1 = "Getriebeöltemperatur > 60°C";
        string strTXTCondition2 = "Neutralstellung des Getriebes (N-Taste getastet!)";
        string strTXTCondition3 = "Motor läuft";
        string strTXTCondition4 = "Fahrzeugstillstand";
        string strTXTConditionsConfirm = "Bestätigen Sie mit der OK-Taste sobald die Bedingungen vorliegen.";


        
        public VDTFlushConverterDIWAKWPConditionTestControl()
        {
            InitializeComponent();
        }
    }
}
