// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: the event memory of an E200 ECU, read from its content in the stand-in's own plain layout).
using System;
using System.Collections.Generic;
using System.Globalization;
using VDT.BasicApplicationLayer.IO;

namespace VDT.DiagnosticLayer.E200
{
    /// <summary>
    /// The event memory of an E200 ECU, read from the section [EventMem] of its content: EventAnz
    /// (decimal) events, Event1..EventN, each nine hex byte tokens, e.g. "01 87 05 02 03 FF FF FF FF".
    /// The maker's meaning of the bytes is unknown; the stand-in's own: bytes 1-2 the error location
    /// (high byte first), byte 3 the error type, byte 4 the priority, byte 5 how often the event
    /// occurred; bytes 6-9 are not interpreted. When the count or one of its events is missing or
    /// no such tokens, DataIsValid stays false and EventList empty.
    /// </summary>
    public class E200_EventMemory
    {
        private const string strSection = "EventMem";

        internal E200_EventMemory(CIniFileAccess objContent)
        {
            int iCount;
            if (!int.TryParse(objContent.GetValue(strSection, "EventAnz", ""), NumberStyles.None, CultureInfo.InvariantCulture, out iCount))
            {
                return;
            }
            List<E200_EcuEvent> lstEvents = new List<E200_EcuEvent>();
            for (int i = 1; i <= iCount; i++)
            {
                string[] arrTokens = objContent.GetValue(strSection, "Event" + i.ToString(CultureInfo.InvariantCulture), "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                byte[] arrBytes = new byte[9];
                if (arrTokens.Length != arrBytes.Length)
                {
                    return;
                }
                for (int j = 0; j < arrBytes.Length; j++)
                {
                    if (!byte.TryParse(arrTokens[j], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out arrBytes[j]))
                    {
                        return;
                    }
                }
                lstEvents.Add(new E200_EcuEvent { ErrorLocation = arrBytes[0] * 256 + arrBytes[1], ErrorTyp = arrBytes[2], Priority = arrBytes[3], Frequency = arrBytes[4] });
            }
            EventList = lstEvents;
            DataIsValid = true;
        }

        public bool DataIsValid { get; set; }

        public List<E200_EcuEvent> EventList { get; set; } = new List<E200_EcuEvent>();
    }
}
