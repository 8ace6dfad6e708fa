/*
 * Lists the session log files named in the master logging file and shows the selected one in
 * LoggingFrame. On load, the master XML file is read into a dictionary that maps each file name
 * without extension to its full path, and the keys are bound to AvailableLogFiles. Choosing an
 * entry looks up the path, points the single VDTBrowser at it and shows that browser in the frame.
 * LoadSessionLogFile, together with XLogMessage and Convert2LoggingTyp, parses one session file
 * into typed entries.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.IO;
using VDT.ApplicationFramework;
using CallaRel.Pages;
using VDT.BasicApplicationLayer.IO.Logging;


namespace CallaRel.PlugIns
{
    /// <summary>
    /// Interaction logic for VDTLogger.xaml
    /// </summary>

    public partial class VDTLogger : VDTPage
    {

        /// <summary>
        /// Holds one parsed log entry. The exception fields default to empty strings, so entries
        /// without exception details still have non-null values. Time stays null until it is set.
        /// </summary>
        internal class XLogMessage
        {
            private string strExMessage = "";
            private string strExSource = "";
            private string strExStackTrace = "";
            private string strTime;
            private long ID = 0;
            private string strMessage = "";
            private LoggingMessageTyp objTyp = LoggingMessageTyp.Info;

            public XLogMessage()
            { }

            public string Time
            {
                get { return strTime; }
                set { strTime = value; }
            }

            public long MessageID
            {
                get { return ID; }
                set { ID = value; }
            }

            public LoggingMessageTyp MessageTyp
            {
                get { return objTyp; }
                set { objTyp = value; }
            }

            public string Message
            {
                get { return strMessage; }
                set { strMessage = value; }
            }

            public string ExStackTrace
            {
                get { return strExStackTrace; }
                set { strExStackTrace = value; }
            }

            public string ExSource
            {
                get { return strExSource; }
                set { strExSource = value; }
            }

            public string ExMessage
            {
                get { return strExMessage; }
                set { strExMessage = value; }
            }
        }

        /// <summary>
        /// Created once in the constructor and reused for every selection.
        /// </summary>
        VDTBrowser theBrowser;

        #region -- Initialization --
        /// <summary>
        /// Null when the master file is missing or fails to parse. The list then gets no items.
        /// </summary>
        Dictionary<string, string> AvailableLogFilesList; // for storing all avail filename and full filename

        #endregion  -- Initialization --


        public VDTLogger()
        {
            InitializeComponent();
            theBrowser = new VDTBrowser();
        }

        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            VDTPage.objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + this.Title;
            LoadLoggingInformations();
        }

        private void LoadLoggingInformations()
        {
            AvailableLogFilesList = LoadMasterLogFilesInformations();
            AvailableLogFiles.ItemsSource = AvailableLogFilesList != null ? AvailableLogFilesList.Keys : null;
        }

        //****LoadMasterLogFile
        private Dictionary<string, string> LoadMasterLogFilesInformations()
        {
            string strMasterLogFile = objLogger.MasterLoggingFilename;
            Dictionary<string, string> objEventLogs = new Dictionary<string, string>();
            string strFileName;

            // A missing master file returns null rather than an empty dictionary.
            if (File.Exists(strMasterLogFile))
            {
                try
                {
                    XmlDocument objEventLogDoc = new XmlDocument();
                    objEventLogDoc.XmlResolver = null;
                    objEventLogDoc.Load(strMasterLogFile);

                    foreach (XmlNode LogFileElement in objEventLogDoc.DocumentElement.SelectNodes("LogFile"))
                    {
                        strFileName = LogFileElement.SelectSingleNode("Link").InnerText;
                        // Any failure in the loop discards the whole list: the error is logged and
                        // null is returned. This happens if a LogFile element has no Link, or if
                        // two links share a key. For example, "a.xml" and "a.log" both map to "a",
                        // so Add throws.
                        objEventLogs.Add(Path.GetFileNameWithoutExtension(strFileName), strFileName);
                    }
                    return objEventLogs;
                }
                catch (Exception exc)
                {
                    objLogger.Log(exc);
                    return null;
                }
            }
            return null;
        }

        private List<XLogMessage> LoadSessionLogFile(string Filename)
        {
            // A missing file gives an empty list. A file with no Session element, or one that
            // fails to load, throws an exception that reaches the caller.
            List<XLogMessage> objEvents = new List<XLogMessage>();

            string strLoggingFile = Filename;

            if (File.Exists(strLoggingFile))
            {
                XmlTextReader xmlReader = new XmlTextReader(strLoggingFile);
                XmlDocument objEventLogDoc = new XmlDocument();
                xmlReader.EntityHandling = EntityHandling.ExpandEntities;
                xmlReader.XmlResolver = null;
                objEventLogDoc.Load(xmlReader);

                foreach (XmlNode objMessage in objEventLogDoc.DocumentElement.SelectSingleNode("Session").SelectNodes("Log"))
                {
                    try
                    {
                        // An entry that lacks Type, Id, Message or Time, or that has an Id that is
                        // not numeric, is logged and skipped.
                        string LogType = objMessage.Attributes["Type"].Value;
                        LoggingMessageTyp objType = Convert2LoggingTyp(LogType);
                        long LogID = Convert.ToInt64(objMessage.SelectSingleNode("Id").InnerText);
                        string LogMessage = objMessage.SelectSingleNode("Message").InnerText;
                        string LogTime = objMessage.SelectSingleNode("Time").InnerText;
                        string exStackTrace = "";
                        string exSource = "";
                        string exMessage = "";

                        // The exception details are optional and are read in order. If exSource is
                        // missing, exMessage is kept and the stack trace stays empty.
                        try
                        {
                            exMessage = objMessage.SelectSingleNode("exMessage").InnerText;
                            exSource = objMessage.SelectSingleNode("exSource").InnerText;
                            exStackTrace = objMessage.SelectSingleNode("exStackTrace").InnerText;
                        }
                        catch (Exception excDetails)
                        {
                            objLogger.Log(excDetails);
                        }
                        XLogMessage objLoggingText = new XLogMessage();
                        objLoggingText.ExMessage = exMessage;
                        objLoggingText.ExSource = exSource;
                        objLoggingText.ExStackTrace = exStackTrace;
                        objLoggingText.MessageTyp = objType;
                        objLoggingText.MessageID = LogID;
                        objLoggingText.Message = LogMessage;
                        objLoggingText.Time = LogTime;

                        objEvents.Add(objLoggingText);
                    }
                    catch (Exception exc)
                    {
                        objLogger.Log(exc);
                    }
                }
            }
            return objEvents;
        }

        private LoggingMessageTyp Convert2LoggingTyp(string value)
        {
            // Compares without regard to case, so "WARNING" maps to Warning. "trace" maps to
            // Debugging, and any other value, including "info", maps to Info.
            switch (value.ToLower())
            {
                case "warning":
                    {
                        return LoggingMessageTyp.Warning;
                    }
                case "trace":
                    {
                        return LoggingMessageTyp.Debugging;
                    }
                case "error":
                    {
                        return LoggingMessageTyp.Error;
                    }
            }
            return LoggingMessageTyp.Info;
        }

        private void AvailableLogFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string strHelpFilename = "";
            // The selected value becomes null when the selection is cleared. That raises this
            // event too, so the handler returns here.
            if (AvailableLogFiles.SelectedValue == null)
                return;
            // The keys shown in the list come from this dictionary. If a key were not found,
            // strHelpFilename would become null.
            AvailableLogFilesList.TryGetValue(AvailableLogFiles.SelectedValue.ToString(), out strHelpFilename);

            // The browser is pointed at the file first, and only then is it shown in the frame.
            theBrowser.Navigate(strHelpFilename);
            LoggingFrame.Navigate(theBrowser);
        }

        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            VDTPage.objGlobalDPLink.NavigateHome();
        }
    }
}
