// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): steps of a download/upload, sent as ProgressArgs.BlockID.
namespace VDT.ApplicationFramework.CommunicationLayer
{
    /// <summary>
    /// Steps that a download reports through ProgressArgs.BlockID. NotSet is 0 because callers start
    /// their last-seen step at 0 and compare it with NotSet.
    /// </summary>
    public enum BlockIDs
    {
        NotSet,
        CheckFile,
        StartCommunication,
        DownloadStart,
        StopDownload,
        DownloadRestart,
        Downloading,
        StopDownloading,
        EcuUpgrade,
        WaitingDownload,
        WaitingSecurityAccess,
        SecurityAccessCheck,
        Download,
        Initialize,
        Restart,
        Wait,
        SecurityAccess,
        Finalize,
        Loader_Upgrade,
        Software,
        Finish,
        U_WaitingAfterDownload,
        U_WaitingAfterSecurityAcces,
        U_SecurityAccess,
        Upgrade,
        NoCommand,
        InitializePackage,
        WaitingAfterReset,
        WaitingAfterSecurityAccess,
        FinalizePackage,
        UpgradeDownload,
        TryingPreCheckSecurityAccess,
        TryingDownload,
        Connect2Bootloader,
        StatusPreCheckSecurityAccess,
        DataDownload0,
        DataDownload1,
        DataDownload2,
        DataDownload3,
        WaitTimeAfterDataDownload,
        WaitTimeAfterSecurityAccess,
        TryingSecurityAccess,
        EOLBackup,
        EOLrestore,
        Initial,
        SecurityAccessing,
        RequestFinish
    }
}
