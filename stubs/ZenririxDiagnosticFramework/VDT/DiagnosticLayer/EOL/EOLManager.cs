// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: reads the stand-in's own EOL description files and decodes the EOL values of an ECU file).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.DiagnosticLayer.Defines;
using VDT.DiagnosticLayer.ECUFile.SubClasses;

namespace VDT.DiagnosticLayer.EOL
{
    /// <summary>
    /// Builds the EOL configuration stored in an ECU file from the ECU's replies saved there and
    /// the EOL description of the project. The maker's description format is unknown; the
    /// stand-in reads its own XML file EOL\&lt;project type&gt;.eol beside the program:
    /// <code>
    /// &lt;EOLDescription Version="1.0"&gt;
    ///   &lt;Group Key="4D" Request="21 4D" Name="Getriebe" NameEN="Transmission"&gt;
    ///     &lt;Parameter Name="Retarder" Byte="0" Size="1" Bit="0" Bits="1" Secure="false" /&gt;
    ///   &lt;/Group&gt;
    /// &lt;/EOLDescription&gt;
    /// </code>
    /// A parameter's value lies in the positive reply to the group's request: Byte counts from
    /// the first byte after the echoed request, Size (1..4, default 1) bytes big-endian, of which
    /// Bits bits from bit Bit on (default: all).
    /// </summary>
    public class EOLManager
    {
        /// <summary>
        /// The EOL configuration in the saved replies. Empty when the project has no valid EOL
        /// description; a parameter whose reply is missing, negative or too short is
        /// NotAvailable.
        /// </summary>
        public EOLConfiguration GetEOLData(List<LID_SID_DataValue> sidValues, ProjectTyp enProject)
        {
            EOLConfiguration objConfiguration = new EOLConfiguration();
            try
            {
                string strFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EOL", enProject.ToString() + ".eol");
                if (!File.Exists(strFile))
                {
                    return objConfiguration;
                }
                XElement root = XDocument.Load(strFile).Root;
                if (root == null || root.Name.LocalName != "EOLDescription")
                {
                    return objConfiguration;
                }
                foreach (XElement group in root.Elements("Group"))
                {
                    string strKey = (string)group.Attribute("Key");
                    string strRequest = (string)group.Attribute("Request");
                    if (string.IsNullOrEmpty(strKey) || objConfiguration.EOLData.ContainsKey(strKey))
                    {
                        return new EOLConfiguration();
                    }
                    EOLgroupData objGroup = new EOLgroupData();
                    objGroup.Name = (string)group.Attribute("Name") ?? strKey;
                    objGroup.NameEN = (string)group.Attribute("NameEN") ?? objGroup.Name;
                    byte[] data = ReplyData(sidValues, strRequest);
                    foreach (XElement parameter in group.Elements("Parameter"))
                    {
                        EOLParameter objParameter = ReadParameter(parameter, data);
                        if (objParameter == null)
                        {
                            return new EOLConfiguration();
                        }
                        objGroup.EOLParameters.Add(objParameter);
                    }
                    objConfiguration.EOLData.Add(strKey, objGroup);
                }
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
                return new EOLConfiguration();
            }
            return objConfiguration;
        }

        /// <summary>
        /// The parameter with its value from data (null data: NotAvailable); null when the
        /// description is not valid.
        /// </summary>
        private static EOLParameter ReadParameter(XElement parameter, byte[] data)
        {
            string strName = (string)parameter.Attribute("Name");
            int iByte = Number(parameter, "Byte", -1);
            int iSize = Number(parameter, "Size", 1);
            int iBit = Number(parameter, "Bit", 0);
            int iBits = Number(parameter, "Bits", iSize * 8);
            if (string.IsNullOrEmpty(strName) || iByte < 0 || iSize < 1 || iSize > 4 || iBit < 0 || iBits < 1 || iBit + iBits > iSize * 8)
            {
                return null;
            }
            EOLParameter objParameter = new EOLParameter();
            objParameter.Name = strName;
            objParameter.ParameterIsSecureFunction = string.Equals((string)parameter.Attribute("Secure"), "true", StringComparison.OrdinalIgnoreCase);
            objParameter.ValueState = EOLparameterState.NotAvailable;
            if (data != null && iByte + iSize <= data.Length)
            {
                long lRaw = 0;
                for (int i = 0; i < iSize; i++)
                {
                    lRaw = (lRaw << 8) | data[iByte + i];
                }
                objParameter.Value = (int)((lRaw >> iBit) & ((1L << iBits) - 1));
                objParameter.ValueState = EOLparameterState.OK;
            }
            return objParameter;
        }

        private static int Number(XElement element, string strAttribute, int iDefault)
        {
            string strValue = (string)element.Attribute(strAttribute);
            if (strValue == null)
            {
                return iDefault;
            }
            int iValue;
            return int.TryParse(strValue.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue) ? iValue : -1;
        }

        /// <summary>
        /// The data after the echoed request in the positive reply saved for strRequest (first
        /// byte = request's first byte + 40h), or null when there is none.
        /// </summary>
        private static byte[] ReplyData(List<LID_SID_DataValue> sidValues, string strRequest)
        {
            byte[] request = HexBytes(strRequest);
            if (sidValues == null || request == null || request.Length == 0)
            {
                return null;
            }
            LID_SID_DataValue value = sidValues.FirstOrDefault(v => v != null && HexBytes(v.Request) != null && HexBytes(v.Request).SequenceEqual(request));
            byte[] reply = value != null ? HexBytes(value.Response) : null;
            if (reply == null || reply.Length < request.Length || reply[0] != (byte)(request[0] + 0x40))
            {
                return null;
            }
            for (int i = 1; i < request.Length; i++)
            {
                if (reply[i] != request[i])
                {
                    return null;
                }
            }
            return reply.Skip(request.Length).ToArray();
        }

        private static byte[] HexBytes(string strHex)
        {
            if (string.IsNullOrWhiteSpace(strHex))
            {
                return null;
            }
            string[] parts = strHex.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            byte[] bytes = new byte[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].Length > 2 || !byte.TryParse(parts[i], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes[i]))
                {
                    return null;
                }
            }
            return bytes;
        }
    }
}
