// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): learned values of a DIWA ECU by mode M0 to M7.
using VDT.BasicApplicationLayer.Defines;

namespace VDT.DiagnosticLayer.AdaptionData
{
    /// <summary>
    /// Learned (adaption) values of a DIWA ECU for the modes M0 to M7: brake PA and PR values and
    /// counters, and the PA and PR values of each shift. A value that is not available is null
    /// (counters: Constants.i32NotAvailable).
    /// </summary>
    public class DIWAAdaptionAnalysis
    {
        public double? Brake_PA_M0 { get; set; }

        public double? Brake_PA_M1 { get; set; }

        public double? Brake_PA_M2 { get; set; }

        public double? Brake_PA_M3 { get; set; }

        public double? Brake_PA_M4 { get; set; }

        public double? Brake_PA_M5 { get; set; }

        public double? Brake_PA_M6 { get; set; }

        public double? Brake_PA_M7 { get; set; }

        public double? Brake_PR_M0 { get; set; }

        public double? Brake_PR_M1 { get; set; }

        public double? Brake_PR_M2 { get; set; }

        public double? Brake_PR_M3 { get; set; }

        public double? Brake_PR_M4 { get; set; }

        public double? Brake_PR_M5 { get; set; }

        public double? Brake_PR_M6 { get; set; }

        public double? Brake_PR_M7 { get; set; }

        public int BrakeCounter_M0 { get; set; } = Constants.i32NotAvailable;

        public int BrakeCounter_M1 { get; set; } = Constants.i32NotAvailable;

        public int BrakeCounter_M2 { get; set; } = Constants.i32NotAvailable;

        public int BrakeCounter_M3 { get; set; } = Constants.i32NotAvailable;

        public int BrakeCounter_M4 { get; set; } = Constants.i32NotAvailable;

        public int BrakeCounter_M5 { get; set; } = Constants.i32NotAvailable;

        public int BrakeCounter_M6 { get; set; } = Constants.i32NotAvailable;

        public int BrakeCounter_M7 { get; set; } = Constants.i32NotAvailable;

        public double? Shift_PA_1_2_M0 { get; set; }

        public double? Shift_PA_1_2_M1 { get; set; }

        public double? Shift_PA_1_2_M2 { get; set; }

        public double? Shift_PA_1_2_M3 { get; set; }

        public double? Shift_PA_1_2_M4 { get; set; }

        public double? Shift_PA_1_2_M5 { get; set; }

        public double? Shift_PA_1_2_M6 { get; set; }

        public double? Shift_PA_1_2_M7 { get; set; }

        public double? Shift_PR_1_2_M0 { get; set; }

        public double? Shift_PR_1_2_M1 { get; set; }

        public double? Shift_PR_1_2_M2 { get; set; }

        public double? Shift_PR_1_2_M3 { get; set; }

        public double? Shift_PR_1_2_M4 { get; set; }

        public double? Shift_PR_1_2_M5 { get; set; }

        public double? Shift_PR_1_2_M6 { get; set; }

        public double? Shift_PR_1_2_M7 { get; set; }

        public double? Shift_PA_2_1_M0 { get; set; }

        public double? Shift_PA_2_1_M1 { get; set; }

        public double? Shift_PA_2_1_M2 { get; set; }

        public double? Shift_PA_2_1_M3 { get; set; }

        public double? Shift_PA_2_1_M4 { get; set; }

        public double? Shift_PA_2_1_M5 { get; set; }

        public double? Shift_PA_2_1_M6 { get; set; }

        public double? Shift_PA_2_1_M7 { get; set; }

        public double? Shift_PR_2_1_M0 { get; set; }

        public double? Shift_PR_2_1_M1 { get; set; }

        public double? Shift_PR_2_1_M2 { get; set; }

        public double? Shift_PR_2_1_M3 { get; set; }

        public double? Shift_PR_2_1_M4 { get; set; }

        public double? Shift_PR_2_1_M5 { get; set; }

        public double? Shift_PR_2_1_M6 { get; set; }

        public double? Shift_PR_2_1_M7 { get; set; }

