// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Tab control of the report viewer. Files dropped on it are passed on through
    /// <see cref="event_TabDropEvent"/>. The stand-in does not tear tabs off into windows, so
    /// <see cref="GetWindowList"/> is always empty and the fleet/delta drop events are not raised.
    /// </summary>
    public class VDTFloatingTabControl : TabControl
    {
        public VDTFloatingTabControl()
        {
            AllowDrop = true;
        }

        /// <summary>
        /// Occurs when the selected tab has changed.
        /// </summary>
        public event TabSelectionSelectionChanged event_TabSelectionSelectionChanged;

        /// <summary>
        /// Occurs when something was dropped on the control.
        /// </summary>
        public event TabDropEvent event_TabDropEvent;

        /// <summary>
        /// Occurs when an ECU file was dropped on a delta report.
        /// </summary>
        public event ECUFileToDifferenz event_ECUFileToDifferenz;

        /// <summary>
        /// Occurs when an ECU file was dropped on a fleet report.
        /// </summary>
        public event ECUFileToFleet event_ECUFileToFleet;

        /// <summary>
        /// Gets the windows of the tabs that were torn off.
        /// </summary>
        public List<VDTFloatingWindow> GetWindowList()
        {
            return new List<VDTFloatingWindow>();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (e.OriginalSource == this && event_TabSelectionSelectionChanged != null)
            {
                event_TabSelectionSelectionChanged(this, EventArgs.Empty);
            }
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            if (event_TabDropEvent != null)
            {
                event_TabDropEvent(this, e);
            }
        }
    }
}
