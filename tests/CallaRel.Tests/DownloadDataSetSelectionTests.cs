/*
 * Tests the two data set selection classes by giving them temp-file paths that either exist or do
 * not, then checking the state each selection exposes. The plain selection stores the filename
 * only for an existing file. The E200 selection, given a missing file, counts as selected but
 * blocks the download. Its validity flags are then set directly and re-evaluated by toggling
 * IgnoreChecks. Each test builds its own selection object, so no state is shared between cases.
 */
using System;
using System.IO;
using CallaRel.Pages;
using Xunit;

namespace CallaRel.Tests
{
    /// <summary>
    /// Data set selection pages: the DIWA selection keeps only an existing file; the DIWA.3 (E200)
    /// selection decides whether the chosen data set may be downloaded directly, after the
    /// process checker, or not at all.
    /// </summary>
    public class DownloadDataSetSelectionTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SelectedDataSet_SetNewDataSet_KeepsOnlyExistingFile(bool bExists)
        {
            // The GUID in the name keeps runs from colliding with each other or with leftover
            // files; in the false case nothing is created, so the path names no file.
            string strFile = Path.Combine(Path.GetTempPath(), "CallaRelTests-" + Guid.NewGuid().ToString("N") + ".hex");
            if (bExists)
            {
                // The content only has to make the file exist; nothing here reads it back.
                File.WriteAllText(strFile, ":00000001FF");
            }
            try
            {
                SelectedDataSetInformation objSelection = new SelectedDataSetInformation();

                objSelection.SetNewDataSet(strFile, new DownloadECUIdentification(), false);

                // A missing file leaves the stored name empty rather than keeping the path that
                // was passed.
                Assert.Equal(bExists ? strFile : string.Empty, objSelection.DataSetFullFilename);
            }
            finally
            {
                // File.Delete does not throw when the file is absent, so this cleanup also works
                // for the false case.
                File.Delete(strFile);
            }
        }

        [Fact]
        public void E200SetNewDataSet_MissingFile_SelectedButNoDownload()
        {
            E200SelectedDataSetInformation objSelection = new E200SelectedDataSetInformation();

            // With a missing file, the name field carries the fixed message instead of a file
            // name, and both download paths stay closed.
            objSelection.SetNewDataSet(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".hex"), new DownloadECUIdentification(), true, null);

            Assert.True(objSelection.IsSelected);
            Assert.Equal("Selected DataSet is not available!", objSelection.DataSetName);
            Assert.False(objSelection.AllowDownload);
            Assert.False(objSelection.ShowProcessChecker);
        }

        /// <summary>
        /// Columns: user may ignore, content valid, prototype, in ECU, part number valid, ignore
        /// checks, then the expected EverythingIsValid, AllowDownload and ShowProcessChecker. Row
        /// 1: all checks pass, so a direct download is allowed. Row 2: the set is already in the
        /// ECU, so only the process checker is offered. Rows 3 and 4: a prototype blocks the
        /// download unless the user may ignore, which turns on the checker. Row 5: ignoring the
        /// checks without that right allows a direct download. Row 6: ignoring the checks with
        /// invalid content allows nothing.
        /// </summary>
        [Theory]
        [InlineData(false, true, false, false, true, false, true, true, false)]
        [InlineData(false, true, false, true, true, false, false, false, true)]
        [InlineData(false, true, true, false, true, false, false, false, false)]
        [InlineData(true, true, true, false, true, false, false, false, true)]
        [InlineData(false, true, true, false, false, true, false, true, false)]
        [InlineData(false, false, false, false, true, true, false, false, false)]
        public void E200CheckValidity_Flags_DecideDownloadAndProcessChecker(bool bUserMayIgnore, bool bContent, bool bPrototyp, bool bInECU, bool bPartNo, bool bIgnore, bool bEverythingValid, bool bAllow, bool bChecker)
        {
            E200SelectedDataSetInformation objSelection = new E200SelectedDataSetInformation();
            // A missing file stores the user's right to ignore the checks and leaves the flags blocking.
            objSelection.SetNewDataSet(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".hex"), new DownloadECUIdentification(), bUserMayIgnore, null);
            objSelection.ContentIsValid = bContent;
            objSelection.IsPrototyp = bPrototyp;
            objSelection.SelectedDataSetIsInECU = bInECU;
            objSelection.PartNumberIsValid = bPartNo;

            // Each change of IgnoreChecks re-evaluates the flags.
            objSelection.IgnoreChecks = true;
            // Going through true first means at least one evaluation runs with all four flags set,
            // whatever IgnoreChecks held before; when bIgnore is false, the second assignment
            // evaluates again.
            objSelection.IgnoreChecks = bIgnore;

            // Comparing arrays puts all three flags in the failure message together.
            Assert.Equal(new[] { bEverythingValid, bAllow, bChecker },
                new[] { objSelection.EverythingIsValid, objSelection.AllowDownload, objSelection.ShowProcessChecker });
        }
    }
}
