// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework: the base page of the program's pages.
using System.Windows.Controls;
using VDT.BasicApplicationLayer.ApplicationInformation;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.BasicApplicationLayer.Security;

namespace VDT.ApplicationFramework
{
    /// <summary>
    /// Base page of the program's pages. It hands them the shared link to the main window
    /// (objGlobalDPLink), the application information, the licence rights and a logger.
    /// </summary>
    public class VDTPage : Page
    {
        /// <summary>Link to the main window: title, Home navigation, help page, zoom and communication state.</summary>
        public static Global objGlobalDPLink = new Global();

        /// <summary>Program name, version and paths.</summary>
        protected CApplicationInformation objAppInfo = new CApplicationInformation();

        /// <summary>Licence rights of the user.</summary>
        public static SecurityManager objSecurityManager = new SecurityManager();

        /// <summary>Writes to the program's log file.</summary>
        protected Logger objLogger = new Logger();

        /// <summary>File name of the page's help page, e.g. "WindowDownload.html"; the pages hand it to objGlobalDPLink.HelpPage.</summary>
        public string HelpPage { get; set; }
    }
}
