// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework: the link between the pages and the main window (title, Home, help, zoom, communication state).
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer;
using VDT.BasicApplicationLayer.ApplicationInformation;
using VDT.BasicApplicationLayer.Settings;
using VDT.DiagnosticLayer.Defines;

namespace VDT.ApplicationFramework
{
    /// <summary>
    /// Link between the pages, the main window and the communication bar. Every instance shares one
    /// state: a value set or an event raised through one instance is seen through all others, so
    /// MainWindow, VDTPage and the user controls may each hold their own Global object.
    /// </summary>
    public class Global
    {
        #region Shared state

        private static readonly object objLock = new object();

        private static string strWindowTitle = string.Empty;
        private static string strHelpPage = string.Empty;
        private static string strHelpLink = string.Empty;
        private static double dActualZoom = 1.0d;
        private static object objActualPage;
        private static bool bNavigateHomeAllowed = true;

        private static CommunicationState eCommunicationState;
        private static ComProtocolTyp eCommunicationProtocol;
        private static int iNrOfConnectedECUs;
        private static int iNrOfAvailableECUs;
        private static List<ECUinformation> lstEcuList = new List<ECUinformation>();
        private static ECUinformation objEcuInformation = new ECUinformation();

        private static RoutedEventHandler evWindowTitleChanged;
        private static RoutedEventHandler evHomeClick;
        private static RoutedEventHandler evHomeClickRedirected;
        private static RoutedEventHandler evPageChanged;
        private static RoutedEventHandler evZoomChanged;
        private static RoutedEventHandler evCommunicationChanged;

        #endregion

        #region Events

        /// <summary>Raised when WindowTitle is set.</summary>
        public event RoutedEventHandler WindowTitleChanged
        {
            add { lock (objLock) { evWindowTitleChanged += value; } }
            remove { lock (objLock) { evWindowTitleChanged -= value; } }
        }

        /// <summary>Raised by NavigateHome while NavigateHomeAllowed is true; the main window shows the home page.</summary>
        public event RoutedEventHandler HomeClick
        {
            add { lock (objLock) { evHomeClick += value; } }
            remove { lock (objLock) { evHomeClick -= value; } }
        }

        /// <summary>Raised by NavigateHome instead of HomeClick while NavigateHomeAllowed is false.</summary>
        public event RoutedEventHandler HomeClickRedirected
        {
            add { lock (objLock) { evHomeClickRedirected += value; } }
            remove { lock (objLock) { evHomeClickRedirected -= value; } }
        }

        /// <summary>Raised when ActualPage is set.</summary>
        public event RoutedEventHandler PageChanged
        {
            add { lock (objLock) { evPageChanged += value; } }
            remove { lock (objLock) { evPageChanged -= value; } }
        }

        /// <summary>Raised when ActualZoom is set.</summary>
        public event RoutedEventHandler ZoomChanged
        {
            add { lock (objLock) { evZoomChanged += value; } }
            remove { lock (objLock) { evZoomChanged -= value; } }
        }

        /// <summary>
        /// Raised when the communication bar hands in new communication values. The bar sets
        /// CommunicationEcuInformation last, so the event is raised from that setter, when all values are new.
        /// </summary>
        public event RoutedEventHandler CommunicationChanged
        {
            add { lock (objLock) { evCommunicationChanged += value; } }
            remove { lock (objLock) { evCommunicationChanged -= value; } }
        }

        #endregion

        #region Window, navigation and help

        /// <summary>Title of the main window.</summary>
        public string WindowTitle
        {
            get { return strWindowTitle; }
            set
            {
                strWindowTitle = value;
                Raise(evWindowTitleChanged);
            }
        }

        /// <summary>Page shown in the main frame.</summary>
        public object ActualPage
        {
            get { return objActualPage; }
            set
            {
                objActualPage = value;
                Raise(evPageChanged);
            }
        }

        /// <summary>Zoom factor of the main window (1.0 = 100 %).</summary>
        public double ActualZoom
        {
            get { return dActualZoom; }
            set
            {
                dActualZoom = value;
                Raise(evZoomChanged);
            }
        }

        /// <summary>False while a page locks the Home navigation (NavigateHome then raises HomeClickRedirected).</summary>
        public bool NavigateHomeAllowed
        {
            get { return bNavigateHomeAllowed; }
            set { bNavigateHomeAllowed = value; }
        }

        /// <summary>
        /// Goes to the home page: raises HomeClick, or HomeClickRedirected while NavigateHomeAllowed is false.
        /// </summary>
        public void NavigateHome()
        {
            if (bNavigateHomeAllowed)
            {
                Raise(evHomeClick);
            }
            else
            {
                Raise(evHomeClickRedirected);
            }
        }

        /// <summary>File name of the help page of the page shown (e.g. "WindowDownload.html"); sets HelpLink.</summary>
        public string HelpPage
        {
            get { return strHelpPage; }
            set
            {
                strHelpPage = value;
                GetNewHelpLink();
            }
        }

        /// <summary>Full path of the help page in the help language chosen in the settings.</summary>
        public string HelpLink
        {
            get { return strHelpLink; }
        }

        /// <summary>
        /// Builds HelpLink again from HelpPage, for example after the help language changed.
        /// </summary>
        public void GetNewHelpLink()
        {
            strHelpLink = BuildHelpLink(strHelpPage);
        }

        #endregion

        #region Communication

        public CommunicationState CommunicationState
        {
            get { return eCommunicationState; }
            set { eCommunicationState = value; }
        }

        public ComProtocolTyp CommunicationProtocol
        {
            get { return eCommunicationProtocol; }
            set { eCommunicationProtocol = value; }
        }

        public int CommunicationNrOfConnectedECUs
        {
            get { return iNrOfConnectedECUs; }
            set { iNrOfConnectedECUs = value; }
        }

        public int CommunicationNrOfAvailableECUs
        {
            get { return iNrOfAvailableECUs; }
            set { iNrOfAvailableECUs = value; }
        }

        public List<ECUinformation> CommunicationEcuList
        {
            get { return lstEcuList; }
            set { lstEcuList = value; }
        }

        /// <summary>The ECU shown in the communication bar; setting it raises CommunicationChanged.</summary>
        public ECUinformation CommunicationEcuInformation
        {
            get { return objEcuInformation; }
            set
            {
                objEcuInformation = value;
                Raise(evCommunicationChanged);
            }
        }

        #endregion

        #region Helpers

        private void Raise(RoutedEventHandler handler)
        {
            if (handler != null)
            {
                handler(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// The help pages lie in "Zenririx ALADIN 6\Resources\Desc\ProgHelp\DE" or "...\EN" (help
        /// language of the settings) below the program's resource folder, where VDTHelp also looks
        /// for Welcome.html.
        /// </summary>
        private static string BuildHelpLink(string strPage)
        {
            if (string.IsNullOrEmpty(strPage))
            {
                return string.Empty;
            }
            return Path.Combine(HelpFolder(), strPage);
        }

        private static string HelpFolder()
        {
            string strLanguage = "EN";
            if (Settings.Instance.AllSettings.ApplicationSets.ActualHelpDescLanguage == LanguageCodesHelpDesc.German)
            {
                strLanguage = "DE";
            }
            string strRoot = new CApplicationInformation().ProgramFilesPathFixResources;
            return Path.Combine(strRoot, "Zenririx ALADIN 6\\Resources\\Desc\\ProgHelp\\" + strLanguage);
        }

        #endregion
    }
}
