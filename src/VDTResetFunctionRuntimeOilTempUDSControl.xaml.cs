/*
 * Hosts a WPF reset control that, once the user confirms, writes zeros over the controller RAM
 * runtime fields whose structure IDs are 0x40 to 0x43. The constructor loads localized texts and
 * sets the start icon and language label. The button and the hyperlink both call PrepareReset,
 * which asks for confirmation, shows the busy icon and starts a BackgroundWorker.
 * ResetWorker_DoWork reads an info block giving the address and length of a RAM-info structure,
 * reads that structure in chunks, walks its entries to find the fields, and writes zero words to
 * them over UDS memory requests. ResetWorker_RunWorkerCompleted turns the resulting ResetResult
 * into an icon, a tooltip and the enabled state. Icons are switched by setting the Opacity of
 * ImageOpacityClass resources, one at 1 and the rest at 0.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Resources;
using System.Reflection;
using VDT.ApplicationFramework;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer;
using VDT.BasicApplicationLayer.Converter;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.BasicApplicationLayer.Settings;
//Includes for xml
using VDT.BasicApplicationLayer.IO.XML;
using GraphicControl;

namespace CallaRel.Pages
{
	/// <summary>
	/// Interaction logic for VDTResetFunctionRuntimeOilTempUDS.xaml
	/// </summary>
    public partial class VDTResetFunctionRuntimeOilTempUDSControl : System.Windows.Controls.UserControl
	{
        /// <summary>
        /// XMLReader Handle
        /// </summary>
        VDT.BasicApplicationLayer.IO.XML.XMLReader xmlTextaccess;

        /// <summary>
        /// Global Handle
        /// </summary>
        private static VDT.ApplicationFramework.Global objGlobalDPLink;

        /// <summary>
        /// Tooltip texts for the reset outcomes, replaced by GetMessageTexts with strings from the
        /// Messages resources.
        /// </summary>
        private string TXTtoolTipResetOK = "";
        private string TXTtoolTipResetOKregistered = "";
        private string TXTtoolTipResetSubFunctionNotSupported = "";
        private string TXTtoolTipResetError = "";
        private string TXTtoolTipResetNoUserRight = "";

        /// <summary>
        /// Title, question and detail text of the confirmation box in PrepareReset; they stay null
        /// until GetMessageTexts runs.
        /// </summary>
        private string TXTResetfunctionInfo;
        private string TXTResetfunctionMessage;
        private string TXTResetfunctionDetails;

        /// <summary>
        /// Label texts that LoadResetFunction picks by control language.
        /// </summary>
        private string NameDE = "Öl-Temperaturen in Betriebsdaten löschen";
        private string NameEN = "Delete oil temperatures in runtime data";

        /// <summary>
        /// VWA Resetfunction constructor
        /// </summary>
        public VDTResetFunctionRuntimeOilTempUDSControl()
		{
			this.InitializeComponent();

            // The Global handle is static, so only the first instance constructed creates it and
            // every later instance shares it.
            if (objGlobalDPLink == null)
            {
                objGlobalDPLink = new Global();
            }

            // Must run before any click, because PrepareReset and the completion handler read the
            // fields it fills.
            GetMessageTexts();
            LoadResetFunction();
        }

        /// <summary>
        /// Load messages from resource files
        /// </summary>
        private void GetMessageTexts()
        {
            // The resource manager looks in the assembly that defines the Messages type and uses
            // the current UI culture; GetString returns null for a missing key.
            ResourceManager Resource_Manager = new ResourceManager("VDT.Localization.Resources.Messages", Assembly.GetAssembly(typeof(VDT.Localization.Resources.Messages)));
            TXTtoolTipResetOK = Resource_Manager.GetString("TT_ResetDone");
            TXTtoolTipResetOKregistered = Resource_Manager.GetString("TT_ResetReg");
            TXTtoolTipResetSubFunctionNotSupported = Resource_Manager.GetString("TT_ResetNA");
            TXTtoolTipResetError = Resource_Manager.GetString("TT_ResetError");
            TXTtoolTipResetNoUserRight = Resource_Manager.GetString("TT_ResetNoRights");

            TXTResetfunctionInfo = Resource_Manager.GetString("ResetFunc");
            TXTResetfunctionMessage = Resource_Manager.GetString("ResetDoIt");
            TXTResetfunctionDetails = Resource_Manager.GetString("ResetFeature");
        }

        /// <summary>
        /// Intialization of the reset-function
        /// </summary>
        private void LoadResetFunction()
        {
            ((ImageOpacityClass)this.Resources["IconVisibilityNAOpacity"]).Opacity = 1;
            // The NA icon and the "n.a." label set here are both overwritten below: NA opacity
            // ends at 0 and the label takes the language text, so the start state shows only the
            // Empty icon.
            this.NameLable.Text = "n.a.";
            ((ImageOpacityClass)this.Resources["IconVisibilityBlueOKOpacity"]).Opacity = 0;
            ((ImageOpacityClass)this.Resources["IconVisibilityDisabledOpacity"]).Opacity = 0;
            ((ImageOpacityClass)this.Resources["IconVisibilityEmptyOpacity"]).Opacity = 1;
            ((ImageOpacityClass)this.Resources["IconVisibilityErrorOpacity"]).Opacity = 0;
            ((ImageOpacityClass)this.Resources["IconVisibilityGrayOKOpacity"]).Opacity = 0;
            ((ImageOpacityClass)this.Resources["IconVisibilityNAOpacity"]).Opacity = 0;
            ((ImageOpacityClass)this.Resources["IconVisibilityBusyOpacity"]).Opacity = 0;

            // Only de_DE gets the German name; en_US and every other language get the English one.
            switch (VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.ActualControlLanguage)
            {
                case LanguageCodesControl.de_DE:
                    this.NameLable.Text = NameDE;
                    break;

                case LanguageCodesControl.en_US:
                    this.NameLable.Text = NameEN;
                    break;

                default:
                    this.NameLable.Text = NameEN;
                    break;
            }
            
            // Both triggers start enabled; PrepareReset disables them while the worker runs.
            ResetButton.IsEnabled = true;
            ResetHyperLink.IsEnabled = true;
        }
        
        /// <summary>
        /// Click on ResetButton
        /// </summary>
        /// <param name="sender">Object was send</param>
        /// <param name="e">Event arguments</param>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            // Button and hyperlink take the same path, so they share one confirmation and one busy
            // state.
            PrepareReset();
        }

        /// <summary>
        /// Click on ResetHyperLink
        /// </summary>
        /// <param name="sender">Object was send</param>
        /// <param name="e">Event arguments</param>
        private void ResetHyperLink_Click(object sender, RoutedEventArgs e)
        {
            PrepareReset();
        }
        /// <summary>
        /// Method is doing the reset
        /// </summary>
        private void PrepareReset()
        {
            // Nothing changes unless the box returns Ok; Cancel leaves icons and controls as they
            // were.
            if (CallaRel.VDTMessageBox.VDTMessageBox.Show(TXTResetfunctionInfo, TXTResetfunctionMessage, TXTResetfunctionDetails,
                CallaRel.VDTMessageBox.VDTMessageBoxButtons.OKCancel) == CallaRel.VDTMessageBox.VDTMessageBoxResult.Ok)
            {
                // Hide all previous icons
                ((ImageOpacityClass)this.Resources["IconVisibilityBlueOKOpacity"]).Opacity = 0;
                ((ImageOpacityClass)this.Resources["IconVisibilityDisabledOpacity"]).Opacity = 0;
                ((ImageOpacityClass)this.Resources["IconVisibilityEmptyOpacity"]).Opacity = 0;
                ((ImageOpacityClass)this.Resources["IconVisibilityErrorOpacity"]).Opacity = 0;
                ((ImageOpacityClass)this.Resources["IconVisibilityGrayOKOpacity"]).Opacity = 0;
                ((ImageOpacityClass)this.Resources["IconVisibilityNAOpacity"]).Opacity = 0;
                ((ImageOpacityClass)this.Resources["IconVisibilityBusyOpacity"]).Opacity = 1;

                // With both triggers disabled, no second worker can start while the first is still
                // talking to the controller.
                ResetButton.IsEnabled = false;
                ResetHyperLink.IsEnabled = false;

                // A new worker is made for each confirmed click. DoWork runs on a pool thread and
                // touches no controls, while RunWorkerCompleted is raised on the UI thread that
                // called RunWorkerAsync, where the icons are updated.
                BackgroundWorker resetWorker = new BackgroundWorker();
                resetWorker.DoWork += new DoWorkEventHandler(ResetWorker_DoWork);
                resetWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ResetWorker_RunWorkerCompleted);
                resetWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Run worker completed
        /// </summary>
        /// <param name="sender">Object was send</param>
        /// <param name="e">Event arguments</param>
        private void ResetWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Any exception here lands in the catch and shows the error state, for example a null
            // e.Result or the exception rethrown when Result is read after DoWork failed.
            try
            {
                // Clear ToolTip
                ToolTiper.ToolTip = "";

                // Each case shows exactly one icon at opacity 1 and sets the matching tooltip on
                // the cleared ToolTiper.
                switch ((VDTResetFunctionRuntimeOilTempUDSControl.ResetResult)e.Result)
                {
                    case VDTResetFunctionRuntimeOilTempUDSControl.ResetResult.OK:
                        ResetButton.IsEnabled = true;
                        ResetHyperLink.IsEnabled = true;

                        ((ImageOpacityClass)this.Resources["IconVisibilityBlueOKOpacity"]).Opacity = 1;
                        ((ImageOpacityClass)this.Resources["IconVisibilityDisabledOpacity"]).Opacity = 0;
                        ((ImageOpacityClass)this.Resources["IconVisibilityEmptyOpacity"]).Opacity = 0;
                        ((ImageOpacityClass)this.Resources["IconVisibilityErrorOpacity"]).Opacity = 0;
                        ((ImageOpacityClass)this.Resources["IconVisibilityGrayOKOpacity"]).Opacity = 0;
                        ((ImageOpacityClass)this.Resources["IconVisibilityNAOpacity"]).Opacity = 0;
                        ((ImageOpacityClass)this.Resources["IconVisibilityBusyOpacity"]).Opacity = 0;

                        ToolTiper.ToolTip = TXTtoolTipResetOK;
                        break;

                    case VDTResetFunctionRuntimeOilTempUDSControl.ResetResult.OKregistered:
                        ResetButton.IsEnabled = true;
                        ResetHyperLink.IsEnabled = true;

                        ((ImageOpacityClass)this.Resources["IconVisibilityBlueOKOpacity"]).Opacity = 0;
                        ((ImageOpacityClass)this.Resources["IconVisibilityDisabledOpacity"]).Opacity = 0;
                        ((ImageOpacityClass)this.Resources["IconVisibilityEmptyOpacity"]).Opacity = 0;
                        ((ImageOpacityClass)this.Resources["IconVisibilityErrorOpacity"]).Opacity = 0;
                        ((ImageOpacityClass)this.Resources["IconVisibilityGrayOKOpacity"]).Opacity = 1;
                        ((ImageOpacityClass)this.Resources["IconVisibilityNAOpacity"]).Opacity = 0;
                        ((ImageOpacityClass)this.Resources["IconVisibilityBusyOpacity"]).Opacity = 0;

                        ToolTiper.ToolTip = TXTtoolTipResetOKregistered;
                        break;

                    // This is the only outcome that keeps both triggers disabled, so no retry is
                    // possible from this control.
                    case VDTResetFunctionRuntimeOilTempUDSControl.ResetResult.SubFunctonNotSupported:
                        ResetButton.IsEnabled = false;
                        ResetHyperLink.IsEnabled = false;

                        ((ImageOpacityClass)this.Resources["IconVisibilityBlueOKOpacity"]).Opacity = 0;
                        ((ImageOpacityClass)this.Resources["IconVisibilityDisabledOpacity"]).Opacity = 0;
                        ((ImageOpacityClass)this.Resources["IconVisibilityEmptyOpacity"]).Opacity = 0;
                        ((ImageOpacityClass)this.Resources["IconVisibilityErrorOpacity"]).Opacity = 0;
                        ((ImageOpacityClass)this.Resources["IconVisibilityGrayOKOpacity"]).Opacity = 0;
                        ((ImageOpacityClass)this.Resources["IconVisibilityNAOpacity"]).Opacity = 1;
                        ((ImageOpacityClass)this.Resources["IconVisibilityBusyOpacity"]).Opacity = 0;

                        ToolTiper.ToolTip = TXTtoolTipResetSubFunctionNotSupported;
                        break;

                    case VDTResetFunctionRuntimeOilTempUDSControl.ResetResult.IFMError:
                        ResetButton.IsEnabled = true;
                        ResetHyperLink.IsEnabled = true;

                        ((ImageOpacityClass)this.Resources["IconVisibilityBlueOKOpacity"]).Opacity = 0;
                        ((ImageOpacityClass)this.Resources["IconVisibilityDisabledOpacity"]).Opacity = 0;
                        ((ImageOpacityClass)this.Resources["IconVisibilityEmptyOpacity"]).Opacity = 0;
                        ((ImageOpacityClass)this.Resources["IconVisibilityErrorOpacity"]).Opacity = 1;
                        ((ImageOpacityClass)this.Resources["IconVisibilityGrayOKOpacity"]).Opacity = 0;
                        ((ImageOpacityClass)this.Resources["IconVisibilityNAOpacity"]).Opacity = 0;
                        ((ImageOpacityClass)this.Resources["IconVisibilityBusyOpacity"]).Opacity = 0;

                        ToolTiper.ToolTip = TXTtoolTipResetError;
                        break;

                    // An unknown value leaves the busy icon showing, the triggers disabled and the
                    // tooltip empty.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // After logging, the catch shows the same state as the IFMError case.
                new Logger().Log(ex);

                ResetButton.IsEnabled = true;
                ResetHyperLink.IsEnabled = true;

                ((ImageOpacityClass)this.Resources["IconVisibilityBlueOKOpacity"]).Opacity = 0;
                ((ImageOpacityClass)this.Resources["IconVisibilityDisabledOpacity"]).Opacity = 0;
                ((ImageOpacityClass)this.Resources["IconVisibilityEmptyOpacity"]).Opacity = 0;
                ((ImageOpacityClass)this.Resources["IconVisibilityErrorOpacity"]).Opacity = 1;
                ((ImageOpacityClass)this.Resources["IconVisibilityGrayOKOpacity"]).Opacity = 0;
                ((ImageOpacityClass)this.Resources["IconVisibilityNAOpacity"]).Opacity = 0;
                ((ImageOpacityClass)this.Resources["IconVisibilityBusyOpacity"]).Opacity = 0;

                ToolTiper.ToolTip = TXTtoolTipResetError;
            }
        }

        /// <summary>
        /// Reset worker does his job
        /// </summary>
        /// <param name="sender">Object was send</param>
        /// <param name="e">Event arguments</param>
        private void ResetWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Every path sets e.Result; the catch maps any exception, such as a response too short
            // to index or substring, to IFMError.
            try
            {
                // Waits 1100 ms before the first request, so the busy icon stays visible at least
                // that long.
                System.Threading.Thread.Sleep(1100);

                BackgroundWorker worker = sender as BackgroundWorker;

                Communication cor = null;
                cor = new Communication();

                List<VDTResetFunctionRuntimeOilTempUDSControl.ResetRuntimeField> myRamFieldList = new List<VDTResetFunctionRuntimeOilTempUDSControl.ResetRuntimeField>();

                // read RAMInfo
                CommunicationResult result = cor.SendRequest(worker, "22 E1 01");

                cor.GetSoftwareInfo();

                // The info read uses UDS ReadDataByIdentifier (0x22). A null result or negative
                // state skips everything below and reports IFMError.
                if ((result != null) && (result.ResultState >= 0)) // Primary === 0, Seconday <0 possible
                {
                    // decode address and data structure sizes
                    string[] values = result.Result.Split(' ');
                    // Bytes 15 to 17 of the space-separated response give the 3-byte big-endian
                    // start address of the RAM-info structure, and bytes 18 to 20 give its length
                    // in bytes; for example "00 10 00" gives 0x001000 = 4096.
                    int infoadr = Converter.strHex2Int32(values[15] + values[16] + values[17], Endian.BigEndian);
                    int infolen = Converter.strHex2Int32(values[18] + values[19] + values[20], Endian.BigEndian);
                    StringBuilder RAMdata = new StringBuilder();

                    // read whole RAM-info structure
                    // Über 200 Byte immer zweiteilen wegen 7F80 der Steuerung
                    const int c_MaxResultLength = 200;
                    // Example: infolen 450 gives two full reads of 200 bytes (C8) at infoadr and
                    // infoadr+200, then a read of i_Rest = 50 bytes at infoadr+400.
                    int iMaxIterations = infolen / c_MaxResultLength;
                    for (int c_Iteration = 0; c_Iteration < iMaxIterations; c_Iteration++)
                    {
                        // 0x23 is UDS ReadMemoryByAddress, and format byte 13 announces a 1-byte
                        // size and a 3-byte address. That is why the address comes from
                        // Int32ToHexStringAdr and the size is one byte, C8 = 200.
                        result = cor.DataPoll(worker, "23 13 " + Int32ToHexStringAdr(infoadr + (c_Iteration * c_MaxResultLength)) + " C8");
                        // Substring(2) drops the response's leading byte but keeps the space
                        // before the data, so the appended blocks stay space-joined until the
                        // spaces are stripped below.
                        if (result.ResultState >= 0) // Primary === 0, Seconday <0 possible
                        {
                            // copy answer to our char-array in a sense of only copy data part
                            RAMdata.Append(" " + result.Result.Substring(2));
                        }
                        else
                        {
                            // A missing block would shift every later entry offset.
                            e.Result = VDTResetFunctionRuntimeOilTempUDSControl.ResetResult.IFMError;
                            return;
                        }
                    }
                    // Rest of part athe end
                    int i_Rest = infolen - (iMaxIterations * c_MaxResultLength);
                    // The remainder uses a 1-byte size. A negative state here skips the append,
                    // and parsing goes on with the blocks already read.
                    result = cor.DataPoll(worker, "23 13 " + Int32ToHexStringAdr(infoadr + (iMaxIterations * c_MaxResultLength)) + " " + Converter.int2HexWithSpaceSeperator(i_Rest, 1, Endian.BigEndian));
                    if (result.ResultState >= 0) // Primary === 0, Seconday <0 possible
                    {
                        // copy answer to our char-array in a sense of only copy data part
                        RAMdata.Append(" " + result.Result.Substring(2));
                    }

                    // Determine ID, Adress, Length from RAM-Info structure
                    string strRAMRuntimeInfo = RAMdata.ToString().Replace(" ", "").Trim();
                    int literation = 1;
                    // Entries are walked as 4-byte words counted from 1; the first entry header is
                    // word 3, and each header is followed by its data words.
                    int nextentryfields = 3;
                    string tmphex, hex1;
                    int myArraySize;

                    tmphex = "";
                    hex1 = "";

                    // Each word is 8 hex characters. For example, 450 bytes give 900 characters
                    // and maxLoop 112, and the trailing 2 bytes are not visited.
                    int maxLoop = strRAMRuntimeInfo.Length / 2 / 4;
                    for (int i = 1; i <= maxLoop; i++)
                    {
                        // Word i covers characters (i-1)*8 to i*8-1; word 3, for example, is
                        // characters 16 to 23.
                        tmphex = strRAMRuntimeInfo.Substring(((i * 8) - 8), 8);
                        if (i == nextentryfields)
                        {
                            // The first two bytes of a header multiply to the entry's size in
                            // words, and the third byte is the structure ID. For example, header
                            // 02 03 40 00 gives size 6 and ID 0x40, and the next header is at word
                            // 3+6+1 = 10.
                            myArraySize = GetNextArraySize(tmphex);
                            hex1 = tmphex.Substring(4, 2);
                            nextentryfields += myArraySize + 1;
                            // An all-zero header ends the walk before any ID check.
                            if (tmphex == "00000000") break;

                            int iStructureID = Converter.strHex2Int32(hex1, Endian.BigEndian);
                            if (iStructureID == 0x40 || iStructureID == 0x41
                                || iStructureID == 0x42 || iStructureID == 0x43)
                            {
                                // Header word i starts at byte (i-1)*4, so infoadr + i*4 is the
                                // address of its first data word; for the header at word 3 that is
                                // infoadr+12.
                                int myAdr = infoadr + (i * 4);
                                VDTResetFunctionRuntimeOilTempUDSControl.ResetRuntimeField temp = new VDTResetFunctionRuntimeOilTempUDSControl.ResetRuntimeField(iStructureID, myAdr, myArraySize);
                                myRamFieldList.Add(temp);
                            }
                        }
                        literation++;
                    }
                    // If no entry with ID 0x40 to 0x43 is found, nothing is written and the
                    // outcome is IFMError.
                    if (myRamFieldList.Count > 0)
                    {
                        // Reset all runtime values of RAM field
                        bool bSuccess = true;
                        // Every word is overwritten with the value 0.
                        int iFill = 0;
                        foreach (VDTResetFunctionRuntimeOilTempUDSControl.ResetRuntimeField myResetRuntimeField in myRamFieldList)
                        {
                            string strReq = "";
                            string strWords = "";
                            // Writes go in batches of up to 40 words (160 bytes). iIt counts the
                            // words queued in the current batch, and 0 means the next word opens a
                            // new request.
                            int iMaxElements = 40;
                            int iIt = 0;

                            for (int i = 0; i < myResetRuntimeField.Length; i++)
                            {
                                if (iIt == 0)
                                {
                                    // 0x3D is UDS WriteMemoryByAddress with the same 13 format
                                    // byte; each batch starts at the address of its own first
                                    // word, StartAdr + i*4.
                                    strReq = "3d 13 " + Int32ToHexStringAdr(myResetRuntimeField.StartAdr + (i * 4));
                                    // Each word is formatted as 4 bytes, little-endian.
                                    strWords = Converter.int2HexWithSpaceSeperator(iFill, 4, Endian.LittleEndian);
                                    iIt++;
                                }
                                else if ((iIt > 0) && (iIt < iMaxElements))
                                {
                                    strWords = strWords + " " + Converter.int2HexWithSpaceSeperator(iFill, 4, Endian.LittleEndian);
                                    iIt++;
                                    if (iIt == iMaxElements)
                                    {
                                        // A full batch appends the byte count 40*4 = 160
                                        // (formatted with size 2, little-endian) and then the
                                        // words, and is sent. iIt then returns to 0, so the next
                                        // word starts a new request.
                                        strReq = strReq + " " + Converter.int2HexWithSpaceSeperator(iMaxElements * 4, 2, Endian.LittleEndian) + " " + strWords;
                                        result = cor.DataPoll(worker, strReq);
                                        if (result.ResultState >= 0)
                                        {
                                            // A positive reply to 0x3D starts with 0x7D (the
                                            // request ID plus 0x40). Any other first byte, or a
                                            // negative state, clears bSuccess, but later batches
                                            // and fields are still written.
                                            if (result.Result.Substring(0, 2).ToLower() != "7d")
                                            {
                                                bSuccess = false;
                                            }
                                        }
                                        else
                                        {
                                            bSuccess = false;
                                        }
                                        iIt = 0;
                                    }
                                }
                            }
                            // Sends the partial last batch. For example, Length 95 gives batches
                            // of 40, 40 and 15 words at StartAdr, +160 and +320, the last with
                            // count 60; Length 0 sends nothing.
                            if (iIt != 0)
                            {
                                strReq = strReq + " " + Converter.int2HexWithSpaceSeperator(iIt * 4, 2, Endian.LittleEndian) + " " + strWords;
                                result = cor.DataPoll(worker, strReq);
                                if (result.ResultState >= 0)
                                {
                                    if (result.Result.Substring(0, 2).ToLower() != "7d")
                                    {
                                        bSuccess = false;
                                    }
                                }
                                else
                                {
                                    bSuccess = false;
                                }
                            }
                        }
                        // OK is reported only if every batch of every field got a positive reply.
                        if (bSuccess)
                        {
                            e.Result = VDTResetFunctionRuntimeOilTempUDSControl.ResetResult.OK;
                        }
                        else
                        {
                            e.Result = VDTResetFunctionRuntimeOilTempUDSControl.ResetResult.IFMError;
                        }
                    }
                    else
                    {
                        e.Result = VDTResetFunctionRuntimeOilTempUDSControl.ResetResult.IFMError;
                    }
                }
                else
                {
                    // Reached when the info request returned no result or a negative state.
                    e.Result = VDTResetFunctionRuntimeOilTempUDSControl.ResetResult.IFMError;
                }
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);

                e.Result = VDTResetFunctionRuntimeOilTempUDSControl.ResetResult.IFMError;
            }
        }

        /// <summary>
        /// Formats an address as 3 big-endian bytes separated by spaces, the address width that the
        /// 13 format byte announces.
        /// </summary>
        private string Int32ToHexStringAdr(int startAdr)
        {
            return Converter.int2HexWithSpaceSeperator(startAdr, 3, Endian.BigEndian);
        }

        /// <summary>
        /// Convert hex-string address part in size of array
        /// </summary>
        /// <param name="Hex"></param>
        /// <returns></returns>
        private int GetNextArraySize(string Hex)
        {
            // Reads the first four hex digits of an 8-character header as two bytes and multiplies
            // them; for example "0A04..." gives 10 * 4 = 40. The digits are looked up in an
            // uppercase table.
            string hexValues = "0123456789ABCDEF";
            int result = (hexValues.IndexOf(Hex.Substring(0, 1)) * 16) + hexValues.IndexOf(Hex.Substring(1, 1));
            int Faktor = (hexValues.IndexOf(Hex.Substring(2, 1)) * 16) + hexValues.IndexOf(Hex.Substring(3, 1));
            return result * Faktor;
        }

        /// <summary>
        /// Runtime field of the RAM-info structure to be reset
        /// </summary>
        public class ResetRuntimeField
        {
            /// <summary>
            /// Holds one RAM field to clear, set once in the constructor: StartAdr is the byte
            /// address of the first data word, and Length is the size in 4-byte words, both derived
            /// in ResetWorker_DoWork.
            /// </summary>
            private int iID;
            private int iStartAdr;
            private int iLength;

            public ResetRuntimeField(int id, int startadr, int length)
            {
                iID = id;
                iStartAdr = startadr;
                iLength = length;
            }

            /// <summary>
            /// The structure ID from the entry header; for fields built in ResetWorker_DoWork it is
            /// 0x40 to 0x43.
            /// </summary>
            public int ID
            {
                get { return iID; }
            }

            public int StartAdr
            {
                get { return iStartAdr; }
            }

            public int Length
            {
                get { return iLength; }
            }
        }

        /// <summary>
        /// Result of the reset
        /// </summary>
        public enum ResetResult : int
        {
            /// <summary>
            /// ResetWorker_RunWorkerCompleted casts e.Result back to these values. The shown worker
            /// sets only OK or IFMError, and the completion handler handles all four.
            /// </summary>
            OK = 1,
            OKregistered = 2,
            SubFunctonNotSupported = 3,
            IFMError = 4,
        }
    }
}
