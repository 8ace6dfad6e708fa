/*
 * Lets the user clear data arrays on the connected unit. After the user confirms, it reads an
 * address range over the Communication layer, finds the arrays with IDs 64 to 67 in it, and
 * overwrites them with zeros. The constructor loads localized texts and sets the idle look. A
 * click on the button or the hyperlink asks for confirmation, switches to a busy look and starts a
 * BackgroundWorker. ResetWorker_DoWork does all communication on the worker thread and puts a
 * ResetResult into e.Result, which ResetWorker_RunWorkerCompleted turns into one visible status
 * icon, a tooltip and the enabled state of both controls. The look is driven by seven opacity
 * resources, and each state ends with exactly one of them at 1.0.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Resources;
using System.ComponentModel;
using System.Threading;
using System.Text;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.BasicApplicationLayer.IO.XML;
using VDT.ApplicationFramework;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer.Settings;
using VDT.BasicApplicationLayer.Converter;
using GraphicControl;
using CallaRel.VDTMessageBox;

namespace CallaRel.Pages
{
    public partial class VDTResetFunctionRuntimeOilTempKWPControl : UserControl
    {
        #region Fields

        private XMLReader xmlTextaccess;
        /// <summary>
        /// Static, so every instance of the control shares one Global object, created by whichever
        /// constructor runs first.
        /// </summary>
        private static Global objGlobalDPLink;
        /// <summary>
        /// Title, question and detail texts for the confirmation box in PrepareReset, loaded from
        /// the Messages resources.
        /// </summary>
        private string TXTResetfunctionInfo;
        private string TXTResetfunctionMessage;
        private string TXTResetfunctionDetails;

        #region Tolltip texts


        /// <summary>
        /// Tooltips shown after a reset; ResetWorker_RunWorkerCompleted picks one per ResetResult.
        /// </summary>
        private string TXTtoolTipResetOK = "";
        private string TXTtoolTipResetOKregistered = "";
        private string TXTtoolTipResetSubFunctionNotSupported = "";
        private string TXTtoolTipResetError = "";
        private string TXTtoolTipResetNoUserRight = "";
        #endregion
        #region Reset Function Title Texts
        /// <summary>
        /// Fixed titles for the label; LoadResetFunction uses NameDE when the control language is
        /// German and NameEN for any other language.
        /// </summary>
        private string NameDE = "Öl-Temperaturen in Betriebsdaten löschen";
        private string NameEN = "Delete oil temperatures in runtime data";
        #endregion

        #endregion

        #region Properties



        #endregion

        #region Constructor
        /// <summary>
        /// InitializeComponent must run first because the later calls use NameLable, the button,
        /// the hyperlink and the opacity resources; GetMessageTexts fills the texts a later click
        /// needs.
        /// </summary>
        public VDTResetFunctionRuntimeOilTempKWPControl()
        {
            InitializeComponent();
            if (objGlobalDPLink == null)
            { objGlobalDPLink = new Global(); }
            GetMessageTexts();
            LoadResetFunction();
        }

        #endregion

        #region Load Messages

        /// <summary>
        /// Reads all user-facing texts once from the Messages resource manager; the tooltips are
        /// used only when a reset completes, the three Resetfunction texts only when the user
        /// clicks.
        /// </summary>
        private void GetMessageTexts()
        {

            ResourceManager resourcemanager = VDT.Localization.Resources.Messages.ResourceManager;

            TXTtoolTipResetOK = resourcemanager.GetString("TT_ResetDone");
            TXTtoolTipResetOKregistered = resourcemanager.GetString("TT_ResetReg");
            TXTtoolTipResetSubFunctionNotSupported = resourcemanager.GetString("TT_ResetNA");
            TXTtoolTipResetError = resourcemanager.GetString("TT_ResetError");
            TXTtoolTipResetNoUserRight = resourcemanager.GetString("TT_ResetNoRights");

            TXTResetfunctionInfo = resourcemanager.GetString("ResetFunc");
            TXTResetfunctionMessage = resourcemanager.GetString("ResetDoIt");
            TXTResetfunctionDetails = resourcemanager.GetString("ResetFeature");


        }


        #endregion

        #region Functions


        /// <summary>
        /// Sets the idle look before any reset: only the empty icon visible, the title in the
        /// current control language, and both the button and the hyperlink enabled.
        /// </summary>
        private void LoadResetFunction()
        {

            ((ImageOpacityClass)Resources["IconVisibilityNAOpacity"]).Opacity = 1.0;
            NameLable.Text = "n.a.";

            ((ImageOpacityClass)Resources["IconVisibilityBlueOKOpacity"]).Opacity = 0.0;
            ((ImageOpacityClass)Resources["IconVisibilityDisabledOpacity"]).Opacity = 0.0;
            ((ImageOpacityClass)Resources["IconVisibilityEmptyOpacity"]).Opacity = 1.0;
            ((ImageOpacityClass)Resources["IconVisibilityErrorOpacity"]).Opacity = 0.0;
            ((ImageOpacityClass)Resources["IconVisibilityGrayOKOpacity"]).Opacity = 0.0;
            ((ImageOpacityClass)Resources["IconVisibilityNAOpacity"]).Opacity = 0.0;
            ((ImageOpacityClass)Resources["IconVisibilityBusyOpacity"]).Opacity = 0.0;

            if (VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.ActualControlLanguage == VDT.BasicApplicationLayer.LanguageCodesControl.German)
            {
                NameLable.Text = NameDE;
            }
            else
            {
                NameLable.Text = NameEN;
            }




            ResetButton.IsEnabled = true;
            ResetHyperLink.IsEnabled = true;

        }


        #endregion

        #region Events


        /// <summary>
        /// Button and hyperlink share one path, so both lead to the same confirmation and the same
        /// worker.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            PrepareReset();
        }

        private void ResetHyperLink_Click(object sender, RoutedEventArgs e)
        {
            PrepareReset();

        }

        /// <summary>
        /// Only an Ok answer starts a reset; Cancel leaves the look and the controls as they are.
        /// </summary>
        private void PrepareReset()
        {
            if (VDTMessageBox.VDTMessageBox.Show(TXTResetfunctionInfo, TXTResetfunctionMessage, TXTResetfunctionDetails, VDTMessageBox.VDTMessageBoxButtons.OKCancel) == VDTMessageBox.VDTMessageBoxResult.Ok)
            {
                ((ImageOpacityClass)Resources["IconVisibilityBlueOKOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityDisabledOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityEmptyOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityErrorOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityGrayOKOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityNAOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityBusyOpacity"]).Opacity = 1.0;

                // Both controls are disabled while the worker runs, so a second reset cannot start
                // until the completion handler enables them again.
                ResetButton.IsEnabled = false;
                ResetHyperLink.IsEnabled = false;

                // A new BackgroundWorker per reset; because it is started from the UI thread,
                // RunWorkerCompleted comes back on that thread and may touch the controls
                // directly.
                BackgroundWorker bgWorker = new BackgroundWorker();
                bgWorker.DoWork += new DoWorkEventHandler(ResetWorker_DoWork);
                bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ResetWorker_RunWorkerCompleted);
                bgWorker.RunWorkerAsync();

            }
        }


        /// <summary>
        /// Values start at 1, so a result of 0 or any other unlisted number matches no case in the
        /// switch below.
        /// </summary>
        public enum ResetResult
        {
            OK = 1,
            OKregistered,
            SubFunctonNotSupported,
            IFMError
        }

        /// <summary>
        /// Runs on the UI thread after DoWork ends and maps its ResetResult to the final look.
        /// SubFunctonNotSupported is the only case that leaves the button and hyperlink disabled;
        /// every other case enables them so the user can try again.
        /// </summary>
        private void ResetWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Cleared first so a tooltip from an earlier reset does not remain if the result
                // matches no case.
                ToolTiper.ToolTip = "";
                switch ((ResetResult)(e.Result))
                {
                    case ResetResult.OK:
                        ResetButton.IsEnabled = true;
                        ResetHyperLink.IsEnabled = true;

                        ((ImageOpacityClass)Resources["IconVisibilityBlueOKOpacity"]).Opacity = 1.0;
                        ((ImageOpacityClass)Resources["IconVisibilityDisabledOpacity"]).Opacity = 0.0;
                        ((ImageOpacityClass)Resources["IconVisibilityEmptyOpacity"]).Opacity = 0.0;
                        ((ImageOpacityClass)Resources["IconVisibilityErrorOpacity"]).Opacity = 0.0;
                        ((ImageOpacityClass)Resources["IconVisibilityGrayOKOpacity"]).Opacity = 0.0;
                        ((ImageOpacityClass)Resources["IconVisibilityNAOpacity"]).Opacity = 0.0;
                        ((ImageOpacityClass)Resources["IconVisibilityBusyOpacity"]).Opacity = 0.0;

                        ToolTiper.ToolTip = TXTtoolTipResetOK;
                        break;
                    case ResetResult.OKregistered:
                        ResetButton.IsEnabled = true;
                        ResetHyperLink.IsEnabled = true;

                        ((ImageOpacityClass)Resources["IconVisibilityBlueOKOpacity"]).Opacity = 0.0;
                        ((ImageOpacityClass)Resources["IconVisibilityDisabledOpacity"]).Opacity = 0.0;
                        ((ImageOpacityClass)Resources["IconVisibilityEmptyOpacity"]).Opacity = 0.0;
                        ((ImageOpacityClass)Resources["IconVisibilityErrorOpacity"]).Opacity = 0.0;
                        ((ImageOpacityClass)Resources["IconVisibilityGrayOKOpacity"]).Opacity = 1.0;
                        ((ImageOpacityClass)Resources["IconVisibilityNAOpacity"]).Opacity = 0.0;
                        ((ImageOpacityClass)Resources["IconVisibilityBusyOpacity"]).Opacity = 0.0;

                        ToolTiper.ToolTip = TXTtoolTipResetOKregistered;
                        break;
                    case ResetResult.SubFunctonNotSupported:
                        ResetButton.IsEnabled = false;
                        ResetHyperLink.IsEnabled = false;

                        ((ImageOpacityClass)Resources["IconVisibilityBlueOKOpacity"]).Opacity = 0.0;
                        ((ImageOpacityClass)Resources["IconVisibilityDisabledOpacity"]).Opacity = 0.0;
                        ((ImageOpacityClass)Resources["IconVisibilityEmptyOpacity"]).Opacity = 0.0;
                        ((ImageOpacityClass)Resources["IconVisibilityErrorOpacity"]).Opacity = 0.0;
                        ((ImageOpacityClass)Resources["IconVisibilityGrayOKOpacity"]).Opacity = 0.0;
                        ((ImageOpacityClass)Resources["IconVisibilityNAOpacity"]).Opacity = 1.0;
                        ((ImageOpacityClass)Resources["IconVisibilityBusyOpacity"]).Opacity = 0.0;
                        ToolTiper.ToolTip = TXTtoolTipResetSubFunctionNotSupported;
                        break;
                    case ResetResult.IFMError:
                        ResetButton.IsEnabled = true;
                        ResetHyperLink.IsEnabled = true;

                        ((ImageOpacityClass)Resources["IconVisibilityBlueOKOpacity"]).Opacity = 0.0;
                        ((ImageOpacityClass)Resources["IconVisibilityDisabledOpacity"]).Opacity = 0.0;
                        ((ImageOpacityClass)Resources["IconVisibilityEmptyOpacity"]).Opacity = 0.0;
                        ((ImageOpacityClass)Resources["IconVisibilityErrorOpacity"]).Opacity = 1.0;
                        ((ImageOpacityClass)Resources["IconVisibilityGrayOKOpacity"]).Opacity = 0.0;
                        ((ImageOpacityClass)Resources["IconVisibilityNAOpacity"]).Opacity = 0.0;
                        ((ImageOpacityClass)Resources["IconVisibilityBusyOpacity"]).Opacity = 0.0;
                        ToolTiper.ToolTip = TXTtoolTipResetError;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Reading e.Result throws if DoWork had raised, and the cast throws if the result
                // is not a ResetResult; both end here with the error look and both controls
                // enabled.
                Logger log = new Logger();
                log.Log(ex);
                ResetButton.IsEnabled = true;
                ResetHyperLink.IsEnabled = true;

                ((ImageOpacityClass)Resources["IconVisibilityBlueOKOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityDisabledOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityEmptyOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityErrorOpacity"]).Opacity = 1.0;
                ((ImageOpacityClass)Resources["IconVisibilityGrayOKOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityNAOpacity"]).Opacity = 0.0;
                ((ImageOpacityClass)Resources["IconVisibilityBusyOpacity"]).Opacity = 0.0;
                ToolTiper.ToolTip = TXTtoolTipResetError;
            }
        }


        /// <summary>
        /// Location of one data array to clear: its ID, its absolute start address (table base k
        /// plus a byte offset) and its length counted in 4-byte words, as filled in by
        /// ResetWorker_DoWork.
        /// </summary>
        public class ResetRuntimeField
        {
            int iID;
            int iStartAdr;
            int iLength;

            public ResetRuntimeField(int id, int startadr, int length)
            {
                iID = id;
                iStartAdr = startadr;
                iLength = length;
            }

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
        /// Works in three steps: one request gives the base address and size of a table, chunked
        /// reads fetch that table, and writes of zero words clear every array in it with ID 64 to
        /// 67. Every path leaves a ResetResult in e.Result, OK only when all writes were answered
        /// with "7d"; any exception is logged and reported as IFMError.
        /// </summary>
        private void ResetWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Waits 1.1 s on the worker thread before the first request; the UI stays
                // responsive meanwhile.
                Thread.Sleep(1100);
                BackgroundWorker worker = sender as BackgroundWorker;
                Communication communication = null;

                // One Communication object serves every request of this run.
                communication = new Communication();

                // Collects the arrays to clear while parsing; writing starts only after the whole
                // table is parsed.
                List<ResetRuntimeField> lstRtF = new List<ResetRuntimeField>();

                // The reply is a space-separated hex byte string; a null result or a negative
                // ResultState counts as failure.
                CommunicationResult Result = communication.SendRequest(worker, "21 01");

                if ((Result != null) && (Result.ResultState >= 0))
                {


                    // Bytes 14 to 16 of the reply, read big-endian, give the table base address k,
                    // and bytes 17 to 19 give its length l in bytes. A reply with fewer than 20
                    // bytes throws here and ends as IFMError through the catch.
                    string[] swData = Result.Result.Split(' ');
                    int k = Converter.strHex2Int32(swData[14] + swData[15] + swData[16], Endian.bigendian);
                    int l = Converter.strHex2Int32(swData[17] + swData[18] + swData[19], Endian.bigendian);

                    StringBuilder sb = new StringBuilder();

                    // The table is read in m full chunks of 200 (0xC8) bytes and then one
                    // remainder read of n bytes. Example: l = 450 gives m = 2, reads of 200 bytes
                    // at k and k + 200, then n = 50 bytes at k + 400.
                    int m = l / 200;
                    for (int i = 0; i < m; i++)
                    {
                        // A chunk whose read fails ends the reset with an error, since a missing
                        // chunk would shift every later word offset.
                        Result = communication.DataPoll(worker, "23 " + Int32ToHexStringAdr(k + (i * 200)) + " C8");
                        if (Result.ResultState >= 0)
                        {
                            // Substring(2) drops the first byte of each reply, so only data bytes
                            // are joined, in address order.
                            sb.Append(" " + Result.Result.Substring(2));
                        }
                        else
                        {
                            e.Result = ResetResult.IFMError;
                            return;
                        }
                    }

                    int n = l - (m * 200);

                    // If this remainder read fails, nothing is appended and parsing goes on with
                    // the bytes already read.
                    Result = communication.DataPoll(worker, "23 " + Int32ToHexStringAdr(k + (m * 200)) + " " + Converter.int2HexWithSpaceSeperator(n, 1, Endian.bigendian));
                    if (Result.ResultState >= 0)
                    {
                        sb.Append(" " + Result.Result.Substring(2));

                    }

                    // With all spaces gone, each byte is two characters, so 4-byte word i (counted
                    // from 1) occupies characters (i - 1) * 8 to i * 8 - 1.
                    string sClearForParse = sb.ToString().Replace(" ", "").Trim();

                    int Counter = 1;
                    int NextStartpoint = 3;
                    string sPara = "";
                    string sTemp = "";
                    // Walks whole 4-byte words, and any trailing partial word is ignored; e.g. 450
                    // bytes are 900 characters, giving 112 words. The table is a chain: word 3 is
                    // the first header, and each header is followed by the array it describes.
                    for (int i = 1; i <= (((sClearForParse.Length / 2) / 4)); i++)
                    {
                        sPara = sClearForParse.Substring((i * 8) - 8, 8);
                        // Only header words are examined. The product of a header's first two
                        // bytes is the array size in words, its third byte is the ID, and the next
                        // header is the word after the array. Example: header "02044000" at word 3
                        // gives size 8 and ID 0x40 = 64, with data in words 4 to 11 and the next
                        // header at word 12.
                        if (i == NextStartpoint)
                        {
                            int nextarraysize = GetNextArraySize(sPara);
                            sTemp = sPara.Substring(4, 2);
                            NextStartpoint = NextStartpoint + (nextarraysize + 1);

                            // An all-zero header ends the list; its size has already been computed
                            // as 0 but is not used.
                            if (sPara == "00000000")
                            {
                                break;
                                // Ende der Liste
                            }

                            int ID = Converter.strHex2Int32(sTemp, Endian.bigendian);

                            // Arrays with other IDs are skipped, but NextStartpoint has already
                            // moved past them.
                            if ((ID == 64) || (ID == 65) || (ID == 66) || (ID == 67))
                            {
                                // Word i starts at byte offset (i - 1) * 4, so k + i * 4 is the
                                // address of the word after the header, the first data word.
                                int startAdress = k + (i * 4);
                                ResetRuntimeField rtF = new ResetRuntimeField(ID, startAdress, nextarraysize);
                                lstRtF.Add(rtF);
                            }

                        }
                        Counter++;
                    }

                    // Nun Reset!
                    if (lstRtF.Count > 0)
                    {
                        // bSuccess stays true only while every write is answered with "7d". Any
                        // other reply, or a failed poll, sets it to false, and false is reported
                        // as IFMError.
                        bool bSuccess = true;
                        // Every word of every collected array is overwritten with this value.
                        int Setvalue = 0;
                        // Each field is written in blocks of up to BlockLength (40) words; a
                        // failed write clears bSuccess but does not stop the remaining writes.
                        foreach (ResetRuntimeField rtR in lstRtF)
                        {
                            string ServiceString = "";
                            string AdrBuffer = "";
                            int BlockLength = 40;
                            int Count = 0;
                            for (int j = 0; j < rtR.Length; j++)
                            {
                                // Count 0 opens a new block at the address of word j; the
                                // following words are appended to AdrBuffer until the block holds
                                // 40 words.
                                if (Count == 0)
                                {
                                    // Each word is written as Setvalue (0) in 4 little-endian
                                    // bytes, matching the length byte that counts 4 bytes per word.
                                    ServiceString = "3d " + Int32ToHexStringAdr(rtR.StartAdr + (j * 4));
                                    AdrBuffer = Converter.int2HexWithSpaceSeperator(Setvalue, 4, Endian.littleendian);
                                    Count++;
                                }
                                else if (Count > 0 && Count < BlockLength)
                                {
                                    AdrBuffer = AdrBuffer + " " + Converter.int2HexWithSpaceSeperator(Setvalue, 4, Endian.littleendian);
                                    Count++;

                                    // A full block is sent as "3d", the 3-byte big-endian start
                                    // address, the byte count 40 * 4 = 160 as 2 little-endian
                                    // bytes, then the data. Count returns to 0, so word j + 1
                                    // opens the next block.
                                    if (Count == BlockLength)
                                    {
                                        //Send
                                        ServiceString = ServiceString + " " + Converter.int2HexWithSpaceSeperator(BlockLength * 4, 2, Endian.littleendian) + " " + AdrBuffer;
                                        Result = communication.DataPoll(worker, ServiceString);
                                        if (Result.ResultState >= 0)
                                        {
                                            // Only the first reply byte is checked, regardless of
                                            // case.
                                            if (Result.Result.Substring(0, 2).ToLower() != "7d")
                                            {
                                                bSuccess = false;
                                            }
                                        }
                                        else
                                        {
                                            bSuccess = false;
                                        }

                                        Count = 0;
                                    }
                                }
                            }

                            // Sends the last, partly filled block. Example: Length 100 gives full
                            // blocks at StartAdr and StartAdr + 160, then this block of 20 words
                            // (byte count 80) at StartAdr + 320. A Length of 0 sends nothing for
                            // that field.
                            if (Count != 0)
                            {
                                ServiceString = ServiceString + " " + Converter.int2HexWithSpaceSeperator(Count * 4, 2, Endian.littleendian) + " " + AdrBuffer;
                                
                                Result = communication.DataPoll(worker, ServiceString);
                                if (Result.ResultState >= 0)
                                {
                                    if (Result.Result.Substring(0, 2).ToLower() != "7d")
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
                        // At this point all fields have been attempted, and one failure anywhere
                        // gives IFMError.
                        if (bSuccess == true)
                        {
                            e.Result = ResetResult.OK;
                        }
                        else
                        {
                            e.Result = ResetResult.IFMError;
                        }
                    }
                    else
                    {
                        // A table with no array of ID 64 to 67 is also reported as an error, not
                        // as success.
                        e.Result = ResetResult.IFMError;
                    }
                }
                else
                {
                    e.Result = ResetResult.IFMError;
                }
            }
            catch (Exception ex)
            {
                Logger log = new Logger();
                log.Log(ex);
                e.Result = ResetResult.IFMError;
            }
        }

        /// <summary>
        /// Formats an absolute address as 3 big-endian hex bytes, the form used in both the read
        /// and the write requests.
        /// </summary>
        private string Int32ToHexStringAdr(int startAdr)
        {
            return Converter.int2HexWithSpaceSeperator(startAdr, 3, Endian.bigendian);
        }

        /// <summary>
        /// Expects at least four uppercase hex characters and returns the product of the first two
        /// bytes; e.g. "0310..." gives 3 * 16 = 48.
        /// </summary>
        private int GetNextArraySize(string Hex)
        {
            string BYTETABLE = "0123456789ABCDEF";
            int val1 = (BYTETABLE.IndexOf(Hex.Substring(0, 1)) * 16) + (BYTETABLE.IndexOf(Hex.Substring(1, 1)));
            int val2 = (BYTETABLE.IndexOf(Hex.Substring(2, 1)) * 16) + (BYTETABLE.IndexOf(Hex.Substring(3, 1)));

            return (val1 * val2);
        }



        #endregion
    }
}
