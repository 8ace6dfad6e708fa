// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: keeps the windows to close at program end).
using System;
using System.Collections.Generic;
using System.Windows;

namespace VDT.BasicApplicationLayer.Threading
{
    /// <summary>
    /// Remembers windows of the whole program (all instances share one list), so that
    /// CloseAllWindows can close the ones still open when the program closes.
    /// </summary>
    public class WindowObserver
    {
        private static readonly List<WeakReference> lstWindows = new List<WeakReference>();

        public void AddWindow(Window window)
        {
            if (window == null)
            {
                return;
            }
            lock (lstWindows)
            {
                lstWindows.RemoveAll(w => !w.IsAlive);
                lstWindows.Add(new WeakReference(window));
            }
        }

        /// <summary>
        /// Closes every remembered window that is still open, on its own thread.
        /// </summary>
        public void CloseAllWindows()
        {
            List<Window> windows = new List<Window>();
            lock (lstWindows)
            {
                foreach (WeakReference reference in lstWindows)
                {
                    Window window = reference.Target as Window;
                    if (window != null)
                    {
                        windows.Add(window);
                    }
                }
                lstWindows.Clear();
            }
            foreach (Window window in windows)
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
