/*
 * Tests how the hybrid download collector builds its load list from the parts already in the ECU
 * and from the hardware names. CreateCollector marks every content as valid, so only the inputs
 * under test vary. Recheck makes the collector recompute the list from the properties set before
 * it. For that reason, each test sets its inputs first and calls Recheck last.
 */
using CallaRel.Pages;
using Xunit;

namespace CallaRel.Tests
{
    /// <summary>
    /// DIWA hybrid download: loader, SC software, software and data set in the load list, and the
    /// hardware check that accepts an "M3xx" ECU.
    /// </summary>
    public class DownloadHybridDataCollectorTests
    {
        /// <summary>
        /// The requested name and the ECU's name are compared by the hardware check; the four
        /// content-valid flags are all set true so they never block the list.
        /// </summary>
        private static DIWAHybridDownloadDataCollector CreateCollector(string strRequestedHardware, string strECUHardware)
        {
            DIWAHybridDownloadDataCollector objCollector = new DIWAHybridDownloadDataCollector();
            objCollector.ActualInECUHardwareName = strECUHardware;
            objCollector.RequestedHardwareName = strRequestedHardware;
            objCollector.SelectedDataSetContentIsValid = true;
            objCollector.RequestedLoaderContentIsValid = true;
            objCollector.RequestedSCSoftwareContentIsValid = true;
            objCollector.RequestedSoftwareContentIsValid = true;
            return objCollector;
        }

        /// <summary>
        /// Switching the forced download on and off is the public way to rebuild the load list.
        /// </summary>
        private static void Recheck(DIWAHybridDownloadDataCollector objCollector)
        {
            // The sequence ends on false, so the rebuilt list reflects a normal, non-forced
            // download.
            objCollector.ForcedFullDownload = true;
            objCollector.ForcedFullDownload = false;
        }

        /// <summary>
        /// Each row marks one more part as already in the ECU, in the order loader, SC software,
        /// software; each part found there drops out of the list, while the data set is loaded in
        /// every row.
        /// </summary>
        [Theory]
        [InlineData(false, false, false, true, true, true, true)]
        [InlineData(true, false, false, false, true, true, true)]
        [InlineData(true, true, false, false, false, true, true)]
        [InlineData(true, true, true, false, false, false, true)]
        public void LoadList_PartsInECU_FlashesOnlyMissingParts(bool bLoaderInECU, bool bSCInECU, bool bSoftwareInECU, bool bLoadLoader, bool bLoadSC, bool bLoadSoftware, bool bLoadDataSet)
        {
            DIWAHybridDownloadDataCollector objCollector = CreateCollector("M300", "M300");
            objCollector.RequestedLoaderIsInECU = bLoaderInECU;
            objCollector.RequestedSCSoftwareIsInECU = bSCInECU;
            objCollector.RequestedSoftwareIsInECU = bSoftwareInECU;

            Recheck(objCollector);

            Assert.True(objCollector.LoadListReady);
            Assert.Equal(new[] { bLoadLoader, bLoadSC, bLoadSoftware, bLoadDataSet },
                new[] { objCollector.LoadLoader, objCollector.LoadSCSoftware, objCollector.LoadSoftware, objCollector.LoadDataSet });
        }

        /// <summary>
        /// An ECU reporting M3xx passes for a requested M300, while M200 raises the warning.
        /// </summary>
        [Theory]
        [InlineData("M300", "M300", false)]
        [InlineData("M300", "M3xx", false)]
        [InlineData("M300", "M200", true)]
        public void LoadList_HardwareCheck_AcceptsM3xxECU(string strRequested, string strECU, bool bWarning)
        {
            DIWAHybridDownloadDataCollector objCollector = CreateCollector(strRequested, strECU);

            Recheck(objCollector);

            Assert.Equal(bWarning, objCollector.WarningHardwareCheck);
            // In these rows, a hardware warning and a ready load list never occur together.
            Assert.Equal(!bWarning, objCollector.LoadListReady);
        }
    }
}
