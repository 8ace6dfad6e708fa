// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): progress of a long job (upload, download, EOL), sent as BackgroundWorker UserState.
namespace VDT.ApplicationFramework.CommunicationLayer
{
    /// <summary>
    /// Progress of a long communication job, passed as the UserState of ReportProgress.
    /// </summary>
    public class ProgressArgs
    {
        /// <summary>Step of the job, for downloads a BlockIDs value.</summary>
        public int BlockID { get; set; }

        public int CurrentStep { get; set; }

        public int NrOfSteps { get; set; }

        public int ProgressPercentage { get; set; }

        /// <summary>The ECU the step works on.</summary>
        public ECUinformation ECUinformation { get; set; }
    }
}