        public double? Shift_PA_2_3_M0 { get; set; }

        public double? Shift_PA_2_3_M1 { get; set; }

        public double? Shift_PA_2_3_M2 { get; set; }

        public double? Shift_PA_2_3_M3 { get; set; }

        public double? Shift_PA_2_3_M4 { get; set; }

        public double? Shift_PA_2_3_M5 { get; set; }

        public double? Shift_PA_2_3_M6 { get; set; }

        public double? Shift_PA_2_3_M7 { get; set; }

        public double? Shift_PR_2_3_M0 { get; set; }

        public double? Shift_PR_2_3_M1 { get; set; }

        public double? Shift_PR_2_3_M2 { get; set; }

        public double? Shift_PR_2_3_M3 { get; set; }

        public double? Shift_PR_2_3_M4 { get; set; }

        public double? Shift_PR_2_3_M5 { get; set; }

        public double? Shift_PR_2_3_M6 { get; set; }

        public double? Shift_PR_2_3_M7 { get; set; }

        public double? Shift_PA_3_2_M0 { get; set; }

        public double? Shift_PA_3_2_M1 { get; set; }

        public double? Shift_PA_3_2_M2 { get; set; }

        public double? Shift_PA_3_2_M3 { get; set; }

        public double? Shift_PA_3_2_M4 { get; set; }

        public double? Shift_PA_3_2_M5 { get; set; }

        public double? Shift_PA_3_2_M6 { get; set; }

        public double? Shift_PA_3_2_M7 { get; set; }

        public double? Shift_PR_3_2_M0 { get; set; }

        public double? Shift_PR_3_2_M1 { get; set; }

        public double? Shift_PR_3_2_M2 { get; set; }

        public double? Shift_PR_3_2_M3 { get; set; }

        public double? Shift_PR_3_2_M4 { get; set; }

        public double? Shift_PR_3_2_M5 { get; set; }

        public double? Shift_PR_3_2_M6 { get; set; }

        public double? Shift_PR_3_2_M7 { get; set; }

        public double? Shift_PA_3_4_M0 { get; set; }

        public double? Shift_PA_3_4_M1 { get; set; }

        public double? Shift_PA_3_4_M2 { get; set; }

        public double? Shift_PA_3_4_M3 { get; set; }

        public double? Shift_PA_3_4_M4 { get; set; }

        public double? Shift_PA_3_4_M5 { get; set; }

        public double? Shift_PA_3_4_M6 { get; set; }

        public double? Shift_PA_3_4_M7 { get; set; }

        public double? Shift_PR_3_4_M0 { get; set; }

        public double? Shift_PR_3_4_M1 { get; set; }

        public double? Shift_PR_3_4_M2 { get; set; }

        public double? Shift_PR_3_4_M3 { get; set; }

        public double? Shift_PR_3_4_M4 { get; set; }

        public double? Shift_PR_3_4_M5 { get; set; }

        public double? Shift_PR_3_4_M6 { get; set; }

        public double? Shift_PR_3_4_M7 { get; set; }

        public double? Shift_PA_4_3_M0 { get; set; }

        public double? Shift_PA_4_3_M1 { get; set; }

        public double? Shift_PA_4_3_M2 { get; set; }

        public double? Shift_PA_4_3_M3 { get; set; }

        public double? Shift_PA_4_3_M4 { get; set; }

        public double? Shift_PA_4_3_M5 { get; set; }

        public double? Shift_PA_4_3_M6 { get; set; }

        public double? Shift_PA_4_3_M7 { get; set; }

        public double? Shift_PR_4_3_M0 { get; set; }

        public double? Shift_PR_4_3_M1 { get; set; }

        public double? Shift_PR_4_3_M2 { get; set; }

        public double? Shift_PR_4_3_M3 { get; set; }

        public double? Shift_PR_4_3_M4 { get; set; }

        public double? Shift_PR_4_3_M5 { get; set; }

        public double? Shift_PR_4_3_M6 { get; set; }

        public double? Shift_PR_4_3_M7 { get; set; }
    }
}
