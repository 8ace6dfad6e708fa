/*
 * Each test sets up a DIWA.3 collector through one SetDatSet call and then reads its flags. The
 * constructor saves the E200 software folder from the shared Settings singleton and points it at a
 * new empty temp folder. Dispose puts the old value back and removes the folder. xUnit builds a
 * fresh instance for every test and disposes it afterwards, so no software hex file is ever found.
 * Any case that needs the software flashed therefore ends with the user being asked for the file.
 */
using System;
using System.IO;
using CallaRel.Pages;
using VDT.BasicApplicationLayer.Settings;
using Xunit;

namespace CallaRel.Tests
{
    /// <summary>
    /// DIWA.3 (E200) download: a chosen data set decides the software, the part number warning
    /// and the load list. The E200 software folder of the settings points to an empty temp folder.
    /// </summary>
    public class DownloadDIWA3DataCollectorTests : IDisposable
    {
        private readonly string strOldE200SoftwarePath;
        private readonly string strTempFolder;

        public DownloadDIWA3DataCollectorTests()
        {
            // The "N" format gives 32 hex digits without hyphens, so each test instance gets its
            // own folder name.
            strTempFolder = Path.Combine(Path.GetTempPath(), "CallaRelTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strTempFolder);
            // The old value is read before it is overwritten, so Dispose can restore the singleton
            // for other tests.
            strOldE200SoftwarePath = Settings.Instance.AllSettings.PathsAndFilesSets.PathE200Software;
            Settings.Instance.AllSettings.PathsAndFilesSets.PathE200Software = strTempFolder;
        }

        public void Dispose()
        {
            Settings.Instance.AllSettings.PathsAndFilesSets.PathE200Software = strOldE200SoftwarePath;
            // The recursive delete also removes the folder if anything was written into it during
            // the test.
            Directory.Delete(strTempFolder, true);
        }

        /// <summary>
        /// Both part numbers default to the same ten digits, so by default only the two software
        /// names differ between calls. The other arguments are the same for every test.
        /// </summary>
        private static DIWA3DownloadDataCollector SetDataSet(string strSoftware, string strSoftwareInECU, string strNewPartNo = "1234567001", string strECUPartNo = "1234567001")
        {
            DIWA3DownloadDataCollector objCollector = new DIWA3DownloadDataCollector();
            objCollector.SetDatSet(strNewPartNo, strECUPartNo, strSoftware, "12.3456.78", ":00000001FF", false, false,
                "OEM", "Vehicle", "Engine", "Transmission", strSoftwareInECU);
            return objCollector;
        }

        [Fact]
        public void SetDatSet_SoftwareInECU_LoadsDataSetOnly()
        {
            // The requested software matches the software in the ECU, so only the data set goes on
            // the load list, and it is ready without asking the user.
            DIWA3DownloadDataCollector objCollector = SetDataSet("AB.1.2", "AB.1.2");

            Assert.True(objCollector.RequestedSoftwareIsInECU);
            Assert.True(objCollector.LoadListReady);
            Assert.False(objCollector.LoadSoftware);
            Assert.True(objCollector.LoadDataSet);
            Assert.False(objCollector.RequestedSoftwareUserSelectionNeeded);
        }

        [Fact]
        public void SetDatSet_SoftwareFileMissing_AsksForFileWithUnderscores()
        {
            // "AB.1.2" differs from "AB.1.1" in the ECU, so the software must be flashed. The temp
            // folder holds no such file, so the user is asked for it. The filter turns the dots
            // into underscores: "AB.1.2" becomes "AB_1_2.hex".
            DIWA3DownloadDataCollector objCollector = SetDataSet("AB.1.2", "AB.1.1");

            Assert.False(objCollector.LoadListReady);
            Assert.True(objCollector.RequestedSoftwareUserSelectionNeeded);
            Assert.Equal("Software|AB_1_2.hex", objCollector.FileOpenFilterSoftware);
        }

        /// <summary>
        /// In the first row, "1234567001" and "1234567099" share "1234567", so there is no warning.
        /// In the second row, "1234567" differs from "1234568", so it warns. In the third row, the
        /// two nine-digit numbers are equal but not ten digits long, and the test still expects a
        /// warning.
        /// </summary>
        [Theory]
        [InlineData("1234567001", "1234567099", false)]
        [InlineData("1234567001", "1234568001", true)]
        [InlineData("123456700", "123456700", true)]
        public void SetDatSet_PartNumbers_WarnUnlessFirstSevenOfTenMatch(string strNewPartNo, string strECUPartNo, bool bWarning)
        {
            DIWA3DownloadDataCollector objCollector = SetDataSet("AB.1.2", "AB.1.2", strNewPartNo, strECUPartNo);

            Assert.Equal(bWarning, objCollector.WarningPartNoCheck);
        }

        [Fact]
        public void ForcedFullDownload_SoftwareFileMissing_NotReadyAndAsksForSoftware()
        {
            DIWA3DownloadDataCollector objCollector = SetDataSet("AB.1.2", "AB.1.2");

            // The software in the ECU already matches, yet forcing the download puts it on the
            // list. Its file is missing from the empty folder, so the list is not ready.
            objCollector.ForcedFullDownload = true;

            Assert.True(objCollector.LoadSoftware);
            Assert.False(objCollector.LoadListReady);
            Assert.True(objCollector.RequestedSoftwareUserSelectionNeeded);
        }
    }
}
