// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ZenririxDiagnosticThemes.FloatingWindows
{
    /// <summary>
    /// Closes the floating report windows, for example when the program shuts down.
    /// </summary>
    public class VDTFloatingWindowManager
    {
        /// <summary>
        /// Closes every open <see cref="VDTFloatingWindow"/> of the application.
        /// </summary>
        public void DestroyAllWindows()
        {
            if (Application.Current == null)
            {
                return;
            }

            List<VDTFloatingWindow> windows = Application.Current.Windows.OfType<VDTFloatingWindow>().ToList();
            foreach (VDTFloatingWindow window in windows)
            {
                window.Close();
            }
        }
    }
}
