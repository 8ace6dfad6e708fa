// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: string values in the registry via Microsoft.Win32.Registry).
using System;
using Microsoft.Win32;
using VDT.BasicApplicationLayer.Defines;
using VDT.BasicApplicationLayer.IO.Logging;

namespace VDT.BasicApplicationLayer.Settings.DPAccess
{
    /// <summary>
    /// Reads and writes the program's string values under Software\CallaRel\&lt;sub key&gt; of
    /// the chosen hive.
    /// </summary>
    public class RegistryAccessClass
    {
        /// <summary>
        /// Key of the program below the hive.
        /// </summary>
        private const string strProgramKey = @"Software\CallaRel";

        /// <summary>
        /// Reads a string value. Returns Constants.strError when the key or value is missing or
        /// cannot be read.
        /// </summary>
        public string GetRegistrySValue(string strValueName, string strSubKey, RegistryKeyBase keyBase)
        {
            try
            {
                using (RegistryKey key = GetHive(keyBase).OpenSubKey(KeyPath(strSubKey), false))
                {
                    if (key != null)
                    {
                        object objValue = key.GetValue(strValueName);
                        if (objValue != null)
                        {
                            return objValue.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
            return Constants.strError;
        }

        /// <summary>
        /// Writes a string value. With bCreate a missing key is created; without it the value is
        /// written only into an existing key. Returns whether the value was written.
        /// </summary>
        public bool SetRegistrySValue(string strValue, string strValueName, string strSubKey, bool bCreate, RegistryKeyBase keyBase)
        {
            try
            {
                RegistryKey hive = GetHive(keyBase);
                using (RegistryKey key = bCreate ? hive.CreateSubKey(KeyPath(strSubKey)) : hive.OpenSubKey(KeyPath(strSubKey), true))
                {
                    if (key != null)
                    {
                        key.SetValue(strValueName, strValue ?? "", RegistryValueKind.String);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
            return false;
        }

        private static RegistryKey GetHive(RegistryKeyBase keyBase)
        {
            return Registry.CurrentUser;
        }

        private static string KeyPath(string strSubKey)
        {
            return string.IsNullOrEmpty(strSubKey) ? strProgramKey : strProgramKey + "\\" + strSubKey;
        }
    }
}
