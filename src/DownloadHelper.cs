/*
 * Reads Intel-Hex text files line by line and returns their trimmed, non-blank records joined by
 * '|' into one string, or an empty string on failure. One overload reads a single file. The other
 * reads a software file and then a dataset file, leaving out the software file's ':00000001FF' end
 * record so that the joined result ends with the dataset's end record. A file passes when its last
 * non-blank line is exactly ':00000001FF'. On failure an error box built from fixed texts is shown
 * only when ShowErrors is true, but any exception is logged and shown regardless of ShowErrors.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace CallaRel.Pages
{
    /// <summary> ;
    /// DownloadHelper  ;
    /// Helper class for Download  ;
    /// </summary> ;
    public static class DownloadHelper
    {
        /// <summary>
        /// Get the content in a String from an Intel-Hex-Filename
        /// </summary>
        public static String GetHexContentFromFile(String FilenameSoftware, String FilenameDataset, bool ShowErrors)
        {
            // Collects the records of both files in read order, so the software records come
            // before the dataset records in the returned string.
            StringBuilder BStringBuffer = new StringBuilder("");
            // The caption and title are the same for every error; only the message body is picked
            // from the other texts, depending on which error flag is set.
            string LStrMessageBoxFileLoadCaption = "Datenüberprüfung fehlgeschlagen";
            string LStrMessageBoxFileLoadError = "Fehlerhaftes Intel-Hex-File erkannt";
            string LStrMessageBoxFileLoadChar = "Das Intel-Hex-File enthält ein ungültiges Zeichen";
            string LStrMessageBoxFileLoadCheck = "Die Checksumme des Intel-Hex-File ist ungültig";
            string LStrMessageBoxFileLoadEOF = "Die Endekennung des Intel-Hex-File ist ungültig";
            string LStrMessageBoxFileLoadUndefined = "Unbekannter Fehler im Intel-Hex-File.";
            char[] LCArrValidHexChars = new char[] { 'A', 'B', 'C', 'D', 'E', 'F', '0', '1', '2', '3', '4', '5', '6', 
        '7', '8', '9' };

            // LBOfOK is shared by both read passes: once the software file fails, the dataset file
            // is never opened.
            bool LBOfOK = true;
            bool LBOfErrorChecksum = false;
            bool LBOfErrorEOF = false;
            bool LBOfErrorCharacter = false;

            int LIOfCurrentRow = -1;

            try
            {
                // A missing or unreadable file throws here and lands in the catch block, which
                // returns "" after showing the undefined-error box.
                using (StreamReader LObjStreamReader = new StreamReader(FilenameSoftware, Encoding.Default))
                {
                    // Read a line -
                    String LStrCurrentRow = "";
                    // Holds the last non-blank trimmed line seen, so that trailing empty lines
                    // after the end record do not cause a failed end check; an empty file leaves
                    // it "" and fails that check.
                    String LStrLastRow = "";
                    
                    // ReadLine returns null at end of stream, which ends the loop; line
                    // terminators are stripped, so only the record text is kept.
                    while ((LStrCurrentRow = LObjStreamReader.ReadLine()) != null)
                    {
                        // Trim the row
                        LStrCurrentRow = LStrCurrentRow.Trim();

                        // Blank or whitespace-only lines are skipped entirely: they are neither
                        // stored nor counted as the last row.
                        if (LStrCurrentRow != "")
                        {
                            // Check row
                            LStrLastRow = LStrCurrentRow;
                            bool LBOfRowCheck = true;
                            
                            bool LBOfRowCharacter = true;

                            // The comparison is exact and case-sensitive, so ':00000001ff' would
                            // be copied into the buffer and would also fail the end check. Every
                            // matching end line in the software file is dropped, not only the last
                            // one, so no end record from this file reaches the output.
                            if (LStrLastRow != ":00000001FF")
                            {
                                // Add row to the StringBuilder                            
                                if (BStringBuffer.Length > 0)
                                {
                                    // The separator goes only between records, never before the
                                    // first, so ':10...' and ':00000001FF' become
                                    // ':10...|:00000001FF'.
                                    BStringBuffer.Append("|");
                                }
                                BStringBuffer.Append(LStrCurrentRow);
                            }

                            // Check of result
                            if (LBOfRowCheck == false) LBOfOK = false;
                            if (LBOfRowCharacter == false) LBOfOK = false;
                        }
                    }

                    // Check the EndOfFile-Marker -
                    if (LStrLastRow != ":00000001FF")
                    {
                        LBOfOK = false;
                        // Only the end check sets an error flag, so a failed software file is
                        // reported with the end-record message.
                        LBOfErrorEOF = true;
                    }
                }

                // On success the dataset records are appended to the same buffer. For example,
                // software lines ':10AB' and ':00000001FF' followed by dataset lines ':02CD' and
                // ':00000001FF' yield ':10AB|:02CD|:00000001FF'.
                if (LBOfOK)
                {
                    // Read file 2
                    using (StreamReader LObjStreamReader = new StreamReader(FilenameDataset, Encoding.Default))
                    {
                        // Read a line -
                        String LStrCurrentRow = "";
                        // The dataset file gets its own last-row tracking, so its end record is
                        // checked on its own, apart from the software file's.
                        String LStrLastRow = "";                        

                        while ((LStrCurrentRow = LObjStreamReader.ReadLine()) != null)
                        {
                            // Trim the row
                            LStrCurrentRow = LStrCurrentRow.Trim();

                            if (LStrCurrentRow != "")
                            {
                                // Check row
                                LStrLastRow = LStrCurrentRow;
                                bool LBOfRowCheck = true;
                                bool LBOfRowCharacter = true;

                                // Add row to the StringBuilder                            
                                if (BStringBuffer.Length > 0)
                                {
                                    BStringBuffer.Append("|");
                                }
                                // Unlike the software pass, every dataset line is kept here,
                                // including its ':00000001FF' end record, which becomes the final
                                // record of the result.
                                BStringBuffer.Append(LStrCurrentRow);
                                
                                // Check of result
                                if (LBOfRowCheck == false) LBOfOK = false;
                                if (LBOfRowCharacter == false) LBOfOK = false;
                            }
                        }

                        // Check the EndOfFile-Marker -
                        if (LStrLastRow != ":00000001FF")
                        {
                            // A dataset without a final ':00000001FF' line discards the whole
                            // result, including the software records already collected.
                            LBOfOK = false;
                            LBOfErrorEOF = true;
                        }
                    }

                    // Only returns the joined records when both files ended with the end record.
                    if (LBOfOK)
                    {
                        return BStringBuffer.ToString();                                
                    }
                    else
                    {
                        string LStrCaption = LStrMessageBoxFileLoadCaption;
                        string LStrTitle = LStrMessageBoxFileLoadError;
                        string LStrMessage = "";
                        // Character errors win over end-record errors, and those over checksum
                        // errors; messages for the other cases name the dataset file, while the
                        // end-record message carries no file name.
                        if (LBOfErrorCharacter)
                        {
                            LStrMessage = LStrMessageBoxFileLoadChar + System.Environment.NewLine + "Line: " + LIOfCurrentRow.ToString() + System.Environment.NewLine + "File: " + FilenameDataset;                            
                        }
                        else if (LBOfErrorEOF)
                        {
                            LStrMessage = LStrMessageBoxFileLoadEOF;
                        }
                        else if (LBOfErrorChecksum)
                        {
                            LStrMessage = LStrMessageBoxFileLoadCheck + System.Environment.NewLine + "Line: " + LIOfCurrentRow.ToString() + System.Environment.NewLine + "File: " + FilenameDataset;                                                       
                        }
                        else
                        {
                            LStrMessage = LStrMessageBoxFileLoadUndefined + System.Environment.NewLine + "File: " + FilenameDataset;
                        }
                        // With ShowErrors false, the failure is silent and the caller only sees
                        // the empty string.
                        if (ShowErrors == true)
                        {
                            CallaRel.VDTMessageBox.VDTMessageBox.Show(LStrCaption, LStrTitle, LStrMessage, CallaRel.VDTMessageBox.VDTMessageBoxButtons.OK, CallaRel.VDTMessageBox.VDTMessageBoxImage.Error);
                        }
                        // An empty string is the failure signal for callers, which is
                        // indistinguishable from two files that had no records.
                        return "";
                        }
                }
                else
                {
                    string LStrCaption = LStrMessageBoxFileLoadCaption;
                    string LStrTitle = LStrMessageBoxFileLoadError;
                    string LStrMessage = "";
                    // Same message choice as for the dataset, but naming the software file, since
                    // that is the file that failed.
                    if (LBOfErrorCharacter)
                    {
                        LStrMessage = LStrMessageBoxFileLoadChar + System.Environment.NewLine + "Line: " + LIOfCurrentRow.ToString() + System.Environment.NewLine + "File: " + FilenameSoftware;
                    }
                    else if (LBOfErrorEOF)
                    {
                        LStrMessage = LStrMessageBoxFileLoadEOF;
                    }
                    else if (LBOfErrorChecksum)
                    {
                        LStrMessage = LStrMessageBoxFileLoadCheck + System.Environment.NewLine + "Line: " + LIOfCurrentRow.ToString() + System.Environment.NewLine + "File: " + FilenameSoftware;
                    }
                    else
                    {
                        LStrMessage = LStrMessageBoxFileLoadUndefined + System.Environment.NewLine + "File: " + FilenameSoftware;
                    }
                    if (ShowErrors == true)
                    {
                        CallaRel.VDTMessageBox.VDTMessageBox.Show(LStrCaption, LStrTitle, LStrMessage, CallaRel.VDTMessageBox.VDTMessageBoxButtons.OK, CallaRel.VDTMessageBox.VDTMessageBoxImage.Error);
                    }
                    return "";
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged first and then shown as the undefined error without file
                // name, even when ShowErrors is false.
                new VDT.BasicApplicationLayer.IO.Logging.Logger().Log(ex);
                string LStrCaption = LStrMessageBoxFileLoadCaption;
                string LStrTitle = LStrMessageBoxFileLoadError;
                string LStrMessage = LStrMessageBoxFileLoadUndefined;
                CallaRel.VDTMessageBox.VDTMessageBox.Show(LStrCaption, LStrTitle, LStrMessage, CallaRel.VDTMessageBox.VDTMessageBoxButtons.OK, CallaRel.VDTMessageBox.VDTMessageBoxImage.Error);
                return "";
            }
        }

        /// <summary>
        /// Get the content in a String from an Intel-Hex-Filename
        /// </summary>
        public static String GetHexContentFromFile(String Filename, bool ShowErrors)
        {
            // Single-file variant: same trimming, joining and end check as the two-file overload,
            // but every non-blank line is kept, including the end record.
            StringBuilder BStringBuffer = new StringBuilder("");
            string LStrMessageBoxFileLoadCaption = "Datenüberprüfung fehlgeschlagen";
            string LStrMessageBoxFileLoadError = "Fehlerhaftes Intel-Hex-File erkannt";
            string LStrMessageBoxFileLoadChar = "Das Intel-Hex-File enthält ein ungültiges Zeichen";
            string LStrMessageBoxFileLoadCheck = "Die Checksumme des Intel-Hex-File ist ungültig";
            string LStrMessageBoxFileLoadEOF = "Die Endekennung des Intel-Hex-File ist ungültig";
            string LStrMessageBoxFileLoadUndefined = "Unbekannter Fehler im Intel-Hex-File.";
            char[] LCArrValidHexChars = new char[] { 'A', 'B', 'C', 'D', 'E', 'F', '0', '1', '2', '3', '4', '5', '6', 
        '7', '8', '9' };

            bool LBOfOK = true;
            bool LBOfErrorChecksum = false;
            bool LBOfErrorEOF = false;
            bool LBOfErrorCharacter = false;

            int LIOfCurrentRow = -1;

            try
            {
                // Counts every physical line read, blank lines included, since it is incremented
                // outside the blank-line check.
                int LIOfCounter = 1;
                using (StreamReader LObjStreamReader = new StreamReader(Filename, Encoding.Default))
                {
                    // Read a line -
                    String LStrCurrentRow = "";
                    String LStrLastRow = "";

                    while ((LStrCurrentRow = LObjStreamReader.ReadLine()) != null)
                    {
                        // Trim the row
                        LStrCurrentRow = LStrCurrentRow.Trim();

                        // Blank lines are dropped, so they affect neither the output nor the
                        // end-record check.
                        if (LStrCurrentRow != "")
                        {
                            // Check row
                            LStrLastRow = LStrCurrentRow;
                            bool LBOfRowCheck = true;
                            bool LBOfRowCharacter = true;

                            // Add row to the StringBuilder                            
                            if (BStringBuffer.Length > 0)
                            {
                                BStringBuffer.Append("|");
                            }
                            // For example, lines ':10AB', an empty line and ':00000001FF' give
                            // ':10AB|:00000001FF'.
                            BStringBuffer.Append(LStrCurrentRow);

                            // Check of result
                            if (LBOfRowCheck == false) LBOfOK = false;
                            if (LBOfRowCharacter == false) LBOfOK = false;
                        }
                        LIOfCounter++;
                    }

                    // Check the EndOfFile-Marker -
                    if (LStrLastRow != ":00000001FF")
                    {
                        LBOfOK = false;
                        // This is the only error flag set in this overload, so a failure reaches
                        // the end-record message text.
                        LBOfErrorEOF = true;
                    }
                }

                if (LBOfOK)
                {
                    // Success returns the joined records, which always end with ':00000001FF'
                    // here, since the last non-blank line was checked to be that record.
                    return BStringBuffer.ToString();
                }
                else
                {
                    string LStrCaption = LStrMessageBoxFileLoadCaption;
                    string LStrTitle = LStrMessageBoxFileLoadError;
                    string LStrMessage = "";
                    if (LBOfErrorCharacter)
                    {
                        LStrMessage = LStrMessageBoxFileLoadChar + System.Environment.NewLine + "Line: " + LIOfCurrentRow.ToString() + System.Environment.NewLine + "File: " + Filename;
                    }
                    else if (LBOfErrorEOF)
                    {
                        LStrMessage = LStrMessageBoxFileLoadEOF;
                    }
                    else if (LBOfErrorChecksum)
                    {
                        LStrMessage = LStrMessageBoxFileLoadCheck + System.Environment.NewLine + "Line: " + LIOfCurrentRow.ToString() + System.Environment.NewLine + "File: " + Filename;
                    }
                    else
                    {
                        LStrMessage = LStrMessageBoxFileLoadUndefined + System.Environment.NewLine + "File: " + Filename;
                    }
                    // Error display is optional, and either way the method returns "".
                    if (ShowErrors == true)
                    {
                        CallaRel.VDTMessageBox.VDTMessageBox.Show(LStrCaption, LStrTitle, LStrMessage, CallaRel.VDTMessageBox.VDTMessageBoxButtons.OK, CallaRel.VDTMessageBox.VDTMessageBoxImage.Error);
                    }
                    return "";
                }
            }
            catch (Exception ex)
            {
                // File-open or read exceptions are logged and shown as an undefined error without
                // regard to ShowErrors, then turned into the empty-string result.
                new VDT.BasicApplicationLayer.IO.Logging.Logger().Log(ex);
                string LStrCaption = LStrMessageBoxFileLoadCaption;
                string LStrTitle = LStrMessageBoxFileLoadError;
                string LStrMessage = LStrMessageBoxFileLoadUndefined;
                CallaRel.VDTMessageBox.VDTMessageBox.Show(LStrCaption, LStrTitle, LStrMessage, CallaRel.VDTMessageBox.VDTMessageBoxButtons.OK, CallaRel.VDTMessageBox.VDTMessageBoxImage.Error);
                return "";
            }
        }
    }
} ;
