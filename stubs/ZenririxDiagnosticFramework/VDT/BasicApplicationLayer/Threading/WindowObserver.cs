// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: keeps the windows to close at program end).
using System;
using System.Windows;

namespace VDT.BasicApplicationLayer.Threading
{
    /// <summary>
    /// Remembers windows of the whole program (all instances share one list), so that
    /// CloseAllWindows can close the ones still open when the program closes.
    /// </summary>
    public class WindowObserver
    {
        private static readonly WeakList<Window> lstWindows = new WeakList<Window>();

        public void AddWindow(Window window)
        {
            lstWindows.Add(window);
        }

        /// <summary>
        /// Closes every remembered window that is still open, on its own thread.
        /// </summary>
        public void CloseAllWindows()
        {
            foreach (Window window in lstWindows.Alive(true))
            {
                try
                {
                    if (window.Dispatcher.CheckAccess())
                    {
                        window.Close();
                    }
                    else
                    {
                        window.Dispatcher.BeginInvoke(new Action(window.Close));
                    }
                }
                catch (InvalidOperationException)
                {
                    // The window is closing already.
                }
            }
        }
    }
}
