/*
 * Turns the event table of one software version into a grid of strings, then renders it either as
 * XAML FlowDocument markup or as a one-sheet workbook file. Both public methods load the table
 * through EventTabManager. When DataIsOK is set, they pass it to GetFullDataArray, which adds
 * description texts looked up per event code from EventINIManager and lays out row 0 as headers
 * with one row per event. The flags in CreatEventListParameter choose the columns, and header and
 * data rows walk those flags in one shared order. Progress and cancellation go through the
 * caller's BackgroundWorker, and failures come back as an empty string.
 */
#pragma warning disable 1591

namespace CallaRel.PlugIns
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;
    using System.Resources;

    using VDT.DiagnosticLayer.Defines;
    using VDT.ApplicationFramework;
    using VDT.BasicApplicationLayer.Settings;
    using VDT.DiagnosticLayer.EventINIFile;
    using VDT.DiagnosticLayer.EventTabFile;
    using VDT.BasicApplicationLayer.Excel;
    using VDT.BasicApplicationLayer.Excel.ExcelDefines;
    using VDT.BasicApplicationLayer.IO.Logging;
    using VDT.BasicApplicationLayer.Defines;

    public partial class VDTEventListMaker
    {
        /// <summary>
        /// Helperclass to create the event list as xaml document or excel file.
        /// </summary>
        internal class EventListGenerator
        {
            /// <summary>
            /// Setting that holds application specific details
            /// </summary>
            private Settings MySettings;

            /// <summary>
            /// Project type handed in by the caller and kept for the life of the generator. The
            /// data lookups below take the hardware and project type from the loaded event table
            /// instead.
            /// </summary>
            private ProjectTyp DiagObjekt;

            /// <summary>
            /// EventTabmanager to access the datafile
            /// </summary>
            private EventTabManager objEventTabmanager;

            /// <summary>
            /// EventInimanager to Access the describing Data
            /// </summary>
            private EventINIManager objEvINImanager;

            private Encoding HtmlWriterCoding = Encoding.UTF8;

            /// <summary>
            /// Supplies the localized header texts (EventListHeader keys) that GetFullDataArray
            /// writes into row 0. The severity and self-healing headers further down are literal
            /// strings and do not come from here.
            /// </summary>
            ResourceManager rm = new ResourceManager("VDT.Localization.Resources.Resources", typeof(VDT.Localization.Resources.Resources).Assembly);

            /// <summary>
            /// Placeholder written in place of a value. It is used for sentinel numbers in the
            /// three formatters and for cells whose source UDS table is missing, so every data row
            /// still fills all of its columns.
            /// </summary>
            private string NotAvailableString = "n.a.";

            /// <summary>
            /// Initializes a new instance of the <see cref="EventListGenerator"/> class.
            /// </summary>
            /// <param name="DiagOb">The diag ob.</param>
            public EventListGenerator(ProjectTyp DiagOb)
            {
                // Each generator creates its own managers. The page builds a new generator inside
                // each worker's DoWork, so no instance is shared between two exports.
                DiagObjekt = DiagOb;
                objEvINImanager = new EventINIManager();
                objEventTabmanager = new EventTabManager();
            }

            /// <summary>
            /// Creates the list as xaml flow document.
            /// </summary>
            /// <param name="showParameters">The columns to show and the software version.</param>
            /// <param name="worker">The background worker reporting the progress.</param>
            /// <returns>Returns xml or empty string.</returns>
            public string CreateXamlList(CreatEventListParameter showParameters, BackgroundWorker worker)
            {
                // The markup is collected as text and returned. The page parses it with XamlReader
                // after the worker completes, so any unescaped character in a cell would make that
                // parse fail.
                StringBuilder xmlBuilder = new StringBuilder();
                // The title paragraph is written before the data is checked. When DataIsOK is
                // false, the builder is discarded and only an empty string comes back.
                xmlBuilder.Append("<FlowDocument xml:space='preserve' xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' ColumnWidth='800' > " +
                    "<Paragraph FontFamily='Tahoma' FontSize='11' >" +
                     "Event List Export for Software: " + showParameters.SoftwareVersion.ToString() +
                     " </Paragraph>");

                // Loads the event table for the selected version. DataIsOK is the only gate here;
                // a table that loaded but holds no entries still produces a document with just the
                // header row.
                EventTabData RawMatrix = objEventTabmanager.GetEventTabData(showParameters.SoftwareVersion);

                if (RawMatrix.DataIsOK)
                {
                    // Row 0 of the grid holds the headers and rows 1..n hold one event each, so
                    // the XAML table mirrors the grid cell for cell.
                    string[,] sFullData = GetFullDataArray(RawMatrix, showParameters, worker);

                    // GetLength(1) is the column count (4 fixed plus the chosen flags) and
                    // GetLength(0) is the event count plus one header row.
                    int cols = sFullData.GetLength(1);
                    int rows = sFullData.GetLength(0);

                    xmlBuilder.AppendLine("<Table FontFamily='Tahoma' CellSpacing='2'  >");
                    xmlBuilder.AppendLine("<Table.Columns>");
                    // One star-sized column per grid column, so every column gets an equal share
                    // of the table width whatever it holds.
                    for (int i = 0; i < cols; i++)
                    {
                        xmlBuilder.AppendLine("  <TableColumn Width='*' />");
                    }
                    xmlBuilder.AppendLine("</Table.Columns>");
                    xmlBuilder.AppendLine("<TableRowGroup>");
                    for (int row = 0; row < rows; row++)
                    {
                        xmlBuilder.AppendLine("<TableRow  Background = '#FFFFFF' >");

                        for (int col = 0; col < cols; col++)
                        {
                            // Row 0 gets the header background and the larger font. Body rows
                            // alternate: even rows such as row 2 get the grey background, and odd
                            // rows such as row 3 get white.
                            if (row == 0)
                            {
                                xmlBuilder.AppendLine("<TableCell FontSize='11' Background = '#9999CC' TextAlignment='Left' Padding='10,2,10,2' >");
                            }

                            else if (row % 2 == 0)
                            {
                                xmlBuilder.AppendLine("<TableCell FontSize='9' Background = '#E6E6E6'   TextAlignment='Left' Padding='10,2,10,2'  >");
                            }
                            else
                            {
                                xmlBuilder.AppendLine("<TableCell FontSize='9' Background = '#FFFFFF'  TextAlignment='Left' Padding='10,2,10,2'  >");
                            }

                            xmlBuilder.AppendLine("<Paragraph  >");

                            // A null cell, for example one left unfilled when GetFullDataArray
                            // stopped on cancellation, produces an empty paragraph instead of an
                            // exception.
                            if (sFullData[row, col] != null)
                            {
                                // Pipes become spaces, then markup characters are escaped. '&'
                                // must be replaced first, or the '&' inside '&#60;' would be
                                // escaped again. Example: ' A|B<5 & C ' becomes 'A B&#60;5 &amp;
                                // C'.
                                xmlBuilder.Append(sFullData[row, col].Trim().Replace('|', ' ').Replace("&", "&amp;").Replace("<", "&#60;").Replace(">", "&#62;"));
                            }

                            xmlBuilder.AppendLine("</Paragraph>");
                            xmlBuilder.AppendLine("</TableCell>");

                            // A pending cancellation stops adding cells to the current row only.
                            // The closing row tag below still runs, so the markup stays balanced.
                            if (worker.CancellationPending == true)
                                break;
                        }

                        xmlBuilder.AppendLine("</TableRow>");
                        // Maps rendering onto 90..99 percent, after the 0..79 used by
                        // GetFullDataArray. The division is integer: with 201 rows, row 100 gives
                        // 90 + 1000/201 = 94, and the last row, 200, gives 99.
                        worker.ReportProgress(90 + 10 * row / sFullData.GetLength(0));
                    }

                    xmlBuilder.AppendLine("</TableRowGroup>");
                    xmlBuilder.AppendLine("</Table>");
                    xmlBuilder.AppendLine("</FlowDocument>");

                    // Signals completion only on the success path. The failure path below returns
                    // without reporting 100.
                    worker.ReportProgress(100);
                    return xmlBuilder.ToString();
                }
                else
                {
                    // An empty string is the failure signal. The page's DoWork turns it into an
                    // error result with the message 'EventTab failure'.
                    return "";
                }
            }

            /// <summary>
            /// Creates the list as excel file.
            /// </summary>
            /// <param name="showParameters">The columns to show, the software version and the filename.</param>
            /// <param name="worker">The background worker reporting the progress.</param>
            /// <returns>Returns the filename or empty string if the file could not be created.</returns>
            public string CreateExcelList(CreatEventListParameter showParameters, BackgroundWorker worker)
            {
                // Same table load as the XAML path, keyed by the selected software version.
                EventTabData RawMatrix = objEventTabmanager.GetEventTabData(showParameters.SoftwareVersion);


                if (RawMatrix.DataIsOK)
                {
                    // The grid comes back null when GetFullDataArray caught an exception, which
                    // the check below turns into the empty-string failure result.
                    string[,] sFullData = GetFullDataArray(RawMatrix, showParameters, worker);

                    if (sFullData != null)
                    {
                        // use a WorkSheet, a WorkSheet is the same as Excel
                        ExcelWorkSheet xlsSheet = new ExcelWorkSheet();
                        // The sheet holds the whole grid, header row included, so the file has the
                        // same row and column layout as the XAML table.
                        xlsSheet.Name = "Event List";
                        // The cell matrix is allocated with the grid's exact dimensions. Every
                        // position is filled by the loop below before the workbook is created.
                        xlsSheet.CellMatrix = new ExcelCell[sFullData.GetLength(0), sFullData.GetLength(1)];

                        // ExcelCellStyle is a class holding information for a specific cell
                        // to define text color, font size, border color , border width, ...
                        ExcelCellStyle firstLine = new ExcelCellStyle
                        {
                            ForeColor = ZenririxColorStyles.BlackText,
                            valignment = Valignment.bottom,
                            fontsize = VDT.BasicApplicationLayer.Excel.ExcelDefines.FontSize.f12,
                            fontStyle = VDT.BasicApplicationLayer.Excel.ExcelDefines.FontStyle.bold,
                            BorderColor = ZenririxColorStyles.BlackText,
                            Bottom = DrawBorders.NONE,
                            Top = DrawBorders.NONE,
                        };
                        // evenLine and oddLine are built with identical property values here, so
                        // body rows share one appearance in the written file.
                        ExcelCellStyle evenLine = new ExcelCellStyle
                        {
                            ForeColor = ZenririxColorStyles.ExcelFont,
                            valignment = Valignment.bottom,
                            fontsize = VDT.BasicApplicationLayer.Excel.ExcelDefines.FontSize.f10,
                            fontStyle = VDT.BasicApplicationLayer.Excel.ExcelDefines.FontStyle.regular,
                            BorderColor = ZenririxColorStyles.BlackText,
                            Bottom = DrawBorders.NO,
                            Top = DrawBorders.NONE,
                        };

                        ExcelCellStyle oddLine = new ExcelCellStyle
                        {
                            ForeColor = ZenririxColorStyles.ExcelFont,
                            valignment = Valignment.bottom,
                            fontsize = VDT.BasicApplicationLayer.Excel.ExcelDefines.FontSize.f10,
                            fontStyle = VDT.BasicApplicationLayer.Excel.ExcelDefines.FontStyle.regular,
                            BorderColor = ZenririxColorStyles.BlackText,
                            Bottom = DrawBorders.NO,
                            Top = DrawBorders.NONE,
                        };

                        // Row 0 is copied like any other row. Only its style differs.
                        for (int row = 0; row < sFullData.GetLength(0); row++)
                        {
                            for (int col = 0; col < sFullData.GetLength(1); col++)
                            {
                                xlsSheet.CellMatrix[row, col] = new ExcelCell();
                                xlsSheet.CellMatrix[row, col].Value(sFullData[row, col]);
                                // Row parity picks the body style: rows 2, 4, ... get oddLine and
                                // rows 1, 3, ... get evenLine. Row 0 also lands here first, then
                                // gets overwritten just below.
                                if (row % 2 == 0)
                                {
                                    xlsSheet.CellMatrix[row, col].Style = oddLine;
                                }
                                else
                                {
                                    xlsSheet.CellMatrix[row, col].Style = evenLine;
                                }
                                // The header style is assigned after the parity choice, so it wins
                                // for row 0.
                                if (row == 0)
                                {
                                    xlsSheet.CellMatrix[row, col].Style = firstLine;
                                }

                                // On cancellation, the rest of the current row's cells are
                                // skipped. A later row hits the same check after its first cell,
                                // so those rows carry only one filled cell.
                                if (worker.CancellationPending == true)
                                    break;
                            }
                            // Maps cell copying onto 80..89 percent. With 201 rows, row 100 gives
                            // 80 + 1000/201 = 84, and the last row, 200, gives 89. The fixed 95
                            // below marks the start of file writing.
                            worker.ReportProgress(80 + 10 * row / sFullData.GetLength(0));


                        }

                        worker.ReportProgress(95);

                        // The workbook holds this single sheet. Create writes it to the file name
                        // chosen in the page's save dialog.
                        ExcelWorkbook xlsBook = new ExcelWorkbook();

                        xlsBook.WorkSheets.Add(xlsSheet);

                        // Filename is the full path picked by the user. The page sets it before
                        // starting the worker.
                        xlsBook.Filename = showParameters.Filename;


                        // returns the complete filename, if create was successfully
                        if (xlsBook.Create() == true)
                        {
                            worker.ReportProgress(100);
                            // Returning the path tells the page the file was written. The page
                            // then checks that the file exists and opens it.
                            return showParameters.Filename;
                        }
                        else
                        {
                            // Create reported failure, so the caller gets the same empty-string
                            // result as for bad data.
                            return "";
                        }
                    }
                    else
                    {
                        // Null grid, meaning GetFullDataArray already logged and showed the
                        // exception.
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }

            /// <summary>
            /// Builds the string grid that both renderers read. Row 0 holds headers; each following
            /// row holds one event. Columns are the four fixed ones followed by each enabled flag,
            /// in one fixed order. The header pass and the data pass must list the flags in that
            /// same order and advance activecol identically, or values land under the wrong header
            /// or run past the array. Returns null after logging and showing any exception.
            /// </summary>
            private string[,] GetFullDataArray(EventTabData RawMatrix, CreatEventListParameter showParameters, BackgroundWorker worker)
            {
                try
                {
                    // One row per event plus the header row. For example, 200 events give 201
                    // rows.
                    int rows = RawMatrix.EventTabDataList.Count + 1;
                    // The four fixed columns are event code as hex, event code as decimal,
                    // FaultLocation and FaultType.
                    int cols = 4;

                    string sHex = " hex";
                    string sDez = " dec";

                    // Adds one column per true flag. If a flag is written below but not counted in
                    // GetCountOfTrue, the extra write indexes past the array and ends in the catch
                    // block.
                    cols += showParameters.GetCountOfTrue();


                    // Cells not written stay null. Both renderers accept null cells.
                    string[,] sFullData = new string[rows, cols];
                    // activecol is the next free column. Each written header or value advances it
                    // by exactly one.
                    int activecol = 0;


                    //create header line
                    sFullData[0, activecol] = rm.GetString("EventListHeader0") + sHex;
                    // The first two headers share one localized text and differ only by the ' hex'
                    // or ' dec' suffix, matching the two number formats of the event code.
                    activecol++;

                    sFullData[0, activecol] = rm.GetString("EventListHeader0") + sDez;
                    activecol++;

                    // Headers for the FaultLocation and FaultType columns, the last two fixed
                    // columns.
                    sFullData[0, activecol] = rm.GetString("EventListHeader1");
                    activecol++;
                    sFullData[0, activecol] = rm.GetString("EventListHeader2");
                    activecol++;

                    // Optional text columns follow in this order: set condition, check condition,
                    // system reaction, causes, instructions, version information, system
                    // description, then the EventListHeader27 column. The data pass repeats this
                    // order.
                    if (showParameters.ShowSetCondition)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader3");
                        activecol++;
                    }

                    if (showParameters.ShowCheckCondition)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader4");
                        activecol++;
                    }

                    if (showParameters.ShowSystemReaction)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader5");
                        activecol++;
                    }

                    if (showParameters.ShowCauses)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader6");
                        activecol++;
                    }

                    if (showParameters.ShowInstructions)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader7");
                        activecol++;
                    }

                    if (showParameters.ShowVersionInformation)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader8");
                        activecol++;
                    }

                    if (showParameters.ShowSystemDescription)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader9");
                        activecol++;
                    }

                    if (showParameters.ShowMANErrorText)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader27");
                        activecol++;
                    }

                    //Zenririx

                    if (showParameters.ShowZenririxPrio_hex)
                    {
                        // Priority columns begin here. Each group writes its hex header before its
                        // decimal header, and the groups follow one fixed order that the priority,
                        // SPN, FMI, J1939 FMI, severity and self-healing sections all reuse.
                        sFullData[0, activecol] = rm.GetString("EventListHeader10") + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowZenririxPrio_dez)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader10") + sDez;
                        activecol++;
                    }

                    //MAN


                    if (showParameters.ShowMANPRIO_hex)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader11") + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowMANPRIO_dez)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader11") + sDez;
                        activecol++;
                    }

                    //Torronix


                    if (showParameters.ShowTorronixPrio_hex)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader12") + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowTorronixPrio_dez)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader12") + sDez;
                        activecol++;
                    }

                    //SollaRex
                    if (showParameters.ShowEVOPrio_hex)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader13") + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowEVOPrio_dez)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader13") + sDez;
                        activecol++;
                    }

                    //Braritia
                    if (showParameters.ShowBraritiaPrio_hex)
                    {
                        // The Braritia priority header is written like the others. In the data
                        // pass, its values come from the entry's UDS table, not from the entry
                        // itself.
                        sFullData[0, activecol] = rm.GetString("EventListHeader28") + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowBraritiaPrio_dez)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader28") + sDez;
                        activecol++;
                    }


                    //SPN
                    //Zenririx

                    if (showParameters.ShowZenririxSPN_hex)
                    {
                        // SPN headers, one localized key per group, each in hex then decimal form.
                        sFullData[0, activecol] = rm.GetString("EventListHeader14") + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowZenririxSPN_dez)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader14") + sDez;
                        activecol++;
                    }

                    //MAN


                    if (showParameters.ShowMANSPN_hex)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader15") + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowMANSPN_dez)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader15") + sDez;
                        activecol++;
                    }

                    //Torronix


                    if (showParameters.ShowTorronixSPN_hex)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader16") + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowTorronixSPN_dez)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader16") + sDez;
                        activecol++;
                    }

                    //SollaRex
                    if (showParameters.ShowEVOSPN_hex)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader17") + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowEVOSPN_dez)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader17") + sDez;
                        activecol++;
                    }

                    //Braritia
                    if (showParameters.ShowBraritiaSPN_hex)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader29") + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowBraritiaSPN_dez)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader29") + sDez;
                        activecol++;
                    }





                    //FMI
                    //Zenririx

                    if (showParameters.ShowZenririxFMI_hex)
                    {
                        // FMI headers follow the same group order and hex-then-decimal pattern as
                        // the SPN section.
                        sFullData[0, activecol] = rm.GetString("EventListHeader18") + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowZenririxFMI_dez)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader18") + sDez;
                        activecol++;
                    }

                    //MAN


                    if (showParameters.ShowMANFMI_hex)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader19") + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowMANFMI_dez)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader19") + sDez;
                        activecol++;
                    }

                    //Torronix


                    if (showParameters.ShowTorronixFMI_hex)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader20") + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowTorronixFMI_dez)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader20") + sDez;
                        activecol++;
                    }

                    //SollaRex
                    if (showParameters.ShowEVOFMI_hex)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader21") + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowEVOFMI_dez)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader21") + sDez;
                        activecol++;
                    }

                    //Braritia
                    if (showParameters.ShowBraritiaFMI_hex)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader30") + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowBraritiaFMI_dez)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader30") + sDez;
                        activecol++;
                    }




                    //JFMI
                    // Zenririx

                    if (showParameters.ShowZenririxJFMI_hex)
                    {
                        // J1939 FMI headers cover four groups only. No Braritia flag exists for
                        // this section, so none is written here or in the data pass.
                        sFullData[0, activecol] = rm.GetString("EventListHeader22") + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowZenririxJFMI_dez)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader22") + sDez;
                        activecol++;
                    }

                    //MAN


                    if (showParameters.ShowMANJFMI_hex)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader23") + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowMANJFMI_dez)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader23") + sDez;
                        activecol++;
                    }

                    //Torronix


                    if (showParameters.ShowTorronixJFMI_hex)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader24") + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowTorronixJFMI_dez)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader24") + sDez;
                        activecol++;
                    }

                    //SollaRex
                    if (showParameters.ShowEVOJFMI_hex)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader25") + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowEVOJFMI_dez)
                    {
                        sFullData[0, activecol] = rm.GetString("EventListHeader25") + sDez;
                        activecol++;
                    }

                    //SEVERITY
                    //Zenririx

                    if (showParameters.ShowZenririxSeverity_hex)
                    {
                        // Severity headers are literal text rather than resource lookups, so they
                        // read the same in every language. Unlike the sections above, this one
                        // includes an Ixrano pair.
                        sFullData[0, activecol] = "Severity Zenririx" + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowZenririxSeverity_dez)
                    {
                        sFullData[0, activecol] = "Severity Zenririx" + sDez;
                        activecol++;
                    }

                    //MAN


                    if (showParameters.ShowMANSeverity_hex)
                    {
                        sFullData[0, activecol] = "Severity MAN" + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowMANSeverity_dez)
                    {
                        sFullData[0, activecol] = "Severity MAN" + sDez;
                        activecol++;
                    }

                    //Torronix


                    if (showParameters.ShowTorronixSeverity_hex)
                    {
                        sFullData[0, activecol] = "Severity Torronix" + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowTorronixSeverity_dez)
                    {
                        sFullData[0, activecol] = "Severity Torronix" + sDez;
                        activecol++;
                    }

                    //SollaRex
                    if (showParameters.ShowEVOSeverity_hex)
                    {
                        sFullData[0, activecol] = "Severity SollaRex" + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowEVOSeverity_dez)
                    {
                        sFullData[0, activecol] = "Severity SollaRex" + sDez;
                        activecol++;
                    }

                    //Braritia
                    if (showParameters.ShowBraritiaSeverity_hex)
                    {
                        sFullData[0, activecol] = "Severity Braritia" + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowBraritiaSeverity_dez)
                    {
                        sFullData[0, activecol] = "Severity Braritia" + sDez;
                        activecol++;
                    }

                    //Ixrano
                    if (showParameters.ShowIxranoSeverity_hex)
                    {
                        sFullData[0, activecol] = "Severity Ixrano" + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowIxranoSeverity_dez)
                    {
                        sFullData[0, activecol] = "Severity Ixrano" + sDez;
                        activecol++;
                    }

                    //SELF HEALING
                    //Zenririx

                    if (showParameters.ShowZenririxSH_hex)
                    {
                        // Self-healing headers are also literal text, covering the same six groups
                        // as severity. Severity and self-healing together form the block that the
                        // data pass fills from the UDS table.
                        sFullData[0, activecol] = "SelfHealing Zenririx" + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowZenririxSH_dez)
                    {
                        sFullData[0, activecol] = "SelfHealing Zenririx" + sDez;
                        activecol++;
                    }

                    //MAN


                    if (showParameters.ShowMANSH_hex)
                    {
                        sFullData[0, activecol] = "SelfHealing MAN" + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowMANSH_dez)
                    {
                        sFullData[0, activecol] = "SelfHealing MAN" + sDez;
                        activecol++;
                    }

                    //Torronix


                    if (showParameters.ShowTorronixSH_hex)
                    {
                        sFullData[0, activecol] = "SelfHealing Torronix" + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowTorronixSH_dez)
                    {
                        sFullData[0, activecol] = "SelfHealing Torronix" + sDez;
                        activecol++;
                    }

                    //SollaRex
                    if (showParameters.ShowEVOSH_hex)
                    {
                        sFullData[0, activecol] = "SelfHealing SollaRex" + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowEVOSH_dez)
                    {
                        sFullData[0, activecol] = "SelfHealing SollaRex" + sDez;
                        activecol++;
                    }

                    //Braritia
                    if (showParameters.ShowBraritiaSH_hex)
                    {
                        sFullData[0, activecol] = "SelfHealing Braritia" + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowBraritiaSH_dez)
                    {
                        sFullData[0, activecol] = "SelfHealing Braritia" + sDez;
                        activecol++;
                    }

                    //Ixrano
                    if (showParameters.ShowIxranoSH_hex)
                    {
                        sFullData[0, activecol] = "SelfHealing Ixrano" + sHex;
                        activecol++;
                    }

                    if (showParameters.ShowIxranoSH_dez)
                    {
                        sFullData[0, activecol] = "SelfHealing Ixrano" + sDez;
                        activecol++;
                    }

                    if (showParameters.ShowKeepDown)
                    {
                        // The KeepDown column is always last. The data pass writes it without
                        // advancing activecol afterwards.
                        sFullData[0, activecol] = rm.GetString("EventListHeader26");
                        activecol++;
                    }


                    // Data rows start at 1 because row 0 holds the headers.
                    int row = 1;
                    // count and counter drive only the progress report. row does the placement.
                    int count = RawMatrix.EventTabDataList.Count;
                    int counter = 0;

                    foreach (EventTabEntrie entrie in RawMatrix.EventTabDataList)
                    {


                        // Breaking here leaves the remaining rows null. The method still returns
                        // the partly filled grid, and the page discards it because its cancel flag
                        // is set.
                        if (worker.CancellationPending == true)
                            break;

                        // Description texts are looked up per event code, with the hardware and
                        // project type read from the loaded table, so one INI record supplies the
                        // location, type and every optional text column of this row.
                        EventINIDesciprtionData INIEntrie = objEvINImanager.GetEventINIData(entrie.EventCode, RawMatrix.HardwareTyp, RawMatrix.ProjectTyp);

                        //hard coded columns , 
                        activecol = 0;

                        // Example: event code 4660 gives '0x001234' here and '004660' in the next
                        // column. Both are zero-padded to six digits.
                        sFullData[row, activecol] = "0x" + entrie.EventCode.ToString("X6");
                        activecol++;

                        sFullData[row, activecol] = entrie.EventCode.ToString("D6");
                        activecol++;

                        // FaultLocation and FaultType are written for every row, so the INI record
                        // must not be null at this point.
                        sFullData[row, activecol] = INIEntrie.FaultLocation;
                        activecol++;

                        sFullData[row, activecol] = INIEntrie.FaultType;
                        activecol++;

                        if (showParameters.ShowSetCondition)
                        {
                            sFullData[row, activecol] = INIEntrie.SetConditions;
                            activecol++;
                        }

                        if (showParameters.ShowCheckCondition)
                        {
                            sFullData[row, activecol] = INIEntrie.TestConditions;
                            activecol++;
                        }

                        if (showParameters.ShowSystemReaction)
                        {
                            sFullData[row, activecol] = INIEntrie.SystemResponse;
                            activecol++;
                        }

                        if (showParameters.ShowCauses)
                        {
                            sFullData[row, activecol] = INIEntrie.PossibleCauses;
                            activecol++;
                        }

                        if (showParameters.ShowInstructions)
                        {
                            sFullData[row, activecol] = INIEntrie.Instruction;
                            activecol++;
                        }

                        if (showParameters.ShowVersionInformation)
                        {
                            sFullData[row, activecol] = INIEntrie.VersionsInformation;
                            activecol++;
                        }

                        if (showParameters.ShowSystemDescription)
                        {
                            // SystemDescription is converted with ToString. Every other text
                            // column is stored as it comes from the INI record.
                            sFullData[row, activecol] = INIEntrie.SystemDescription.ToString();
                            activecol++;
                        }

                        if (showParameters.ShowMANErrorText)
                        {
                            sFullData[row, activecol] = INIEntrie.ToDoLocation;
                            activecol++;
                        }

                        //Zenririx

                        if (showParameters.ShowZenririxPrio_hex)
                        {
                            // Priority values go through GetHexValue and GetDezValue, so a
                            // sentinel value shows as 'n.a.' in both formats.
                            sFullData[row, activecol] = GetHexValue(entrie.PriorityZenririx);
                            activecol++;
                        }

                        if (showParameters.ShowZenririxPrio_dez)
                        {
                            sFullData[row, activecol] = GetDezValue(entrie.PriorityZenririx);
                            activecol++;
                        }

                        //MAN


                        if (showParameters.ShowMANPRIO_hex)
                        {
                            sFullData[row, activecol] = GetHexValue(entrie.PriorityMAN);
                            activecol++;
                        }

                        if (showParameters.ShowMANPRIO_dez)
                        {
                            sFullData[row, activecol] = GetDezValue(entrie.PriorityMAN);
                            activecol++;
                        }

                        //Torronix


                        if (showParameters.ShowTorronixPrio_hex)
                        {
                            sFullData[row, activecol] = GetHexValue(entrie.PriorityTorronix);
                            activecol++;
                        }

                        if (showParameters.ShowTorronixPrio_dez)
                        {
                            sFullData[row, activecol] = GetDezValue(entrie.PriorityTorronix);
                            activecol++;
                        }

                        //SollaRex
                        if (showParameters.ShowEVOPrio_hex)
                        {
                            sFullData[row, activecol] = GetHexValue(entrie.PrioritySollaRex);
                            activecol++;
                        }

                        if (showParameters.ShowEVOPrio_dez)
                        {
                            sFullData[row, activecol] = GetDezValue(entrie.PrioritySollaRex);
                            activecol++;
                        }

                        //Braritia
                        if (showParameters.ShowBraritiaPrio_hex)
                        {
                            // Braritia priority, SPN and FMI come from the UDS table. Entries
                            // without one get "n.a.", keeping the column position.
                            if (entrie.UDSDataTab != null)
                                sFullData[row, activecol] = GetHexValue(entrie.UDSDataTab.PriorityBraritia);
                            else
                                sFullData[row, activecol] = NotAvailableString;

                            // The increment sits outside the if/else, so the column advances
                            // whether a value or the placeholder was written.
                            activecol++;
                        }

                        if (showParameters.ShowBraritiaPrio_dez)
                        {
                            if (entrie.UDSDataTab != null)
                                sFullData[row, activecol] = GetDezValue(entrie.UDSDataTab.PriorityBraritia);
                            else
                                sFullData[row, activecol] = NotAvailableString;

                            activecol++;
                        }

                        //SPN
                        //Zenririx

                        if (showParameters.ShowZenririxSPN_hex)
                        {
                            // Only the Zenririx SPN uses four hex digits. All other hex columns
                            // use GetHexValue with at least two.
                            sFullData[row, activecol] = GetHex4Value(entrie.SPNZenririx);
                            activecol++;
                        }

                        if (showParameters.ShowZenririxSPN_dez)
                        {
                            sFullData[row, activecol] = GetDezValue(entrie.SPNZenririx);
                            activecol++;
                        }

                        //MAN


                        if (showParameters.ShowMANSPN_hex)
                        {
                            sFullData[row, activecol] = GetHexValue(entrie.SPNMAN);
                            activecol++;
                        }

                        if (showParameters.ShowMANSPN_dez)
                        {
                            sFullData[row, activecol] = GetDezValue(entrie.SPNMAN);
                            activecol++;
                        }

                        //Torronix


                        if (showParameters.ShowTorronixSPN_hex)
                        {
                            sFullData[row, activecol] = GetHexValue(entrie.SPNTorronix);
                            activecol++;
                        }

                        if (showParameters.ShowTorronixSPN_dez)
                        {
                            sFullData[row, activecol] = GetDezValue(entrie.SPNTorronix);
                            activecol++;
                        }

                        //SollaRex
                        if (showParameters.ShowEVOSPN_hex)
                        {
                            sFullData[row, activecol] = GetHexValue(entrie.SPNSollaRex);
                            activecol++;
                        }

                        if (showParameters.ShowEVOSPN_dez)
                        {
                            sFullData[row, activecol] = GetDezValue(entrie.SPNSollaRex);
                            activecol++;
                        }

                        //Braritia
                        if (showParameters.ShowBraritiaSPN_hex)
                        {
                            if (entrie.UDSDataTab != null)
                                sFullData[row, activecol] = GetHexValue(entrie.UDSDataTab.SPNBraritia);
                            else
                                sFullData[row, activecol] = NotAvailableString;

                            activecol++;
                        }

                        if (showParameters.ShowBraritiaSPN_dez)
                        {
                            if (entrie.UDSDataTab != null)
                                sFullData[row, activecol] = GetDezValue(entrie.UDSDataTab.SPNBraritia);
                            else
                                sFullData[row, activecol] = NotAvailableString;

                            activecol++;
                        }

                        //FMI
                        //Zenririx

                        if (showParameters.ShowZenririxFMI_hex)
                        {
                            // FMI values come straight from the entry for the first four groups.
                            // Braritia's come from the UDS table, with the placeholder when that
                            // table is null.
                            sFullData[row, activecol] = GetHexValue(entrie.FMIZenririx);
                            activecol++;
                        }

                        if (showParameters.ShowZenririxFMI_dez)
                        {
                            sFullData[row, activecol] = GetDezValue(entrie.FMIZenririx);
                            activecol++;
                        }

                        //MAN


                        if (showParameters.ShowMANFMI_hex)
                        {
                            sFullData[row, activecol] = GetHexValue(entrie.FMIMAN);
                            activecol++;
                        }

                        if (showParameters.ShowMANFMI_dez)
                        {
                            sFullData[row, activecol] = GetDezValue(entrie.FMIMAN);
                            activecol++;
                        }

                        //Torronix


                        if (showParameters.ShowTorronixFMI_hex)
                        {
                            sFullData[row, activecol] = GetHexValue(entrie.FMITorronix);
                            activecol++;
                        }

                        if (showParameters.ShowTorronixFMI_dez)
                        {
                            sFullData[row, activecol] = GetDezValue(entrie.FMITorronix);
                            activecol++;
                        }

                        //SollaRex
                        if (showParameters.ShowEVOFMI_hex)
                        {
                            sFullData[row, activecol] = GetHexValue(entrie.FMISollaRex);
                            activecol++;
                        }

                        if (showParameters.ShowEVOFMI_dez)
                        {
                            sFullData[row, activecol] = GetDezValue(entrie.FMISollaRex);
                            activecol++;
                        }

                        //Braritia
                        if (showParameters.ShowBraritiaFMI_hex)
                        {
                            if (entrie.UDSDataTab != null)
                                sFullData[row, activecol] = GetHexValue(entrie.UDSDataTab.FMIBraritia);
                            else
                                sFullData[row, activecol] = NotAvailableString;

                            activecol++;
                        }

                        if (showParameters.ShowBraritiaFMI_dez)
                        {
                            if (entrie.UDSDataTab != null)
                                sFullData[row, activecol] = GetDezValue(entrie.UDSDataTab.FMIBraritia);
                            else
                                sFullData[row, activecol] = NotAvailableString;

                            activecol++;
                        }

                        //JFMI
                        // Zenririx

                        if (showParameters.ShowZenririxJFMI_hex)
                        {
                            // The J1939 FMI columns read the FMIJ1939 properties of the entry, in
                            // the same group order as the headers.
                            sFullData[row, activecol] = GetHexValue(entrie.FMIJ1939Zenririx);
                            activecol++;
                        }

                        if (showParameters.ShowZenririxJFMI_dez)
                        {
                            sFullData[row, activecol] = GetDezValue(entrie.FMIJ1939Zenririx);
                            activecol++;
                        }

                        //MAN


                        if (showParameters.ShowMANJFMI_hex)
                        {
                            sFullData[row, activecol] = GetHexValue(entrie.FMIJ1939MAN);
                            activecol++;
                        }

                        if (showParameters.ShowMANJFMI_dez)
                        {
                            sFullData[row, activecol] = GetDezValue(entrie.FMIJ1939MAN);
                            activecol++;
                        }

                        //Torronix


                        if (showParameters.ShowTorronixJFMI_hex)
                        {
                            sFullData[row, activecol] = GetHexValue(entrie.FMIJ1939Torronix);
                            activecol++;
                        }

                        if (showParameters.ShowTorronixJFMI_dez)
                        {
                            sFullData[row, activecol] = GetDezValue(entrie.FMIJ1939Torronix);
                            activecol++;
                        }

                        //SollaRex
                        if (showParameters.ShowEVOJFMI_hex)
                        {
                            sFullData[row, activecol] = GetHexValue(entrie.FMIJ1939SollaRex);
                            activecol++;
                        }

                        if (showParameters.ShowEVOJFMI_dez)
                        {
                            sFullData[row, activecol] = GetDezValue(entrie.FMIJ1939SollaRex);
                            activecol++;
                        }

                        // The whole severity and self-healing block depends on one null check,
                        // because every value in it lives on UDSDataTab. The else branch pads the
                        // same number of columns.
                        if (entrie.UDSDataTab != null)
                        {
                            //SEVERITY
                            //Zenririx

                            if (showParameters.ShowZenririxSeverity_hex)
                            {
                                // Severity values use the two-digit hex formatter, so 10 shows as
                                // '0x0A' and 300 shows as '0x12C'.
                                sFullData[row, activecol] = GetHexValue(entrie.UDSDataTab.SeverityZenririx);
                                activecol++;
                            }

                            if (showParameters.ShowZenririxSeverity_dez)
                            {
                                sFullData[row, activecol] = GetDezValue(entrie.UDSDataTab.SeverityZenririx);
                                activecol++;
                            }

                            //MAN


                            if (showParameters.ShowMANSeverity_hex)
                            {
                                sFullData[row, activecol] = GetHexValue(entrie.UDSDataTab.SeverityMAN);
                                activecol++;
                            }

                            if (showParameters.ShowMANSeverity_dez)
                            {
                                sFullData[row, activecol] = GetDezValue(entrie.UDSDataTab.SeverityMAN);
                                activecol++;
                            }

                            //Torronix


                            if (showParameters.ShowTorronixSeverity_hex)
                            {
                                sFullData[row, activecol] = GetHexValue(entrie.UDSDataTab.SeverityTorronix);
                                activecol++;
                            }

                            if (showParameters.ShowTorronixSeverity_dez)
                            {
                                sFullData[row, activecol] = GetDezValue(entrie.UDSDataTab.SeverityTorronix);
                                activecol++;
                            }

                            //SollaRex
                            if (showParameters.ShowEVOSeverity_hex)
                            {
                                sFullData[row, activecol] = GetHexValue(entrie.UDSDataTab.SeveritySollaRex);
                                activecol++;
                            }

                            if (showParameters.ShowEVOSeverity_dez)
                            {
                                sFullData[row, activecol] = GetDezValue(entrie.UDSDataTab.SeveritySollaRex);
                                activecol++;
                            }

                            //Braritia
                            if (showParameters.ShowBraritiaSeverity_hex)
                            {
                                sFullData[row, activecol] = GetHexValue(entrie.UDSDataTab.SeverityBraritia);
                                activecol++;
                            }

                            if (showParameters.ShowBraritiaSeverity_dez)
                            {
                                sFullData[row, activecol] = GetDezValue(entrie.UDSDataTab.SeverityBraritia);
                                activecol++;
                            }

                            //Ixrano
                            if (showParameters.ShowIxranoSeverity_hex)
                            {
                                sFullData[row, activecol] = GetHexValue(entrie.UDSDataTab.SeverityIxrano);
                                activecol++;
                            }

                            if (showParameters.ShowIxranoSeverity_dez)
                            {
                                sFullData[row, activecol] = GetDezValue(entrie.UDSDataTab.SeverityIxrano);
                                activecol++;
                            }

                            //SELF HEALING
                            //Zenririx

                            if (showParameters.ShowZenririxSH_hex)
                            {
                                // Self-healing values follow the same pattern as severity, in the
                                // same group order and hex before decimal.
                                sFullData[row, activecol] = GetHexValue(entrie.UDSDataTab.SelfHealingZenririx);
                                activecol++;
                            }

                            if (showParameters.ShowZenririxSH_dez)
                            {
                                sFullData[row, activecol] = GetDezValue(entrie.UDSDataTab.SelfHealingZenririx);
                                activecol++;
                            }

                            //MAN


                            if (showParameters.ShowMANSH_hex)
                            {
                                sFullData[row, activecol] = GetHexValue(entrie.UDSDataTab.SelfHealingMAN);
                                activecol++;
                            }

                            if (showParameters.ShowMANSH_dez)
                            {
                                sFullData[row, activecol] = GetDezValue(entrie.UDSDataTab.SelfHealingMAN);
                                activecol++;
                            }

                            //Torronix


                            if (showParameters.ShowTorronixSH_hex)
                            {
                                sFullData[row, activecol] = GetHexValue(entrie.UDSDataTab.SelfHealingTorronix);
                                activecol++;
                            }

                            if (showParameters.ShowTorronixSH_dez)
                            {
                                sFullData[row, activecol] = GetDezValue(entrie.UDSDataTab.SelfHealingTorronix);
                                activecol++;
                            }

                            //SollaRex
                            if (showParameters.ShowEVOSH_hex)
                            {
                                sFullData[row, activecol] = GetHexValue(entrie.UDSDataTab.SelfHealingSollaRex);
                                activecol++;
                            }

                            if (showParameters.ShowEVOSH_dez)
                            {
                                sFullData[row, activecol] = GetDezValue(entrie.UDSDataTab.SelfHealingSollaRex);
                                activecol++;
                            }

                            //Braritia
                            if (showParameters.ShowBraritiaSH_hex)
                            {
                                sFullData[row, activecol] = GetHexValue(entrie.UDSDataTab.SelfHealingBraritia);
                                activecol++;
                            }

                            if (showParameters.ShowBraritiaSH_dez)
                            {
                                sFullData[row, activecol] = GetDezValue(entrie.UDSDataTab.SelfHealingBraritia);
                                activecol++;
                            }

                            //Ixrano
                            if (showParameters.ShowIxranoSH_hex)
                            {
                                sFullData[row, activecol] = GetHexValue(entrie.UDSDataTab.SelfHealingIxrano);
                                activecol++;
                            }

                            if (showParameters.ShowIxranoSH_dez)
                            {
                                sFullData[row, activecol] = GetDezValue(entrie.UDSDataTab.SelfHealingIxrano);
                                activecol++;
                            }
                        }
                        else
                        {
                            // For example, Zenririx severity hex and MAN self healing dec chosen
                            // gives two "n.a." cells.
                            int i = showParameters.GetCountOfTrueSevAndSH();
                            // GetCountOfTrueSevAndSH counts exactly the flags tested in the block
                            // above. Writing that many placeholders leaves activecol where the
                            // populated branch would have left it, so the KeepDown column stays
                            // aligned.
                            if (i > 0)
                            {
                                for (int j = 0; j < i; j++)
                                {
                                    sFullData[row, activecol] = NotAvailableString;
                                    activecol++;
                                }
                            }
                        }

                        // The last column needs no activecol increment, since nothing follows it
                        // in the row.
                        if (showParameters.ShowKeepDown)
                        {
                            sFullData[row, activecol] = entrie.IsLooked.ToString();
                        }

                        // Advanced only after a complete row, so a cancellation break never leaves
                        // a gap row.
                        row++;

                        // Maps the row pass onto 0..79 percent. With 200 events, the 101st entry
                        // (counter 100) reports 8000/200 = 40 and the last reports 79. count
                        // cannot be zero here, because the loop body runs only for existing
                        // entries.
                        worker.ReportProgress(counter * 80 / count);
                        counter++;
                    }

                    // On cancellation, the grid returned is only partly filled. Callers do not
                    // tell the two cases apart.
                    return sFullData;
                }
                catch (Exception ex)
                {
                    // Any exception here, such as a column index past the array, is logged and
                    // shown to the user from this method, and null tells both callers to return
                    // their empty-string failure.
                    Logger ObjLogger = new Logger();
                    ObjLogger.Log(ex);
                    System.Windows.MessageBox.Show(ex.Message.ToString() + ex.StackTrace.ToString());
                    return null;
                }
            }

            /// <summary>
            /// Decimal text, except that both sentinel constants become 'n.a.'. Example: 10 gives
            /// '10'.
            /// </summary>
            private string GetDezValue(int value)
            {
                if (value == Constants.i32NotAvailable || value == Constants.i32Error)
                {
                    return NotAvailableString;
                }

                return value.ToString();
            }

            /// <summary>
            /// Hex with a '0x' prefix and at least two digits. Example: 10 gives '0x0A' and 300
            /// gives '0x12C'. Sentinels become 'n.a.'.
            /// </summary>
            private string GetHexValue(int value)
            {
                if (value == Constants.i32NotAvailable || value == Constants.i32Error)
                {
                    return NotAvailableString;
                }

                return "0x" + value.ToString("X2");
            }

            /// <summary>
            /// Like GetHexValue, but padded to four digits. Example: 10 gives '0x000A'. The only
            /// caller in this file formats the Zenririx SPN.
            /// </summary>
            private string GetHex4Value(int value)
            {
                if (value == Constants.i32NotAvailable || value == Constants.i32Error)
                {
                    return NotAvailableString;
                }

                return "0x" + value.ToString("X4");
            }
        }
    }
}
