// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Tab control of the report viewer. .ecu files dropped on a report tab's header are passed on
    /// through <see cref="event_ECUFileToDifferenz"/> or <see cref="event_ECUFileToFleet"/>, any other
    /// drop through <see cref="event_TabDropEvent"/>. The stand-in does not tear tabs off into
    /// windows, so <see cref="GetWindowList"/> is always empty.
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
        /// Occurs for each .ecu file dropped on a single ECU report tab: the file is to be compared
        /// with the file of that tab, which is selected first (delta report).
        /// </summary>
        public event ECUFileToDifferenz event_ECUFileToDifferenz;

        /// <summary>
        /// Occurs for each .ecu file dropped on a delta or fleet report tab, which already covers two
        /// or more files: the file is to join the files of that tab, which is selected first (fleet report).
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
            // A tab's ContentTyp is the owner's report type; a drop beside the headers finds no tab.
            VDTFloatingTabItem tab = ContainerFromElement(e.OriginalSource as DependencyObject) as VDTFloatingTabItem;
            string strTyp = tab == null ? null : Convert.ToString(tab.ContentTyp);
            bool bDelta = strTyp == "SingleECUReport";
            bool bFleet = strTyp == "DeltaReport" || strTyp == "FleetReport";

            List<string> strECUFiles = new List<string>();
            if ((bDelta || bFleet) && e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                foreach (string strFile in (string[])e.Data.GetData(DataFormats.FileDrop))
                {
                    if (File.Exists(strFile) && string.Equals(Path.GetExtension(strFile), ".ecu", StringComparison.OrdinalIgnoreCase))
                    {
                        strECUFiles.Add(strFile);
                    }
                }
            }

            if (strECUFiles.Count == 0)
            {
                if (event_TabDropEvent != null)
                {
                    event_TabDropEvent(this, e);
                }
                return;
            }

            // The owner takes the files of the selected tab when the selection changes, so it is
            // told also when the tab was selected already.
            tab.IsSelected = true;
            if (event_TabSelectionSelectionChanged != null)
            {
                event_TabSelectionSelectionChanged(this, EventArgs.Empty);
            }
            foreach (string strFile in strECUFiles)
            {
                if (bDelta && event_ECUFileToDifferenz != null)
                {
                    event_ECUFileToDifferenz(this, strFile);
                }
                if (bFleet && event_ECUFileToFleet != null)
                {
                    event_ECUFileToFleet(this, strFile);
                }
            }
        }
    }
}
