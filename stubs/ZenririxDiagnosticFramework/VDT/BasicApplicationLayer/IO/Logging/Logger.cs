// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: appends entries to an XML log file).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml;

namespace VDT.BasicApplicationLayer.IO.Logging
{
    /// <summary>
    /// Writes the program's log. Each program run gets one session file
    /// (%APPDATA%\CallaRel\Log\Session_yyyyMMdd_HHmmss_pid.xml) holding
    /// &lt;LogSession&gt;&lt;Session&gt;&lt;Log Type=".."&gt;&lt;Id/&gt;&lt;Time/&gt;&lt;Message/&gt;
    /// &lt;exMessage/&gt;&lt;exSource/&gt;&lt;exStackTrace/&gt;&lt;/Log&gt;...,
    /// and the index file MasterLoggingFilename lists the session files as
    /// &lt;LogFiles&gt;&lt;LogFile&gt;&lt;Link&gt;path&lt;/Link&gt;&lt;/LogFile&gt;...
    /// This is the layout the log viewer page (VDTLogger) reads.
    /// All instances share the one session file; writing never throws.
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Number of session files kept in the index; older ones are removed from it and deleted.
        /// </summary>
        private const int MaxSessionFiles = 30;

        private static readonly object objLock = new object();
        private static string strSessionFilename;
        private static long lNextId = 1;

        public Logger()
        {
        }

        /// <summary>
        /// Folder of the log files: %APPDATA%\CallaRel\Log.
        /// </summary>
        private static string LoggingFolder
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CallaRel", "Log");
            }
        }

        /// <summary>
        /// Index file that lists the session log files.
        /// </summary>
        public string MasterLoggingFilename
        {
            get { return Path.Combine(LoggingFolder, "LogFiles.xml"); }
        }

        /// <summary>
        /// Logs an exception as an Error entry with its message, source and stack trace.
        /// </summary>
        public void Log(Exception ex)
        {
            if (ex == null)
            {
                return;
            }
            Write(LoggingMessageTyp.Error, ex.GetType().FullName + ": " + ex.Message, ex.Message, ex.Source, ex.StackTrace);
        }

        /// <summary>
        /// Logs a text as an Info entry.
        /// </summary>
        public void Log(string message)
        {
            Write(LoggingMessageTyp.Info, message, null, null, null);
        }

        private void Write(LoggingMessageTyp typ, string message, string exMessage, string exSource, string exStackTrace)
        {
            try
            {
                Debug.WriteLine("[" + typ + "] " + message);
                lock (objLock)
                {
                    string strFile = GetSessionFile();
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(strFile);

                    XmlElement session = (XmlElement)doc.DocumentElement.SelectSingleNode("Session");
                    XmlElement entry = doc.CreateElement("Log");
                    entry.SetAttribute("Type", TypeName(typ));
                    AddChild(doc, entry, "Id", (lNextId++).ToString(CultureInfo.InvariantCulture));
                    AddChild(doc, entry, "Time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                    AddChild(doc, entry, "Message", message ?? "");
                    if (exMessage != null)
                    {
                        AddChild(doc, entry, "exMessage", exMessage);
                        AddChild(doc, entry, "exSource", exSource ?? "");
                        AddChild(doc, entry, "exStackTrace", exStackTrace ?? "");
                    }
                    session.AppendChild(entry);
                    doc.Save(strFile);
                }
            }
            catch (Exception exc)
            {
                // The log must never break the caller.
                Debug.WriteLine("Logger failed: " + exc.Message);
            }
        }

        private static string TypeName(LoggingMessageTyp typ)
        {
            switch (typ)
            {
                case LoggingMessageTyp.Warning:
                    return "Warning";
                case LoggingMessageTyp.Debugging:
                    return "Trace";
                case LoggingMessageTyp.Error:
                    return "Error";
                default:
                    return "Info";
            }
        }

        private static void AddChild(XmlDocument doc, XmlElement parent, string name, string text)
        {
            XmlElement child = doc.CreateElement(name);
            // Control characters other than tab and line breaks are not allowed in XML 1.0.
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] < 0x20 && chars[i] != '\t' && chars[i] != '\r' && chars[i] != '\n')
                {
                    chars[i] = ' ';
                }
            }
            if (chars.Length > 0)
            {
                child.InnerText = new string(chars);
            }
            parent.AppendChild(child);
        }

        /// <summary>
        /// Creates this run's session file on first use and enters it in the index.
        /// </summary>
        private string GetSessionFile()
        {
            if (strSessionFilename != null && File.Exists(strSessionFilename))
            {
                return strSessionFilename;
            }

            Directory.CreateDirectory(LoggingFolder);
            DateTime now = DateTime.Now;
            string strFile = Path.Combine(LoggingFolder, "Session_" + now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + "_" + Process.GetCurrentProcess().Id + ".xml");

            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement root = doc.CreateElement("LogSession");
            doc.AppendChild(root);
            XmlElement session = doc.CreateElement("Session");
            session.SetAttribute("Start", now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            session.SetAttribute("User", Environment.UserName);
            root.AppendChild(session);
            doc.Save(strFile);

            strSessionFilename = strFile;
            AddToIndex(strFile);
            return strFile;
        }

        private void AddToIndex(string strFile)
        {
            string strIndex = MasterLoggingFilename;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            bool bLoaded = false;
            if (File.Exists(strIndex))
            {
                try
                {
                    doc.Load(strIndex);
                    bLoaded = doc.DocumentElement != null;
                }
                catch (XmlException)
                {
                    bLoaded = false;
                }
            }
            if (!bLoaded)
            {
                doc = new XmlDocument();
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
                doc.AppendChild(doc.CreateElement("LogFiles"));
            }

            XmlElement entry = doc.CreateElement("LogFile");
            XmlElement link = doc.CreateElement("Link");
            link.InnerText = strFile;
            entry.AppendChild(link);
            doc.DocumentElement.AppendChild(entry);

            // Only the newest sessions are kept.
            List<XmlNode> entries = new List<XmlNode>();
            foreach (XmlNode node in doc.DocumentElement.SelectNodes("LogFile"))
            {
                entries.Add(node);
            }
            for (int i = 0; i < entries.Count - MaxSessionFiles; i++)
            {
                XmlNode oldLink = entries[i].SelectSingleNode("Link");
                if (oldLink != null)
                {
                    try
                    {
                        string strOld = oldLink.InnerText;
                        if (Path.GetDirectoryName(Path.GetFullPath(strOld)) == Path.GetFullPath(LoggingFolder) && File.Exists(strOld))
                        {
                            File.Delete(strOld);
                        }
                    }
                    catch (Exception)
                    {
                        // A file still in use stays on disk.
                    }
                }
                doc.DocumentElement.RemoveChild(entries[i]);
            }
            doc.Save(strIndex);
        }
    }
}
