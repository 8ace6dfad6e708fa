// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): the diagnostic protocols.
namespace VDT.DiagnosticLayer.Defines
{
    /// <summary>
    /// Diagnostic protocol of an ECU connection. Members in the order CallaRel first uses them.
    /// </summary>
    public enum ComProtocolTyp
    {
        NONE,
        KWP2000,
        UDS,
        ISO14229,
        KWP1281,
        _3E200,
        KWP,
        E200,
        ISO_14230_4_KWP_FAST,
        ISO_9141_2_5_BAUD,
        ISO_14230_4_UDS,
        Uds50,
        Kwp20,
        ECU_CAN,
        ECU_CAN_2,
        ECU_IP,
        ctPROT_KWP,
        ctPROT_UDS,
        ctPROT_E200,
        Can,
        KWP2000HbCAN,
        ETHERNET,
        KWP2000_E200_CAN,
        CAN2010,
        E200_CAN,
        ISO15765,
        Protocol_KWP2000,
        Device_XPuma,
        Device_V24,
        Kwp,
        Uds,

        // The settings page names the three protocols of the connection bar (KWP, UDS, ISO)
        // differently; each of its names is an alias of the bar's.
        UDSonCAN = UDS,
        KWP2000onCAN = KWP2000,
        ISO9141 = ISO14229
    }
}
