// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses).
namespace VDT.BasicApplicationLayer.Security
{
    /// <summary>
    /// Main features a licence can grant (none is granted by this stand-in).
    /// </summary>
    public enum ALADINMainFeatures
    {
        DownloadECU,
        ALADIN_FLASH_ECU,
        DATASET_UPLOAD_ACCESS_E200,
        UseSoftware,
        FEATURE_SERVICE,
        FEATURE_SETTINGS,
        FEATURE_UPLOAD,
        FEATURE_REPORTING
    }
}
