/*
 * The UDS collector is set up the same way as in the KWP tests, but with a loader name as well.
 * The tests expect a loader name ending in "-L" to count as a UDS loader. Any other name blocks
 * the load list, even when the download is forced.
 */
using CallaRel.Pages;
using Xunit;

namespace CallaRel.Tests
{
    /// <summary>
    /// DIWA UDS download: which parts the load list flashes, and that only a UDS loader ("-L")
    /// can be flashed.
    /// </summary>
    public class DownloadDataCollectorUDSTests
    {
        private static DIWADownloadDataCollectorUDS CreateCollector(bool bLoaderInECU, bool bSoftwareInECU, string strLoaderName)
        {
            DIWADownloadDataCollectorUDS objCollector = new DIWADownloadDataCollectorUDS();
            objCollector.ActualInECUHardwareName = "DW3";
            objCollector.RequestedHardwareName = "DW3";
            objCollector.RequestedLoaderName = strLoaderName;
            objCollector.SelectedDataSetContentIsValid = true;
            objCollector.RequestedLoaderContentIsValid = true;
            objCollector.RequestedSoftwareContentIsValid = true;
            objCollector.RequestedLoaderIsInECU = bLoaderInECU;
            objCollector.RequestedSoftwareIsInECU = bSoftwareInECU;
            return objCollector;
        }

        /// <summary>
        /// Switching the forced download on and off is the public way to rebuild the load list.
        /// </summary>
        private static void Recheck(DIWADownloadDataCollectorUDS objCollector)
        {
            objCollector.ForcedFullDownload = true;
            objCollector.ForcedFullDownload = false;
        }

        /// <summary>
        /// These rows trace the same flashing rule as in the KWP tests. All of them use the UDS
        /// loader "F06.01.00-L", so nothing is blocked by the loader check.
        /// </summary>
        [Theory]
        [InlineData(false, false, true, true, true)]
        [InlineData(true, false, false, true, true)]
        [InlineData(true, true, false, false, true)]
        public void LoadList_PartsInECU_FlashesOnlyMissingParts(bool bLoaderInECU, bool bSoftwareInECU, bool bLoadLoader, bool bLoadSoftware, bool bLoadDataSet)
        {
            DIWADownloadDataCollectorUDS objCollector = CreateCollector(bLoaderInECU, bSoftwareInECU, "F06.01.00-L");

            Recheck(objCollector);

            Assert.True(objCollector.LoadListReady);
            Assert.Equal(new[] { bLoadLoader, bLoadSoftware, bLoadDataSet },
                new[] { objCollector.LoadLoader, objCollector.LoadSoftware, objCollector.LoadDataSet });
        }

        /// <summary>
        /// With nothing in the ECU and the download forced, "F06.01.00-L" gives a ready list.
        /// "F05.08.00-U" and "n.a." both warn and leave the list not ready.
        /// </summary>
        [Theory]
        [InlineData("F06.01.00-L", false, true)]
        [InlineData("F05.08.00-U", true, false)]
        [InlineData("n.a.", true, false)]
        public void LoadList_LoaderNotUDS_WarnsAndBlocksEvenForced(string strLoaderName, bool bWarning, bool bReady)
        {
            DIWADownloadDataCollectorUDS objCollector = CreateCollector(false, false, strLoaderName);

            // Setting the flag alone is expected to rebuild the list, so Recheck is not needed
            // here.
            objCollector.ForcedFullDownload = true;

            Assert.Equal(bWarning, objCollector.WarningLoaderCheck);
            Assert.Equal(bReady, objCollector.LoadListReady);
        }
    }
}
