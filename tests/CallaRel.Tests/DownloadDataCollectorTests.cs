/*
 * Each test builds a KWP collector by setting its ECU and requested values directly, then reads
 * the load list flags. For the load list tests, the list is rebuilt by Recheck before the flags
 * are read. The filter test uses a bare collector and sets only the ECU identification, which is
 * all FileOpenFilter is expected to depend on.
 */
using CallaRel.Pages;
using Xunit;

namespace CallaRel.Tests
{
    /// <summary>
    /// DIWA (KWP) download: which parts the load list flashes, its warnings and the data set
    /// file filter built from the ECU identification.
    /// </summary>
    public class DownloadDataCollectorTests
    {
        /// <summary>
        /// The hardware is the same on both sides and all content is valid. This leaves the two
        /// in-ECU flags as the only things a row varies, unless a test overrides more afterwards.
        /// </summary>
        private static DIWADownloadDataCollector CreateCollector(bool bLoaderInECU, bool bSoftwareInECU)
        {
            DIWADownloadDataCollector objCollector = new DIWADownloadDataCollector();
            objCollector.ActualInECUHardwareName = "DW3";
            objCollector.RequestedHardwareName = "DW3";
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
        private static void Recheck(DIWADownloadDataCollector objCollector)
        {
            // Ending on false leaves the normal, not forced, load list for the asserts.
            objCollector.ForcedFullDownload = true;
            objCollector.ForcedFullDownload = false;
        }

        /// <summary>
        /// The columns are: loader in ECU, software in ECU, then the expected load loader, load
        /// software, load data set and forced-enabled flags. With nothing in the ECU, all three
        /// parts are flashed and there is nothing left to force. In the second row, a missing
        /// loader still brings the software along even though the software is in the ECU. The data
        /// set is expected on every list.
        /// </summary>
        [Theory]
        [InlineData(false, false, true, true, true, false)]
        [InlineData(false, true, true, true, true, true)]
        [InlineData(true, false, false, true, true, true)]
        [InlineData(true, true, false, false, true, true)]
        public void LoadList_PartsInECU_FlashesOnlyMissingParts(bool bLoaderInECU, bool bSoftwareInECU, bool bLoadLoader, bool bLoadSoftware, bool bLoadDataSet, bool bForcedEnabled)
        {
            DIWADownloadDataCollector objCollector = CreateCollector(bLoaderInECU, bSoftwareInECU);

            Recheck(objCollector);

            Assert.True(objCollector.LoadListReady);
            Assert.Equal(new[] { bLoadLoader, bLoadSoftware, bLoadDataSet, bForcedEnabled },
                new[] { objCollector.LoadLoader, objCollector.LoadSoftware, objCollector.LoadDataSet, objCollector.ForecdFullDownloadEnabled });
        }

        /// <summary>
        /// A list is not ready only when an invalid part would be flashed. In the first row,
        /// nothing is in the ECU and the loader is invalid, so it is not ready. In the second row,
        /// the software is flashed and invalid. In the third row, the data set, which is always
        /// flashed, is invalid. In the fourth row, the loader and software are invalid but already
        /// in the ECU, so it is ready.
        /// </summary>
        [Theory]
        [InlineData(false, false, false, true, true, false)]
        [InlineData(true, false, true, false, true, false)]
        [InlineData(true, true, true, true, false, false)]
        [InlineData(true, true, false, false, true, true)]
        public void LoadList_InvalidContent_ReadyOnlyWhenPartIsNotFlashed(bool bLoaderInECU, bool bSoftwareInECU, bool bLoaderValid, bool bSoftwareValid, bool bDataSetValid, bool bReady)
        {
            DIWADownloadDataCollector objCollector = CreateCollector(bLoaderInECU, bSoftwareInECU);
            objCollector.RequestedLoaderContentIsValid = bLoaderValid;
            objCollector.RequestedSoftwareContentIsValid = bSoftwareValid;
            objCollector.SelectedDataSetContentIsValid = bDataSetValid;

            Recheck(objCollector);

            Assert.Equal(bReady, objCollector.LoadListReady);
        }

        [Fact]
        public void LoadList_OtherHardware_WarnsAndOnlyForcedDownloadIsReady()
        {
            DIWADownloadDataCollector objCollector = CreateCollector(false, false);
            // "DW2" is requested while the ECU reports "DW3", so the hardware check fails.
            objCollector.RequestedHardwareName = "DW2";

            Recheck(objCollector);
            Assert.True(objCollector.WarningHardwareCheck);
            Assert.False(objCollector.LoadListReady);

            // Only forcing makes a list with other hardware ready, and then all three parts are
            // flashed.
            objCollector.ForcedFullDownload = true;
            Assert.True(objCollector.LoadListReady);
            Assert.True(objCollector.LoadLoader && objCollector.LoadSoftware && objCollector.LoadDataSet);
        }

        [Fact]
        public void ForcedFullDownload_LoaderContentInvalid_NotReadyAndAsksForLoader()
        {
            DIWADownloadDataCollector objCollector = CreateCollector(true, true);
            objCollector.RequestedLoaderContentIsValid = false;

            // Both parts are in the ECU, but forcing needs the loader, and its content is invalid.
            // The software content is valid, so only the loader is asked for.
            objCollector.ForcedFullDownload = true;

            Assert.False(objCollector.LoadListReady);
            Assert.True(objCollector.RequestedLoaderUserSelectionNeeded);
            Assert.False(objCollector.RequestedSoftwareUserSelectionNeeded);
        }

        /// <summary>
        /// The ECU holds "DW3-K12a-6041234567". "K12b" gives no project warning, while "K13a" does.
        /// A different number after the project gives the part number warning. The prototype set
        /// "P6041234567" is expected to give only the prototype warning.
        /// </summary>
        [Theory]
        [InlineData("DW3-K12b-6041234567", false, false, false, false)]
        [InlineData("DW3-K13a-6041234567", false, true, false, false)]
        [InlineData("DW3-K12a-6049999999", false, false, true, false)]
        [InlineData("DW3-K12a-P6041234567", true, false, false, true)]
        public void LoadList_SelectedDataSet_WarnsOnProjectPartNoAndPrototype(string strSelected, bool bPrototyp, bool bWarnProject, bool bWarnPartNo, bool bWarnPrototyp)
        {
            DIWADownloadDataCollector objCollector = CreateCollector(true, true);
            objCollector.ActualInECUDataSetName = "DW3-K12a-6041234567";
            objCollector.SelectedDataSetName = strSelected;
            objCollector.SelectedDataSetIsPrototyp = bPrototyp;

            Recheck(objCollector);

            Assert.Equal(new[] { bWarnProject, bWarnPartNo, bWarnPrototyp },
                new[] { objCollector.WarningProjektCheck, objCollector.WarningPartNoCheck, objCollector.WarningPrototypCheck });
            // Warnings alone do not stop the list from being ready.
            Assert.True(objCollector.LoadListReady);
        }

        /// <summary>
        /// For "DW3-K12a-6041234567", the filter lists part number ("DW3-K12*6041234567*.hex"),
        /// project ("DW3-K12*.hex") and hardware ("DW3-*.hex"), then all hex files. A data set name
        /// without that shape leaves only the hardware filter. A hardware name of "n.a." leaves
        /// only the catch-all, even with a full data set name.
        /// </summary>
        [Theory]
        [InlineData("DW3", "DW3-K12a-6041234567", "Part No Filter|DW3-K12*6041234567*.hex|Project Filter|DW3-K12*.hex|Hardware Filter|DW3-*.hex|Hex-File (*.hex)|*.hex")]
        [InlineData("DW3", "OLDSET", "Hardware Filter|DW3-*.hex|Hex-File (*.hex)|*.hex")]
        [InlineData("n.a.", "DW3-K12a-6041234567", "Hex-File (*.hex)|*.hex")]
        public void FileOpenFilter_FromECUIdentification_NarrowestFirst(string strHardware, string strDataSet, string strExpected)
        {
            DIWADownloadDataCollector objCollector = new DIWADownloadDataCollector();

            objCollector.ActualInECUHardwareName = strHardware;
            objCollector.ActualInECUDataSetName = strDataSet;

            Assert.Equal(strExpected, objCollector.FileOpenFilter);
        }
    }
}
