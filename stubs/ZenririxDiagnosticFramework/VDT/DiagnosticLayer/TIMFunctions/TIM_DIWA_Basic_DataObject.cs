// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: the values of a transmission identification memory; local copies are kept as XML).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using VDT.BasicApplicationLayer.IO;
using VDT.DiagnosticLayer.ECUFile;

namespace VDT.DiagnosticLayer.TIMFunctions
{
    /// <summary>
    /// The values of a DIWA transmission identification memory (TIM). GetTIMhexString gives the
    /// values' bytes in the order of the properties below and SetTIMhexString takes them back.
    /// Local copies are XML files in the user's application data ("CallaRel\TIM"), one key per value
    /// with its bytes in hex; an .ecu file holds the same keys and values in the section [TIM] of
    /// an ECU's content.
    /// </summary>
    public class TIM_DIWA_Basic_DataObject
    {
        private const string strLocalFilename = "TIMData.xml";
        private const string strECUFileSection = "TIM";

        public TIM_DIWA_Basic_DataObject()
        {
            SerialNumber = new TIMDataValue(8);
            Type = new TIMDataValue(1);
            Generation = new TIMDataValue(1);
            Version = new TIMDataValue(1);
            InputTorque = new TIMDataValue(2);
            InputAngleDrive = new TIMDataValue(1);
            OutputAngleDrive = new TIMDataValue(1);
            FlangeSide = new TIMDataValue(1);
            Differential = new TIMDataValue(1);
            PumpType = new TIMDataValue(1);
            TurbineType = new TIMDataValue(1);
            GuideWheel = new TIMDataValue(1);
            ReverseGear = new TIMDataValue(1);
            Absorber = new TIMDataValue(1);
            WorkingPressure = new TIMDataValue(2);
            ProductionDate = new TIMDataValue(8);
            RevisionDate = new TIMDataValue(8);
        }

        public TIMDataValue SerialNumber { get; private set; }

        public TIMDataValue Type { get; private set; }

        public TIMDataValue Generation { get; private set; }

        public TIMDataValue Version { get; private set; }

        public TIMDataValue InputTorque { get; private set; }

        public TIMDataValue InputAngleDrive { get; private set; }

        public TIMDataValue OutputAngleDrive { get; private set; }

        public TIMDataValue FlangeSide { get; private set; }

        /// <summary>Same value as FlangeSide.</summary>
        public TIMDataValue Flange
        {
            get { return FlangeSide; }
        }

        public TIMDataValue Differential { get; private set; }

        public TIMDataValue PumpType { get; private set; }

        /// <summary>Same value as PumpType.</summary>
        public TIMDataValue Pump
        {
            get { return PumpType; }
        }

        public TIMDataValue TurbineType { get; private set; }

        /// <summary>Same value as TurbineType.</summary>
        public TIMDataValue Turbine
        {
            get { return TurbineType; }
        }

        public TIMDataValue GuideWheel { get; private set; }

        public TIMDataValue ReverseGear { get; private set; }

        public TIMDataValue Absorber { get; private set; }

        /// <summary>Working pressure in tenths of a bar, e.g. "125".</summary>
        public TIMDataValue WorkingPressure { get; private set; }

        public TIMDataValue ProductionDate { get; private set; }

        public TIMDataValue RevisionDate { get; private set; }

        /// <summary>
        /// The bytes of all values as hex pairs separated by spaces.
        /// </summary>
        public string GetTIMhexString()
        {
            List<string> lstHex = new List<string>();
            foreach (KeyValuePair<string, TIMDataValue> value in Values())
            {
                lstHex.Add(value.Value.HexValue);
            }
            return string.Join(" ", lstHex);
        }

        /// <summary>
        /// Takes data read from an ECU or TIM in the layout of GetTIMhexString (spaces between the
        /// bytes may be left out). Data of another length or no hex leaves the values as they are: false.
        /// </summary>
        public bool SetTIMhexString(string strHex)
        {
            string strBytes = (strHex ?? "").Replace(" ", "");
            int iByteCount = 0;
            foreach (KeyValuePair<string, TIMDataValue> value in Values())
            {
                iByteCount += value.Value.ByteCount;
            }
            if (strBytes.Length != iByteCount * 2 || !Regex.IsMatch(strBytes, "^[0-9A-Fa-f]*$"))
            {
                return false;
            }
            int iIndex = 0;
            foreach (KeyValuePair<string, TIMDataValue> value in Values())
            {
                value.Value.HexValue = strBytes.Substring(iIndex, value.Value.ByteCount * 2);
                iIndex += value.Value.ByteCount * 2;
            }
            return true;
        }

        /// <summary>
        /// Empties all values.
        /// </summary>
        public void ResetTIMData()
        {
            foreach (KeyValuePair<string, TIMDataValue> value in Values())
            {
                value.Value.Reset();
            }
        }

