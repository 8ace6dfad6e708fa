// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System;
using System.Reflection;
using System.Windows.Forms;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Windows Forms web browser (hosted in a WindowsFormsHost) that can zoom its page.
    /// </summary>
    public class ZoomWebBrowser : WebBrowser
    {
        private const int OLECMDID_OPTICAL_ZOOM = 63;
        private const int OLECMDEXECOPT_DONTPROMPTUSER = 2;

        /// <summary>
        /// Zooms the shown page to the given percent (100 is the normal size). Does nothing while
        /// no page is loaded.
        /// </summary>
        public void Zoom(int percent)
        {
            object browser = ActiveXInstance;
            if (browser == null || Document == null)
            {
                return;
            }

            try
            {
                browser.GetType().InvokeMember("ExecWB", BindingFlags.InvokeMethod, null, browser,
                    new object[] { OLECMDID_OPTICAL_ZOOM, OLECMDEXECOPT_DONTPROMPTUSER, percent, IntPtr.Zero });
            }
            catch (Exception)
            {
                // The page may not accept the command yet (still loading); the next call tries again.
            }
        }
    }
}
