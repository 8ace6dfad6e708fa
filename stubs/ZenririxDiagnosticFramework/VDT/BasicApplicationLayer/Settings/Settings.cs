// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: settings loaded from and saved to XML in the user's application data).
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using VDT.BasicApplicationLayer.IO.Logging;

namespace VDT.BasicApplicationLayer.Settings
{
    /// <summary>
    /// The program's settings. Settings.Instance loads them once from
    /// %APPDATA%\CallaRel\Settings.xml (defaults where the file or a value is missing);
    /// SaveSettings writes them back. The AllSettings objects keep their identity for the whole
    /// run, so event subscriptions on them survive a Reset.
    /// </summary>
    public class Settings
    {
        private static readonly object objLock = new object();
        private static Settings objInstance;

        private readonly CallaRelSetting objAllSettings = new CallaRelSetting();

        /// <summary>
        /// Raised after Reset replaced all values with the defaults.
        /// </summary>
        internal static event EventHandler SettingsReset;

        private Settings()
        {
            Load();
        }

        /// <summary>
        /// The one settings object; loaded on first use.
        /// </summary>
        public static Settings Instance
        {
            get
            {
                lock (objLock)
                {
                    if (objInstance == null)
                    {
                        objInstance = new Settings();
                    }
                    return objInstance;
                }
            }
        }

        /// <summary>
        /// The settings file: %APPDATA%\CallaRel\Settings.xml.
        /// </summary>
        private static string SettingsFilename
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CallaRel", "Settings.xml");
            }
        }

        public CallaRelSetting AllSettings
        {
            get { return objAllSettings; }
        }

        /// <summary>
        /// Writes all settings to the settings file and tells the communication settings'
        /// listeners that they were saved.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                lock (objLock)
                {
                    string strFile = SettingsFilename;
                    Directory.CreateDirectory(Path.GetDirectoryName(strFile));
                    string strTemp = strFile + ".tmp";
                    XmlSerializer serializer = new XmlSerializer(typeof(CallaRelSetting));
                    using (XmlWriter writer = XmlWriter.Create(strTemp, new XmlWriterSettings { Indent = true }))
                    {
                        serializer.Serialize(writer, objAllSettings);
                    }
                    // The old file is replaced only by a completely written new one.
                    if (File.Exists(strFile))
                    {
                        File.Delete(strFile);
                    }
                    File.Move(strTemp, strFile);
                }
                ApplyLanguage();
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
            objAllSettings.Kommunikation.OnSaved();
        }

        /// <summary>
        /// Sets all settings back to their defaults (not saved until SaveSettings).
        /// </summary>
        public void Reset()
        {
            CopyValues(new CallaRelSetting(), objAllSettings);
            EnsureFolders();
            SettingsReset?.Invoke(this, EventArgs.Empty);
        }

        private void Load()
        {
            try
            {
                string strFile = SettingsFilename;
                if (File.Exists(strFile))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(CallaRelSetting));
                    using (XmlReader reader = XmlReader.Create(strFile, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    {
                        CallaRelSetting objLoaded = serializer.Deserialize(reader) as CallaRelSetting;
                        if (objLoaded != null)
                        {
                            CopyValues(objLoaded, objAllSettings);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An unreadable file leaves the defaults in place.
                new Logger().Log(ex);
            }
            EnsureFolders();
            ApplyLanguage();
        }

        /// <summary>
        /// Creates the configured folders, so that dialogs can open and files can be copied there.
        /// </summary>
        private void EnsureFolders()
        {
            foreach (PropertyInfo property in typeof(PathsAndFilesSetting).GetProperties())
            {
                try
                {
                    string strPath = property.GetValue(objAllSettings.PathsAndFilesSets, null) as string;
                    if (!string.IsNullOrEmpty(strPath))
                    {
                        Directory.CreateDirectory(strPath);
                    }
                }
                catch (Exception)
                {
                    // A folder that cannot be created (e.g. a missing network drive) stays as set.
                }
            }
        }

        /// <summary>
        /// Uses the chosen program language as the UI culture for resource look-ups.
        /// </summary>
        internal void ApplyLanguage()
        {
            try
            {
                string strCulture;
                switch (objAllSettings.ApplicationSets.ActualControlLanguage)
                {
                    case LanguageCodesControl.German:
                        strCulture = "de-DE";
                        break;
                    case LanguageCodesControl.Italian:
                        strCulture = "it-IT";
                        break;
                    case LanguageCodesControl.Spanish:
                        strCulture = "es-ES";
                        break;
                    case LanguageCodesControl.Polish:
                        strCulture = "pl-PL";
                        break;
                    case LanguageCodesControl.Chinese:
                        strCulture = "zh-CN";
                        break;
                    default:
                        strCulture = "en-US";
                        break;
                }
                CultureInfo culture = new CultureInfo(strCulture);
                CultureInfo.DefaultThreadCurrentUICulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }

        /// <summary>
        /// Copies the values of one settings tree into another, keeping the target's objects
        /// (and so their event subscriptions). Lists are refilled in place.
        /// </summary>
        private static void CopyValues(object objSource, object objTarget)
        {
            foreach (PropertyInfo property in objTarget.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || property.GetIndexParameters().Length > 0 || property.IsDefined(typeof(XmlIgnoreAttribute), false))
                {
                    continue;
                }
                object objValue = property.GetValue(objSource, null);
                object objCurrent = property.GetValue(objTarget, null);
                Type type = property.PropertyType;

                if (type.Namespace == typeof(Settings).Namespace && type.IsClass && objValue != null && objCurrent != null)
                {
                    CopyValues(objValue, objCurrent);
                }
                else if (typeof(IList).IsAssignableFrom(type) && objValue != null && objCurrent != null)
                {
                    IList target = (IList)objCurrent;
                    target.Clear();
                    foreach (object item in (IList)objValue)
                    {
                        target.Add(item);
                    }
                }
                else if (property.CanWrite && objValue != null)
                {
                    property.SetValue(objTarget, objValue, null);
                }
            }
        }
    }
}