        /// <summary>
        /// Keeps a copy of the values before they are written ("TIMAutoSave_&lt;date time&gt;.xml").
        /// </summary>
        public void AutoSaveTIMData()
        {
            Save(Path.Combine(LocalFolder, "TIMAutoSave_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".xml"));
        }

        /// <summary>
        /// Keeps the values as the local copy.
        /// </summary>
        public bool SaveTIMDataLocal()
        {
            return Save(Path.Combine(LocalFolder, strLocalFilename));
        }

        /// <summary>
        /// Takes the values of the local copy; false when there is none.
        /// </summary>
        public bool LoadTIMDataLocal()
        {
            List<IniItem> lstItems = DiagnosticDataFiles.Load<List<IniItem>>(Path.Combine(LocalFolder, strLocalFilename));
            if (lstItems == null)
            {
                return false;
            }
            Take(lstItems);
            return true;
        }

        /// <summary>
        /// Takes the TIM values of an .ecu file the user chooses: those of the first ECU whose
        /// content has the section [TIM]. False when the file holds none; when the user chooses no
        /// file the values stay as they are (true).
        /// </summary>
        public bool LoadTIMDataFromECUFile()
        {
            OpenFileDialog dlgOpen = new OpenFileDialog();
            dlgOpen.DefaultExt = ".ecu";
            dlgOpen.Filter = "ECU files|*.ecu";
            if (dlgOpen.ShowDialog() != true)
            {
                return true;
            }
            ECUFileData objFileData = new ECUfileManager(dlgOpen.FileName).GetECUData();
            if (objFileData.DataIsValid)
            {
                foreach (ECUFileData.ECUFileDataUpload objUpload in objFileData.ECUFileDataUploads)
                {
                    foreach (ECUFileData.ECUFileDataUpload.ECU objECU in objUpload.ECUList)
                    {
                        List<IniItem> lstItems = new CIniFileAccess(objECU.Content, false).GetAllValues(strECUFileSection);
                        if (lstItems.Count > 0)
                        {
                            Take(lstItems);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private static string LocalFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CallaRel", "TIM"); }
        }

        /// <summary>
        /// Takes the values named by the items' keys (hex bytes as in HexValue).
        /// </summary>
        private void Take(List<IniItem> lstItems)
        {
            Dictionary<string, TIMDataValue> dicValues = new Dictionary<string, TIMDataValue>();
            foreach (KeyValuePair<string, TIMDataValue> value in Values())
            {
                dicValues[value.Key] = value.Value;
            }
            foreach (IniItem item in lstItems)
            {
                TIMDataValue objValue;
                if (item != null && item.Key != null && dicValues.TryGetValue(item.Key, out objValue))
                {
                    objValue.HexValue = item.Value;
                }
            }
        }

        private bool Save(string strFilename)
        {
            List<IniItem> lstItems = new List<IniItem>();
            foreach (KeyValuePair<string, TIMDataValue> value in Values())
            {
                lstItems.Add(new IniItem(value.Key, value.Value.HexValue));
            }
            return DiagnosticDataFiles.Save(lstItems, strFilename);
        }

        /// <summary>
        /// The values by name, in the order of their bytes.
        /// </summary>
        private IEnumerable<KeyValuePair<string, TIMDataValue>> Values()
        {
            yield return new KeyValuePair<string, TIMDataValue>("SerialNumber", SerialNumber);
            yield return new KeyValuePair<string, TIMDataValue>("Type", Type);
            yield return new KeyValuePair<string, TIMDataValue>("Generation", Generation);
            yield return new KeyValuePair<string, TIMDataValue>("Version", Version);
            yield return new KeyValuePair<string, TIMDataValue>("InputTorque", InputTorque);
            yield return new KeyValuePair<string, TIMDataValue>("InputAngleDrive", InputAngleDrive);
            yield return new KeyValuePair<string, TIMDataValue>("OutputAngleDrive", OutputAngleDrive);
            yield return new KeyValuePair<string, TIMDataValue>("FlangeSide", FlangeSide);
            yield return new KeyValuePair<string, TIMDataValue>("Differential", Differential);
            yield return new KeyValuePair<string, TIMDataValue>("PumpType", PumpType);
            yield return new KeyValuePair<string, TIMDataValue>("TurbineType", TurbineType);
            yield return new KeyValuePair<string, TIMDataValue>("GuideWheel", GuideWheel);
            yield return new KeyValuePair<string, TIMDataValue>("ReverseGear", ReverseGear);
            yield return new KeyValuePair<string, TIMDataValue>("Absorber", Absorber);
            yield return new KeyValuePair<string, TIMDataValue>("WorkingPressure", WorkingPressure);
            yield return new KeyValuePair<string, TIMDataValue>("ProductionDate", ProductionDate);
            yield return new KeyValuePair<string, TIMDataValue>("RevisionDate", RevisionDate);
        }
    }
}
